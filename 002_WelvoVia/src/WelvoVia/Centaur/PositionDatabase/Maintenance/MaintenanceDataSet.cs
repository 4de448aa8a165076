namespace WelvoVia.Centaur.PositionDatabase.Maintenance
{
    using System;
    using WelvoVia.Centaur.DeviceProtocols;
    using TrackingDevices.Velmefen.Maintenance;

    /// <summary>
    /// Class that holds all the basic data for a maintenance status record.
    /// </summary>
    public class MaintenanceDataSet
    {
        /// <summary>
        /// Gets or sets the DeviceID.
        /// </summary>
        /// <value>
        /// The device identifier.
        /// </value>
        public uint DeviceID { get; set; }

        /// <summary>
        /// Gets or sets the receive time.
        /// </summary>
        /// <value>
        /// The receive time.
        /// </value>
        public DateTime ReceiveTime { get; set; }

        /// <summary>
        /// Gets or sets the time stamp.
        /// </summary>
        /// <value>
        /// The time stamp.
        /// </value>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Gets or sets the type of the status.
        /// </summary>
        /// <value>
        /// The type of the status.
        /// </value>
        public StatusID StatusType { get; set; }

        /// <summary>
        /// Gets or sets the value of the status.
        /// </summary>
        /// <value>
        /// The value of the status.
        /// </value>
        public object StatusValue { get; set; }
    }
}
