using System;
using System.Collections.Generic;
using System.Linq;

using TrackingDevices.Velmefen;
using TrackingDevices.Velmefen.Configuration;
using TrackingDevices.Velmefen.Messaging;
using PribeRix.TrackingDevices.Velmefen.Configuration;

using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.Modules;
using WelvoVia.Centaur.CommunicationGateway;
using WelvoVia.Centaur.DeviceManagement;
using WelvoVia.Centaur.CommunicationManagement;
using PribeRix.WelvoVia.Centaur.CommunicationGateway;

using WelvoVia.Centaur.ModuleRequests;

namespace WelvoVia.Centaur.DeviceConfig
{
    /// <summary>
    /// Holds one ConfigJob per device ID, sends pending items over any reachable bearer, registers
    /// for notification when a bearer comes up, and marks items Acknowledged when the device
    /// answers.
    /// </summary>
    public class DeviceConfigurator : ModuleBase, IUIRequestHandler
    {
        #region fields
        private Dictionary<uint, ConfigJob> configJobs = new Dictionary<uint, ConfigJob>();
        private ICommunicationGateway comGateway;
        protected IDeviceCommunicationHelper deviceHelper;
        #endregion fields

        #region ctorDestrutcor
        public DeviceConfigurator(ICommunicationGateway communicationGateway, 
            IDeviceCommunicationHelper devHelper)
        {
            this.comGateway = communicationGateway;
            this.deviceHelper = devHelper;

            // Both subscriptions are made in the constructor and never removed, so the instance
            // stays reachable from the gateway for its whole lifetime.
            this.comGateway.DeviceMsgReceived += ComGateway_DeviceMsgReceived;
            this.comGateway.ConnectionNotifier.TransparentConnectionMatch += ConnectionNotifier_TransparentConnectionMatch;
        }
        #endregion ctorDestrutcor

        #region events
        public event EventHandler<ConfigStatesChangedEventArgs> ConfigRequestStatesChanged;
        #endregion events

        #region properties
        #endregion properties

        #region public methods
        /// <summary>
        /// Adds the request to the device's job, sends at once over each bearer that is reachable,
        /// and asks to be notified for items that stay pending.
        /// </summary>
        public void RegisterConfig(ConfigRequest config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            if(config.AllowedBearers == null)
            {
                throw new ArgumentException("config.AllowedBearers == null");
            }
            //Check if device ID is valid
            this.deviceHelper.GetDevice(config.DeviceID);

            if (!this.configJobs.TryGetValue(config.DeviceID, out ConfigJob job))
            {
                this.configJobs.Add(config.DeviceID, new ConfigJob(config.DeviceID));
                job = this.configJobs[config.DeviceID];
            }

            // An empty bearer list defaults to TCP. This changes the caller's list and happens
            // before job.Add, so the job sees TCP.
            if (config.AllowedBearers.Count == 0)
            {
                config.AllowedBearers.Add(TransportMedium.TCP);
            }
            job.Add(config);

            //If the device is reachable via the desired bearer, try to send the configuration as it is
            var filter = new ConfigFilter();
            filter.DeviceID = config.DeviceID;
            filter.Mediums = null;
            filter.State = ConfigStatus.Pending;
            // Limits this send to items of this request; pending items from earlier requests for
            // the same device are not resent here.
            filter.ConfigIDs = config.ConfigList.Keys.ToList();
            filter.ConfigSTD32IDs = config.ConfigList32.Keys.ToList();

            //if SMS is desired but device is online don't try to send config via SMS.
            bool waitForSMSDelivery = false;

            foreach (var medium in job.AllowedBearers)
            {
                // The bearer list is fetched again for each medium, so availability can change
                // between iterations.
                if (!this.comGateway.GetAvailableBearers(config.DeviceID).Contains(medium))
                {
                    //device is not reachable via the desired medium
                    if (medium == TransportMedium.SMS)
                    {
                        // SMS is reported as unavailable when it cannot be used right now, not
                        // only when the device is offline.
                        waitForSMSDelivery = true; //The phone nunmber of the device may not be stored
                    }
                }
                else
                {
                    List<ConfigID> updatedCIDs = this.SendConfigs(filter, medium);
                    this.OnConfigStatesChanged(config.DeviceID, updatedCIDs);
                }
            }
            // Removed from the job only after the loop, so the collection is not changed while it
            // is being iterated.
            if (!waitForSMSDelivery)
            {
                job.AllowedBearers.Remove(TransportMedium.SMS);
            }

            //If there are config items which could not be setted, add them to the list of resident requests.
            //Request them again if the device is reachable the next time.
            var cFilter = new ConfigFilter(config.DeviceID, config.AllowedBearers.ToArray(), ConfigStatus.Pending);
            // Uses the request's bearers, not the job's, so SMS may still be part of the
            // notification after being removed from the job.
            if (job.DoConfigItemsExist(cFilter))
            {
                //There are config items pending
                this.comGateway.ConnectionNotifier.NotifyOnTransparent(config.DeviceID, config.AllowedBearers.ToArray());
            }
            //Remove all items which have been sent before and do not need to be sent again.
            this.CleanupConfigRequests(config.DeviceID, 
                new ConfigStatus[] { ConfigStatus.Pending, ConfigStatus.Sent, ConfigStatus.Invalid});
        }

