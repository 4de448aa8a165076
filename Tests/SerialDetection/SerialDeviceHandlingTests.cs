/*
 * Runs SerialDeviceHandling against a tracker_stub.py process on one scanned port, with tracing
 * into a temporary file, and follows the device through connect, a sent command, keyed data
 * events, trace output and disconnect. Event handlers feed BlockingCollections that the test waits
 * on with timeouts. The finally block disposes the handler and the tracker and deletes the trace
 * file.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using NUnit.Framework;
using SerialDeviceDetection;

namespace WelvoVia.Tests.SerialDetection
{
    [TestFixture]
    public class SerialDeviceHandlingTests
    {
        [Test, Timeout(60000)]
        public void TrackerOnConfiguredPortIsFoundTracedAndLost()
        {
            // A GUID in the name gives each run its own trace file in the temp folder.
            string trace = Path.Combine(Path.GetTempPath(), "welvovia_trace_" + Guid.NewGuid().ToString("N") + ".log");
            var tracker = new StandIn("tracker_stub.py", "--imei 353270040998877");
            var handling = new SerialDeviceHandling(1, 4096) { ScanPortNames = new[] { tracker.PortName } };
            var connected = new BlockingCollection<string>();
            var disconnected = new BlockingCollection<string>();
            var data = new BlockingCollection<DeviceDataEventArgs>();
            handling.DeviceConnected += (s, e) => connected.Add(e.ComPortName);
            handling.DeviceDisconnected += (s, e) => disconnected.Add(e.ComPortName);
            handling.NewDeviceData += (s, e) => data.Add(e);
            // Tracing is switched on before scanning starts.
            handling.StartTracing(trace);
            handling.Start();
            try
            {
                string port;
                Assert.IsTrue(connected.TryTake(out port, 15000), "tracker not found");
                Assert.AreEqual(tracker.PortName, port);

                handling.Send("TRACE=getcfg\r\n");
                Assert.IsNotNull(tracker.NextLine(l => l == "CMD TRACE=getcfg", 5000), "Send did not reach the tracker");
                DeviceDataEventArgs e;
                string model = null, imei = null;
                // Stops once both keys have been seen, or when 5 s pass with no data. DataString
                // keeps the key, so the IMEI line still begins with "CIMEI=<".
                while ((model == null || imei == null) && data.TryTake(out e, 5000))
                {
                    if (e.DataKey == "SW-V:") model = e.DataString;
                    if (e.DataKey == "CIMEI=<") imei = e.DataString;
                }
                Assert.AreEqual("SW-V: pit2 1.00 180809", model);
                Assert.AreEqual("CIMEI=<353270040998877>", imei);

                Func<string> traced = () =>
                {
                    // FileShare.ReadWrite lets this reader open the file while the handler still
                    // holds it for writing.
                    using (var reader = new StreamReader(new FileStream(trace, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        return reader.ReadToEnd();
                };
                // Polls the trace file for up to 5 s, and the failure message includes what was
                // written.
                Assert.IsTrue(StandIn.Until(() => traced().Contains("D:MAIN"), 5000), "trace lines not written: " + traced());
                StringAssert.Contains("SW-V: pit2 1.00 180809", traced());

                // Ending the tracker process must lead to DeviceDisconnected within 15 s.
                tracker.Dispose();
                Assert.IsTrue(disconnected.TryTake(out port, 15000), "no DeviceDisconnected");
            }
            finally
            {
                handling.Dispose();
                tracker.Dispose();
                File.Delete(trace);
            }
        }
    }
}
