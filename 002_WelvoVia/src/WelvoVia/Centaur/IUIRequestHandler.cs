namespace WelvoVia.Centaur
{
    using WelvoVia.Centaur.ModuleRequests;

    /// <summary>
    /// A module that answers client requests.
    /// </summary>
    public interface IUIRequestHandler
    {
        /// <summary>
        /// Handles the client request; the answer is written into the request.
        /// </summary>
        /// <param name="request">Reference to a ClientRequestBase object.</param>
        void HandleClientRequest(ref ClientRequestBase request);

        /// <summary>
        /// Determines whether this instance can handle the specified request.
        /// </summary>
        /// <param name="request">Any request that inherits from ClientRequestBase.</param>
        /// <returns><c>true</c> if the request can be handled; otherwise, <c>false</c>.</returns>
        bool CanHandle(ClientRequestBase request);
    }
}
