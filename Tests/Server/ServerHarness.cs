using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using NUnit.Framework;
using WelvoVia.Centaur;
using WelvoVia.Centaur.Devices;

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

        private readonly List<Process> stubs = new List<Process>();

        private readonly List<CommunicationDevice> devices = new List<CommunicationDevice>();

        public ServerHarness()
        {
            this.Folder = Path.Combine(Path.GetTempPath(), "centaur-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Folder);
            this.Settings = new ServerConfiguration();
            this.Settings.DBSettings.FileName = Path.Combine(this.Folder, "Positions.sqlite");
            this.Settings.DeviceManSettings.DevicesFile = Path.Combine(this.Folder, "Devices.xml");
            this.Settings.DevconfObserverSettings.FileName = Path.Combine(this.Folder, "DeviceConfigs.xml");
            this.Settings.ComHSettings.ListenerPort = FreePort();
            this.Settings.ComHSettings.ModemCOMPort = string.Empty;
            this.Settings.TCPClientSettings.Port = FreePort();
            this.Settings.AuthenticationSettings.EnableRightsManagement = true;
            this.Settings.SerialPorts.Add(Path.Combine(this.Folder, "no-tracker"));
        }

        public string Folder { get; private set; }

        public ServerConfiguration Settings { get; private set; }

        public CentaurServer Server { get; private set; }

        public static string StubsFolder
        {
            get { return Path.GetFullPath(Path.Combine(TestContext.CurrentContext.TestDirectory, "../../../../stubs")); }
        }

        /// <summary>
        /// Starts the serial tracker stand-in and has the server scan its port.
        /// </summary>
        public Process StartTracker()
        {
            string pty;
            Process tracker = this.StartStub("tracker_stub.py", string.Empty, out pty);
            this.Settings.SerialPorts.Clear();
            this.Settings.SerialPorts.Add(pty);
            return tracker;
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
        /// Starts a stand-in script; returns its first output line (a stand-in on a pseudo-terminal
        /// prints the terminal's path first).
        /// </summary>
        public Process StartStub(string script, string arguments, out string firstLine)
        {
            ProcessStartInfo info = new ProcessStartInfo("python3", Path.Combine(StubsFolder, script) + " " + arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                UseShellExecute = false,
            };
            Process stub = Process.Start(info);
            this.stubs.Add(stub);
            firstLine = stub.StandardOutput.ReadLine();
            return stub;
        }

        public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                {
                    return false;
                }

                Thread.Sleep(100);
            }

            return true;
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            if (this.Server != null)
            {
                this.Server.Stop();
            }

            foreach (Process stub in this.stubs)
            {
                if (!stub.HasExited)
                {
                    stub.Kill();
                }

                stub.WaitForExit(2000);
            }

            Directory.Delete(this.Folder, true);
        }
    }
}
