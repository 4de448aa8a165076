namespace WelvoVia.Centaur
{
    using System;
    using System.Collections.Generic;
    using WelvoVia.Centaur.ModuleRequests;

    /// <summary>
    /// Container class for information to broad cast.
    /// </summary>
    public class BroadCastData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BroadCastData"/> class.
        /// </summary>
        /// <param name="type">Type of occurred event.</param>
        /// <param name="data">Container class for event-related data.</param>
        public BroadCastData(EventType type, object data) : base()
        {
            // A new instance always starts with an empty black list, so every client receives the
            // broadcast until IDs are added.
            this.ClientBlackList = new List<uint>();
            // The event type and data are stored as given; null data is not rejected here.
            this.OccuredEvent = type;
            this.Data = data;
        }

        /// <summary>
        /// Gets or sets the client black list. Every ClientID that is in the blacklist will not receive the broadcast.
        /// </summary>
        /// <value>
        /// The client black list.
        /// </value>
        public List<uint> ClientBlackList { get; set; }

        /// <summary>
        /// Gets or sets the type of occurred event.
        /// </summary>
        /// <value>
        /// Type of the occurred event.
        /// </value>
        public EventType OccuredEvent { get; set; }

        /// <summary>
        /// Gets or sets the data with which the broadcast is called.
        /// </summary>
        /// <value>
        /// Container class for event-related data.
        /// </value>
        public object Data { get; set; }
    }
}
