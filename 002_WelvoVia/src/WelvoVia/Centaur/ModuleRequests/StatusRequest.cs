namespace WelvoVia.Centaur.ModuleRequests
{
    using System.Collections.Generic;

    /// <summary>
    /// ClientRequest for requesting the server status.
    /// </summary>
    public class StatusRequest : ClientRequestBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StatusRequest"/> class.
        /// </summary>
        public StatusRequest()
            : base()
        {
            // The request starts with no status groups selected, so a caller must set
            // RequestedStatusGroups to get any status data.
            this.type = ClientRequestType.StatusRequest;
            this.responseType = EventType.StatusReportResponse;
            this.RequestedStatusGroups = StatusGroups.None;
        }

        /// <summary>
        /// Gets or sets the requested status groups.
        /// </summary>
        /// <value>
        /// The requested status groups.
        /// </value>
        public StatusGroups RequestedStatusGroups { get; set; }

        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        /// <value>
        /// The status report dictionary.
        /// </value>
        public Dictionary<string, object> Response { get; set; }

        /// <summary>
        /// Gets the response.
        /// </summary>
        /// <returns>
        /// The response for the request.
        /// </returns>
        public override object GetResponse()
        {
            // Null is returned until the processor fills the response dictionary.
            return this.Response;
        }

        /// <summary>
        /// Validates this request.
        /// </summary>
        public override void Validate()
        {
        }
    }
}
