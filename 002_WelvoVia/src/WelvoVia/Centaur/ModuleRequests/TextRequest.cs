namespace WelvoVia.Centaur.ModuleRequests
{
    /// <summary>
    /// ClientRequest for wrapping a simple text message.
    /// </summary>
    public class TextRequest : ClientRequestBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TextRequest"/> class.
        /// </summary>
        /// <param name="respType">Type of the response.</param>
        /// <param name="text">The text.</param>
        public TextRequest(EventType respType, string text) : base()
        {
            // The caller chooses the event type the client gets back, so the same request class
            // serves several kinds of text answers.
            this.responseType = respType;
            this.type = ClientRequestType.TextRequest;
            this.TextForClient = text;
        }

        /// <summary>
        /// Gets or sets the text for client.
        /// </summary>
        /// <value>
        /// The text for client.
        /// </value>
        public string TextForClient { get; set; }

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
            // The text given at construction is returned unchanged as the response.
            return this.TextForClient;
        }
    }
}
