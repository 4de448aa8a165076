/*
 * Runs the configuration tool's communication module against an external tracker process on a
 * serial port. It then checks that the job consumer sends queued configuration jobs one at a time.
 * The second job goes out only after the test removes the awaiting job and calls
 * SetConfigurationsReadyToProceed.
 */
using System.Collections.Generic;
using System.Linq;
using ConfigToolGUI;
using NUnit.Framework;
using SerialDeviceDetection;
using TrackingDevices.Velmefen;
using TrackingDevices.Velmefen.Configuration;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.DeviceProtocols;

namespace WelvoVia.Tests.ConfigTool
{
    /// <summary>
    /// The upload's configuration jobs, sent by the consumer over the gateway to the tracker
    /// stand-in: the next job goes only once the one sent is settled.
    /// </summary>
    [TestFixture, NonParallelizable]
    public class ConfigurationJobConsumerTests
    {
        [Test, Timeout(60000)]
        public void ConfigurationJobsGoToTheDeviceOneAtATime()
        {
            using (var tracker = new StandIn("tracker_stub.py"))
            using (var com = new Communication { ScanPortNames = new[] { tracker.PortName } })
            {
                com.Start(new List<DeviceProtocol> { new PicoTrac2StatusProtocol(), new VelmefenSerialProtocol() }, new List<Detector>());
                // Detecting the tracker on its port shows up as the Serial bearer for the device,
                // and the test waits up to 20 seconds for it.
                Assert.IsTrue(StandIn.Until(() => com.GetAvailableBearers(com.DeviceID).Contains(TransportMedium.Serial), 20000), "tracker not detected");
                var consumer = new ConfigurationJobConsumer();
                consumer.SetCommunicationModule(com);
                // The two jobs differ only in trackInterval, 120 and 240, so the line the tracker
                // receives shows which job was sent.
                consumer.ConfigureDevice(new ConfigurationJob { Settings = new Dictionary<ConfigID, string> { { ConfigID.trackInterval, "120" } }, Status = ConfigurationSendingStatus.ToSend });
                consumer.ConfigureDevice(new ConfigurationJob { Settings = new Dictionary<ConfigID, string> { { ConfigID.trackInterval, "240" } }, Status = ConfigurationSendingStatus.ToSend });

                // The fifth comma-separated field of the CONFIG command carries the interval.
                Assert.IsNotNull(tracker.NextLine(l => l.StartsWith("CMD CONFIG=") && l.Split(',')[4] == "120", 5000), "first job not sent");
                // No second CONFIG line within 1.5 seconds shows that the consumer is holding the
                // next job back.
                Assert.IsNull(tracker.NextLine(l => l.StartsWith("CMD CONFIG="), 1500), "second job sent before the first was settled");
                // Removing the awaiting job and then signalling readiness releases the next one.
                consumer.RemoveAwaitingJob();
                consumer.SetConfigurationsReadyToProceed();
                Assert.IsNotNull(tracker.NextLine(l => l.StartsWith("CMD CONFIG=") && l.Split(',')[4] == "240", 5000), "second job not sent");
                consumer.RemoveAwaitingJob();
                Assert.IsFalse(consumer.IsAwaitingJobs());
                consumer.Stop();
                // Readiness is signalled once more after Stop, before the module and the tracker
                // are disposed.
                consumer.SetConfigurationsReadyToProceed();
            }
        }
    }
}
