using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using NUnit.Framework;
using WelvoVia.Centaur;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.Devices;
using WelvoVia.Tests.Centaur;

namespace WelvoVia.Tests.Server
{
    /// <summary>
    /// A CentaurServer on free ports in a temporary folder, with the stand-ins a test starts.
    /// </summary>
    internal sealed class ServerHarness : IDisposable
    {
        public const string Imei = "351234567890123";

        /// <summary>
        /// The IMEI tracker_stub.py reports by default.
        /// </summary>
        public const string SerialImei = "353270040112233";

        private readonly List<StandIn> stubs = new List<StandIn>();

        private readonly List<CommunicationDevice> devices = new List<CommunicationDevice>();

        public ServerHarness()
        {
            this.Folder = CentaurTestData.NewTempDir();
            this.Settings = new ServerConfiguration();
            this.Settings.DBSettings.FileName = Path.Combine(this.Folder, "Positions.sqlite");
            this.Settings.DeviceManSettings.DevicesFile = Path.Combine(this.Folder, "Devices.xml");
            this.Settings.DevconfObserverSettings.FileName = Path.Combine(this.Folder, "DeviceConfigs.xml");
            this.Settings.ComHSettings.ListenerPort = StandIn.FreePort();
            this.Settings.ComHSettings.ModemCOMPort = string.Empty;
            this.Settings.TCPClientSettings.Port = StandIn.FreePort();
            this.Settings.AuthenticationSettings.EnableRightsManagement = true;
            this.Settings.SerialPorts.Add(Path.Combine(this.Folder, "no-tracker"));
        }

        public string Folder { get; private set; }

        public ServerConfiguration Settings { get; private set; }

        public CentaurServer Server { get; private set; }

        /// <summary>
        /// Starts the serial tracker stand-in and has the server scan its port.
        /// </summary>
        public void StartTracker()
        {
            this.Settings.SerialPorts.Clear();
            this.Settings.SerialPorts.Add(this.Run("tracker_stub.py", string.Empty, true).PortName);
        }

        public CentaurServer Start()
        {
            this.Server = new CentaurServer(this.Settings);
            this.Server.Start();
            return this.Server;
        }

        /// <summary>
        /// Registers a tracker in the register file the server reads at start; a serial tracker is
        /// found by the last six digits of its IMEI. Returns its device ID.
        /// </summary>
        public uint Register(string imei, string phone = null, bool serial = false)
        {
            this.devices.Add(new CommunicationDevice { DeviceID = (uint)this.devices.Count + 1, Label = "Tracker " + imei, MsgIdentifier = serial ? imei.Substring(9) : imei, IMEI = imei, Phonenumber = phone });
            using (FileStream file = File.Create(this.Settings.DeviceManSettings.DevicesFile))
            {
                new XmlSerializer(typeof(List<CommunicationDevice>)).Serialize(file, this.devices);
            }

            return (uint)this.devices.Count;
        }

        /// <summary>
        /// Runs a stand-in that ends with the harness.
        /// </summary>
        public StandIn Run(string script, string arguments, bool onPty = false)
        {
            StandIn stub = new StandIn(script, arguments, onPty);
            this.stubs.Add(stub);
            return stub;
        }

        /// <summary>
        /// Runs telic_tcp_tracker.py against the server's device port.
        /// </summary>
        public StandIn TcpTracker(string imei, string options = "")
        {
            return this.Run("telic_tcp_tracker.py", "127.0.0.1 " + this.Settings.ComHSettings.ListenerPort + " " + imei + " " + options);
        }

        /// <summary>
        /// Waits until the server holds the serial tracker of this device ID.
        /// </summary>
        public void WaitForSerial(uint deviceID)
        {
            Assert.IsTrue(StandIn.Until(() => this.Server.SerialManager.GetConnectedDeviceIDs(TransportMedium.Serial).Contains(deviceID), 20000), "serial tracker not detected");
        }

        public void Dispose()
        {
            if (this.Server != null)
            {
                this.Server.Stop();
            }

            foreach (StandIn stub in this.stubs)
            {
                stub.Dispose();
            }

            Directory.Delete(this.Folder, true);
        }
    }
}
