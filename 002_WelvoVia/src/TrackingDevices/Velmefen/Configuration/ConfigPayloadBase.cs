namespace TrackingDevices.Velmefen.Configuration
{
    /// <summary>
    /// A configuration message payload: a configuration set whose values are sent positionally
    /// from FirstCID to LastCID (see VelmefenConfig.MakePayload).
    /// </summary>
    public abstract class ConfigPayloadBase : MessagePayload
    {
        protected ConfigurationSetBase configurations;

        protected ConfigPayloadBase()
        {
            CreateConfigSubset();
        }

        public ConfigurationSetBase Configurations
        {
            get { return configurations; }
            set { configurations = value; }
        }

        /// <summary>
        /// Appended after the last field when the device's data lock asks for it.
        /// </summary>
        public string DataLockPassword { get; set; }

        public abstract ConfigID FirstCID { get; }

        public abstract ConfigID LastCID { get; }

        /// <summary>
        /// Creates the (empty) configuration set of this payload type.
        /// </summary>
        protected abstract void CreateConfigSubset();
    }
}
