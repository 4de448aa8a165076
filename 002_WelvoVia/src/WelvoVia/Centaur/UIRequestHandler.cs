namespace WelvoVia.Centaur
{
    using WelvoVia.Centaur.ModuleRequests;

    /// <summary>
    /// Class for handling requests from/for the Clients.
    /// </summary>
    internal class UIRequestHandler : IUIRequestHandler
    {
        /// <summary>
        /// Reference to another request handler instance.
        /// </summary>
        private IUIRequestHandler requestHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="UIRequestHandler"/> class.
        /// </summary>
        /// <param name="rqHandler">Other instance of the a <see cref="IUIRequestHandler"/>.</param>
        public UIRequestHandler(IUIRequestHandler rqHandler)
        {
            // All calls are passed on to this handler unchanged, so its behaviour defines the
            // behaviour of this class.
            this.requestHandler = rqHandler;
        }

        /// <summary>
        /// Handles the client request.
        /// </summary>
        /// <param name="request">Reference to a ClientRequestBase object.</param>
        public void HandleClientRequest(ref ClientRequestBase request)
        {
            // The request is passed by reference, so the inner handler may replace the caller's
            // request object.
            this.requestHandler.HandleClientRequest(ref request);
        }

        /// <summary>
        /// Determines whether this instance can handle the specified request.
        /// </summary>
        /// <param name="request">Any request that inherits from ClientRequestBase.</param>
        /// <returns>
        ///   <c>true</c> if this instance can handle the specified request; otherwise, <c>false</c>.
        /// </returns>
        public bool CanHandle(ClientRequestBase request)
        {
            // The answer comes from the inner handler without any check of its own.
            return this.requestHandler.CanHandle(request);
        }
    }
}