        /// <summary>
        /// Throws DeviceNotFoundException when the device has no job. Afterwards canceled and
        /// acknowledged items are removed, leaving only Pending and Sent.
        /// </summary>
        public void CancelRequest(uint deviceID, List<ConfigID> configIDs)
        {
            if (configJobs.ContainsKey(deviceID))
            {
                this.configJobs[deviceID].SetConfigStates(configIDs, ConfigStatus.Canceled);
            }
            else
            {
                throw new DeviceNotFoundException("No configuration for device ID " + deviceID + " available.", 
                    deviceID);
            }
            this.CleanupConfigRequests(deviceID);
        }
        #endregion public methods

        #region IUIRequestHandler implementation
        public bool CanHandle(ClientRequestBase request)
        {
            bool response;
            // Exact type comparison, so subclasses of DeviceConfigRequest are not accepted.
            if (request.GetType() != typeof(DeviceConfigRequest))
            {
                response = false;
            }
            else 
            {
                DeviceConfigRequest r = (DeviceConfigRequest)request;
                // GetLastKnownConfig is left to another handler.
                if (r.ConfigAction == ConfigRequestType.GetLastKnownConfig)
                {
                    response = false;
                }
                else
                {
                    response = true;
                }
            }
            return response;
        }
        /// <summary>
        /// ArgumentNullException, DeviceNotFoundException and DeviceConfiguratorException raised
        /// while processing are rethrown as InvalidRequestException; other exceptions pass through
        /// unchanged.
        /// </summary>
        public void HandleClientRequest(ref ClientRequestBase request)
        {
            if (request == null)
                { throw new ArgumentNullException("request"); }
            if (request.GetType() != typeof(DeviceConfigRequest))
                { throw new ArgumentException("Requests of type " + request.GetType().ToString() + " is not supported."); }

            DeviceConfigRequest rq = (DeviceConfigRequest)request;

            try
            {
                this.ProcessRequest(ref rq);
            }
            catch (ArgumentNullException e)
            {
                throw new InvalidRequestException(RequestErrorType.InvalidParameters, 
                    "The given configuration request is incomplete.", e);
            }
            catch (DeviceNotFoundException e)
            {
                throw new InvalidRequestException(RequestErrorType.DeviceNotFound, e.Message, e);
            }
            catch (DeviceConfiguratorException e)
            {
                throw new InvalidRequestException(RequestErrorType.InvalidParameters, "The given configuration could not be processed.", e);
            }
        }
        #endregion IUIRequestHandler implementation

        #region protected methods
        protected override void StartModule()
        {
            //NOP
        }
        protected override void StopModule()
        {
            //NOP
        }

