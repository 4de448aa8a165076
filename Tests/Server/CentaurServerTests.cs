using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using NUnit.Framework;
using WelvoVia.Centaur;
using WelvoVia.Centaur.CommunicationGateway;
using WelvoVia.Centaur.PositionDatabase;

namespace WelvoVia.Tests.Server
{
    /// <summary>
    /// Issue 6: the server started from its settings, against the stand-ins.
    /// </summary>
    [TestFixture]
    [NonParallelizable]
    public class CentaurServerTests
    {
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
                TextWriterTraceListener listener = new TextWriterTraceListener(trace);
                Trace.Listeners.Add(listener);
                try
                {
                    CentaurServer server = harness.Start();
                    uint id = harness.Register(ServerHarness.Imei);
                    string port = harness.Settings.ComHSettings.ListenerPort.ToString();

                    string line;
                    Process tracker = harness.StartStub("telic_tcp_tracker.py", "127.0.0.1 " + port + " " + ServerHarness.Imei, out line);
                    string answer = tracker.StandardOutput.ReadToEnd();
                    Assert.IsTrue(tracker.WaitForExit(15000));
                   
                    StringAssert.Contains("received", answer, "no ack on the socket");
                    Assert.AreEqual(1, Positions(server, id).Count);
                    Assert.IsNotNull(server.DevManager.GetDevice(id).DevicePosition);

                    Process stranger = harness.StartStub("telic_tcp_tracker.py", "127.0.0.1 " + port + " 359999999999999 --wait 2", out line);
                    StringAssert.Contains("no answer", stranger.StandardOutput.ReadToEnd());
                    Assert.IsTrue(stranger.WaitForExit(15000));
                    Assert.AreEqual(1, Positions(server, id).Count + Positions(server, 0).Count);
                    Assert.AreEqual(1, server.DevManager.GetAllDeviceIDs().Count);
                   
                    StringAssert.Contains("unknown device: '359999999999999'", trace.ToString());
                }
                finally
                {
                    Trace.Listeners.Remove(listener);
                }
            }
        }
    }
}
