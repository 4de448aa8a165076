namespace WelvoVia.Centaur.ModuleRequests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using WelvoVia.Centaur.CommunicationGateway;
    using WelvoVia.Centaur.PositionDatabase;

    /// <summary>
    /// ClientRequest for requesting all position data from the position database.
    /// </summary>
    public class PositionDBRequest : DatabaseRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PositionDBRequest"/> class.
        /// </summary>
        public PositionDBRequest() : base()
        {
            // The base constructor already creates a filter, so this only matters if that
            // behaviour changes.
            if (this.FilterOption == null)
            {
                this.FilterOption = new DBFilter();
            }

            // The table name is fixed to the position table, so position requests ignore any table
            // chosen by the client through the constructor.
            this.FilterOption.TableName = "Pos";
        }

        /// <summary>
        /// Gets the type of the request.
        /// </summary>
        protected override ClientRequestType RequestType
        {
            get { return ClientRequestType.PosDBRequest; }
        }

        /// <summary>
        /// Gets the type of the initial response.
        /// </summary>
        protected override EventType InitialResponseType
        {
            get { return EventType.PositionReqResponse; }
        }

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
            return this.Response;
        }

        /// <summary>
        /// Gets the position database response.
        /// </summary>
        /// <returns>
        /// The list of positions.
        /// </returns>
        public List<UnifiedPositionMessage> GetPositionResponse()
        {
            // The cast throws if the response was never set and is not a list, and returns null if
            // no response was set.
            return (List<UnifiedPositionMessage>)this.GetResponse();
        }

        /// <summary>
        /// Sets the response.
        /// </summary>
        /// <param name="o">Response database object.</param>
        /// <exception cref="System.ArgumentNullException">o is null.</exception>
        /// <exception cref="System.ArgumentException">The object is not a list of positions.</exception>
        public override void SetResponse(object o)
        {
            if (o == null)
            {
                throw new ArgumentNullException("o");
            }

            // A List<object> is copied into a typed list; Cast throws InvalidCastException if any
            // element is not a UnifiedPositionMessage.
            if (o.GetType() == typeof(List<object>))
            {
                List<object> objList = (List<object>)o;

                this.Response = objList.Cast<UnifiedPositionMessage>().ToList();
            }
            else if (o.GetType() == typeof(List<UnifiedPositionMessage>))
            {
                // A typed list is stored as the same object, so later changes to it by the caller
                // show up in the response.
                this.Response = o;
            }
            else
            {
                // Only the exact types List<object> and List<UnifiedPositionMessage> pass; any
                // other collection, even of positions, is rejected.
                string text = string.Format("Type '{0}' is invalid for responses of PositionDBRequest. Use type '{1}' instead.", o.GetType().ToString(), typeof(UnifiedPositionMessage).ToString());
                throw new ArgumentException(text);
            }
        }
    }
}