        /// <summary>
        /// Raises the event with a copy of only the changed items, whatever their state; does
        /// nothing when there are no changes or no job.
        /// </summary>
        protected void OnConfigStatesChanged(uint deviceID, List<ConfigID> updatedCIDs)
        {
            if (updatedCIDs == null || updatedCIDs.Count == 0)
            {
                return;
            }
            if (configJobs.ContainsKey(deviceID))
            {
                ConfigFilter filter = new ConfigFilter();
                filter.Mediums = null;
                filter.ConfigIDs = updatedCIDs;
                filter.DeviceID = deviceID;
                filter.State = null;

                ConfigStatesChangedEventArgs args = new ConfigStatesChangedEventArgs();
                args.UpdatedJob = this.configJobs[deviceID].CreateSubsetCopy(filter);

                // The delegate is copied first so an unsubscribe between the null check and the
                // call cannot cause a NullReferenceException.
                var handler = ConfigRequestStatesChanged;
                if(handler != null)
                {
                    handler(this, args);
                }
            }
        }

        /// <summary>
        /// Inherit from this class and override this method to provide a password if 
        /// it is required by the given payload.<para/>
        /// Default implemetation returns <c>false</c>.
        /// </summary>
        /// <param name="deviceID">The ID of the device to which the payload will be sent.</param>
        /// <param name="medium">The Medium used to send the payload.</param>
        /// <param name="msgPayload">Payload to be sent.</param>
        /// <returns>true if password is required.</returns>
        protected virtual bool IsPasswordRequired(uint deviceID, TransportMedium medium, MessagePayload msgPayload)
        {
            return false;
        }
        /// <summary>
        /// Inherit from this class and override this method to provide a password if 
        /// it is required by the given payload.<para/>
        /// Please provide "" if no password set.<para/>
        /// Default implemetation returns an empty string.
        /// </summary>
        /// <param name="deviceID">The ID of the device to which the payload will be sent.</param>
        /// <param name="medium">The Medium used to send the payload.</param>
        /// <param name="msgPayload">Payload to be sent.</param>
        /// <returns>Password in plain text.</returns>
        protected virtual string GetPassword(uint deviceID, TransportMedium medium, MessagePayload msgPayload)
        {
            return String.Empty;
        }
        #endregion protected methods

        #region private methods

        /// <summary>
        /// Removes all config items which do not have the state ConfigStatus.Pending or ConfigStatus.Sent.
        /// </summary>
        /// <param name="deviceID">The ID of the device for which the config requests shall be removed.</param>
        private void CleanupConfigRequests(uint deviceID)
        {
            this.CleanupConfigRequests(deviceID, new ConfigStatus[] { ConfigStatus.Pending, ConfigStatus.Sent });
        }

        /// <summary>
        /// Removes all config items which do not have a state given in <c>statesToReserve</c>.
        /// </summary>
        /// <param name="deviceID">The ID of the device for which the config requests shall be removed.</param>
        private void CleanupConfigRequests(uint deviceID, ConfigStatus[] statesToReserve)
        {
            if (!this.configJobs.ContainsKey(deviceID))
            {
                return;
            }

            // The query is deferred; ToList below materialises it before removal, otherwise the
            // dictionary would change while being enumerated.
            var cIDsToDelete = this.configJobs[deviceID].ConfigList
                .Where(kvp => !statesToReserve.Contains(kvp.Value.State))
                .Select(kvp => kvp.Key);

            foreach (ConfigID id in cIDsToDelete.ToList())
            {
                this.configJobs[deviceID].ConfigList.Remove(id);
            }
        }

