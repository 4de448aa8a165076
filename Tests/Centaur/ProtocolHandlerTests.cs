using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using TrackingDevices.Velmefen;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.DeviceProtocols;
using WelvoVia.Tests.Protocols;

namespace WelvoVia.Tests.Centaur
{
    [TestFixture]
    public class ProtocolHandlerTests
    {
        [Test, Timeout(10000)]
        public void PicksTheProtocolSplitsParsesAndRaisesDeviceMsgProcessed()
        {
            // The order the configuration tool uses, with the TCP/SMS protocol added.
            var handler = new ProtocolHandler();
            handler.SupportedProtocols.Add(new PicoTrac2StatusProtocol());
            handler.SupportedProtocols.Add(new VelmefenSerialProtocol());
            handler.SupportedProtocols.Add(new VelmefenProtocol());
            var processed = new List<DeviceMsgProcessedEventArgs>();
            handler.DeviceMsgProcessed += (s, e) => processed.Add(e);

            byte[] tcp = CentaurTestData.TcpFrame("01", CentaurTestData.EventPayload("010120120000"))
                .Concat(CentaurTestData.TcpFrame("02", CentaurTestData.EventPayload("010120120100"))).ToArray();
            int consumed = handler.ProcessMessage(new DeviceMessage(tcp, TransportMedium.TCP, 7));

            Assert.AreEqual(tcp.Length, consumed);
            Assert.AreEqual(2, processed.Count);
            Assert.IsInstanceOf<VelmefenProtocol>(processed[0].UsedProtocol);
            var second = (VelmefenMessage)processed[1].Message.ParsedMessage;
            Assert.AreEqual(VelmefenProtocolTests.Imei, processed[1].Message.ProtocolClientIdentifier);
            Assert.AreEqual(2, second.Header.MsgID);
            Assert.AreEqual(47.4f, ((EventMessage)second.Payload).GPSData.Latitude, 1e-4);

            handler.ProcessMessage(CentaurTestData.Serial("RESPONSE:CONFIG=+4917012345,,+4917099999"));
            Assert.IsInstanceOf<VelmefenSerialProtocol>(processed[2].UsedProtocol);
            Assert.IsInstanceOf<VelmefenMessage>(processed[2].Message.ParsedMessage);

            handler.ProcessMessage(CentaurTestData.Serial("Vbatt=3.95"));
            Assert.IsInstanceOf<PicoTrac2StatusProtocol>(processed[3].UsedProtocol);
        }
    }
}
