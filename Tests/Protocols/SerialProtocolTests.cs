/*
 * Turns ASCII device text into parsed messages with a ProtocolHandler set up like the
 * configuration tool, and checks payload types, header codes and the config values taken from each
 * field. ProcessSerial feeds all lines as one serial DeviceMessage and collects what
 * DeviceMsgProcessed raises; StatusProtocolTests reuses it. The last test goes the other way and
 * builds serial command text from STD3x settings through VelmefenSerialProtocol.GenerateMessage.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NUnit.Framework;
using PribeRix.TrackingDevices.Velmefen.Configuration;
using PribeRix.WelvoVia.Centaur.CommunicationGateway;
using TrackingDevices.Velmefen;
using TrackingDevices.Velmefen.Configuration;
using TrackingDevices.Velmefen.Configuration.XConfigs;
using TrackingDevices.Velmefen.Messaging;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.DeviceProtocols;

namespace WelvoVia.Tests.Protocols
{
    /// <summary>
    /// Serial configuration lines, config sets and STD3x commands, as the configuration tool's
    /// protocol list (status protocol, then serial protocol) handles them.
    /// </summary>
    [TestFixture]
    public class SerialProtocolTests
    {
        /// <summary>
        /// Returns as soon as ProcessMessage returns, so only messages raised during that call end
        /// up in the list.
        /// </summary>
        internal static List<DeviceMsgContainer> ProcessSerial(string lines)
        {
            ProtocolHandler handler = new ProtocolHandler();
            handler.SupportedProtocols.Add(new PicoTrac2StatusProtocol());
            handler.SupportedProtocols.Add(new VelmefenSerialProtocol());
            List<DeviceMsgContainer> parsed = new List<DeviceMsgContainer>();
            handler.DeviceMsgProcessed += (s, e) => parsed.Add(e.Message);
            // All lines share one DeviceMessage on the serial medium with client ID 1, so the
            // handler must split them itself.
            handler.ProcessMessage(new DeviceMessage(Encoding.ASCII.GetBytes(lines), TransportMedium.Serial, 1));
            return parsed;
        }

        [Test, Timeout(10000)]
        public void CrLfEndedConfigLinesAreEachParsed()
        {
            // With CR LF endings each line still yields exactly one message; an extra message from
            // the line feed would fail the exact comparison.
            List<DeviceMsgContainer> parsed = ProcessSerial(
                "RESPONSE:CONFIG=+4917012345,,+4917099999,,60,100\r\n" +
                "IPCONFIG=example.org,5000,internet\r\n");

            CollectionAssert.AreEqual(new[] { typeof(BasicConfig), typeof(IPConfig) },
                parsed.Select(c => ((VelmefenMessage)c.ParsedMessage).Payload.GetType()));
        }

        [Test, Timeout(10000)]
        public void ConfigLinesAreParsedWithAndWithoutResponsePrefix()
        {
            // Lines end in a bare CR; two carry the RESPONSE: prefix and two do not.
            List<DeviceMsgContainer> parsed = ProcessSerial(
                "RESPONSE:CONFIG=+4917012345,,+4917099999,,60,100\r" +
                "IPCONFIG=example.org,5000,internet\r" +
                "RESPONSE:XCONFIG=011,30,60,90\r" +
                "AREA=2,3,008123456,48123456,100,200\r");

            VelmefenMessage[] msgs = parsed.Select(c => (VelmefenMessage)c.ParsedMessage).ToArray();
            Assert.AreEqual(4, msgs.Length);
            // The prefix decides the motivation: RESPONSE: gives AckResponse, and a bare line
            // gives UnsolicitedDataMsg.
            Assert.AreEqual(TelicMsgMotivation.AckResponse, msgs[0].Header.MsgCodeMotivation);
            Assert.AreEqual(TelicMsgMotivation.UnsolicitedDataMsg, msgs[1].Header.MsgCodeMotivation);

            BasicConfig basic = (BasicConfig)msgs[0].Payload;
            Assert.AreEqual(TelicMsgContentType.BasicConfiguration, msgs[0].Header.MsgCodeContent);
            // Values come by position: in "+4917012345,,+4917099999,,60,100" field 0 is the
            // WelvoVia phone, field 2 the emergency phone, field 4 the interval and field 5 the
            // distance.
            Assert.AreEqual("+4917012345", basic.Configurations.Configs[ConfigID.phoneWelvoVia]);
            Assert.AreEqual("+4917099999", basic.Configurations.Configs[ConfigID.phoneEmergency]);
            Assert.AreEqual("60", basic.Configurations.Configs[ConfigID.trackInterval]);
            Assert.AreEqual("100", basic.Configurations.Configs[ConfigID.trackDistance]);

            IPConfig ip = (IPConfig)msgs[1].Payload;
            Assert.AreEqual("example.org", ip.Configurations.Configs[ConfigID.comServerAdress]);
            Assert.AreEqual("internet", ip.Configurations.Configs[ConfigID.comAPNIP]);

            // In "011,30,60,90" the first field selects the timer sub-command, the second value is
            // the stationary off time and the fourth the time after charger disconnect; the parse
            // also adds the request-command key.
            XpertConfig x = (XpertConfig)msgs[2].Payload;
            Assert.AreEqual(XConfigID.TimerConfiguration, x.SubCommand);
            Assert.AreEqual("30", x.Configurations.Configs[ConfigID.TmrCnfgOffTimeStationary]);
            Assert.AreEqual("90", x.Configurations.Configs[ConfigID.TmrCnfgOffTimeAfterChrgerDisconnect]);
            Assert.IsTrue(x.Configurations.Configs.ContainsKey(ConfigID.cmdTimerConfigurationReq));

            // In "2,3,008123456,48123456,100,200" the first field is the area identifier and the
            // last is the half side length.
            AreaConfig area = (AreaConfig)msgs[3].Payload;
            Assert.AreEqual(TelicMsgContentType.Geofencing, msgs[3].Header.MsgCodeContent);
            Assert.AreEqual("2", area.Configurations.Configs[ConfigID.AreaIdentifier]);
            Assert.AreEqual("200", area.Configurations.Configs[ConfigID.AreaAHalfSideLength]);
        }

        [Test, Timeout(10000)]
        public void Std3xSettingsBecomeCommandLines()
        {
            // The e-mail value contains a space and comes out quoted in its TO1 line.
            Dictionary<Std3xCommandsId, string> settings = new Dictionary<Std3xCommandsId, string>
            {
                { Std3xCommandsId.APN, "internet" },
                { Std3xCommandsId.Input1EmailTo, "ops team@example.org" },
                { Std3xCommandsId.OutputsOnStart, "" },
                { Std3xCommandsId.AnalogInputLow1, "120" },
            };
            // As Communication.GetDeviceMessages hands them to the serial protocol.
            Std3XMessage msg = new Std3XMessage { Payload = STD32Config.MakePayload(STD32Config.CreateConfigSubset(settings)) };
            DeviceMessage lines = new VelmefenSerialProtocol().GenerateMessage(msg, 1);

            Assert.AreEqual(TransportMedium.Serial, lines.Medium);
            // Each setting becomes one line ended by a carriage return, in the order shown in the
            // expected text.
            Assert.AreEqual("APN:internet\rTO1:\"ops team@example.org\"\r01ON\rA1L:120\r", lines.GetMessage());
        }
    }
}