        private void ConnectionNotifier_TransparentConnectionMatch(object sender, TransparentConnectionEventArgs e)
        {
            ConnectionAvailableCallback(e.DeviceID, e.Medium);
        }
        private void ComGateway_DeviceMsgReceived(object sender, DeviceMsgReceivedEventArgs e)
        {
            //Consider only messages which are for a device in the configuration cache.
            if (!this.configJobs.ContainsKey(e.Payload.ClientID))
            {
                return;
            }
            // A null ParsedMessage already fails the type check above, so the null check below
            // never decides anything.
            if (!(e.Payload.ParsedMessage is VelmefenMessage || e.Payload.ParsedMessage is Std3XMessage))
            {
                return;
            }
            if (e.Payload.ParsedMessage == null)
            {
                return;
            }
            // Only Telic acknowledgements are handled; Std3X messages pass the filter and are then
            // ignored.
            if (e.Payload.ParsedMessage is VelmefenMessage)
            {
                VelmefenMessage tm = (VelmefenMessage)e.Payload.ParsedMessage;
                if (!tm.Header.MsgCodeMotivation.IsSet(TelicMsgMotivation.AckResponse))
                {
                    return;
                }

                Dictionary<ConfigID, string> ackCFGs = VelmefenConfig.GetConfigPairs(tm);

                if (ackCFGs.Count == 0)
                {
                    return;
                }
                //Phone is online, no need to wait for SMS delivery...
                this.configJobs[e.Payload.ClientID].AllowedBearers.Remove(TransportMedium.SMS);
                var updatedCIDs = this.configJobs[e.Payload.ClientID].UpdateExistingConfigPairs(ackCFGs, ConfigStatus.Acknowledged);
                this.OnConfigStatesChanged(e.Payload.ClientID, updatedCIDs);

                //remove all acknowledged config requests
                this.CleanupConfigRequests(e.Payload.ClientID);
            }
        }

        private Dictionary<Std3xCommandsId, string> GetConfigPairsSTD32(ConfigFilter filter)
        {
            Dictionary<Std3xCommandsId, string> cItems = new Dictionary<Std3xCommandsId, string>();
            if (this.configJobs.ContainsKey(filter.DeviceID))
            {
                Dictionary<Std3xCommandsId, ConfigurationItem> configs = 
                    this.configJobs[filter.DeviceID].GetConfigItemsSTD32(filter);

                foreach (var c in configs)
                {
                    // Only the values are passed on; an item's state and bearers are not included
                    // in the result.
                    cItems.Add(c.Key, c.Value.ConfigValue);
                }
            }
            return cItems;
        }

        private Dictionary<ConfigID, string> GetConfigPairs(ConfigFilter filter)
        {
            Dictionary<ConfigID, string> cItems = new Dictionary<ConfigID, string>();
            if (this.configJobs.ContainsKey(filter.DeviceID))
            {
                Dictionary<ConfigID, ConfigurationItem> configs = this.configJobs[filter.DeviceID].GetConfigItems(filter);

                foreach(var c in configs)
                {
                    cItems.Add(c.Key, c.Value.ConfigValue);
                }
            }
            return cItems;        
        }

