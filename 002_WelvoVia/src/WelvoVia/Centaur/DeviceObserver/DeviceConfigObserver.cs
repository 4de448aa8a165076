/*
 * Keeps a per-device cache of the last configuration values seen in device messages and serves it
 * back to clients. Gateway messages with a Velmefen config payload are reduced to config pairs,
 * and command CIDs are dropped. The remaining pairs are merged into that device's entry in
 * configObs, and the CIDs reported as updated are raised through ConfigUpdated. GetLastKnownConfig
 * requests are answered from the same cache as a ConfigJob. When the settings enable it, the cache
 * is read from an XML file on start and written back on stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.CommunicationGateway;
using WelvoVia.Centaur.CommunicationManagement;
using WelvoVia.Centaur.DeviceConfig;
using WelvoVia.Centaur.DeviceManagement;
using WelvoVia.Centaur.Modules;
using WelvoVia.Centaur.ModuleRequests;
using Toolbox.Files;
using TrackingDevices.Velmefen;
using TrackingDevices.Velmefen.Configuration;

namespace WelvoVia.Centaur.DeviceObserver
{
    public class DeviceConfigObserver : ModuleBase, IUIRequestHandler
    {
        /// <summary>
        /// This is the backing delegate, so OnConfigUpdated can take a local copy of it before
        /// invoking.
        /// </summary>
        private EventHandler<ConfigUpdatedEventArgs> configUpdated;

        public event System.EventHandler<ConfigUpdatedEventArgs> ConfigUpdated
        {
            add { configUpdated += value; }
            remove { configUpdated -= value; }
        }

        private ConfigObserverSettingsBase settings;
        private ICommunicationGateway comGateway;
        private IDeviceCommunicationHelper deviceHelper;

        /// <summary>
        /// Keyed by the message's ClientID. Each DeviceConfig holds ConfigValues keyed by ConfigID.
        /// The dictionary type is serializable so that SaveData and LoadData can write and read it
        /// as XML.
        /// </summary>
        private SerializableDictionary<UInt32, DeviceConfig> configObs = new SerializableDictionary<UInt32, DeviceConfig>();

        #region constructor
        /// <summary>
        /// The handler is subscribed here and checks no module state, so messages can fill the
        /// cache before StartModule runs.
        /// </summary>
        public DeviceConfigObserver(ConfigObserverSettingsBase confobsSettings, ICommunicationGateway communicationGateway, IDeviceCommunicationHelper devHelper)
        {
            this.comGateway = communicationGateway; //The communication gateway being used to connect to the modem.
            this.deviceHelper = devHelper;

            this.settings = confobsSettings;

            this.comGateway.DeviceMsgReceived += new EventHandler<DeviceMsgReceivedEventArgs>(comGateway_DeviceMsgReceived);
        }
        #endregion

        /// <summary>
        /// LoadData replaces configObs whole, so anything cached before start is replaced by the
        /// file contents.
        /// </summary>
        protected override void StartModule()
        {
            if (settings.SaveAndRestoreConfigs == true)
            {
                LoadData(settings.FileName);
            }
        }

        /// <summary>
        /// SaveData rethrows failures as WelvoViaException, which then leaves StopModule.
        /// </summary>
        protected override void StopModule()
        {
            if (settings.SaveAndRestoreConfigs == true)
            {
                SaveData(settings.FileName);
            }
        }

        #region eventHandler

        private void RemoveCommandCIDs(ref Dictionary<ConfigID, string> configs)
        {
            // Only the keys are compared, so a command CID is dropped whatever value it carries.
            var diff = configs.Where(u => !VelmefenConfig.CommandCIDs.Contains(u.Key));

            // A new dictionary is assigned to the ref parameter, which is why it is passed by
            // reference. The caller's original dictionary object is not modified.
            configs = diff.ToDictionary(u => u.Key, u => u.Value);
        }

        /// <summary>
        /// Runs for every message from the gateway. Only messages whose parsed message is a
        /// VelmefenMessage with a ConfigPayloadBase payload reach the cache.
        /// </summary>
        void comGateway_DeviceMsgReceived(object sender, DeviceMsgReceivedEventArgs e)
        {
            //Check if received message contains a config payload -> contains telic message
            if (!(e.Payload.ParsedMessage is VelmefenMessage))
            {
                return;
            }

            //Check if parsed message is well defined
            if (e.Payload.ParsedMessage == null)
            {
                return;
            }

            //Generate a telic message as reference to the parsed message
            VelmefenMessage tm = (VelmefenMessage)e.Payload.ParsedMessage;

            //If payload type is not matching analysis should be skipped
            if (!(tm.Payload is ConfigPayloadBase))
            {
                return;
            }

            Dictionary<ConfigID, string> configs = VelmefenConfig.GetConfigPairs(tm);

            //remove command cids from configuration
            RemoveCommandCIDs(ref configs);

            //Valid requests can be for no cids too (when payload is a request for example), this must be handled in a defined way !
            if (configs.Count == 0)
            {
                // No cache entry is created for a device when nothing is left after filtering.
                return;
            }

            // The gateway's ClientID serves as the device ID throughout the cache.
            UInt32 devid = e.Payload.ClientID;

            if (!this.configObs.ContainsKey(devid))
            {
                // The first config message from a device creates an empty DeviceConfig for
                // UpdateOrCreateConfigPairs to fill.
                configObs.Add(e.Payload.ClientID, new DeviceConfig()); // Log devices with their configurations
            }

            List<ConfigID> updatedCIDs = configObs[devid].UpdateOrCreateConfigPairs(configs);

            // OnConfigUpdated ignores a null or empty list, so no event fires when nothing is
            // reported as updated.
            OnConfigUpdated(devid, updatedCIDs);
        }
        #endregion

        /// <summary>
        /// Builds a snapshot holding only the updated CIDs. If the cache holds CIDs 1, 2 and 3 and
        /// updatedCIDs is {2}, the event carries only CID 2, in a new dictionary with the device ID
        /// set.
        /// </summary>
        protected void OnConfigUpdated(uint deviceID, List<ConfigID> updatedCIDs)
        {
            if (updatedCIDs == null || updatedCIDs.Count == 0)
            {
                return;
            }

            // No event is raised for a device that has no cache entry.
            if (this.configObs.ContainsKey(deviceID))
            {
                ConfigUpdatedEventArgs updateEventArgs = new ConfigUpdatedEventArgs();
                var compare = this.configObs[deviceID].ConfigValues;
                var intersect = compare.Where(configValue => updatedCIDs.Contains(configValue.Key));
                updateEventArgs.UpdatedConfigObservation = new DeviceConfig();
                updateEventArgs.UpdatedConfigObservation.DeviceID = deviceID;
                updateEventArgs.UpdatedConfigObservation.ConfigValues = new SerializableDictionary<ConfigID, ConfigValue>(intersect.ToDictionary(u => u.Key, u => u.Value));

                // Copying the delegate first means a handler removed between the null check and
                // the call cannot turn the invocation into a null reference.
                EventHandler<ConfigUpdatedEventArgs> configUpd = this.configUpdated;
                if (configUpd != null)
                {
                    configUpd(this, updateEventArgs);
                }
            }
        }

        #region IUIRequestHandler Member
        /// <summary>
        /// Checks run in order: a null request throws ArgumentNullException. A request whose exact
        /// runtime type is not DeviceConfigRequest throws ArgumentException, and a derived type
        /// counts as not DeviceConfigRequest. Any other action than GetLastKnownConfig throws
        /// InvalidRequestException.
        /// </summary>
        public void HandleClientRequest(ref ClientRequestBase request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            if (request.GetType() != typeof(DeviceConfigRequest))
            {
                throw new ArgumentException("Requests of type " + request.GetType().ToString() + " is not supported.");
            }
            if (!this.CanHandle(request))
            {
                throw new InvalidRequestException(RequestErrorType.OperationNotSupported, "The request " + request.ToString() + " is not supported by the device configuration observer.");
            }

            DeviceConfigRequest configRequest = (DeviceConfigRequest)request;
            System.Diagnostics.Trace.Assert(configRequest.ConfigAction == ConfigRequestType.GetLastKnownConfig, "Action GetLastKnownConfig is not supported by module DeviceConfigObserver!");

            // Maps the three expected exception types to InvalidRequestException categories. Any
            // other exception passes through unchanged.
            try
            {
                ProcessRequest(ref configRequest);
            }
            catch (ArgumentNullException ex)
            {
                throw new InvalidRequestException(RequestErrorType.InvalidParameters, "The given configuration request is incomplete.", ex);
            }
            catch (DeviceNotFoundException ex)
            {
                throw new InvalidRequestException(RequestErrorType.DeviceNotFound, ex.Message, ex);
            }
            catch (DeviceConfiguratorException ex)
            {
                throw new InvalidRequestException(RequestErrorType.InvalidParameters, "The given configuration could not be processed.", ex);
            }
        }

        /// <summary>
        /// A null or empty ConfigList in the request means all cached CIDs. Only the first
        /// requested device ID is used.
        /// </summary>
        private void ProcessRequest(ref DeviceConfigRequest rq)
        {
            if (rq == null) throw new ArgumentNullException("rq");

            ConfigFilter filter = new ConfigFilter();

            switch ((rq.ConfigAction))
            {
                case ConfigRequestType.GetLastKnownConfig:
                    if (rq.Configuration.ConfigList == null || rq.Configuration.ConfigList.Count == 0)
                    {
                        filter.ConfigIDs = null;
                    }
                    else
                    {
                        filter.ConfigIDs = rq.Configuration.ConfigList.Keys.ToList();
                    }
                    break;
                default:
                    throw new DeviceConfiguratorException("The action " + rq.ConfigAction.ToString() + " is not supported by the device configuration observer.");
            }

            // evaluate filter
            filter.DeviceID = rq.DeviceIDs[0];
            filter.State = null;

            //Check for existing device
            this.deviceHelper.GetDevice(filter.DeviceID);

            // A device with cached values gets a job filled from the cache. A device without any
            // gets an empty ConfigJob.
            if (this.configObs.ContainsKey(filter.DeviceID))
            {
                if (filter.ConfigIDs == null)
                {
                    // A null filter is resolved here to every CID cached for the device.
                    filter.ConfigIDs = this.configObs[filter.DeviceID].ConfigValues.Keys.ToList();
                }

                ConfigJob job = new ConfigJob(filter.DeviceID);
                job.AllowedBearers = new List<TransportMedium>();

                job.DeviceID = filter.DeviceID;
                // This empty dictionary is replaced by the filtered result a few lines later.
                job.ConfigList = new Dictionary<ConfigID, ConfigurationItem>();
                var compare = this.configObs[filter.DeviceID].ConfigValues;
                // Requested CIDs that are not cached are simply absent. For example, a request for
                // {1, 4} against a cache of {1, 2} yields only CID 1.
                var intersect = compare.Where(configValue => filter.ConfigIDs.Contains(configValue.Key));
                // Every item is reported as Acknowledged and carries the value and timestamp from
                // the cache.
                job.ConfigList = intersect.ToDictionary(u => u.Key, u => new ConfigurationItem(u.Key, u.Value.Value, ConfigStatus.Acknowledged, u.Value.TimeStamp));

                rq.Response = job;
            }
            else
            {
                rq.Response = new ConfigJob(filter.DeviceID);
            }
        }

        /// <summary>
        /// Uses the same exact-type test as HandleClientRequest. A null request throws at GetType,
        /// so callers must check for null first, as HandleClientRequest does.
        /// </summary>
        public bool CanHandle(ClientRequestBase request)
        {
            if (request.GetType() != typeof(DeviceConfigRequest)) return false;

            DeviceConfigRequest confRequest = (DeviceConfigRequest)request;
            if (confRequest.ConfigAction == ConfigRequestType.GetLastKnownConfig)
            {
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Any failure, such as a missing file or malformed XML, is only logged. XmlSerializer
        /// reports malformed XML as InvalidOperationException, which is why that case is caught
        /// separately.
        /// </summary>
        public void LoadData(string fileName)
        {
            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(SerializableDictionary<UInt32, DeviceConfig>));
            SerializableDictionary<UInt32, DeviceConfig> cfgData = new SerializableDictionary<UInt32, DeviceConfig>();

            FileStream fs = null;
            try
            {
                fs = new System.IO.FileStream(fileName, FileMode.Open);
                cfgData = (SerializableDictionary<UInt32, DeviceConfig>)xs.Deserialize(fs);
                System.Diagnostics.Trace.WriteLine("Loaded configs of " + cfgData.Count + " device(s) from file '" + fileName + "'.");
            }
            catch (InvalidOperationException ex)
            {
                string message = string.Format("XML Error while loading device configs from file {0}: {1}", fileName, ex.Message);
                System.Diagnostics.Trace.TraceWarning(message);
            }
            catch (Exception ex)
            {
                string message = string.Format("Error while loading device configs from file {0}: {1}", fileName, ex.Message);
                System.Diagnostics.Trace.TraceWarning(message);
            }
            finally
            {
                if (fs != null) fs.Close();
            }

            // This assignment runs even after a failure, so an unreadable file leaves the cache
            // empty instead of keeping earlier entries.
            configObs = cfgData;
        }

        /// <summary>
        /// FileMode.Create overwrites the old file, and failures are rethrown as
        /// WelvoViaException after logging, so a failed stop is reported to the caller.
        /// </summary>
        public void SaveData(string fileName)
        {
            FileStream fs = null;
            try
            {
                System.Diagnostics.Trace.WriteLine("Save device configs of " + configObs.Count + " device(s) to file '" + fileName + "'.");
                PathNaming.CreateIfNonExisting(fileName);
                System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(SerializableDictionary<UInt32, DeviceConfig>));
                fs = new System.IO.FileStream(fileName, FileMode.Create);
                xs.Serialize(fs, this.configObs);
                // Closing here flushes the data inside the try block. The second Close in finally
                // has no further effect on a stream that is already closed.
                fs.Close();
            }
            catch (Exception ex)
            {
                string message = string.Format("Error while saving device configs to file {0}: {1}", fileName, ex.Message);
                System.Diagnostics.Trace.TraceError(message);
                // Only the message text is carried over. The original exception is not attached to
                // the new one.
                throw new WelvoViaException(message);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }
    }
}
