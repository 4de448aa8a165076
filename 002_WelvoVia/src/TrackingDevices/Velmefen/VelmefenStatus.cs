using PribeRix.TrackingDevices.Velmefen.Configuration;

namespace TrackingDevices.Velmefen
{
    /// <summary>
    /// Provides a way to receive/transmit status update entities for the Velmefen Protocol.
    /// </summary>
    public class VelmefenStatus : Message
    {
        /// <summary>
        /// Get/Set the type of status
        /// </summary>
        public StatusType statusType { get; set; }
        /// <summary>
        /// Holds the value text left after the recognizer's separator has been cut off.
        /// </summary>
        public string Payload { get; set; }

        public override bool IsInboxSupported()
        {
            return false;
        }

        public override string ToString()
        {
            return Payload;
        }
    }
}