        /// <summary>
        /// Sends the items that match the filter in batches over one medium. Returns only the
        /// changed classic ConfigIDs; STD32 state changes are stored in the job but not returned.
        /// </summary>
        private List<ConfigID> SendConfigs(ConfigFilter filter, TransportMedium medium)
        {
            if (!this.configJobs.ContainsKey(filter.DeviceID))
            {
                return new List<ConfigID>();
            }
            ConfigJob currentJob = this.configJobs[filter.DeviceID];

            Dictionary<ConfigID, string> cItems = this.GetConfigPairs(filter);
            Dictionary<Std3xCommandsId, string> cItemsSTD32 = this.GetConfigPairsSTD32(filter);

            List<ConfigID> updatedCIDs = new List<ConfigID>();
            List<Std3xCommandsId> updatedCIDsSTD32 = new List<Std3xCommandsId>();

            //First sent all config items which have a STD32 configuration command ID
            while (cItemsSTD32.Count > 0)
            {
                ConfigStatus currStatus = ConfigStatus.Pending;
                ConfigurationSetBaseSTD32 set;

                //Each ConfigFilter corresponds to a ConfigRequest.
                //try to get the largest set of config items which can be sent in on Telic Message
                try
                {
                    // If the remaining items cannot form a subset, all of them are marked Invalid
                    // and the loop ends.
                    set = STD32Config.CreateConfigSubset(cItemsSTD32);
                }
                catch (ArgumentException)
                {
                    currStatus = ConfigStatus.Invalid;
                    updatedCIDsSTD32.AddRange(currentJob.SetConfigStates(cItemsSTD32.Keys.ToList(), currStatus));
                    break;
                }

                // A send failure leaves the batch Pending so it can be retried on the next
                // connection; a rejected request marks it Invalid.
                try
                {
                    //Try to send the payload
                    this.SendConfigs(filter.DeviceID, medium, set);
                    currStatus = ConfigStatus.Sent;
                }
                catch (SendingProcessFailedException)
                {
                }
                catch (InvalidSendRequestException)
                {
                    currStatus = ConfigStatus.Invalid;
                }

                //Update the local config store and list of sent configs
                updatedCIDsSTD32.AddRange(currentJob.SetConfigStates(set.ConfigsSTD32.Keys.ToList(), currStatus));

                //remove the configs from the dictionary which already tried to be sent
                foreach (Std3xCommandsId cmdID in set.ConfigsSTD32.Keys)
                {
                    // Every key in the batch is removed whatever the outcome, so each pass shrinks
                    // the dictionary and the loop ends. This relies on the subset being non-empty.
                    cItemsSTD32.Remove(cmdID);
                }
            }

            //Then sent all config items with a classic telic configid
            while (cItems.Count > 0)
            {
                ConfigStatus currStatus = ConfigStatus.Pending;
                ConfigurationSetBase set;
                //Each ConfigFilter corresponds to a request.
                //try to get the largest set of config items which can be sent in on Telic Message
                try
                {
                    set = VelmefenConfig.CreateBestClassicConfigSubset(cItems);
                }
                catch (ArgumentException)
                {
                    currStatus = ConfigStatus.Invalid;
                    updatedCIDs.AddRange(currentJob.SetConfigStates(cItems.Keys.ToList(), currStatus));
                    break;
                }

                try
                {
                    //Try to send the payload
                    this.SendConfigs(filter.DeviceID, medium, set);
                    currStatus = ConfigStatus.Sent;
                }
                catch (SendingProcessFailedException)
                {
                }
                catch(InvalidSendRequestException)
                {
                    currStatus = ConfigStatus.Invalid;
                }

                //Update the local config store and list of sent configs
                updatedCIDs.AddRange(currentJob.SetConfigStates(set.Configs.Keys.ToList(), currStatus));

                //remove the configs from the dictionary which already tried to be sent
                foreach (ConfigID cid in set.Configs.Keys)
                {
                    cItems.Remove(cid);
                }
            }  
            
            return updatedCIDs;
        }

        /// <summary>
        /// Takes object so that both the classic and the STD32 set types can be passed. The
        /// password hook applies only to classic payloads.
        /// </summary>
        private void SendConfigs(uint deviceID, TransportMedium medium, object bestCfgSet)
        {
            if (bestCfgSet is ConfigurationSetBase)
            {
                var set = (ConfigurationSetBase)bestCfgSet;
                MessagePayload payload = VelmefenConfig.MakePayload(set);

                if (this.IsPasswordRequired(deviceID, medium, payload))
                {
                    // A password is set only when the payload is a ConfigPayloadBase; other
                    // payload types are sent without one.
                    if(payload is ConfigPayloadBase)
                    {
                        ConfigPayloadBase p = (ConfigPayloadBase)payload;
                        string password = GetPassword(deviceID, medium, payload);
                        p.DataLockPassword = password;
                    }
                }
                //Send the message
                this.comGateway.SendMessage(deviceID, medium, payload);
            }
            else if (bestCfgSet is ConfigurationSetBaseSTD32)
            {
                var set = (ConfigurationSetBaseSTD32)bestCfgSet;
                Std3XMessagePayload payload = STD32Config.MakePayload(set);
                this.comGateway.SendMessage(deviceID, medium, payload);
            }
            else
            {
                throw new ArgumentException("Incorrect configuration");
            }
        }

