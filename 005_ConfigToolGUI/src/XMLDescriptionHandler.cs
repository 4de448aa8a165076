/*
 * Loads and saves XML-serialized data files kept in a ConfigTool folder under the roaming
 * application-data directory. ReadAllCommandDescription fills the two command description lists
 * through GetDataFromXml. The getters return those lists, so they are null until it has run. A
 * missing file or folder is reported in a message box and yields the type's default value instead
 * of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace ConfigToolGUI
{
	internal class XMLDescriptionHandler
    {
        private const string Rs232ProtocolDescriptionFileName = "RS232CommandDescription.xml";

        private List<CommandDescription> _xConfigDescription;
        private List<CommandDescription> _rs232ConfigDescription;

        public List<CommandDescription> GetWholeXpertDescription()
        {
            return _xConfigDescription;
        }

        public void ReadAllCommandDescription()
        {
            _xConfigDescription = GetDataFromXml<List<CommandDescription>>(XMLXConfigDescriptionFileName);
            _rs232ConfigDescription = GetDataFromXml<List<CommandDescription>>(Rs232ProtocolDescriptionFileName);
        }

        public static T GetDataFromXml<T>(string fileName)
        {
            // Stays default(T), null for the list types, when a missing file or folder is caught
            // below; other exceptions, such as malformed XML from the serializer, reach the
            // caller.
            T data = default(T);
            XmlSerializer deserializer = new XmlSerializer(typeof(T));
            try
            {
                string file = GetPathToDataFile(fileName);
                TextReader reader;

                reader = new StreamReader(file);

                data = (T)deserializer.Deserialize(reader);
                reader.Close();
            }
            catch (FileNotFoundException)
            {
                ShowError("HandledProtocol file " + fileName + " doesn't exist");
            }
            catch (DirectoryNotFoundException exception)
            {
                ShowError("Directory not found." + exception.Message);
            }

            return data;
        }

        private static String GetPathToDataFile(string fileName)
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            
            // Joining with backslashes gives <AppData>\ConfigTool\IPProfiles.xml for
            // IpProfilesFileName.
            return appData + "\\ConfigTool\\" + fileName;
        }

        public static void SetDataToXml<T>(T data, string fileName)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                var file = GetPathToDataFile(fileName);
                // StreamWriter creates the file or overwrites an existing one; only
                // UnauthorizedAccessException is handled, so a missing ConfigTool folder raises to
                // the caller.
                TextWriter writer = new StreamWriter(file);
                serializer.Serialize(writer, data);
                writer.Close();
            }
            catch (UnauthorizedAccessException)
            {
                ShowError("Aplication can not write profile file. Check if there is\n enough space on disk.");
            }
        }

        /// <summary>
        /// Kept apart so the file methods run without WPF (the tests run them on Linux).
        /// </summary>
        private static void ShowError(string message)
        {
            // The modal box blocks until it is dismissed, so a failed load or save pauses the
            // calling method before it returns the default value or carries on.
            MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        internal List<CommandDescription> GetWholeRs232Description()
        {
            return _rs232ConfigDescription;
        }

        /// <summary>
        /// These are public statics that are not readonly: assigning one changes which file every
        /// later call reads or writes.
        /// </summary>
        public static string XMLXConfigDescriptionFileName = "XConfigDescription.xml";
        public static string IpProfilesFileName = "IPProfiles.xml";
        public static string CommonDeviceProfilesFileName = "CommonDeviceProfiles.xml";
        public static string ApnProfilesFileName = "APNProfiles.xml";
        public static string AreaProfilesFileName = "AreaProfiles.xml";
        public static string XpertProfilesFileName = "XpertProfiles.xml";
        public static string Rs232XpertProfilesName = "RS232XpertProfiles.xml";
        public static string CanProfilesFileName = "CANProfiles.xml";
        public static string AedProfilesFileName = "AEDProfiles.xml";
    }
}
