/*
 * Starts a full CentaurServer through ServerHarness and drives it with helper processes: a TCP
 * tracker script, a modem on a pty and a serial tracker. Each test registers its devices before
 * Start, then checks results through the position database, the device manager, event
 * subscriptions and the request processor. Handle passes requests to the processor the way a
 * client would, and SetJob builds a one-setting configuration request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using NUnit.Framework;
using WelvoVia.Centaur;
using WelvoVia.Centaur.CommunicationGateway;
using WelvoVia.Centaur.PositionDatabase;
using WelvoVia.Centaur.Common;
using ConfigToolGUI;
using TrackingDevices.Velmefen;
using TrackingDevices.Velmefen.Configuration;
using WelvoVia.Centaur.ComHandler;
using WelvoVia.Centaur.DeviceConfig;
using WelvoVia.Centaur.ModuleRequests;

namespace WelvoVia.Tests.Server
{
    /// <summary>
    /// The server started from its settings, against the stand-ins.
    /// </summary>
    [TestFixture]
    [NonParallelizable]
    public class CentaurServerTests
    {
        /// <summary>
        /// Reads every stored position of one device, since an empty DBFilter applies no filtering.
        /// </summary>
        private static List<UnifiedPositionMessage> Positions(CentaurServer server, uint deviceID)
        {
            List<UnifiedPositionMessage> positions;
            server.PositionDB.Read(out positions, deviceID, new DBFilter());
            return positions;
        }

        [Test]
        [Timeout(60000)]
        public void TcpTrackerPositionIsStoredAndAckedOnlyWhenRegistered()
        {
            using (ServerHarness harness = new ServerHarness())
            using (StringWriter trace = new StringWriter())
            {
                // Trace.Listeners is shared across the process, so the listener is removed in
                // finally even when an assertion fails.
                TextWriterTraceListener listener = new TextWriterTraceListener(trace);
                Trace.Listeners.Add(listener);
                try
                {
                    // The first registered device gets ID 1.
                    uint id = harness.Register(ServerHarness.Imei);
                    CentaurServer server = harness.Start();

                    // Exit code 0 from the tracker script stands for an acknowledgement received
                    // on the socket, and exactly one position must then be stored.
                    Assert.AreEqual(0, harness.TcpTracker(ServerHarness.Imei).Exit(15000), "no ack on the socket");
                    Assert.AreEqual(1, Positions(server, id).Count);
                    Assert.IsNotNull(server.DevManager.GetDevice(id).DevicePosition);

                    // An unregistered IMEI must get no reply within the script's two-second wait.
                    // No position may be stored under any ID, including 0, and the device count
                    // must stay at one.
                    Assert.IsNotNull(harness.TcpTracker("359999999999999", "--wait 2").NextLine(l => l == "no answer", 15000), "a stranger was answered");
                    Assert.AreEqual(1, Positions(server, id).Count + Positions(server, 0).Count);
                    Assert.AreEqual(1, server.DevManager.GetAllDeviceIDs().Count);
                   
                    // The server must report the rejected identifier on its trace output.
                    StringAssert.Contains("unknown device: '359999999999999'", trace.ToString());
                }
                finally
                {
                    Trace.Listeners.Remove(listener);
                }
            }
        }
    
        [Test]
        [Timeout(150000)]
        public void SmsPositionThroughTheModemIsStored()
        {
            using (ServerHarness harness = new ServerHarness())
            {
                // The modem process runs on a pty. With "--sms", the tracker script's first output
                // line within 10 s is used as the SMS text.
                StandIn modem = harness.Run("modem_stub.py", string.Empty, true);
                string sms = harness.Run("telic_tcp_tracker.py", "- 0 " + ServerHarness.Imei + " --sms").NextLine(l => true, 10000);
                // Set before Start so the server opens the modem process's port.
                harness.Settings.ComHSettings.ModemCOMPort = modem.PortName;
                uint id = harness.Register(ServerHarness.Imei, "+41790001122");
                CentaurServer server = harness.Start();

                Assert.IsTrue(StandIn.Until(() => server.ComManager.ExternalConnectivity.Modem.ReadyState == ComHModemStatus.Registered, 100000), "modem not registered");
                // The sender matches the phone number registered for the device, and the position
                // must be stored under that device's ID.
                modem.Tell("SMS +41790001122 " + sms);
                Assert.IsTrue(StandIn.Until(() => Positions(server, id).Count == 1, 20000));
                // The stored event records that it came in by SMS.
                Assert.AreEqual(TransportMedium.SMS, ((ExtTelicEventInfo)Positions(server, id)[0].UserPayload).Medium);
                Assert.IsNotNull(server.DevManager.GetDevice(id).DevicePosition);

                // The ack goes back by SMS once the driver has read through the SIM. Stop waits up to
                // 30 s for a send in flight; the delivery report comes 1 s after the send is done.
                Assert.IsNotNull(modem.NextLine(l => l.StartsWith("SENT ") && l.Contains(" +41790001122 "), 40000), "no ack by SMS");
                // The delivery report must follow the SENT line within 5 s.
                Assert.IsNotNull(modem.NextLine(l => l.StartsWith("DELIVERED "), 5000), "no delivery report");
            }
        }

        [Test]
        [Timeout(60000)]
        public void SerialTrackerIsDetectedAndItsStatusAndConfigReachTheGateway()
        {
            using (ServerHarness harness = new ServerHarness())
            {
                // Replaces the dummy serial port with the tracker process's port; this must happen
                // before Start.
                harness.StartTracker();
                uint id = harness.Register(ServerHarness.SerialImei, serial: true);
                harness.Settings.AuthenticationSettings.EnableRightsManagement = false;
                CentaurServer server = harness.Start();
                List<object> statuses = new List<object>(), messages = new List<object>();
                // ComManager raises the status messages and Gateway the parsed gateway messages;
                // both are filtered to this device and locked, because events arrive on server
                // threads.
                server.ComManager.DeviceMsgReceived += (s, e) => { lock (statuses) { if (e.Payload.ClientID == id) statuses.Add(e.Payload.ParsedMessage); } };
                server.Gateway.DeviceMsgReceived += (s, e) => { lock (messages) { if (e.Payload.ClientID == id) messages.Add(e.Payload.ParsedMessage); } };

                harness.WaitForSerial(id);
                StatusRequest status = Handle(server, new StatusRequest { RequestedStatusGroups = StatusGroups.ConnectedDevices });
                // The status response lists serially connected device IDs under
                // "ConnectedDevicesSerial".
                CollectionAssert.Contains((List<uint>)status.Response["ConnectedDevicesSerial"], id);
                Assert.IsTrue(StandIn.Until(() => { lock (statuses) return statuses.Exists(m => m is VelmefenStatus); }), "no status");
                server.Gateway.SendMessage(id, new RawMessage("CONFIG=\r"));
                // The CONFIG= answer must reach Gateway subscribers as a VelmefenMessage carrying
                // a configuration payload.
                Assert.IsTrue(StandIn.Until(() => { lock (messages) return messages.Exists(m => m is VelmefenMessage && ((VelmefenMessage)m).Payload is ConfigPayloadBase); }), "no config");
            }
        }

        [Test]
        [Timeout(60000)]
        public void ConfigJobWaitsUntilTheTrackerConnects()
        {
            using (ServerHarness harness = new ServerHarness())
            {
                uint tcpID = harness.Register(ServerHarness.Imei);
                harness.Settings.AuthenticationSettings.EnableRightsManagement = false;
                CentaurServer server = harness.Start();
                List<ConfigJob> changes = new List<ConfigJob>();
                server.Configurator.ConfigRequestStatesChanged += (s, e) => { lock (changes) changes.Add(e.UpdatedJob); };

                // No tracker is connected yet, so the job stays Pending.
                DeviceConfigRequest waiting = Handle(server, SetJob(tcpID, TransportMedium.TCP));
                Assert.AreEqual(ConfigStatus.Pending, waiting.Response.ConfigList[ConfigID.phonePrivate].State);
                harness.TcpTracker(ServerHarness.Imei);
                // The waiting job must move to Sent once the TCP tracker connects.
                Assert.IsTrue(StandIn.Until(() => { lock (changes) return changes.Exists(j => j.DeviceID == tcpID && j.ConfigList[ConfigID.phonePrivate].State == ConfigStatus.Sent); }), "waiting job not sent on connect");
            }
        }

        [Test]
        [Timeout(60000)]
        public void StopThenStartAgainServesTrackers()
        {
            using (ServerHarness harness = new ServerHarness())
            {
                uint id = harness.Register(ServerHarness.Imei);
                CentaurServer server = harness.Start();
                server.Stop();
                // Both settings files must still exist after Stop.
                Assert.IsTrue(File.Exists(harness.Settings.DeviceManSettings.DevicesFile));
                Assert.IsTrue(File.Exists(harness.Settings.DevconfObserverSettings.FileName));
                // Start is called again on the same server object.
                server.Start();

                Assert.AreEqual(0, harness.TcpTracker(ServerHarness.Imei).Exit(15000), "no ack after restart");
                // The count of one shows that only the post-restart connection stored a position.
                Assert.AreEqual(1, Positions(server, id).Count);
            }
        }

        /// <summary>
        /// Builds a SetConfigRequest for one device with a single phonePrivate value and one
        /// allowed medium.
        /// </summary>
        private static DeviceConfigRequest SetJob(uint deviceID, TransportMedium medium)
        {
            ConfigRequest config = new ConfigRequest { DeviceID = deviceID, AllowedBearers = new List<TransportMedium> { medium } };
            config.ConfigList.Add(ConfigID.phonePrivate, "+41791112233");
            return new DeviceConfigRequest { ConfigAction = ConfigRequestType.SetConfigRequest, DeviceIDs = new List<uint> { deviceID }, Configuration = config };
        }

        /// <summary>
        /// HandleClientRequest takes the request by ref and may replace it; the cast back to T
        /// throws InvalidCastException if the replacement is of another type.
        /// </summary>
        private static T Handle<T>(CentaurServer server, T request) where T : ClientRequestBase
        {
            ClientRequestBase handled = request;
            server.RequestProcessor.HandleClientRequest(ref handled);
            return (T)handled;
        }
    }
}
