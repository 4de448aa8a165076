using System;
using System.Collections.Generic;
using TrackingDevices.Velmefen.Configuration;

namespace WelvoVia.Centaur.DeviceObserver
{
    /// <summary>
    /// A reported value plus the UTC time it was last received.
    /// </summary>
    public class ConfigValue
    {
        public string Value { get; set; }
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Default constructor for serialization purposes only
        /// </summary>
        public ConfigValue()
        {
        }

        public ConfigValue(string value)
        {
            Value = value;
            // UtcNow keeps timestamps independent of the local time zone once serialized.
            TimeStamp = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// The persisted form of a device's configuration: only values and timestamps, no state.
    /// </summary>
    public class DeviceConfig
    {
        public uint DeviceID { get; set; }
        public SerializableDictionary<ConfigID, ConfigValue> ConfigValues { get; set; }

        public DeviceConfig()
        {
            ConfigValues = new SerializableDictionary<ConfigID, ConfigValue>();
        }

        /// <summary>
        /// Same change reporting as ConfigObservation; an ID counts as changed only when new or
        /// when its value differs.
        /// </summary>
        internal List<ConfigID> UpdateOrCreateConfigPairs(Dictionary<ConfigID, string> configPairsFromMsg)
        {
            List<ConfigID> changedCIDs = new List<ConfigID>(); //List of changed config IDs
            //foreach configPair receieved
            foreach (KeyValuePair<ConfigID, string> configPair in configPairsFromMsg)
            {
                //check if configID already in local list
                if (!ConfigValues.ContainsKey(configPair.Key))
                {
                    //if not, add to the configItem list
                    ConfigValues.Add(configPair.Key, new ConfigValue(configPair.Value));
                    changedCIDs.Add(configPair.Key); //Add the CID to the list of changed items
                }//...if not found in local list
                else
                {
                    //configID was found, get the configurationItem
                    ConfigValue itemToUpdate = ConfigValues[configPair.Key];

                    //update the item
                    bool causedUpdate = UpdateItem(itemToUpdate, configPair.Value);

                    if (causedUpdate)
                    {
                        changedCIDs.Add(configPair.Key); //Add the CID to the list of changed items
                    }
                }//...if found in local list
            }//...foreach configPair receieved
            return changedCIDs;
        }

        private bool UpdateItem(ConfigValue cv, string p)
        {
            // The timestamp is refreshed on every receipt, even when the value is unchanged, so it
            // records when the value was last reported rather than when it last changed.
            cv.TimeStamp = DateTime.UtcNow;
            if (cv.Value != p)
            {
                cv.Value = p;
                return true;
            }
            return false;
        }
    }
}
