using System.Collections.Generic;

namespace TrackingDevices.Velmefen.Configuration
{
    /// <summary>
    /// A set of configuration values keyed by CID; each subclass names the CIDs it supports.
    /// </summary>
    public abstract class ConfigurationSetBase
    {
        protected Dictionary<ConfigID, string> configs = new Dictionary<ConfigID, string>();

        /// <summary>
        /// The CIDs this set can carry.
        /// </summary>
        public abstract List<ConfigID> SupportedKeys { get; }

        public Dictionary<ConfigID, string> Configs
        {
            get { return configs; }
        }

        public bool IsSupported(ConfigID cid)
        {
            return SupportedKeys.Contains(cid);
        }

        /// <summary>
        /// Sets the value of a CID; a CID already present takes the new value.
        /// </summary>
        public void Add(ConfigID cid, string value)
        {
            configs[cid] = value;
        }

        /// <summary>
        /// Takes the pairs whose CIDs this set supports and leaves the others.
        /// </summary>
        public void AddSupported(Dictionary<ConfigID, string> pairs)
        {
            foreach (KeyValuePair<ConfigID, string> pair in pairs)
            {
                if (IsSupported(pair.Key))
                    Add(pair.Key, pair.Value);
            }
        }

        public void AddSupported(ConfigurationSetBase set)
        {
            AddSupported(set.Configs);
        }

        /// <summary>
        /// Puts the pairs this set does not support into invalidPairs.
        /// </summary>
        /// <returns>ConfigIDNotSupported if there is any, else Valid.</returns>
        public ConfigPairValidity ExtractInvalidConfigPairs(Dictionary<ConfigID, string> pairs, out Dictionary<ConfigID, string> invalidPairs)
        {
            invalidPairs = new Dictionary<ConfigID, string>();
            foreach (KeyValuePair<ConfigID, string> pair in pairs)
            {
                if (!IsSupported(pair.Key))
                    invalidPairs.Add(pair.Key, pair.Value);
            }
            return invalidPairs.Count > 0 ? ConfigPairValidity.ConfigIDNotSupported : ConfigPairValidity.Valid;
        }
    }
}
