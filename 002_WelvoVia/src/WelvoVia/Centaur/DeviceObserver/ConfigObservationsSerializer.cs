/*
 * Stores configurations keyed by uint as XML in the file named by FileName, and reads them back.
 * LoadData replaces ConfigObservations with the file's contents, or with an empty dictionary if
 * reading fails. SaveData overwrites the file with the current dictionary. FileName must be set
 * before either call.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Xml.Serialization;
using System.IO.Ports;
using WelvoVia.Centaur.DeviceManagement;

namespace WelvoVia.Centaur.DeviceObserver
{
    internal class ConfigObservationsSerializer
    {
        public string FileName { get; set; }

        public SerializableDictionary<uint, DeviceConfig> ConfigObservations { get; set; }

        public ConfigObservationsSerializer()
        {
            ConfigObservations = new SerializableDictionary<uint, DeviceConfig>();
        }

        public void LoadData()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionary<uint, DeviceConfig>));
            // Starts empty, so a failed read leaves ConfigObservations empty rather than keeping
            // its previous contents.
            SerializableDictionary<uint, DeviceConfig> observations = new SerializableDictionary<uint, DeviceConfig>();

            FileStream sr = null;
            try
            {
                sr = new FileStream(FileName, FileMode.Open);
                observations = (SerializableDictionary<uint, DeviceConfig>)serializer.Deserialize(sr);
            }
            catch (InvalidOperationException schemaException)
            {
                // XmlSerializer reports malformed or mismatched XML as InvalidOperationException,
                // and such errors are only logged.
                string message = string.Format("XML Error while loading devices from file {0}: {1}", FileName, schemaException.Message);
                Trace.TraceWarning(message);
            }
            catch (Exception e)
            {
                // Other failures, such as a missing or locked file, are also only logged.
                string message = string.Format("Error while loading devices from file {0}: {1}", FileName, e.Message);
                Trace.TraceWarning(message);
            }
            finally
            {
                if (sr != null) sr.Close();
            }

            ConfigObservations = observations;
        }

        public void SaveData()
        {
            FileStream sw = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionary<uint, DeviceConfig>));
                // FileMode.Create truncates an existing file, so a failure during Serialize can
                // leave it partly written.
                sw = new FileStream(FileName, FileMode.Create);
                serializer.Serialize(sw, ConfigObservations);
                sw.Close();
            }
            catch (Exception e)
            {
                string message = string.Format("Error while saving devices to file {0}: {1}", FileName, e.Message);
                // Unlike LoadData, save failures reach the caller, with the file name added.
                throw new DeviceManagerException(message, e);
            }
            finally
            {
                if (sw != null) sw.Close();
            }
        }
    }
}
