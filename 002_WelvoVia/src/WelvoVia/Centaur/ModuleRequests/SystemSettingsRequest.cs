namespace WelvoVia.Centaur.ModuleRequests
{
    using System.Collections.Generic;

    /// <summary>
    /// ClientRequest for getting or setting system properties.
    /// </summary>
    public class SystemSettingsRequest : ClientRequestBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemSettingsRequest"/> class.
        /// </summary>
        public SystemSettingsRequest() : base()
        {
            // The default action is Get, so a request without an explicit action only reads
            // settings.
            this.type = ClientRequestType.SystemSettingsRequest;
            this.responseType = EventType.SystemSettingsResponse;
            this.Action = SystemSettingsAction.Get;
        }

        /// <summary>
        /// Gets or sets the action for the request.
        /// </summary>
        /// <value>
        /// The action for the request.
        /// </value>
        public SystemSettingsAction Action { get; set; }

        /// <summary>
        /// Gets or sets the requested settings.
        /// </summary>
        /// <value>
        /// The requested settings.
        /// </value>
        public Dictionary<string, string> ReqSettings { get; set; }

        /// <summary>
        /// Gets or sets the response settings.
        /// </summary>
        /// <value>
        /// The response settings.
        /// </value>
        public Dictionary<string, string> ResponseSettings { get; set; }

        /// <summary>
        /// Checks the request.
        /// </summary>
        /// <param name="errorText">The error text.</param>
        /// <returns>True if request is valid. otherwise false.</returns>
        private bool CheckRequest(out string errorText)
        {
            // Only Set actions are checked; a Get request is always valid, even with no requested
            // settings.
            bool retVal = true;
            string returnText = string.Empty;
            errorText = returnText;

            if (this.Action == SystemSettingsAction.Set)
            {
                // A Set request must carry at least one setting; null and an empty dictionary are
                // both rejected.
                if (this.ReqSettings == null || this.ReqSettings.Count == 0)
                {
                    returnText = "No settings to set were given.";
                    retVal = false;
                }
            }

            errorText = returnText;
            return retVal;
        }

        /// <summary>
        /// Validates this request.
        /// </summary>
        /// <exception cref="WelvoVia.Centaur.ModuleRequests.InvalidRequestException">
        /// Gets thrown if the request is invalid, for example when trying to set settings without settings to set.
        /// </exception>
        public override void Validate()
        {
            string errorText;

            if (!this.CheckRequest(out errorText))
            {
                // The response type is switched to the error type before throwing, so the client
                // is answered with an error event.
                this.SetErrorResponseType();
                throw new InvalidRequestException(RequestErrorType.InvalidParameters, errorText);
            }
        }

        /// <summary>
        /// Gets the response.
        /// </summary>
        /// <returns>
        /// The response for the request.
        /// </returns>
        public override object GetResponse()
        {
            // Null is returned until the processor fills the response settings.
            return this.ResponseSettings;
        }
    }
}
