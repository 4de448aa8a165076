namespace WelvoVia.Centaur.ModuleRequests
{
    /// <summary>
    /// ClientRequest for Closing the connection. The client expects a response.
    /// </summary>
    public class ExitRequest : ClientRequestBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExitRequest"/> class.
        /// </summary>
        /// <param name="exitMsg">The debug message given by the client.</param>
        public ExitRequest(string exitMsg) : base()
        {
            // The exit message given by the client is later returned as the response, so an exit
            // answer echoes the client's text.
            this.responseType = EventType.ExitResponse;
            this.type = ClientRequestType.CloseRequest;
            this.ExitMessage = exitMsg;
        }

        /// <summary>
        /// Gets or sets the exit message.
        /// </summary>
        /// <value>
        /// The exit message.
        /// </value>
        public string ExitMessage { get; set; }

        /// <summary>
        /// Validates this request.
        /// </summary>
        public override void Validate()
        {
        }

        /// <summary>
        /// Gets the response.
        /// </summary>
        /// <returns>
        /// The response for the request.
        /// </returns>
        public override object GetResponse()
        {
            // Null is returned if the client gave no exit message.
            return this.ExitMessage;
        }
    }
}
