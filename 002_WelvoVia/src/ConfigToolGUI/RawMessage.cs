using System.Xml.Serialization;
using PribeRix.TrackingDevices.Velmefen.Configuration;

namespace ConfigToolGUI
{
    /// <summary>
    /// Used to debug a tdevice without knowing the exact message format like the modbus message.
    /// </summary>
    public class RawMessage : Message
    {
        public override bool IsInboxSupported()
        {
            return false;
        }

        public string Command { get; private set; }

        public RawMessage(string command)
        {
            // Raw commands are always sent over the serial medium.
            Medium = WelvoVia.Centaur.Common.TransportMedium.Serial;
            Command = command;
        }
    }

}
