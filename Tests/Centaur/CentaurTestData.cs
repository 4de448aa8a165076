using System;
using System.IO;
using System.Text;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.CommunicationManagement;
using WelvoVia.Tests.Protocols;

namespace WelvoVia.Tests.Centaur
{
    /// <summary>
    /// Device messages as trackers send them (Telic frame) and a communicator that hands
    /// them on to the gateway like CommunicationManager does.
    /// </summary>
    internal static class CentaurTestData
    {
        /// <summary>An event frame (23 fields, lon 8.55, lat 47.4) as VelmefenProtocol parses it,
        /// with the device ID set as the communication manager sets it.</summary>
        public static DeviceMsgContainer ParsedEvent(uint deviceID, int speed)
        {
            string payload = "3,010120120000,0,010120120000,008550000,47400000,3," + speed + ",90,7,10,12,400,1000,22801,0001,0000,0,0,0,0,0,5.0";
            var msg = new DeviceMessage(VelmefenProtocolTests.TcpFrame("0130" + VelmefenProtocolTests.Imei + payload), TransportMedium.TCP, 3);
            DeviceMsgContainer container = new TrackingDevices.Velmefen.VelmefenProtocol().ParseMessage(msg);
            container.ClientID = deviceID;
            return container;
        }

        public static DeviceMessage Serial(string line)
        {
            return new DeviceMessage(Encoding.ASCII.GetBytes(line), TransportMedium.Serial, 1);
        }

        public static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "welvovia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>
    /// Hands parsed messages on to whoever subscribed, as the hardware communicators do.
    /// </summary>
    internal class RelayCommunicator : IHardwareCommunicator
    {
        public event EventHandler<DeviceMsgReceivedEventArgs> DeviceMsgReceived;
        public event EventHandler<TransparentConnectionEventArgs> TransparentlyConnected { add { } remove { } }
        public event EventHandler<MessageStatusUpdatedEventArgs> MessageStatusUpdated { add { } remove { } }

        public void Receive(DeviceMsgContainer container)
        {
            DeviceMsgReceived(this, new DeviceMsgReceivedEventArgs(container, false));
        }

        public TransportMedium[] GetAvailableBearers(uint deviceID) { return new TransportMedium[0]; }
        public void SendMessage(uint deviceID, object msg) { }
        public void SendMessage(uint deviceID, string val) { }
    }
}
