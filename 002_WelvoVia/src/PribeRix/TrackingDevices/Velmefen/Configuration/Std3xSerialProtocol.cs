using System.Collections.Generic;
using System.Text;
using PribeRix.WelvoVia.Centaur.CommunicationGateway;
using WelvoVia.Centaur.Common;

namespace PribeRix.TrackingDevices.Velmefen.Configuration.Std3x
{
    /// <summary>
    /// Serial form of the STD32/STD35 settings, which VelmefenSerialProtocol hands Std3XMessages
    /// to: each setting is one command line, its prefix (see <see cref="Std3xCommands"/>) followed
    /// by the value, quoted where the command needs it, or the bare prefix for short commands such
    /// as "01ON".
    /// </summary>
    public class Std3xSerialProtocol
    {
        private const string serialNewLine = "\r";
        private readonly Std3xCommands commands = new Std3xCommands();

        /// <summary>
        /// Makes the command line of one setting, without line end.
        /// </summary>
        private string MakeCommand(Std3xCommandsId cmdId, string value)
        {
            string prefix = commands.GetCommandPrefix(cmdId);
            if (commands.IsShortNeeded(cmdId))
                return prefix;
            if (commands.IsQuotationNeeded(cmdId))
                return prefix + "\"" + value + "\"";
            return prefix + value;
        }

        /// <summary>
        /// Makes the serial message that carries the message's settings, one line each.
        /// </summary>
        public DeviceMessage GenerateMessage(Std3XMessage msg, uint deviceId)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<Std3xCommandsId, string> pair in msg.Payload.Configurations.ConfigsSTD32)
                sb.Append(MakeCommand(pair.Key, pair.Value)).Append(serialNewLine);

            DeviceMessage result = new DeviceMessage();
            result.MessageBytes = result.Encode(sb.ToString());
            result.Medium = TransportMedium.Serial;
            result.ConnectionID = deviceId;
            return result;
        }
    }
}
