using System;
using System.Collections.Generic;
using System.Text;
using PribeRix.WelvoVia.Centaur.CommunicationGateway;
using TrackingDevices.Velmefen;
using TrackingDevices.Velmefen.Configuration;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.DeviceProtocols;

namespace PribeRix.TrackingDevices.Velmefen.Configuration.Std3x
{
    /// <summary>
    /// Serial protocol of the STD32/STD35 trackers: each setting is one command line, its prefix
    /// (see <see cref="Std3xCommands"/>) followed by the value, quoted where the command needs it,
    /// or the bare prefix for short commands such as "01ON". The device reports a setting as a
    /// line with its variable name before '&lt;', e.g. "$APN&lt;internet&gt;".
    /// </summary>
    public class Std3xSerialProtocol : DeviceProtocol
    {
        private const string serialNewLine = "\r";
        private readonly Std3xCommands commands = new Std3xCommands();

        /// <summary>
        /// Makes the command line of one setting, without line end.
        /// </summary>
        public string MakeCommand(Std3xCommandsId cmdId, string value)
        {
            string prefix = commands.GetCommandPrefix(cmdId);
            if (commands.IsShortNeeded(cmdId))
                return prefix;
            if (commands.IsQuotationNeeded(cmdId))
                return prefix + "\"" + value + "\"";
            return prefix + value;
        }

        /// <see cref="DeviceProtocol.GenerateMessage" />
        public override DeviceMessage GenerateMessage(object data, uint deviceId)
        {
            Std3XMessage msg = data as Std3XMessage;
            if (msg == null || msg.Payload == null || msg.Payload.Configurations == null)
                throw new ArgumentException("Protocol " + GetType() + " generates only Std3XMessages with a configuration payload.");

            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<Std3xCommandsId, string> pair in msg.Payload.Configurations.ConfigsSTD32)
                sb.Append(MakeCommand(pair.Key, pair.Value)).Append(serialNewLine);

            DeviceMessage result = new DeviceMessage();
            result.MessageBytes = result.Encode(sb.ToString());
            result.Medium = TransportMedium.Serial;
            result.ConnectionID = deviceId;
            return result;
        }

        /// <summary>
        /// The setting a reported line names, or null if it names none.
        /// </summary>
        private Std3xCommandsId? FindSetting(string line)
        {
            if (line.IndexOf('<') < 1)
                return null;
            KeyValuePair<Std3xCommandsId, string> filter = commands.GetProperFilter(line);
            if (filter.Value == null)
                return null;
            return filter.Key;
        }

        /// <see cref="DeviceProtocol.ParseMessage" />
        public override DeviceMsgContainer ParseMessage(DeviceMessage devmsg)
        {
            string line = devmsg.GetMessage();
            Std3xCommandsId? setting = FindSetting(line);
            if (setting == null)
                throw new NotTelicMessageException("Line is no STD3x setting report.", devmsg);

            int start = line.IndexOf('<') + 1;
            int end = line.LastIndexOf('>');
            string value = end >= start ? line.Substring(start, end - start) : line.Substring(start);

            ConfigurationSetBaseSTD32 set = new ConfigurationSetBaseSTD32();
            set.ConfigsSTD32.Add(setting.Value, value);
            Std3XMessage msg = new Std3XMessage { statusType = setting.Value, Payload = STD32Config.MakePayload(set) };
            return new DeviceMsgContainer(devmsg, devmsg.ConnectionID, msg);
        }

        /// <see cref="DeviceProtocol.SplitMessages"/>
        public override DeviceMessage[] SplitMessages(DeviceMessage devmsg)
        {
            List<DeviceMessage> result = new List<DeviceMessage>();
            foreach (string line in devmsg.GetMessage().Split(serialNewLine[0]))
            {
                string trimmed = line.Trim('\r', '\n');
                if (trimmed.Length > 0)
                    result.Add(new DeviceMessage(devmsg.Encode(trimmed), devmsg.Medium, devmsg.ConnectionID));
            }
            return result.ToArray();
        }

        /// <see cref="DeviceProtocol.IsResponseRequested" />
        public override bool IsResponseRequested(object data)
        {
            // Reported settings are never answered.
            return false;
        }

        /// <see cref="DeviceProtocol.GenerateResponseSkeleton" />
        public override object GenerateResponseSkeleton(object msg)
        {
            throw new NotImplementedException();
        }

        /// <see cref="DeviceProtocol.IsSupported(DeviceMessage)" />
        public override bool IsSupported(DeviceMessage devmsg)
        {
            return devmsg.Medium == TransportMedium.Serial && FindSetting(devmsg.GetMessage()) != null;
        }

        /// <see cref="DeviceProtocol.IsSupported(DeviceType,TransportMedium)" />
        public override bool IsSupported(DeviceType devType, TransportMedium medium)
        {
            return medium == TransportMedium.Serial && (devType == DeviceType.Std32 || devType == DeviceType.Std35);
        }
    }
}
