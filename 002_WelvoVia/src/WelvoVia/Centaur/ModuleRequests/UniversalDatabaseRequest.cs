namespace WelvoVia.Centaur.ModuleRequests
{
    using System;

    /// <summary>
    /// ClientRequest for asking for database information.
    /// </summary>
    public class UniversalDatabaseRequest : DatabaseRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UniversalDatabaseRequest"/> class.
        /// </summary>
        public UniversalDatabaseRequest() : base()
        {
            // The base constructor already creates a filter, so this only matters if that
            // behaviour changes.
            if (this.FilterOption == null)
            {
                this.FilterOption = new PositionDatabase.DBFilter();
            }
        }

        /// <summary>
        /// Validates this request.
        /// </summary>
        /// <exception cref="WelvoVia.Centaur.ModuleRequests.InvalidRequestException">
        /// Gets thrown if request type is invalid. Eg. no filters given or no DeviceIDs given.
        /// </exception>
        public override void Validate()
        {
            // The checks run in order and stop at the first failure: a filter must exist, it must
            // name a table, and a device ID other than 0 must be given.
            if (this.FilterOption == null)
            {
                this.SetErrorResponseType();
                throw new InvalidRequestException(RequestErrorType.InvalidParameters, "No filters given. Filters are mandatory!");
            }
            else if (string.IsNullOrEmpty(this.FilterOption.TableName))
            {
                this.SetErrorResponseType();
                throw new InvalidRequestException(RequestErrorType.InvalidParameters, "No information given which database to access.");
            }
            else if (this.RequestedDevice == 0)
            {
                this.SetErrorResponseType();
                throw new InvalidRequestException(RequestErrorType.InvalidParameters, "No DeviceIDs are given that should be processed.");
            }

            // The initial response type is NoResponse, so SetResponseType must be called with
            // another type before validation, or the request is rejected.
            if (this.responseType == this.InitialResponseType)
            {
                this.SetErrorResponseType();
                throw new InvalidRequestException(RequestErrorType.OtherError, "Response type of database request is unknown.");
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
            return this.Response;
        }

        /// <summary>
        /// Gets the type of the request.
        /// </summary>
        protected override ClientRequestType RequestType
        {
            get { return ClientRequestType.DatabaseRequest; }
        }

        /// <summary>
        /// Gets the type of the initial response.
        /// </summary>
        protected override EventType InitialResponseType
        {
            get { return EventType.NoResponse; }
        }

        /// <summary>
        /// Sets the response type.
        /// </summary>
        /// <param name="responseType">Type of message responed to the client.</param>
        public void SetResponseType(EventType responseType)
        {
            // This must be called before Validate, because Validate rejects a request whose
            // response type is still the initial one.
            this.ResponseEvent = responseType;
        }

        /// <summary>
        /// Sets the response.
        /// </summary>
        /// <param name="o">Response database object.</param>
        /// <exception cref="System.ArgumentNullException">o is null.</exception>
        public override void SetResponse(object o)
        {
            if (o == null)
            {
                throw new ArgumentNullException("o");
            }

            // Any non-null object is stored without a type check, unlike in PositionDBRequest.
            this.Response = o;
        }
    }
}
