using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TrackingDevices.Velmefen.Configuration.XConfigs;

namespace TrackingDevices.Velmefen.Configuration
{
    /// <summary>
    /// General basic configuration item subset class.
    /// </summary>
    public class BasicConfigSet : ConfigurationSetBase
    {
        // CCID keys that can be written and read by the basic configuration set of messages.
        private static List<ConfigID> basicKeys = new List<ConfigID>()
        {
            ConfigID.cmdCONFIGReq,
            ConfigID.phoneWelvoVia,
            ConfigID.phoneEmergency,
            ConfigID.phonePrivate,
            ConfigID.trackInterval,
            ConfigID.trackDistance,
            ConfigID.eventLogCtrlMask,
            ConfigID.sysOpmode,
            ConfigID.eventMask,
            ConfigID.ioAnalogIn1HThsd,
            ConfigID.ioAnalogIn1LThsd,
            ConfigID.ioAnalogIn2HThsd,
            ConfigID.ioAnalogIn2LThsd,
            ConfigID.trackMilage,
            ConfigID.eventFixedMsgTime1,
            ConfigID.eventFixedMsgTime2,
            ConfigID.eventFixedMsgTime3,
            ConfigID.comMsgBundleSize,
            ConfigID.eventRoutineInterval,
            ConfigID.trackFrgnInterval,
            ConfigID.trackFrgnDistance,
            ConfigID.sysSensivityLvl,
            ConfigID.sysStationaryDctTime,
            ConfigID.eventDirChgAngle,
            ConfigID.eventMinSpeedDirChg
        };

        /// <summary>
        /// List of supported CIDs.
        /// </summary>
        public override List<ConfigID> SupportedKeys
        {
            get
            {
                return basicKeys;
            }
        }
    }

    /// <summary>
    /// Velmefen's IPCONFIG message class.
    /// </summary>
    public class IPConfig : ConfigPayloadBase
    {
        /// <summary>
        /// Creates a new basic IPCONFIG object.
        /// </summary>
        public IPConfig()
        {
        }
        /// <summary>
        /// Create an IPCONFIG object with the given configuration subset.
        /// </summary>
        /// <param name="set"></param>
        public IPConfig(IPConfigSet set)
        {
            Configurations.AddSupported(set);
        }

        /// <summary>
        /// Gets or sets the configuration subset.
        /// </summary>
        public IPConfigSet Configurations
        {
            get
            {
                if (configurations == null)
                    return null;
                return (IPConfigSet)configurations;
            }
            set
            {
                configurations = value;
            }
        }

        /// <summary>
        /// Gets the lowest CID in this subset of configurations.
        /// </summary>
        public override ConfigID FirstCID
        {
            get
            {
                return ConfigID.comServerAdress;
            }
        }

        /// <summary>
        /// Gets the highest CID in this subset of configurations.
        /// </summary>
        public override ConfigID LastCID
        {
            get
            {
                return ConfigID.comIPMode;
            }
        }

        /// <summary>
        /// Returns a one word description of this message type.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "IPCONFIG";
        }

