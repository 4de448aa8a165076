using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Xml.Serialization;
using System.IO.Ports;
using TrackingDevices.Velmefen.Configuration;
using WelvoVia.Centaur.DeviceConfig;

namespace WelvoVia.Centaur.DeviceObserver
{
    /// <summary>
    /// Holds one device's configuration items keyed by ConfigID; each item carries its value and a
    /// ConfigStatus.
    /// </summary>
    public class ConfigObservation
    {
        public uint DeviceID { get; set; }

        public Dictionary<ConfigID, ConfigurationItem> ConfigList { get; set; }

        public ConfigObservation()
        {
            ConfigList = new Dictionary<ConfigID, ConfigurationItem>();
            DeviceID = 0;
        }

        public ConfigObservation(uint deviceID)
            : this()
        {
            DeviceID = deviceID;
        }

        /// <summary>
        /// Overwrites value and state for existing keys and adds missing ones, without reporting
        /// which entries changed. An empty dictionary leaves the list untouched.
        /// </summary>
        public void Add(Dictionary<ConfigID, string> configs, ConfigStatus state)
        {
            foreach (KeyValuePair<ConfigID, string> pair in configs)
            {
                if (!ConfigList.ContainsKey(pair.Key))
                {
                    ConfigList.Add(pair.Key, new ConfigurationItem(pair.Key, pair.Value, state));
                } //if (!ConfigList.ContainsKey...
                else
                {
                    ConfigList[pair.Key].ConfigValue = pair.Value;
                    ConfigList[pair.Key].State = state;
                } //else...
            }//foreach KeyValuePair...
        }

        /// <summary>
        /// Updates the itemToUpdate object with the given status and value parameters and
        /// returns true if something was changed, false otherwise.
        /// </summary>
        /// <param name="itemToUpdate">Config Item to update</param>
        /// <param name="newStatus">New status Value</param>
        /// <param name="newValue">New String Value</param>
        /// <returns>True if the item changed, false otherwise</returns>
        protected virtual bool UpdateItem(ConfigurationItem itemToUpdate, ConfigStatus newStatus, string newValue)
        {
            // Both fields are compared and written separately, so a change in state alone or in
            // value alone still counts as an update.
            bool causedUpdate = false;
            if (itemToUpdate.State != newStatus)
            {
                itemToUpdate.State = newStatus;
                causedUpdate = true;
            }
            if (itemToUpdate.ConfigValue != newValue)
            {
                itemToUpdate.ConfigValue = newValue;
                causedUpdate = true;
            }
            return causedUpdate;
        }

        /// <summary>
        /// Returns only the IDs whose item was created or whose state or value differed. Resending
        /// identical pairs yields an empty list, so callers can skip notifying.
        /// </summary>
        internal List<ConfigID> UpdateOrCreateConfigPairs(Dictionary<ConfigID, string> configPairsFromMsg, ConfigStatus newStatus)
        {
            List<ConfigID> changedCIDs = new List<ConfigID>(); //List of changed config IDs
            //foreach configPair receieved
            foreach (KeyValuePair<ConfigID, string> configPair in configPairsFromMsg)
            {
                //check if configID already in local list
                if (!ConfigList.ContainsKey(configPair.Key))
                {
                    //if not, add to the configItem list
                    ConfigList.Add(configPair.Key, new ConfigurationItem(configPair.Key, configPair.Value, newStatus));
                    changedCIDs.Add(configPair.Key); //Add the CID to the list of changed items
                }//...if not found in local list
                else
                {
                    //configID was found, get the configurationItem
                    ConfigurationItem itemToUpdate = ConfigList[configPair.Key];

                    //update the item
                    bool causedUpdate = UpdateItem(itemToUpdate, newStatus, configPair.Value);

                    if (causedUpdate)
                    {
                        changedCIDs.Add(configPair.Key); //Add the CID to the list of changed items
                    }
                }//...if found in local list
            }//...foreach configPair receieved
            return changedCIDs;
        }

        /// <summary>
        /// The copy takes the filter's DeviceID, not this instance's, and deep-copies each item so
        /// changes to the copy never reach ConfigList.
        /// </summary>
        internal virtual ConfigObservation CreateSubsetCopy(ConfigFilter filter)
        {
            ConfigObservation newConfig = new ConfigObservation(filter.DeviceID);
            Dictionary<ConfigID, ConfigurationItem> subset = GetConfigItems(filter);
            newConfig.ConfigList = new Dictionary<ConfigID, ConfigurationItem>();
            foreach (KeyValuePair<ConfigID, ConfigurationItem> pair in subset)
            {
                newConfig.ConfigList.Add(pair.Key, pair.Value.DeepCopy());
            }
            return newConfig;
        }

        /// <summary>
        /// Method returns a Dictionary of ConfigIDs and ConfigurationItems, which are filtered by the given ConfigIDs list or the ConfigID/
        /// state list.
        /// </summary>
        /// <param name="filter">ConfigFilter for DCU, Config IDs and State</param>
        /// <returns>Dictionary of ConfigIDs and ConfigurationItems, filtered by the above lists</returns>
        internal virtual Dictionary<ConfigID, ConfigurationItem> GetConfigItems(ConfigFilter filter)
        {
            // A null ConfigIDs list means all keys; a non-null empty list matches nothing.
            // Intersect also drops requested IDs that are not present and removes duplicates.
            Dictionary<ConfigID, ConfigurationItem> filteredItems = new Dictionary<ConfigID, ConfigurationItem>();
            //Retrieve filtered configIDs or all
            IEnumerable<ConfigID> intersect;
            if (filter.ConfigIDs == null)
            {
                intersect = ConfigList.Keys;
            }
            else
            {
                intersect = filter.ConfigIDs.Intersect(ConfigList.Keys);
            }

            IEnumerable<ConfigurationItem> result;
            //Filter by state if necessary
            if (filter.State != null)
            {
                // A null State skips state filtering. ToDictionary keys on item.CID, so it assumes
                // each item's CID equals its dictionary key, otherwise duplicate CIDs would throw.
                result = intersect.Where(configID => ConfigList[configID].State == filter.State)
                        .Select(configID => ConfigList[configID]);
                //Populate dictionary using linq expression
                filteredItems = result.ToDictionary(u => u.CID, u => u);
            }
            else
            {
                //Populate dictionary using linq expression
                result = intersect.Select(configID => ConfigList[configID]);
                // The returned dictionary is new, but its items are the same instances held in
                // ConfigList.
                filteredItems = result.ToDictionary(u => u.CID, u => u);
            }
            return filteredItems;
        }

        /// <summary>
        /// Sets the states of the ConfigItems in the list to configStatus, unless they're already in that state.
        /// </summary>
        /// <param name="list">List of ConfigIDs for ConfigItems to set the state on</param>
        /// <param name="configStatus">State to set a the ConfigItems</param>
        /// <returns>List of ConfigIDs, to whom state changed.</returns>
        internal List<ConfigID> SetConfigStates(List<ConfigID> list, ConfigStatus configStatus)
        {
            // IDs not present in ConfigList are ignored rather than added.
            if (list == null)
                throw new ArgumentNullException("list");

            List<ConfigID> changedIDs = new List<ConfigID>();

            foreach (ConfigID configID in list)
            {
                if (ConfigList.ContainsKey(configID))
                {
                    // An ID is reported only when its state actually differs; the assignment below
                    // still runs for every known ID.
                    if (ConfigList[configID].State != configStatus)
                        changedIDs.Add(configID);

                    //Always set state
                    ConfigList[configID].State = configStatus;
                }
            }
            return changedIDs;
        }
    }
}
