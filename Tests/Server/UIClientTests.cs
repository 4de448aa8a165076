/*
 * Drives the server's UI client port end to end: each test builds a ServerHarness, which gives the
 * server a temporary folder and free ports, starts a CentaurServer and talks to it through one or
 * more UIClient connections. UIClient writes one line per request, made of the request class name,
 * a space and its JSON, and splits each answer line into an event name and a parsed JSON root.
 * Tests that need trackers register devices and start tracker scripts before Start, because the
 * server reads the register file and serial port list when it starts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json;
using NUnit.Framework;
using TrackingDevices.Velmefen.Configuration;
using WelvoVia.Centaur;
using WelvoVia.Centaur.ClientAuthentication;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.DeviceConfig;
using WelvoVia.Centaur.DeviceManagement;
using WelvoVia.Centaur.Devices;
using WelvoVia.Centaur.ModuleRequests;
using WelvoVia.TCPServer;

namespace WelvoVia.Tests.Server
{
    /// <summary>
    /// UI clients on the server's client port, one line per request and per answer.
    /// </summary>
    [TestFixture]
    [NonParallelizable]
    public class UIClientTests
    {
        [Test]
        [Timeout(30000)]
        public void RequestBeforeLoginIsRefusedAndAfterLoginAnswered()
        {
            using (ServerHarness harness = new ServerHarness())
            {
                CentaurServer server = harness.Start();
                // Blocking collections let the test thread wait, with a timeout, for events the
                // server raises on its own threads.
                var connected = new BlockingCollection<uint>();
                var disconnected = new BlockingCollection<uint>();
                server.UIServer.ClientConnected += (s, e) => connected.Add(e.ClientID);
                server.UIServer.ClientDisconnected += (s, e) => disconnected.Add(e.ClientID);
                using (UIClient client = Connect(server))
                {
                    // Before login a status request is answered with an error key; only after the
                    // accepted password does the same request return a report.
                    Assert.AreEqual("StatusReportError", client.Send(new StatusRequest()).Key);
                    Assert.AreEqual("AuthenticationError", client.Send(Login("wrong")).Key);
                    Assert.AreEqual("AuthenticationSuccess", client.Send(Login("7777")).Key);
                    Assert.AreEqual("StatusReportResponse", client.Send(new StatusRequest()).Key);
                    // The raw line overload sends a request name the server has no type for, which
                    // yields RequestError rather than a dropped connection.
                    Assert.AreEqual("RequestError", client.Send("NoSuchRequest {}").Key);
                }

                // the connect and the disconnect name the same client
                uint connectedID, disconnectedID;
                Assert.IsTrue(connected.TryTake(out connectedID, 5000));
                // The disconnect event can only follow the server noticing the closed socket after
                // the using block, so it gets a longer wait than the connect.
                Assert.IsTrue(disconnected.TryTake(out disconnectedID, 10000));
                Assert.AreEqual(connectedID, disconnectedID);
            }
        }

        /// <summary>
        /// Every accepted connection makes handler creation throw, so the server has no handler for
        /// any client.
        /// </summary>
        private class HandlerlessServer : UIClientTCPServer
        {
            public HandlerlessServer(ClientTCPServerSettings settings) : base(settings) { }

            protected override TCPClientHandlerBase CreateTCPClientHandler(TcpClient handler, uint clientNbr)
            {
                throw new InvalidOperationException("no handler");
            }
        }

        /// <summary>
        /// Has no asserts: it passes if the throw from handler creation neither ends the test
        /// process nor keeps Stop from returning within the timeout.
        /// </summary>
        [Test]
        [Timeout(30000)]
        public void AClientThatCannotBeServedLeavesTheProcessRunning()
        {
            int port = StandIn.FreePort();
            var server = new HandlerlessServer(new ClientTCPServerSettings { Port = port, WorkerThreads = 1, ClientTimeoutSeconds = 5 });
            server.Start();
            using (TcpClient tcp = new TcpClient())
            {
                tcp.Connect(System.Net.IPAddress.Loopback, port);
                // The pause gives the server time to accept the socket and hit the throw before
                // the client closes it.
                System.Threading.Thread.Sleep(500);
            }
            server.Stop();
        }

        [Test]
        [Timeout(60000)]
        public void PositionHistoryComesNewestFirstWithinTheFilter()
        {
            using (ServerHarness harness = new ServerHarness())
            {
                // Registration comes before Start because the register file is read only at start.
                uint id = harness.Register(ServerHarness.Imei);
                CentaurServer server = harness.Start();
                Assert.IsNotNull(harness.TcpTracker(ServerHarness.Imei, "--positions 3").Exit(20000));

                using (UIClient client = Connect(server))
                {
                    client.Send(Login("7777"));
                    PositionDBRequest request = new PositionDBRequest { RequestedDevice = id };
                    // Of the three positions the tracker script sends, only two may come back, and
                    // they come newest first: mileage 1002 before 1001.
                    request.FilterOption.MaxCount = 2;
                    KeyValuePair<string, JsonElement> answer = client.Send(request);
                    Assert.AreEqual("PositionReqResponse", answer.Key);
                    List<double> mileages = answer.Value.EnumerateArray().Select(p => p.GetProperty("UserPayload").GetProperty("Mileage").GetDouble()).ToList();
                    CollectionAssert.AreEqual(new[] { 1002.0, 1001.0 }, mileages);
                    // The first element is the newest position, so its speed is the one checked.
                    Assert.AreEqual(12.0, answer.Value[0].GetProperty("DevicePosition").GetProperty("Speed").GetDouble());
                }
            }
        }

        [Test]
        [Timeout(30000)]
        public void DeviceRegisterChangesAreAnsweredAndBroadcastToOtherClients()
        {
            using (ServerHarness harness = new ServerHarness())
            {
                CentaurServer server = harness.Start();
                using (UIClient client = Connect(server))
                using (UIClient other = Connect(server))
                {
                    client.Send(Login("7777"));
                    // A round trip, so the server holds the other client before the broadcast.
                    other.Send(Login("7777"));
                    // DeviceID is left unset; the server assigns it, and the test reads it from
                    // the first element of the AddDevice answer.
                    CommunicationDevice device = new CommunicationDevice { Label = "T1", MsgIdentifier = ServerHarness.Imei, IMEI = ServerHarness.Imei };
                    KeyValuePair<string, JsonElement> added = client.Send(new DBRequestDevice(DeviceAction.Add) { UpdatedDeviceData = device });
                    Assert.AreEqual("AddDevice", added.Key);
                    // The other client sends nothing here; it receives the same event name as a
                    // broadcast.
                    Assert.AreEqual("AddDevice", other.Read().Key);
                    device.DeviceID = added.Value[0].GetProperty("DeviceID").GetUInt32();

                    KeyValuePair<string, JsonElement> got = client.Send(new DBRequestDevice(DeviceAction.Get) { RequestAll = true });
                    Assert.AreEqual("T1", got.Value[0].GetProperty("Label").GetString());

                    device.Label = "T2";
                    // A modify needs both the changed data and the IDs it applies to; the
                    // broadcast carries the new label under ModifiedDevice.
                    Assert.AreEqual("UpdateDevice", client.Send(new DBRequestDevice(DeviceAction.Modify) { UpdatedDeviceData = device, RequestedDeviceIDs = new List<uint> { device.DeviceID } }).Key);
                    Assert.AreEqual("T2", other.Read().Value.GetProperty("ModifiedDevice").GetProperty("Label").GetString());

                    Assert.AreEqual("DeleteDevice", client.Send(new DBRequestDevice(DeviceAction.Remove) { RequestedDeviceIDs = new List<uint> { device.DeviceID } }).Key);
                    Assert.AreEqual("DeleteDevice", other.Read().Key);
                    // Once removed, a Get by that ID is answered with an error key.
                    Assert.AreEqual("DeviceReqError", client.Send(new DBRequestDevice(DeviceAction.Get) { RequestedDeviceIDs = new List<uint> { device.DeviceID } }).Key);
                }
            }
        }

        [Test]
        [Timeout(60000)]
        public void ConfigurationJobIsAcknowledgedCancelledAndLastKnownConfigKept()
        {
            using (ServerHarness harness = new ServerHarness())
            {
                // The tracker must run before Start, since it replaces the serial port list the
                // server scans at start.
                harness.StartTracker();
                // With serial set, the device is matched by the last six IMEI digits rather than
                // the full IMEI.
                uint id = harness.Register(ServerHarness.SerialImei, serial: true);
                CentaurServer server = harness.Start();
                harness.WaitForSerial(id);

                using (UIClient client = Connect(server))
                {
                    client.Send(Login("7777"));
                    Assert.AreEqual("DeviceConfResponse", client.Send(Config(id, ConfigRequestType.SetConfigRequest, "+41791112233", TransportMedium.Serial)).Key);
                    // The first answer shows the item queued; later answers, including broadcasts,
                    // are skipped until one reports phonePrivate as Acknowledged.
                    client.Read(a => a.Key == "DeviceConfResponse" && a.Value.GetProperty("ConfigList").GetProperty("phonePrivate").GetProperty("State").GetString() == "Acknowledged");

                    // Over TCP the tracker is not reachable: the item waits until it is cancelled.
                    client.Send(Config(id, ConfigRequestType.SetConfigRequest, "+41793334455", TransportMedium.TCP));
                    // Consumes the answer to the TCP set request so the next Send reads its own
                    // answer.
                    KeyValuePair<string, JsonElement> pending = client.Read(a => a.Key == "DeviceConfResponse");
                    Assert.AreEqual("Pending", client.Send(Config(id, ConfigRequestType.GetConfigRequest, null, TransportMedium.TCP)).Value.GetProperty("ConfigList").GetProperty("phonePrivate").GetProperty("State").GetString());
                    // The empty phone is not null, so Config still adds phonePrivate; after the
                    // cancel the answer's config list has no entries left.
                    KeyValuePair<string, JsonElement> cancelled = client.Send(Config(id, ConfigRequestType.CancelConfigRequest, string.Empty, TransportMedium.TCP));
                    Assert.AreEqual("DeviceConfResponse", cancelled.Key);
                    Assert.AreEqual(0, cancelled.Value.GetProperty("ConfigList").EnumerateObject().Count());

                    // The last known config keeps the value acknowledged over serial, not the one
                    // that was cancelled.
                    KeyValuePair<string, JsonElement> last = client.Send(Config(id, ConfigRequestType.GetLastKnownConfig, null, TransportMedium.Serial));
                    Assert.AreEqual("DeviceLastKnownConfResponse", last.Key);
                    Assert.AreEqual("+41791112233", last.Value.GetProperty("ConfigList").GetProperty("phonePrivate").GetProperty("ConfigValue").GetString());
                }
            }
        }

        [Test]
        [Timeout(30000)]
        public void StatusAndSettingsAnsweredExitClosesAndSilentClientIsDropped()
        {
            using (ServerHarness harness = new ServerHarness())
            {
                ((ClientTCPServerSettings)harness.Settings.TCPClientSettings).ClientTimeoutSeconds = 2;
                CentaurServer server = harness.Start();
                using (UIClient silent = Connect(server))
                using (UIClient client = Connect(server))
                {
                    client.Send(Login("7777"));
                    KeyValuePair<string, JsonElement> status = client.Send(new StatusRequest { RequestedStatusGroups = StatusGroups.ConnectedDevices | StatusGroups.Modem });
                    Assert.AreEqual("StatusReportResponse", status.Key);
                    // The harness leaves the modem COM port empty, so the modem status reports
                    // Unknown.
                    Assert.AreEqual("Unknown", status.Value.GetProperty("Modem").GetProperty("ReadyState").GetString());

                    // Settings are addressed by a dotted path and carried as strings, both when
                    // set and when read back.
                    Dictionary<string, string> port = new Dictionary<string, string> { { "TCPClientSettings.WorkerThreads", "3" } };
                    Assert.AreEqual("SystemSettingsResponse", client.Send(new SystemSettingsRequest { Action = SystemSettingsAction.Set, ReqSettings = port }).Key);
                    Assert.AreEqual("3", client.Send(new SystemSettingsRequest { ReqSettings = port }).Value.GetProperty("TCPClientSettings.WorkerThreads").GetString());
                    // A Set with no settings listed is refused.
                    Assert.AreEqual("SystemSettingsError", client.Send(new SystemSettingsRequest { Action = SystemSettingsAction.Set }).Key);

                    Assert.AreEqual("ExitResponse", client.Send(new ExitRequest("bye")).Key);
                    // After ExitResponse the server closes this connection, so the read hits end
                    // of stream and yields null; the silent client never sent a line and is closed
                    // by the timeout.
                    Assert.IsNull(client.ReadLine());
                    Assert.IsNull(silent.ReadLine());
                }
            }
        }

        private static AuthenticationRequest Login(string password)
        {
            return new AuthenticationRequest { Login = new LoginData { Username = "user", Password = password } };
        }

        /// <summary>
        /// A null phone leaves the config list empty, as Get and last known requests need; any
        /// other value, even empty, adds phonePrivate. Only the one given medium is allowed as
        /// bearer.
        /// </summary>
        private static DeviceConfigRequest Config(uint deviceID, ConfigRequestType action, string phone, TransportMedium medium)
        {
            ConfigRequest config = new ConfigRequest { DeviceID = deviceID, AllowedBearers = new List<TransportMedium> { medium } };
            if (phone != null)
            {
                config.ConfigList.Add(ConfigID.phonePrivate, phone);
            }

            return new DeviceConfigRequest { ConfigAction = action, DeviceIDs = new List<uint> { deviceID }, Configuration = config };
        }

        /// <summary>
        /// Connects to the UI client port, not the device listener port the trackers use.
        /// </summary>
        private static UIClient Connect(CentaurServer server)
        {
            return new UIClient(server.Settings.TCPClientSettings.Port);
        }

        /// <summary>
        /// A UI client: writes a request line, reads answer lines (event name and JSON).
        /// </summary>
        private sealed class UIClient : IDisposable
        {
            private readonly TcpClient tcp;

            private readonly StreamReader reader;

            private readonly StreamWriter writer;

            public UIClient(int port)
            {
                // The receive timeout makes a read with no answer throw after ten seconds instead
                // of hanging the test; ReadLine turns that into null.
                this.tcp = new TcpClient("localhost", port) { ReceiveTimeout = 10000 };
                this.reader = new StreamReader(this.tcp.GetStream());
                // AutoFlush sends each request line at once; without it Send would wait on an
                // answer to a request still buffered.
                this.writer = new StreamWriter(this.tcp.GetStream()) { AutoFlush = true };
            }

            public KeyValuePair<string, JsonElement> Send(ClientRequestBase request)
            {
                // The request is serialized with the handler's own JSON options, so property names
                // and enum forms match what the server parses.
                return this.Send(request.GetType().Name + " " + JsonSerializer.Serialize(request, request.GetType(), UIClientHandler.JsonOptions));
            }

            public KeyValuePair<string, JsonElement> Send(string line)
            {
                this.writer.WriteLine(line);
                // Returns the very next line, which is only the answer if no broadcast is queued
                // before it; tests that may see broadcasts use Read with a match.
                return this.Read();
            }

            /// <summary>
            /// Reads answers (responses and broadcasts) until one matches.
            /// </summary>
            public KeyValuePair<string, JsonElement> Read(Func<KeyValuePair<string, JsonElement>, bool> match)
            {
                KeyValuePair<string, JsonElement> answer;
                // Lines that do not match are read and dropped.
                while (!match(answer = this.Read()))
                {
                }

                return answer;
            }

            public KeyValuePair<string, JsonElement> Read()
            {
                string line = this.ReadLine();
                int space = line.IndexOf(' ');
                // Splits at the first space: "AddDevice [{...}]" gives key "AddDevice" and the
                // JSON array after the space.
                return new KeyValuePair<string, JsonElement>(line.Substring(0, space), JsonDocument.Parse(line.Substring(space + 1)).RootElement);
            }

            public string ReadLine()
            {
                // An IOException from the receive timeout or a reset connection is reported as
                // null, like end of stream.
                try
                {
                    return this.reader.ReadLine();
                }
                catch (IOException)
                {
                    return null;
                }
            }

            public void Dispose()
            {
                // Disposing the TcpClient closes the shared network stream under both reader and
                // writer.
                this.tcp.Dispose();
            }
        }
    }
}
