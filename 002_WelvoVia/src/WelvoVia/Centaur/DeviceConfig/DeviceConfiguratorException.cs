using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using TrackingDevices.Velmefen.Configuration;
using WelvoVia.Centaur.Common;

namespace WelvoVia.Centaur.DeviceConfig
{
    /// <summary>
    /// Defines an exception class of the DeviceConfiguratorException.
    /// This exception will be thrown in case of an error or specific behaviour in the Device Configurator.
    /// </summary>
    public class DeviceConfiguratorException : WelvoViaException
    {
        #region data members

        /// <summary>
        /// Constructors that take no reason leave this at the enum's default value.
        /// </summary>
        private ConfigPairValidity errorReason;
        private Dictionary<ConfigID, string> invalidConfigPairs;
        private uint deviceID;

        #endregion data members

        public uint DeviceID
        {
            get { return deviceID; }
        }

        public ConfigPairValidity ErrorReason
        {
            get { return errorReason; }            
        }

        public Dictionary<ConfigID, string> InvalidConfigPairs
        {
            get { return invalidConfigPairs; }            
        }

        #region methods
        /// <summary>
        /// This constructor is used where exception will be handled without specific error.
        /// </summary>
        public DeviceConfiguratorException() 
        {}

        public DeviceConfiguratorException(string message)
            : base(message)
        {}

        public DeviceConfiguratorException(string message, Exception innerException)
            : base(message, innerException)
        {}

        public DeviceConfiguratorException(string message, uint devID)
            : base(message)
        {
            deviceID = devID;
        }

        public DeviceConfiguratorException(string message, uint devID, Exception innerException)
            : base(message, innerException)
        {
            deviceID = devID;
            // Any failure wrapped together with a device ID is reported as an unsupported
            // configuration ID.
            errorReason = ConfigPairValidity.ConfigIDNotSupported;
        }

        public DeviceConfiguratorException(string message, uint devID, ConfigPairValidity error, Dictionary<ConfigID, string> invalidPairs)
            : base(message)
        {
            deviceID = devID;
            errorReason = error;
            invalidConfigPairs = invalidPairs;
        }

        /// <summary>
        /// Only base state is restored here; device ID, reason and invalid pairs keep their
        /// defaults.
        /// </summary>
        protected DeviceConfiguratorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override System.Collections.IDictionary Data
        {
            get
            {
                // Returns the same dictionary instance passed to the four-argument constructor, so
                // changes made through Data reach the caller's dictionary. When any other
                // constructor was used, the base exception data dictionary is returned.
                return this.InvalidConfigPairs ?? base.Data;
            }
        }
        #endregion methods
    }
}
