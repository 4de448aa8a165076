using System.Linq;
using System.Globalization;

namespace TrackingDevices.Velmefen.Configuration.XConfigs
{
    /// <summary>
    /// Provides subcommands like xpert configurations.
    /// </summary>
    public class XpertConfig : ConfigPayloadBase
    {
        private XConfigID subCommand;

        /// <summary>
        /// Initializes a new instance of XpertConfig.
        /// </summary>
        public XpertConfig(XConfigID xid)
        {
            subCommand = xid;
            // The set is created here, so CreateConfigSubset has nothing left to do.
            this.Configurations = new XpertConfigSet(subCommand);
        }

        public XpertConfig(XpertConfigSet cfgSet)
            : this(cfgSet.SubCommand)
        {
            Configurations.AddSupported(cfgSet);
        }

        /// <summary>
        /// Gets the sub command.
        /// </summary>
        public XConfigID SubCommand { get { return subCommand; } }

        /// <summary>
        /// Gets or sets the xpert configuration data.
        /// </summary>
        public XpertConfigSet Configurations
        {
            get
            {
                if (configurations == null)
                    return null;
                return (XpertConfigSet)configurations;
            }
            set { configurations = value; }
        }

        public override ConfigID FirstCID 
        { 
            get
            {
                ConfigID start = configurations.SupportedKeys.Min();
                // Prevent the first CID range from overlapping with the one of the next config.
                if ((start & (ConfigID)0xFF) == 0)
                    start = start + 1;
                return start;
            }
        }

        public override ConfigID LastCID
        {
            get
            {
                ConfigID end = configurations.SupportedKeys.Max();
                return end;
            }
        }

        public void AddXConfigSubCmdReq()
        {
            string subCmdString = ((uint)this.subCommand).ToString();
            uint subCmdCID;
            // The decimal text of the sub command is read as hex. For example, 69 gives 0x69, and
            // the request CID becomes 0x0C000000 + (0x69 << 8) = 0x0C006900.
            uint.TryParse(subCmdString, NumberStyles.HexNumber, null, out subCmdCID);
            uint subCmdMask = 0x0C000000u;
            uint subCmd = subCmdMask + (subCmdCID << 8);
            ConfigID subCmdReqCID = (ConfigID)subCmd;
            // The request entry is added only when the set supports that CID.
            if (configurations.IsSupported(subCmdReqCID))
                configurations.Add(subCmdReqCID, string.Empty);
        }

        public override string ToString()
        {
            return string.Format("XCONFIG {0} ({1})", (uint)subCommand, subCommand.ToString());
        }

        protected override void CreateConfigSubset()
        {
            // The payload was already passed to the object. Also, there does not exist
            // a sub command that has no config.
        }
    }
}
