/*
 * Describes the AREA configuration payload and the CIDs its set may carry. Each payload starts
 * with an empty AreaConfigSet made by the base constructor, and a set passed in is filtered
 * against the supported list, so unsupported CIDs are dropped.
 */
using System.Collections.Generic;

namespace TrackingDevices.Velmefen.Configuration
{
    /// <summary>
    /// Velmefen's AREA (geofencing) message class: one rectangular area per message.
    /// </summary>
    public class AreaConfig : ConfigPayloadBase
    {
        public AreaConfig()
        {
        }

        public AreaConfig(AreaConfigSet set)
        {
            // The base constructor has already run CreateConfigSubset, so Configurations is an
            // empty AreaConfigSet here; only pairs whose CIDs are in supportedKeys are copied.
            Configurations.AddSupported(set);
        }

        public new AreaConfigSet Configurations
        {
            // The cast holds while configurations stays an AreaConfigSet; a set of another type
            // assigned through the base property makes this getter throw.
            get { return (AreaConfigSet)configurations; }
            set { configurations = value; }
        }

        public override ConfigID FirstCID
        {
            get { return ConfigID.AreaIdentifier; }
        }

        public override ConfigID LastCID
        {
            get { return ConfigID.AreaAHalfSideLength; }
        }

        public override string ToString()
        {
            return "AREA";
        }

        protected override void CreateConfigSubset()
        {
            Configurations = new AreaConfigSet();
        }
    }

    /// <summary>
    /// AREA set of config CIDs.
    /// </summary>
    public class AreaConfigSet : ConfigurationSetBase
    {
        /// <summary>
        /// Shared by every AreaConfigSet; SupportedKeys returns this same list.
        /// </summary>
        private static List<ConfigID> supportedKeys = new List<ConfigID>()
        {
            ConfigID.cmdAREAReq,
            ConfigID.AreaIdentifier,
            ConfigID.AreaFlags,
            ConfigID.AreaCenterLongitude,
            ConfigID.AreaCenterLatitude,
            ConfigID.AreaBHalfSideLenght,
            ConfigID.AreaAHalfSideLength
        };

        public override List<ConfigID> SupportedKeys
        {
            get { return supportedKeys; }
        }
    }
}
