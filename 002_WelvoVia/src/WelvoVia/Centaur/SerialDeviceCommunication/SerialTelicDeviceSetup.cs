/*
 * Identifies a Telic device from its replies: the init command requests the trace configuration,
 * and a line starting with CIMEI=<fifteen digits> supplies the identifier and marks the connection
 * ready.
 */
using System.Text.RegularExpressions;
namespace WelvoVia.Centaur.SerialDeviceCommunication
{
    public class SerialTelicDeviceSetup : SerialDeviceSetupBase
    {
        private const string traceConfigCommand = "TRACE=getcfg";

        private const string traceNewLine = "\r";

        public SerialTelicDeviceSetup()
            : base()
        {
            DeviceIdentifierString = string.Empty;
        }

        public override void Receive(string initLine)
        {
            Regex rgx = new Regex("^CIMEI=<[0-9]{15}>");
            if (rgx.IsMatch(initLine))
            {
                // CIMEI=< is seven characters long, so this takes exactly the fifteen digits the
                // pattern matched.
                DeviceIdentifierString = rgx.Match(initLine).Value.Substring(7, 15);
                SetConnectionReady();
            }
        }

        public override string GetInitCommand()
        {
            string ret = string.Empty;

            ret += traceConfigCommand + traceNewLine;

            return ret;
        }
    }
}
