using System.Collections.Generic;

using WelvoVia.Centaur.ModuleRequests;
using WelvoVia.Centaur.Common;
using TrackingDevices.Velmefen.Configuration;
using TrackingDevices.Velmefen.Messaging;

namespace WelvoVia.Centaur.DeviceConfig
{
    /// <summary>
    /// UI request asking the configurator to get, set or cancel configuration items of a single
    /// device; the configurator fills Response.
    /// </summary>
    public class DeviceConfigRequest : ClientRequestBase
    {
        #region fields
        private ConfigRequestType configAction;
        #endregion fields

        #region ctor
        public DeviceConfigRequest()
        {
            type = ClientRequestType.ConfigurationRequest;
            responseType = EventType.DeviceConfResponse;

            // Goes through the property setter, so ResponseEvent is chosen from the default
            // action.
            this.ConfigAction = ConfigRequestType.GetConfigRequest;
            DeviceIDs = new List<uint>();
        }
        #endregion ctor
        #region properties
        /// <summary>
        /// Specifies the action to be done.
        /// </summary>
        public ConfigRequestType ConfigAction
        {
            get
            {
                return configAction;
            }
            set
            {
                // GetLastKnownConfig is answered with its own event type; every other action uses
                // DeviceConfResponse.
                if (value != ConfigRequestType.GetLastKnownConfig)
                {
                    ResponseEvent = EventType.DeviceConfResponse;
                }
                else
                {
                    ResponseEvent = EventType.DeviceLastKnownConfResponse;
                }
                configAction = value;
            }
        }
        public ConfigRequest Configuration { get; set; }

        /// <summary>
        /// Only the first ID in the list will be considered by the CCC.
        /// </summary>
        public List<uint> DeviceIDs { get; set; }

        /// <summary>
        /// Must be set by the module processing the configuration request and sent 
        /// as the response to the UI when the device configuration process finished.
        /// </summary>
        public ConfigJob Response { get; set; }
        #endregion properties  
        #region methods
        /// <summary>
        /// Checks run in sequence without stopping, so when several fail errorText keeps only the
        /// last message, and the device ID check is reported ahead of any configuration problem.
        /// </summary>
        private bool CheckRequest(out string errorText)
        {
            bool response = true;
            errorText = string.Empty;

            if (this.ConfigAction == ConfigRequestType.SetConfigRequest)
            {
                // A null Configuration is skipped here and reported by the check below instead.
                if (Configuration != null && (Configuration.ConfigList == null || Configuration.ConfigList.Count == 0))
                {
                    errorText = "No configuration IDs to set were given.";
                    response = false;
                }
            }
            else if (this.ConfigAction == ConfigRequestType.CancelConfigRequest)
            {
                if (Configuration != null && (Configuration.ConfigList == null || Configuration.ConfigList.Count == 0))
                {
                    errorText = "No configuration IDs to cancel were given.";
                    response = false;
                }
            }
            // Applies to every action, including GetConfigRequest, since the configurator reads
            // Configuration for all of them.
            if (Configuration == null)
            {
                errorText = "Configuration is not complete.";
                response = false;
            }
            if (DeviceIDs != null)
            {
                // An empty list fails this check as well, even though the list is not null.
                if (DeviceIDs.Count != 1)
                {
                    errorText = "Exactly one device ID needs to be entered.";
                    response = false;
                }
            }
            else
            {
                errorText = "No device IDs were given.";
                response = false;
            }
            return response;
        }
        public override void Validate()
        {
            string error;
            if (!CheckRequest(out error))
            {
                // The error response type is set before throwing so the UI gets an error reply
                // rather than the normal response event.
                this.SetErrorResponseType();
                throw new InvalidRequestException(RequestErrorType.InvalidParameters, error);
            }
        }

        /// <summary>
        /// Returns the result of the configuration request performed by this instance.
        /// If this object does not represent a valid Request the object returned will be null.
        /// </summary>
        public override object GetResponse()
        {
            // Null until the configurator has processed the request.
            return Response;
        }
        #endregion methods
    }
}
