/*
 * Runs one Communication gateway against a tracker_stub.py process on a serial port and checks
 * detection, configuration reads and writes, message generation and stop/start. SetUp builds a new
 * tracker, gateway and message collection for every test, subscribes the collection to
 * DeviceMsgReceived and blocks until the tracker is found; TearDown disposes both. Requests go out
 * through SendMessage to com.DeviceID, and parsed answers are taken back from the collection by
 * Next, which Read wraps for a single request line. Some tests also read the tracker process's own
 * output through NextLine to see what reached the device.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ConfigToolGUI;
using Devices.DeviceImplementation;
using NUnit.Framework;
using PribeRix.TrackingDevices.Velmefen.Configuration;
using SerialDeviceDetection;
using TrackingDevices.Velmefen;
using TrackingDevices.Velmefen.Configuration;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.CommunicationManagement;
using WelvoVia.Centaur.DeviceConfig;
using WelvoVia.Centaur.DeviceProtocols;

namespace WelvoVia.Tests.Gateway
{
    /// <summary>
    /// The single-device gateway as the configuration tool starts it, against the tracker stand-in.
    /// </summary>
    [TestFixture, NonParallelizable]
    public class GatewayTests
    {
        /// <summary>
        /// Passed to the tracker process on its command line and expected back as the identifier
        /// the gateway detects.
        /// </summary>
        private const string Imei = "353270040556677";
        private StandIn tracker;
        private Communication com;
        /// <summary>
        /// Filled by the DeviceMsgReceived handler on the gateway's threads and drained by Next on
        /// the test thread; SetUp replaces it for each test.
        /// </summary>
        private BlockingCollection<DeviceMsgReceivedEventArgs> received;

        [SetUp]
        public void StartGateway()
        {
            tracker = new StandIn("tracker_stub.py", "--imei " + Imei);
            com = new Communication { ScanPortNames = new[] { tracker.PortName } };
            // The handler captures this local rather than the field, so it keeps adding to this
            // test's collection.
            var messages = received = new BlockingCollection<DeviceMsgReceivedEventArgs>();
            com.DeviceMsgReceived += (s, e) => messages.Add(e);
            // Kept apart from SetUp so the stop/start test can run detection again on the same
            // gateway.
            Start();
        }

        private void Start()
        {
            // The status protocol is listed before the serial protocol, and no detectors are
            // given. The wait polls the bearers of com.DeviceID for up to 20 s, and SetUp fails if
            // Serial never appears.
            com.Start(new List<DeviceProtocol> { new PicoTrac2StatusProtocol(), new VelmefenSerialProtocol() }, new List<Detector>());
            Assert.IsTrue(StandIn.Until(() => com.GetAvailableBearers(com.DeviceID).Contains(TransportMedium.Serial), 20000), "tracker not detected");
        }

        [TearDown]
        public void StopGateway()
        {
            // Null-conditional calls let TearDown run even when SetUp failed before creating one
            // of the objects.
            com?.Dispose();
            tracker?.Dispose();
            com = null;
            tracker = null;
        }

        /// <summary>
        /// Returns the parsed payload of the first received message that is a T and satisfies
        /// match, or null when none arrives within timeoutMs.
        /// </summary>
        private T Next<T>(Func<T, bool> match, int timeoutMs = 5000) where T : class
        {
            // The type test comes before the cast, so match is only ever called with a T.
            DeviceMsgReceivedEventArgs e = StandIn.Take(received, r => r.Payload.ParsedMessage is T && match((T)r.Payload.ParsedMessage), timeoutMs);
            return e == null ? null : (T)e.Payload.ParsedMessage;
        }

        /// <summary>
        /// Appends the carriage return that ends a device command line, then waits up to 5 s for a
        /// VelmefenMessage whose payload is a TPayload, and fails the test if none comes.
        /// </summary>
        private TPayload Read<TPayload>(string request) where TPayload : class
        {
            com.SendMessage(com.DeviceID, new RawMessage(request + "\r"));
            VelmefenMessage answer = Next<VelmefenMessage>(m => m.Payload is TPayload);
            Assert.IsNotNull(answer, request + " not answered");
            return answer.Payload as TPayload;
        }

        [Test, Timeout(60000)]
        public void TrackerIsDetectedWithModelAndImei()
        {
            // The detected device implementation type and the IMEI must both come from the
            // tracker's own replies.
            Assert.IsInstanceOf<Picotrack2DeviceImpl>(com.SerialDeviceSetup.GetDeviceType());
            Assert.AreEqual(Imei, com.SerialDeviceSetup.DeviceIdentifierString);
        }

        [Test, Timeout(60000)]
        public void ConfigurationReadRequestsAreAnsweredAndParsed()
        {
            // Each request line is answered with its own payload type; "AREA=1" asks for area 1,
            // and its answer carries the identifier "1".
            BasicConfig basic = Read<BasicConfig>("CONFIG=");
            Assert.AreEqual("+41791234567", basic.Configurations.Configs[ConfigID.phoneWelvoVia]);
            IPConfig ip = Read<IPConfig>("IPCONFIG=");
            Assert.AreEqual("localhost", ip.Configurations.Configs[ConfigID.comServerAdress]);
            AreaConfig area = Read<AreaConfig>("AREA=1");
            Assert.AreEqual("1", area.Configurations.Configs[ConfigID.AreaIdentifier]);
        }

        // The scanner passes the port every second or so; none of its lines may go to the probe
        // while the device handler holds the port.
        [Test, Timeout(60000)]
        public void NoAnswerIsLostWhileTheScannerRuns()
        {
            // Fifteen requests, each with 1 s to be answered and a 200 ms pause, take up to about
            // 18 s. This spans several scanner passes, and one lost answer leaves the count below
            // 15.
            int answered = 0;
            for (int i = 0; i < 15; i++)
            {
                com.SendMessage(com.DeviceID, new RawMessage("CONFIG=\r"));
                if (Next<VelmefenMessage>(m => m.Payload is BasicConfig, 1000) != null)
                    answered++;
                System.Threading.Thread.Sleep(200);
            }
            Assert.AreEqual(15, answered);
        }

        [Test, Timeout(60000)]
        public void WrittenConfigurationIsStoredAndAcknowledged()
        {
            // Only the state of the trackInterval item is recorded; jobs without that item are
            // ignored.
            var states = new BlockingCollection<ConfigStatus>();
            com.DeviceConfig.ConfigRequestStatesChanged += (s, e) =>
            {
                ConfigurationItem item;
                if (e.UpdatedJob.ConfigList.TryGetValue(ConfigID.trackInterval, out item))
                    states.Add(item.State);
            };
            // Only the serial bearer is allowed for this job.
            var request = new ConfigRequest { DeviceID = com.DeviceID };
            request.AllowedBearers.Add(TransportMedium.Serial);
            request.ConfigList.Add(ConfigID.trackInterval, "120");
            com.DeviceConfig.RegisterConfig(request);

            // The tracker echoes each command as "CMD ..."; splitting "CMD CONFIG=a,,,,120" at
            // commas gives five fields, and field 4 is the interval "120".
            Assert.IsNotNull(tracker.NextLine(l => l.StartsWith("CMD CONFIG=") && l.Split(',')[4] == "120", 5000), "write not sent");
            ConfigStatus state;
            // Discards states until Acknowledged arrives or 5 s pass with no change. On a timeout,
            // TryTake sets state to the enum's default value, and the assertion below reports the
            // failure.
            while (states.TryTake(out state, 5000) && state != ConfigStatus.Acknowledged) { }
            Assert.AreEqual(ConfigStatus.Acknowledged, state);
            // Reading the configuration back shows that the device stored the value, not just
            // acknowledged it.
            Assert.AreEqual("120", Read<BasicConfig>("CONFIG=").Configurations.Configs[ConfigID.trackInterval]);
        }

        [Test, Timeout(60000)]
        public void DeviceMessagesAreMadeForEachConfigSet()
        {
            // Three settings that fall into two sets: the basic CONFIG line and the IPCONFIG line.
            var configs = new Dictionary<ConfigID, string>
            {
                { ConfigID.phoneWelvoVia, "+41790001122" }, { ConfigID.trackInterval, "60" },
                { ConfigID.comServerAdress, "localhost" }
            };
            // The configuration tool's FTP tab asks for the UDP medium; the set that takes the most
            // entries comes first.
            CollectionAssert.AreEqual(new[] { "CONFIG=+41790001122,,,,60\r", "IPCONFIG=localhost\r" },
                com.GetDeviceMessages(configs, TransportMedium.UDP).Select(m => m.GetMessage()));

            // STD3x commands use a key and colon, one carriage-return line per command.
            var std = new Dictionary<Std3xCommandsId, string> { { Std3xCommandsId.APN, "internet" } };
            CollectionAssert.AreEqual(new[] { "APN:internet\r" }, com.GetDeviceMessages(std, TransportMedium.Serial).Select(m => m.GetMessage()));

            // A bare request string produces no device messages for the serial medium.
            CollectionAssert.IsEmpty(com.GetDeviceMessages("CONFIG=", TransportMedium.Serial));
        }

        [Test, Timeout(60000)]
        public void RawMessageReachesDeviceAndStatusLinesArrive()
        {
            com.SendMessage(com.DeviceID, new RawMessage("TRACE=getcfg\r"));
            Assert.IsNotNull(tracker.NextLine(l => l == "CMD TRACE=getcfg", 5000));
            // Sending TRACE=getcfg makes the tracker report status lines; the battery value must
            // be four digits starting with 4, such as "4012".
            VelmefenStatus battery = Next<VelmefenStatus>(s => s.statusType == StatusType.BatteryVoltage);
            Assert.IsNotNull(battery, "no battery status");
            StringAssert.IsMatch("^4[0-9]{3}$", battery.Payload);
        }

        [Test, Timeout(90000)]
        public void StopReleasesPortAndStartFindsDeviceAgain()
        {
            // Lists this process's open descriptors under /proc/self/fd and checks whether any
            // symlink resolves to the tracker's port path, which only works where /proc exists.
            Func<bool> portOpen = () => Directory.GetFiles("/proc/self/fd").Any(fd => new FileInfo(fd).LinkTarget == tracker.PortName);
            Assert.IsTrue(portOpen());
            // Stop must clear IsRunning and close the port handle.
            com.Stop();
            Assert.IsFalse(com.IsRunning);
            Assert.IsFalse(portOpen(), "port still open");

            // The same Communication object must find and identify the device again after Stop.
            Start();
            Assert.IsInstanceOf<Picotrack2DeviceImpl>(com.SerialDeviceSetup.GetDeviceType());
        }
    }
}