        /// <summary>
        /// Create a configuration subset instance.
        /// </summary>
        protected override void CreateConfigSubset()
        {
            Configurations = new IPConfigSet();
        }
    }

    /// <summary>
    /// IPConfigCommand set of Config CIDs.
    /// </summary>
    public class IPConfigSet : ConfigurationSetBase
    {
        // List of supported CIDs.
        private List<ConfigID> supportedKeys = new List<ConfigID>()
        {
            ConfigID.cmdIPCONFIGReq,
            ConfigID.comServerAdress,
            ConfigID.comServerPort,
            ConfigID.comAPNIP,
            ConfigID.comAPNUsername,
            ConfigID.comAPNPassword,
            ConfigID.comGPRSReconnTimeout,
            ConfigID.comTCPConnTimeout,
            ConfigID.eventHeartBeatInterval,
            ConfigID.comIPMode
        };

        /// <summary>
        /// Gets a list of supported config IDs.
        /// </summary>
        public override List<ConfigID> SupportedKeys
        {
            get { return supportedKeys; }
        }
    }


    /// <summary>
    /// Container class for the CCIDs REQUEST that requests configuration, status/information, event/command, real time and history (modem - gateway - tracking device).
    /// </summary>
    class RequestConfigPayload : ConfigPayloadBase
    {
        public RequestConfigPayload()
        {
        }
        public RequestConfigPayload(RequestConfigSet set)
        {
            Configurations.AddSupported(set);
        }

        protected override void CreateConfigSubset()
        {
            Configurations = new SupportedRequestConfigSet();
        }

        public override ConfigID FirstCID
        {
            get
            {
                // Request payloads have no CID range, and MakePayload returns before reading these
                // properties.
                throw new NotSupportedException("Property FirstCID not available.");
            }
        }

        public override ConfigID LastCID
        {
            get { throw new NotSupportedException("Property LastCID not available."); }
        }
    }

    /// <summary>
    /// Container class for the CCIDs REQUEST that requests configuration, status/information, event/command, real time and history (modem - gateway - tracking device).
    /// </summary>
    class SupportedRequestConfigSet : ConfigurationSetBase
    {
        private static List<ConfigID> supportedKeys = new List<ConfigID>()
        {
            ConfigID.cmdStatusReq,
            ConfigID.cmdMoniReq
        };

        public override List<ConfigID> SupportedKeys
        {
            get { return supportedKeys; }
        }
    }

    /// <summary>
    /// Container class for the CCIDs REQUEST that requests configuration, status/information, event/command, real time and history (modem - gateway - tracking device).
    /// </summary>
    class RequestConfigSet : ConfigurationSetBase
    {
        private ConfigID supportedKey;

        public RequestConfigSet(ConfigID request)
        {
            supportedKey = request;
            // The request is stored with an empty value so that the set counts one entry and
            // MakePayload can dispatch on it.
            Configs.Add(request, "");
        }

        public override List<ConfigID> SupportedKeys
        {
            // A new list is built on every call and holds only the single request CID.
            get { return new List<ConfigID>() { supportedKey }; }
        }
    }

    /// <summary>
    /// Provides methods and lists of configuration properties and their CIDs.
    /// </summary>
    public static class VelmefenConfig
    {
        private static ConfigID[] commandCIDs = { ConfigID.cmdCONFIGReq, ConfigID.cmdIPCONFIGReq, ConfigID.cmdMoniReq, ConfigID.cmdStatusReq };

        /// <summary>
        /// Returns the list of CIDs that are commands (beginn with "cmd").
        /// </summary>
        public static ConfigID[] CommandCIDs { get { return commandCIDs; } }

        public static ConfigPayloadBase MakePayload(ConfigurationSetBase cfgSet)
        {
            if (cfgSet is BasicConfigSet)
            {
                return new BasicConfig((BasicConfigSet)cfgSet);
            }
            else if (cfgSet is IPConfigSet)
            {
                return new IPConfig((IPConfigSet)cfgSet);
            }
            else if (cfgSet is AreaConfigSet)
            {
                return new AreaConfig((AreaConfigSet)cfgSet);
            }
            else if (cfgSet is RequestConfigSet)
            {
                return new RequestConfigPayload((RequestConfigSet)cfgSet);
            }
            else if (cfgSet is XpertConfigSet)
            {
                return new XpertConfig((XpertConfigSet)cfgSet);
            }
            // Only BasicConfigSet, IPConfigSet, AreaConfigSet, RequestConfigSet and XpertConfigSet
            // can be turned into a payload. A SupportedRequestConfigSet has to be converted to a
            // RequestConfigSet first.
            throw new ArgumentException("The given ConfigSet could not be assembled to a configuration payload.");
        }
        
        /// <summary>
        /// Universally parses all config payloads that are called CID, CID, CID...
        /// </summary>
        public static void UniversalParseConfigPayload(string payload, ref ConfigPayloadBase config)
        {
            if (payload == null)
                throw new ArgumentNullException("payload");
            if (config == null)
                throw new ArgumentNullException("config");

            // Field divider is a ','
            char[] separator = { ',' };
            string[] fields = payload.Split(separator);

            // If CID is unkown (or is not supported), continue with next field
            ConfigID cidCurr = config.FirstCID;
            for (int i = 0; i < fields.Length; i++)
            {
                // Fields map by position starting at FirstCID. Empty fields still take up a CID
                // slot, and unsupported slots are skipped without an error.
                ConfigID field_idx = (ConfigID)(cidCurr + i);
                if (config.Configurations.IsSupported(field_idx) == false)
                    continue;
                config.Configurations.Add(field_idx, fields[i]);
            }
        }

        /// <summary>
        /// Parses payload that also include x-config levels.
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="config"></param>
        public static void XConfig69ParseConfigPayload(string payload, ref ConfigPayloadBase config)
        {
            if (payload == null)
                throw new ArgumentNullException("payload");
            if (config == null)
                throw new ArgumentNullException("config");

            // Field divider is a ','
            char[] separator = { ',' };
            string[] fields = payload.Split(separator);

            // The first field gives the offset of the first CID in the received message.
            // If CID is unkown (or is not supported), continue with next field
            ConfigID cidCurr = config.FirstCID;
            // The first field is a one-based position of the first value within the range. For
            // example, "3,a,b" with FirstCID X stores a at X+2 and b at X+3.
            int FieldOffset = Convert.ToInt32(fields[0]) - 1;

            // The loop starts at 1 because field 0 holds the offset and no value. Convert.ToInt32
            // throws if that field is not a number.
            for (int i = 1; i < fields.Length; i++)
            {
                // i + FieldOffset - 1 equals fields[0] - 1 for i = 1, so the values follow on from
                // there.
                ConfigID field_idx = (ConfigID)(cidCurr + i + FieldOffset - 1);
                if (config.Configurations.IsSupported(field_idx) == false)
                    continue;
                config.Configurations.Add(field_idx, fields[i]);
            }
        }

        /// <summary>
        /// Parses message payload to IP configuration.
        /// </summary>
        /// <param name="payload"></param>
        public static void ParsePayload(string payload, out IPConfig ipconfig)
        {
            ipconfig = new IPConfig();
            ConfigPayloadBase cfg = ipconfig;
            UniversalParseConfigPayload(payload, ref cfg);
            ipconfig = (IPConfig)cfg;
            // The request command is added after parsing, so the parsed result also identifies
            // which command it answers.
            ipconfig.Configurations.Add(ConfigID.cmdIPCONFIGReq, "");
        }

        /// <summary>
        /// Parses message payload to area configuration.
        /// </summary>
        /// <param name="payload"></param>
        public static void ParsePayload(string payload, out AreaConfig area)
        {
            area = new AreaConfig();
            ConfigPayloadBase cfg = area;
            UniversalParseConfigPayload(payload, ref cfg);
            area = (AreaConfig)cfg;
            area.Configurations.Add(ConfigID.cmdAREAReq, "");
        }

        /// <summary>
        /// Parses message payload to basic configuration.
        /// </summary>
        /// <param name="payload"></param>
        public static void ParsePayload(string payload, out BasicConfig basicConfig)
        {
            basicConfig = new BasicConfig();
            ConfigPayloadBase cfg = basicConfig;
            UniversalParseConfigPayload(payload, ref cfg);
            basicConfig = (BasicConfig)cfg;
            basicConfig.Configurations.Add(ConfigID.cmdCONFIGReq, "");
        }

        /// <summary>
        /// Tries to parse the given payload to XpertConfig message.
        /// </summary>
        /// <param name="payload"></param>
        public static void ParsePayload(string payload, out XpertConfig xConfig)
        {
            if (payload == null)
                throw new ArgumentNullException("payload");

            // With no comma, the whole payload is taken as the sub command.
            int index = payload.IndexOf(",");
            if (index == -1)
                index = payload.Length;

            string subCmdStr = payload.Substring(0, index);
            uint subCmdUInt;
            if (!uint.TryParse(subCmdStr, out subCmdUInt))
                throw new NotTelicMessageException("XConfig SubCommand '" + subCmdStr + "' is not a decimal number.", payload);
            XConfigID xCfgID = (XConfigID)subCmdUInt;
            // Casting accepts any number, so values outside the enum must be rejected here.
            if (!Enum.IsDefined(typeof(XConfigID), xCfgID))
                throw new NotTelicMessageException("XConfig SubCommand " + subCmdUInt + " is not a valid or sub command or not supported.", payload);
            xConfig = new XpertConfig(xCfgID);
            ConfigPayloadBase cfg = xConfig;
            // With no text after the comma, or no comma at all, only the sub command request entry
            // is added.
            if (index + 1 < payload.Length)
            {
                // Also parse the rest of the payload according to the sub command.
                string xPayload = payload.Substring(index + 1);
                // Only the literal text "069" selects offset parsing. A sub command written as
                // "69" parses as the same ID but goes through universal parsing.
                if (subCmdStr != "069")
                    UniversalParseConfigPayload(xPayload, ref cfg);
                else
                    XConfig69ParseConfigPayload(xPayload, ref cfg);
            }
            xConfig = (XpertConfig)cfg;
            xConfig.AddXConfigSubCmdReq();
        }

        /// <summary>
        /// Makes a payload string to the given config message.
        /// </summary>
        /// <param name="cfgMsg"></param>
        /// <returns></returns>
        public static string MakePayload(ConfigPayloadBase cfgMsg)
        {
            if (cfgMsg == null)
                throw new ArgumentNullException("cfgMsg");
            if (cfgMsg.Configurations == null)
                throw new ArgumentException("cfgMsg.Configurations == null");
            if (cfgMsg.Configurations.Configs == null)
                throw new ArgumentException("cfgMsg.Configurations.Configs == null");

            // A request payload carries no fields of its own.
            if(cfgMsg is RequestConfigPayload)
                return "";

            StringBuilder sb = new StringBuilder ();
            ConfigID currCID = cfgMsg.FirstCID;
            ConfigID lastCID = cfgMsg.LastCID;
            if (cfgMsg is XpertConfig)
            {
                XpertConfig xConfig = (XpertConfig)cfgMsg;
                List<ConfigID> keys = new List<ConfigID>(xConfig.Configurations.Configs.Keys);
                keys.Sort();
                // First parameter is the sub command.
                sb.Append(((uint)xConfig.SubCommand).ToString("D3"));
                sb.Append(",");
                // The offset field is written only for the provider list range with more than one
                // entry. It then spans from the lowest key to the highest key present and no
                // longer covers the whole range.
                if (cfgMsg.FirstCID == ConfigID.ProviderListPrvdr1 && cfgMsg.Configurations.Configs.Count > 1)
                {
                    currCID = keys[0];
                    // 0x0C006900 is the base CID of that range, so this offset is the distance
                    // from it. For example, key 0x0C006903 gives an offset of 3.
                    Int32 fieldOffset = (Int32)currCID - 0x0C006900;
                    sb.Append(Convert.ToString(fieldOffset) + ",");
                    lastCID = keys[keys.Count - 1];
                }
            }
            bool isLoopDone = false;
            while (isLoopDone == false)
            {
                // CIDs missing from the dictionary leave empty fields, so every later value keeps
                // its position.
                if (cfgMsg.Configurations.Configs.ContainsKey(currCID))
                    sb.Append(cfgMsg.Configurations.Configs[currCID]);
                currCID = currCID + 1;
                if (currCID <= lastCID)
                    sb.Append(",");
                else
                    isLoopDone = true;
            }
            // The password is appended after the last CID field.
            if (!string.IsNullOrEmpty(cfgMsg.DataLockPassword))
            {
                sb.Append(",");
                sb.Append(cfgMsg.DataLockPassword);
            }

            string payload = sb.ToString();
            
            // Trailing commas from unset CIDs at the end are dropped. This also removes a trailing
            // empty value or password.
            payload = payload.TrimEnd(new char[] { ',' });
            
            return payload;
        }


        /// <summary>
        /// Returns a list of all supported ConfigSets by Velmefen devices.
        /// </summary>
        /// <param name="supportedConfigSets"></param>
        public static void GetSupportedConfigSets(out List<ConfigurationSetBase> supportedConfigSets)
        {
            supportedConfigSets = new List<ConfigurationSetBase>()
            {
                new BasicConfigSet(),
                new IPConfigSet(),
                new AreaConfigSet(),
                new SupportedRequestConfigSet()
            };
            // Expert sets are added after the classic sets, so the classic sets win ties in the
            // ranking.
            foreach (XConfigID xID in Enum.GetValues(typeof(XConfigID)))
            {
                if (XpertConfigSet.IsXConfigSupported(xID))
                    supportedConfigSets.Add(new XpertConfigSet(xID));
            }
        }

        public class ConfigSetImportanceComparer : IComparer<ConfigurationSetBase>
        {
            public int Compare(ConfigurationSetBase set1, ConfigurationSetBase set2)
            {
                int diff;

                // The values are read crosswise, so a larger GetValue sorts first and the order is
                // descending.
                int val2 = GetValue(set1);
                int val1 = GetValue(set2);
                diff = val1 - val2;

                return diff;
            }

            /// <summary>
            /// Returns the importance value of the given ConfigSet.
            /// </summary>
            /// <param name="set"></param>
            /// <returns></returns>
            public static int GetValue(ConfigurationSetBase set)
            {
                int ret = set.Configs.Count;
                // A request set counts as 1 however many commands it matched, so a data set with
                // two or more entries always ranks above it.
                if (set is SupportedRequestConfigSet && ret != 0)
                    ret = 1;
                return ret;
            }
        }

        /// <summary>
        /// Returns the best suitable subset of Classic configs for the given configs.
        /// </summary>
        /// <param name="configs"></param>
        /// <returns></returns>
        public static ConfigurationSetBase CreateBestClassicConfigSubset(Dictionary<ConfigID, string> configs)
        {
            if (configs == null)
                throw new ArgumentNullException("configs");

            List<ConfigurationSetBase> supportedConfigSets;
            VelmefenConfig.GetSupportedConfigSets(out supportedConfigSets);

            foreach (ConfigurationSetBase set in supportedConfigSets)
            {
                set.AddSupported(configs);
            }

            // The Sort() method is not sufficiently stable. That is why we use a more complex, but stable comparison using LINQ here.
            var sortedSets = supportedConfigSets.OrderByDescending(set => ConfigSetImportanceComparer.GetValue(set));
            // Sets are ordered by how many of the given configs they took, and OrderByDescending
            // keeps the original list order among ties, so the earlier set in
            // GetSupportedConfigSets wins. For example, Basic wins over IP when both hold three
            // entries.
            ConfigurationSetBase mostImportantSet = sortedSets.ElementAt(0);
            // A request set that matched several request commands is narrowed to its first entry,
            // because one request payload carries exactly one command.
            if (mostImportantSet is SupportedRequestConfigSet)
            {
                // Corresing to the ConfigPayloadBase objects, ConfigurationSetBase objects should only comprise one
                // KeyValuePair, but it may contain multiple entries to know what commands could be in the UDP payload.
                // However, here we need a KeyValuePair that only contains one SupportedRequestConfigSet element to
                // make a payload with VelmefenConfig.MakePayload(ConfigurationSetBase cfgSet).
                var keyval = mostImportantSet.Configs.ElementAt(0);
                mostImportantSet = new RequestConfigSet(keyval.Key);
            }
            // This throws when no set took any of the configs, including when the dictionary is
            // empty.
            if (mostImportantSet.Configs.Count == 0)
                throw new ArgumentException("No Configuration Set to fit on a subset of the given Configs.");
            return mostImportantSet;
        }

        /// <summary>
        /// Gets the command or configuration dictionary key value pairs of the given VelmefenMessage.
        /// </summary>
        /// <param name="velmefenMsg"></param>
        /// <returns></returns>
        public static Dictionary<ConfigID, string> GetConfigPairs(VelmefenMessage velmefenMsg)
        {
            if (velmefenMsg == null)
                throw new ArgumentNullException("velmefenMsg");
            
            Dictionary<ConfigID, string> ret = new Dictionary<ConfigID, string>();
            if (velmefenMsg.Payload is ConfigPayloadBase)
            {
                ConfigPayloadBase cfgMsg = (ConfigPayloadBase)velmefenMsg.Payload;
                // The payload's entries are copied into a new dictionary, so later changes to the
                // message do not affect it.
                ret = ret.Concat(cfgMsg.Configurations.Configs).ToDictionary(u => u.Key, u => u.Value);
            }
            else if (velmefenMsg.Payload is StatusMessage)
            {
                // A status message has no config values, so it maps to the status request command
                // alone.
                ret.Add(ConfigID.cmdStatusReq, "");
            }
            return ret;
        }
    }
}
