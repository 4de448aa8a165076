namespace WelvoVia.Centaur.ModuleRequests
{
    using WelvoVia.Centaur.PositionDatabase;

    /// <summary>
    /// Base class for all requests that get database entries.
    /// </summary>
    public abstract class DatabaseRequest : ClientRequestBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseRequest"/> class.
        /// </summary>
        public DatabaseRequest() : base()
        {
            // These abstract getters are called from the base constructor before the subclass
            // constructor body runs, so their overrides must return constants and must not read
            // subclass fields.
            this.type = this.RequestType;
            this.responseType = this.InitialResponseType;
            // Subclasses may still check for null and create their own filter, but after this line
            // the filter is never null unless a caller sets it to null.
            this.FilterOption = new DBFilter();
        }

        /// <summary>
        /// Gets the type of the request.
        /// </summary>
        protected abstract ClientRequestType RequestType { get; }

        /// <summary>
        /// Gets the type of the initial response.
        /// </summary>
        protected abstract EventType InitialResponseType { get; }

        /// <summary>
        /// Gets or sets the requested device ID.
        /// </summary>
        /// <value>
        /// The device ID of the device that is requested.
        /// </value>
        public uint RequestedDevice { get; set; }

        /// <summary>
        /// Gets or sets the filter option.
        /// </summary>
        /// <value>
        /// The filter option for the request.
        /// </value>
        public DBFilter FilterOption { get; set; }

        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        /// <value>
        /// The response.
        /// </value>
        protected object Response { get; set; }

        /// <summary>
        /// Sets the response.
        /// </summary>
        /// <param name="o">Response database object.</param>
        public abstract void SetResponse(object o);
    }
}
