/*
 * Carries one configuration request for a device: allowed bearers, value pairs keyed by ConfigID
 * and by Std3xCommandsId, and a state whose setter records the UTC time. Convert turns
 * string-keyed pairs into ConfigID keys, and Validate has a ConfigurationSetBase find unsupported
 * or invalid pairs and throws DeviceConfiguratorException. ConfigJob.Add later takes the bearers
 * and both value lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PribeRix.TrackingDevices.Velmefen.Configuration;
using WelvoVia.Centaur.Common;
using Toolbox.Parser;
using TrackingDevices.Velmefen.Configuration;

namespace WelvoVia.Centaur.DeviceConfig
{
    public class ConfigRequest
    {
        public List<TransportMedium> AllowedBearers { get; set; }
        public Dictionary<ConfigID, string> ConfigList { get; set; }
        public Dictionary<Std3xCommandsId, string> ConfigList32 { get; set; }
        public uint DeviceID { get; set; }
        /// <summary>
        /// Read-only. It changes only through the State setter, which the constructor already
        /// calls, so it is set on every instance.
        /// </summary>
        public DateTime StateTimeStamp { get { return stateTimeStamp; } }
        public ConfigStatus State
        {
            get
            {
                return state;
            }
            set
            {
                // Every assignment refreshes the timestamp, even when the same state is assigned
                // again.
                this.stateTimeStamp = DateTime.UtcNow;
                this.state = value;
            }
        }
        private DateTime stateTimeStamp;
        private ConfigStatus state;

        public ConfigRequest()
        {
            AllowedBearers = new List<TransportMedium>();
            ConfigList = new Dictionary<ConfigID, string>();
            ConfigList32 = new Dictionary<Std3xCommandsId, string>();
            State = ConfigStatus.Empty;
            DeviceID = 0;
        }


        /// <summary>
        /// Converts the string/value pairs of IDs and config items to ID/value paira with integer ID.
        /// </summary>
        /// <param name="stringCIDPairs">String based pairs of IDs and config items.</param>
        /// <returns>Integer based pairs of IDs and config items.</returns>
        public static Dictionary<ConfigID, string> Convert(Dictionary<string, string> stringCIDPairs)
        {
            Dictionary<ConfigID, string> convertedRefIDPairs = new Dictionary<ConfigID, string>();

            foreach (var item in stringCIDPairs)
            {
                // This starting value only satisfies the ref argument. It is overwritten when
                // parsing succeeds, and the loop throws when parsing fails.
                ConfigID cid = ConfigID.cmdCONFIGReq;

                // One unknown key aborts the whole conversion, so callers get either every pair or
                // an exception.
                if (EnumUtils.TryParse<ConfigID>(item.Key, ref cid) == true)
                {
                    convertedRefIDPairs.Add(cid, item.Value);
                }
                else
                    throw new ArgumentException("Invalid Configuration ID string: " + item.Key);
            }
            return convertedRefIDPairs;
        }

        public void Validate(ConfigurationSetBase configset)
        {
            Dictionary<ConfigID, string> invalidPairs;

            // Only ConfigList is passed, so ConfigList32 pairs are not checked here.
            ConfigPairValidity result = configset.ExtractInvalidConfigPairs(this.ConfigList, out invalidPairs);

            if (invalidPairs.Count > 0)
            {
                string message;

                // The validity result picks the message wording, and the first invalid key serves
                // as the example.
                if (result == ConfigPairValidity.ConfigIDNotSupported)
                    message = string.Format("One or more config IDs (e. g. '{0}') are not supported by this device (ID {1}).", invalidPairs.Keys.First(), DeviceID);
                else if(result == ConfigPairValidity.InvalidParam)
                    message = string.Format("One or more settings (e. g. of config IDs '{0}') are invalid our out of range (device ID {1}).", invalidPairs.Keys.First(), DeviceID);
                else
                    message = string.Format("One or more configs are invalid (e. g. '{0}', device ID {1})", invalidPairs.Keys.First(), DeviceID);

                // The exception carries the device ID, the validity result and all invalid pairs,
                // not just the one named in the message.
                DeviceConfiguratorException ex = new DeviceConfiguratorException(message,this.DeviceID, result, invalidPairs );

                throw ex;
            }
        }
    }
}