        /// <summary>
        /// Called when a bearer becomes available. Sends every pending item allowed on that medium
        /// and registers again if any are still pending.
        /// </summary>
        private void ConnectionAvailableCallback(uint deviceID, TransportMedium medium)
        {
            if (!this.configJobs.ContainsKey(deviceID))
            {
                //No config items for this device ID available any more    
                return;
            }

            //Get all config items which are pending and s1hould be sent via this medium.
            ConfigFilter filter = new ConfigFilter();
            filter.DeviceID = deviceID;
            filter.Mediums = new List<TransportMedium> { medium };
            filter.ConfigIDs = null;
            filter.State = ConfigStatus.Pending;

            //Send the config items for this transparent connection
            List<ConfigID> updatedCIDs = this.SendConfigs(filter, medium);
            this.OnConfigStatesChanged(deviceID, updatedCIDs);

            //If all ConfigItems were given the state sent there is no need to wait for other mediums
            //to be available.
            if (this.configJobs[deviceID].DoConfigItemsExist(filter))
            {
                //There are config items pending
                this.comGateway.ConnectionNotifier.NotifyOnTransparent(deviceID, medium);
            }

            //Remove all acknowledged config requests
            this.CleanupConfigRequests(deviceID);
        }
        /// <summary>
        /// Set and cancel change the job before the response is built; the response is always a
        /// copy taken from the device's job.
        /// </summary>
        private void ProcessRequest(ref DeviceConfigRequest rq)
        {
            if(rq == null)
            {
                throw new ArgumentNullException("rq");
            }
            /* Prepare request filter */

            ConfigFilter filter = new ConfigFilter();
            switch (rq.ConfigAction)
            {
                case ConfigRequestType.GetConfigRequest:
                    // A null Configuration throws NullReferenceException here, not
                    // ArgumentNullException. Validate rejects that case first.
                    if (rq.Configuration.ConfigList.Count == 0)
                    {
                        // Null ConfigIDs and null Mediums mean no restriction, so an empty request
                        // returns the whole job.
                        filter.ConfigIDs = null;
                    }
                    else
                    {
                        filter.ConfigIDs = rq.Configuration.ConfigList.Keys.ToList();
                    }
                    if (rq.Configuration.AllowedBearers.Count == 0)
                    {
                        filter.Mediums = null;
                    }
                    else
                    {
                        filter.Mediums = rq.Configuration.AllowedBearers;
                    }
                    break;
                case ConfigRequestType.SetConfigRequest:
                    this.RegisterConfig(rq.Configuration);
                    filter.ConfigIDs = rq.Configuration.ConfigList.Keys.ToList();
                    filter.Mediums = null;
                    break;
                case ConfigRequestType.CancelConfigRequest:
                    filter.ConfigIDs = rq.Configuration.ConfigList.Keys.ToList();
                    // The cancel uses Configuration.DeviceID, while the response below uses
                    // DeviceIDs[0]; these can name different devices.
                    this.CancelRequest(rq.Configuration.DeviceID, filter.ConfigIDs);
                    filter.Mediums = null;
                    break;
                default:
                    throw new DeviceConfiguratorException("The action " + rq.ConfigAction.ToString() + " is not supported by the device configurator.");
            }
            // Only the first ID is used; Validate ensures there is exactly one.
            filter.DeviceID = rq.DeviceIDs[0];
            filter.State = null;

            //Check if device ID is valid
            this.deviceHelper.GetDevice(filter.DeviceID);

            //Create subset of requests from the current configuration cache
            if (this.configJobs.ContainsKey(filter.DeviceID))
            {
                rq.Response = this.configJobs[filter.DeviceID].CreateSubsetCopy(filter);
            }
            else
            {
                // A device without a job gets an empty job back instead of an error.
                rq.Response = new ConfigJob(filter.DeviceID);
            }
        }

        #endregion private methods

    }
}
