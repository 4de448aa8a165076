/*
 * Holds the server's settings groups plus the serial port list, and loads them from an XML file. A
 * serializer with type overrides reads each base-typed group as its concrete class. GetValues
 * flattens the plain settings into dotted paths mapped to invariant text. SetValue walks the same
 * kind of path by reflection, converts the text and writes the value. ClientTCPServerSettings adds
 * a client timeout whose default is set on top of its base defaults.
 */
namespace WelvoVia.Centaur
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Xml.Serialization;
    using WelvoVia.Centaur.ClientAuthentication;
    using WelvoVia.Centaur.ComHandler;
    using WelvoVia.Centaur.DeviceManagement;
    using WelvoVia.Centaur.DeviceObserver;
    using WelvoVia.Centaur.PositionDatabase;
    using WelvoVia.TCPServer;

    /// <summary>
    /// The server's settings, read from and written to one XML file.
    /// </summary>
    public class ServerConfiguration : ServerConfigurationBase
    {
        /// <summary>
        /// Serial ports the scanner probes for trackers; empty: all ports the system lists.
        /// </summary>
        public List<string> SerialPorts { get; set; }

        /// <summary>
        /// Every group gets a new instance, so nothing is carried over from earlier settings.
        /// </summary>
        public override void ResetSettings()
        {
            this.DBSettings = new HistoryDBSettingsBase();
            this.TCPClientSettings = new ClientTCPServerSettings();
            this.ComHSettings = new BasicComHSettingsBase();
            this.DeviceManSettings = new DeviceManagerSettings();
            this.DevconfObserverSettings = new ConfigObserverSettingsBase();
            this.AuthenticationSettings = new UserAuthenticationSettings();
            this.SerialPorts = new List<string>();
        }

        public static ServerConfiguration Load(string fileName)
        {
            // The stream is closed once deserialization ends, even if it throws. A missing file
            // throws from File.OpenRead.
            using (FileStream stream = File.OpenRead(fileName))
            {
                return (ServerConfiguration)CreateSerializer().Deserialize(stream);
            }
        }

        /// <summary>
        /// Gets every plain setting by its path in the settings file, e.g. "ComHSettings.ListenerPort".
        /// </summary>
        public Dictionary<string, string> GetValues()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            // Plain top-level properties are keyed by their name alone. SettingsBase groups are
            // expanded one level as "Group.Setting". A null group, and other types such as the
            // SerialPorts list, are left out.
            foreach (PropertyInfo group in typeof(ServerConfiguration).GetProperties())
            {
                object groupValue = group.GetValue(this);
                if (IsPlain(group.PropertyType))
                {
                    // The invariant culture keeps numbers culture-neutral, e.g. 1.5 is written
                    // "1.5" on any machine, which is the form SetValue parses back.
                    values.Add(group.Name, Convert.ToString(groupValue, CultureInfo.InvariantCulture));
                }
                else if (groupValue is SettingsBase)
                {
                    foreach (PropertyInfo setting in groupValue.GetType().GetProperties())
                    {
                        if (IsPlain(setting.PropertyType))
                        {
                            values.Add(group.Name + "." + setting.Name, Convert.ToString(setting.GetValue(groupValue), CultureInfo.InvariantCulture));
                        }
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Sets a plain setting by its path, as GetValues names it.
        /// </summary>
        public void SetValue(string path, string value)
        {
            object target = this;
            // "ComHSettings.ListenerPort" gives two names. The loop moves from this object to its
            // ComHSettings group, and the last name is then the setting itself. A one-name path
            // addresses a top-level property.
            string[] names = path.Split('.');
            for (int i = 0; i < names.Length - 1; i++)
            {
                // If an intermediate group is null, GetProperty throws for the next name.
                target = GetProperty(target, names[i]).GetValue(target);
            }

            PropertyInfo setting = GetProperty(target, names[names.Length - 1]);
            if (!IsPlain(setting.PropertyType))
            {
                throw new ArgumentException("Setting '" + path + "' cannot be set.");
            }

            // The text "8080" becomes an int 8080. Text that does not fit the type throws
            // FormatException or OverflowException.
            setting.SetValue(target, Convert.ChangeType(value, setting.PropertyType, CultureInfo.InvariantCulture));
        }

        private static PropertyInfo GetProperty(object target, string name)
        {
            // A null target is reported the same way as an unknown name.
            PropertyInfo property = target == null ? null : target.GetType().GetProperty(name);
            if (property == null)
            {
                throw new ArgumentException("Unknown setting '" + name + "'.");
            }

            return property;
        }

        private static bool IsPlain(Type type)
        {
            // This covers bool, char and the built-in numeric types but not decimal, enums or
            // DateTime, so those are neither listed nor settable.
            return type.IsPrimitive || type == typeof(string);
        }

        private static XmlSerializer CreateSerializer()
        {
            // The component settings are declared as base types; the file names no types, so each
            // element is read as the concrete class.
            XmlAttributeOverrides overrides = new XmlAttributeOverrides();
            // The keys must match the property names declared on ServerConfigurationBase, because
            // the overrides are registered on that type.
            Dictionary<string, Type> concrete = new Dictionary<string, Type>
            {
                { "TCPClientSettings", typeof(ClientTCPServerSettings) },
                { "DeviceManSettings", typeof(DeviceManagerSettings) },
                { "AuthenticationSettings", typeof(UserAuthenticationSettings) },
            };
            foreach (KeyValuePair<string, Type> member in concrete)
            {
                XmlAttributes attributes = new XmlAttributes();
                // Passing the element name together with the type keeps the element's name
                // unchanged while fixing the class it is read as.
                attributes.XmlElements.Add(new XmlElementAttribute(member.Key, member.Value));
                overrides.Add(typeof(ServerConfigurationBase), member.Key, attributes);
            }

            return new XmlSerializer(typeof(ServerConfiguration), overrides);
        }
    }

    /// <summary>
    /// Settings of the TCP server for UI clients.
    /// </summary>
    public class ClientTCPServerSettings : ClientTCPServerSettingsBase
    {
        /// <summary>
        /// A client that sends nothing for this long is dropped.
        /// </summary>
        public int ClientTimeoutSeconds { get; set; }

        public override void ResetSettings()
        {
            base.ResetSettings();
            // The base reset runs first, so this 600-second (ten-minute) value is not overwritten
            // by it.
            this.ClientTimeoutSeconds = 600;
        }
    }
}
