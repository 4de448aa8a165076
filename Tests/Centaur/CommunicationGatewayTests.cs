using System.IO;
using NUnit.Framework;
using TrackingDevices.Positioning;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.CommunicationGateway;
using WelvoVia.Centaur.DeviceManagement;
using WelvoVia.Tests.Protocols;

namespace WelvoVia.Tests.Centaur
{
    [TestFixture]
    public class CommunicationGatewayTests
    {
        [Test, Timeout(10000)]
        public void EventMessageBecomesUnifiedPositionWithTheDeviceID()
        {
            var settings = new DeviceManagerSettings { DevicesFile = Path.Combine(CentaurTestData.NewTempDir(), "Devices.xml") };
            var gateway = new CommunicationGateway(new DeviceManager(settings, null), new UniPosConverter());
            var relay = new RelayCommunicator();
            gateway.AddCommunicator(TransportMedium.TCP, relay);
            UnifiedPositionMessage received = null;
            gateway.UnifiedPositionReceived += (s, e) => received = e.Frame;
            gateway.Start();

            relay.Receive(CentaurTestData.ParsedEvent(42, 50));

            Assert.IsNotNull(received);
            Assert.AreEqual(42u, received.DeviceID);
            Assert.AreEqual(47.4f, ((GPSPositionExt)received.DevicePosition).Latitude, 1e-4);
            Assert.AreEqual(VelmefenProtocolTests.Imei, ((ExtTelicEventInfo)received.UserPayload).DeviceIdentifierStr);
        }
    }
}
