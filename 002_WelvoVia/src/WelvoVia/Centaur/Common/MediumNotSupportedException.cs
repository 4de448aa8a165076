namespace WelvoVia.Centaur.Common
{

    /// <summary>
    /// An exception class that gets thrown if a requests device cannot be accessed because it is reachable by the wrong medium.
    /// </summary>
    public class MediumNotSupportedException : WelvoViaException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MediumNotSupportedException" /> class.
        /// </summary>
        public MediumNotSupportedException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MediumNotSupportedException" /> class.
        /// </summary>
        /// <param name="message">The error text.</param>
        /// <param name="deviceID">The device identifier of the device that has to be accessed.</param>
        /// <param name="medium">The transportation medium that is supposed to be used for status requests.</param>
        public MediumNotSupportedException(string message, uint deviceID, TransportMedium medium)
            : base(message)
        {
            // The device ID and medium are kept so that handlers can tell which device and medium
            // the failed request used.
            this.DeviceID = deviceID;
            this.Medium = medium;
        }

        /// <summary>
        /// Gets or sets the device identifier.
        /// </summary>
        /// <value>
        /// The device identifier.
        /// </value>
        public uint DeviceID { get; set; }

        /// <summary>
        /// Gets or sets the status request medium.
        /// </summary>
        /// <value>
        /// The status request medium.
        /// </value>
        public TransportMedium Medium { get; set; }
    }
}
