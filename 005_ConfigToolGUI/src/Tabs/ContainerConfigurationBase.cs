/*
 * Abstract profile record with a name, a file name, flags, and a list of ConfigID-to-value
 * dictionaries. It also holds two runtime-only flags that XML serialization skips, and ToString
 * builds its display label.
 */
namespace ConfigToolGUI.Tabs
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    using TrackingDevices.Velmefen.Configuration;

    /// <summary>
    /// Every concrete subclass needs an entry here; a new subclass without one fails to serialize
    /// through the base type.
    /// </summary>
    [XmlInclude(typeof(NetworkContainerConfiguration))]
    [XmlInclude(typeof(AreaContainerConfiguration))]
    [XmlInclude(typeof(ServerContainerConfiguration))]
    [XmlInclude(typeof(BasicContainerConfiguration))]
    [XmlInclude(typeof(CanContainerConfiguration))]
    [XmlInclude(typeof(Rs232ContainerConfiguration))]
    [XmlInclude(typeof(XconfigContainerConfiguration))]
    public abstract class ContainerConfigurationBase
    {
        public string ProfileName { get; set; }

        public string ProfileFileName { get; set; }

        public bool IsIndexed { get; set; }

        public bool IsPredefined { get; set; }

        public override string ToString()
        {
            if (!IsPredefined)
            {
                return ProfileName;
            }

            // Predefined profiles get a marker suffix, e.g. "Net" becomes "Net[PREDEFINED]".
            return ProfileName + "[PREDEFINED]";
        }

        /// <summary>
        /// IsActive and IsUsed are not serialized, so a deserialized profile starts with both
        /// false.
        /// </summary>
        [XmlIgnore]
        public bool IsActive { get; set; }

        [XmlIgnore]
        public bool IsUsed { get; set; }

        public List<SerializableDictionary<ConfigID, string>> SupportedConfigurationFields = new List<SerializableDictionary<ConfigID, string>>();
    }
}
