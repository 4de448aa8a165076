/*
 * Keeps one device's configuration job: items keyed by ConfigID in ConfigList and by
 * Std3xCommandsId in ConfigListSTD32, plus the transport media allowed to carry them.
 * Add(ConfigRequest) replaces the bearers and upserts both value lists as Pending. Callers then
 * read the pending pairs for a medium, move item states in bulk, and apply values coming back from
 * the device through UpdateExistingConfigPairs. GetConfigItems and GetConfigItemsSTD32 apply a
 * ConfigFilter over medium, ID and state, and DoConfigItemsExist and CreateSubsetCopy are built on
 * GetConfigItems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WelvoVia.Centaur.Common;
using PribeRix.TrackingDevices.Velmefen.Configuration;
using TrackingDevices.Velmefen.Configuration;

namespace WelvoVia.Centaur.DeviceConfig
{
    public class ConfigJob
    {
        /// <summary>
        /// Replaced as a whole by Add(ConfigRequest). GetPendingConfigs yields nothing for a medium
        /// missing here, and filters with Mediums must share at least one entry with it.
        /// </summary>
        public List<TransportMedium> AllowedBearers { get; set; }
        /// <summary>
        /// Holds one item per ID. A later Add for the same ID overwrites that item's value and
        /// state in place and keeps the same object.
        /// </summary>
        public Dictionary<ConfigID, ConfigurationItem> ConfigList { get; set; }
        /// <summary>
        /// Filled only by the Std3xCommandsId Add overload. GetPendingConfigs,
        /// UpdateExistingConfigPairs and CreateSubsetCopy read ConfigList only, so they never touch
        /// these items.
        /// </summary>
        public Dictionary<Std3xCommandsId, ConfigurationItem> ConfigListSTD32 { get; set; }
        public uint DeviceID { get; set; }

        /// <summary>
        /// Starts with empty collections and DeviceID 0, so the query methods work on a fresh job
        /// without null checks.
        /// </summary>
        public ConfigJob()
        {
            AllowedBearers = new List<TransportMedium>();
            ConfigList = new Dictionary<ConfigID, ConfigurationItem>();
            ConfigListSTD32 = new Dictionary<Std3xCommandsId, ConfigurationItem>();
            DeviceID = 0;
        }

        public ConfigJob(uint deviceID)
            : this()
        {
            DeviceID = deviceID;
        }

        public void Add(ConfigRequest cfgRq)
        {
            // Checked before anything is changed, so a request without bearers leaves the job as
            // it was.
            if (cfgRq.AllowedBearers.Count == 0)
                throw new ArgumentException("At least one allowed beares have to be given in ConfigRequest.");
          
            // Clear then AddRange: the latest request's bearers replace the earlier ones rather
            // than merging with them.
            AllowedBearers.Clear();
            AllowedBearers.AddRange(cfgRq.AllowedBearers);

            // Any ID already in the job is reset to Pending with the new value, so it is sent
            // again.
            Add(cfgRq.ConfigList, ConfigStatus.Pending);
            Add(cfgRq.ConfigList32, ConfigStatus.Pending);
        }


        /// <summary>
        /// Updates the existing config pairs according to a dictionary of config items using a new status for them.
        /// </summary>
        /// <param name="configPairsFromMsg">A dictionary of config items, which are used to check and update existing items.</param>
        /// <param name="newStatus">The new status of this items.</param>
        /// <returns>Returns the IDs of the changed configs</returns>
        internal List<ConfigID> UpdateExistingConfigPairs(Dictionary<ConfigID, string> configPairsFromMsg, ConfigStatus newStatus)
        {
            List<ConfigID> changedConfigIDs = new List<ConfigID>();

            // Keys that are not in ConfigList are skipped silently and are not reported.
            foreach (var item in configPairsFromMsg)
            {
                //Check if the item is is present in the ConfigList
                if (ConfigList.ContainsKey(item.Key) == true)
                {
                    //Compare whether the original item has been modified
                    ConfigurationItem found = ConfigList[item.Key];

                    // As UpdateItem is written, it returns true on every path, so every key found
                    // in ConfigList is added to the result.
                    if (found.UpdateItem(item.Value, newStatus) == true)
                        changedConfigIDs.Add(item.Key);
                }
            }

            return changedConfigIDs;
        }

        /// <summary>
        /// Upsert. A new key gets an item built with the given state. An existing item keeps its
        /// identity, and its State setter ignores the new state once the item is TimeOuted.
        /// </summary>
        public void Add(Dictionary<Std3xCommandsId, string> configs, ConfigStatus state)
        {
            foreach (var item in configs)
            {
                if (ConfigListSTD32.ContainsKey(item.Key) == false)
                    ConfigListSTD32.Add(item.Key, new ConfigurationItem(item.Key, item.Value, state));
                else
                {
                    ConfigListSTD32[item.Key].ConfigValue = item.Value;
                    ConfigListSTD32[item.Key].State = state;
                }
            }
        }

        /// <summary>
        /// Same upsert rules as the Std3xCommandsId overload, applied to ConfigList.
        /// </summary>
        public void Add(Dictionary<ConfigID, string> configs, ConfigStatus state)
        {
            foreach (var item in configs)
            {
                if (ConfigList.ContainsKey(item.Key) == false)
                    ConfigList.Add(item.Key, new ConfigurationItem(item.Key, item.Value, state));
                else
                {
                    ConfigList[item.Key].ConfigValue = item.Value;
                    ConfigList[item.Key].State = state;
                }
            }
        }

        /// <summary>
        /// Returns false when the medium is not an allowed bearer, even if Pending items exist.
        /// </summary>
        internal bool PendingJobsLeft(TransportMedium medium)
        {
            if (GetPendingConfigs(medium).Count != 0)
                return true;

            return false;
        }

        /// <summary>
        /// The null check lives here because GetConfigItems reads filter.Mediums without checking
        /// for null.
        /// </summary>
        internal bool DoConfigItemsExist(ConfigFilter filter)
        {
            if (filter == null) throw new ArgumentNullException("filter");

            if (GetConfigItems(filter).Count > 0)
                return true;
            return false;
        }

        internal Dictionary<ConfigID, string> GetPendingConfigs(TransportMedium medium)
        {
            Dictionary<ConfigID, string> pending = new Dictionary<ConfigID, string>();

            // With bearers {A}, item X Pending and item Y Sent, medium A gives {X: value} and
            // medium B gives an empty dictionary.
            if (AllowedBearers.Contains(medium))
            {
                var m = from kvp in ConfigList where kvp.Value.State == ConfigStatus.Pending select kvp;
                // Returns only the ID and value pairs, not the items, so callers cannot change
                // item state through this result.
                pending = m.ToDictionary(u => u.Key, v => v.Value.ConfigValue);
            }

            return pending;
        }

        internal List<Std3xCommandsId> SetConfigStates(List<Std3xCommandsId> list, ConfigStatus configStatus)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            List<Std3xCommandsId> changedConfigIDsOnly = new List<Std3xCommandsId>();

            foreach (var item in list)
            {
                if (ConfigListSTD32.ContainsKey(item) == true)
                {
                    // The comparison comes before the assignment, so the result holds only IDs
                    // whose state differed. A TimeOuted item is still reported even though its
                    // setter ignores the change.
                    if (ConfigListSTD32[item].State != configStatus)
                        changedConfigIDsOnly.Add(item);

                    ConfigListSTD32[item].State = configStatus;
                }
            }

            return changedConfigIDsOnly;
        }

        /// <summary>
        /// Sets the state of given ConfigIDs.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="configStatus"></param>
        internal List<ConfigID> SetConfigStates(List<ConfigID> list, ConfigStatus configStatus)
        {
            // IDs not in ConfigList are skipped. If an ID appears twice in the list, the first
            // occurrence sets the state and the second then matches it, so the ID is reported
            // once.
            if (list == null)
                throw new ArgumentNullException("list");

            List<ConfigID> changedConfigIDsOnly = new List<ConfigID>();

            foreach (var item in list)
            {
                if (ConfigList.ContainsKey(item) == true)
                {
                    if (ConfigList[item].State != configStatus)
                        changedConfigIDsOnly.Add(item);

                    ConfigList[item].State = configStatus;
                }
            }

            return changedConfigIDsOnly;
        }

        internal Dictionary<Std3xCommandsId, ConfigurationItem> GetConfigItemsSTD32(ConfigFilter filter)
        {
            Dictionary<Std3xCommandsId, ConfigurationItem> configItemsByFilter = new Dictionary<Std3xCommandsId, ConfigurationItem>();
            bool workaround = false;

            // The filter matches when Mediums is null, meaning any medium, or when it shares a
            // medium with AllowedBearers. Otherwise the result is empty. With bearers {A, B},
            // Mediums {B, C} matches and {C} does not.
            if (filter.Mediums == null || (AllowedBearers.Intersect<TransportMedium>(filter.Mediums).Count<TransportMedium>() > 0))
                workaround = true;

            if (workaround)
            {
                IEnumerable<Std3xCommandsId> filteredIDs;

                // A null ID list means all keys. The intersection removes IDs the job lacks as
                // well as duplicate IDs.
                if (filter.ConfigSTD32IDs == null)
                    filteredIDs = ConfigListSTD32.Keys;
                else
                    filteredIDs = filter.ConfigSTD32IDs.Intersect<Std3xCommandsId>(ConfigListSTD32.Keys);

                // A State without a value means items in any state are returned.
                if (filter.State.HasValue == true)
                {
                    var m = from configID in filteredIDs
                            where ConfigListSTD32[configID].State == filter.State
                            select ConfigListSTD32[configID];

                    // Every item here was created by the Std3xCommandsId Add overload with its key
                    // as Std3XCid, so the keys stay unique.
                    configItemsByFilter = m.ToDictionary(u => u.Std3XCid, u => u);
                }
                else
                {

                    var p = from configID in filteredIDs
                            select ConfigListSTD32[configID];

                    configItemsByFilter = p.ToDictionary(u => u.Std3XCid, u => u);
                }

            }

            return configItemsByFilter;
        }

        internal Dictionary<ConfigID, ConfigurationItem> GetConfigItems(ConfigFilter filter)
        {
            Dictionary<ConfigID, ConfigurationItem> configItemsByFilter = new Dictionary<ConfigID, ConfigurationItem>();
            bool workaround = false;

            // Same medium rule as GetConfigItemsSTD32: null Mediums, or at least one shared
            // bearer, is required.
            if (filter.Mediums == null || (AllowedBearers.Intersect<TransportMedium>(filter.Mediums).Count<TransportMedium>() > 0))
                workaround = true;

            if (workaround == true)
            {
                IEnumerable<ConfigID> filteredIDs;

                // A null ConfigIDs list selects every key. Otherwise only IDs present in both the
                // filter and the job are kept.
                if (filter.ConfigIDs == null)
                    filteredIDs = ConfigList.Keys;
                else
                    filteredIDs = filter.ConfigIDs.Intersect<ConfigID>(ConfigList.Keys);

                if (filter.State.HasValue == true)
                {
                    var m = from configID in filteredIDs
                            where ConfigList[configID].State == filter.State
                            select ConfigList[configID];

                    // Items in ConfigList were built with the ConfigID constructor using their
                    // key, so CID matches the key and ToDictionary gets no duplicates.
                    configItemsByFilter = m.ToDictionary(u => u.CID, u => u);
                }
                else
                {
                    var p = from configID in filteredIDs
                            select ConfigList[configID];

                    configItemsByFilter = p.ToDictionary(u => u.CID, u => u);
                }

            }

            return configItemsByFilter;
        }

        /// <summary>
        /// The copy takes its DeviceID from the filter and copies the bearers into a new list. Only
        /// the ConfigList items that pass the filter are deep-copied, so state changes on the copy
        /// leave this job's items alone. ConfigListSTD32 in the copy stays empty.
        /// </summary>
        public ConfigJob CreateSubsetCopy(ConfigFilter filter)
        {
            ConfigJob copy = new ConfigJob(filter.DeviceID);
            
            var configitems = GetConfigItems(filter);

            copy.AllowedBearers = new List<TransportMedium>(this.AllowedBearers);
            copy.ConfigList = new Dictionary<ConfigID, ConfigurationItem>();

            foreach (var item in configitems)
            {
                copy.ConfigList.Add(item.Key, item.Value.DeepCopy());
            }
            return copy;
        }
    }
}
