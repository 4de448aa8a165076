using PribeRix.TrackingDevices.Velmefen.Configuration;
using PribeRix.TrackingDevices.Velmefen.Configuration.Std3x;

namespace PribeRix.WelvoVia.Centaur.CommunicationGateway
{
    public class Std3XMessage : Message
    {
        public Std3XMessage()
        {
            // Std3X messages always travel over the serial medium.
            Medium = global::WelvoVia.Centaur.Common.TransportMedium.Serial;
        }
        /// <summary>
        /// Holds the modbus payload.
        /// </summary>
        public Std3XMessagePayload Payload { get; set; }
        
        /// <summary>
        /// Not shown in the inbox.
        /// </summary>
        public override bool IsInboxSupported()
        {
            return false;
        }

        /// <summary>
        /// Holds the modbus status type to make differentiating possible in the modbus protocol.
        /// </summary>
        public Std3xCommandsId statusType { get; set; }
    }
}
