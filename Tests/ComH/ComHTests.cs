/*
 * Exercises the ComH Interface singleton over a real loopback TCP connection and over a modem
 * reached through the process that StandIn starts, and checks how ComHDLLV2MsgXChange reports
 * modem errors. Incoming data reaches the tests through the Callbacks sink, which queues every
 * message so a test can wait for one on a given path; connections and modem state arrive as
 * events. Since Interface.Instance is shared, each live test subscribes its handler before
 * InitialiseComH, and in finally it unsubscribes and calls ShutdownComH so the next test starts
 * without them.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using AT_ModemDriver;
using ComH.Interface;
using NUnit.Framework;
using WelvoVia.Centaur.ComHandler;

namespace WelvoVia.Tests.ComH
{
    [TestFixture]
    public class ComHTests
    {
        private class Callbacks : ICallbacks
        {
            /// <summary>
            /// Messages are queued so the test thread can block until one arrives; ComHMsgs casts
            /// each one to MsgElement, so an object of any other type throws there.
            /// </summary>
            public readonly BlockingCollection<MsgElement> Msgs = new BlockingCollection<MsgElement>();
            public void ComHStatus(object status) { }
            public void ComHErrors(object error) { }
            public void ComHMsgs(object msg) { Msgs.Add((MsgElement)msg); }

            /// <summary>
            /// Waits up to 15 seconds for a message that matches; the assertions treat a null
            /// result as nothing having arrived.
            /// </summary>
            public MsgElement Next(Func<MsgElement, bool> match)
            {
                return StandIn.Take(Msgs, match, 15000);
            }
        }

        [Test, Timeout(60000)]
        public void TcpClientIsServedUntilShutdownFreesThePort()
        {
            int port = StandIn.FreePort();
            var callbacks = new Callbacks();
            var connected = new BlockingCollection<uint>();
            // The socket ID from the connect event is what received messages carry as Dest_Source
            // and what SendMsg needs to reach this client.
            EventHandler<ClientConnectedEventArgs> onConnect = (s, e) => connected.Add(e.socketID);
            Interface.Instance.ClientConnEvent += onConnect;
            // UseModem is false, so only the TCP listener is started.
            Interface.Instance.InitialiseComH(callbacks, new ComHSettingsBase { ListenerPort = port, UseModem = false });
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    uint id;
                    // Waits up to five seconds for the connect event before any data is sent.
                    Assert.IsTrue(connected.TryTake(out id, 5000), "no ClientConnEvent");

                    client.GetStream().Write(Encoding.ASCII.GetBytes("PING"), 0, 4);
                    MsgElement rx = callbacks.Next(m => m.ComPath == ComPath.TCP);
                    Assert.IsNotNull(rx, "received bytes not reported");
                    Assert.AreEqual(MsgFlags.received, rx.Flag);
                    Assert.AreEqual(id, rx.Dest_Source);
                    Assert.AreEqual("PING", rx.GetMsgAsString());

                    Interface.Instance.SendMsg(Encoding.ASCII.GetBytes("PONG"), id);
                    var buffer = new byte[4];
                    client.ReceiveTimeout = 5000;
                    int n = 0;
                    // A stream read may return fewer bytes than asked for, so reading repeats
                    // until all four have arrived; ReceiveTimeout bounds each read at five
                    // seconds.
                    while (n < 4)
                        n += client.GetStream().Read(buffer, n, 4 - n);
                    Assert.AreEqual("PONG", Encoding.ASCII.GetString(buffer));
                    Assert.GreaterOrEqual(Interface.Instance.GetCurrentServerLoad(), 0);
                }
            }
            finally
            {
                Interface.Instance.ClientConnEvent -= onConnect;
                Interface.Instance.ShutdownComH();
            }
            // Binding a new listener to the same port works only if ShutdownComH released it;
            // otherwise Start throws and the test fails.
            var again = new TcpListener(IPAddress.Any, port);
            again.Start();
            again.Stop();
        }

        [Test]
        public void ModemErrorsReportedByComHRaiseTheModemErrorEvent()
        {
            var exchange = new ComHDLLV2MsgXChange(new BasicComHSettingsBase());
            ModemError reported = ModemError.NOERROR;
            exchange.ModemErrorDetected += (s, e) => reported = e.ModemError;
            ((ICallbacks)exchange).ComHErrors(new ATModemDriverError { ATModemError = ModemError.NOSIM });
            Assert.AreEqual(ModemError.NOSIM, reported);
        }

        [Test, Timeout(90000)]
        public void ModemSendsAndReceivesSmsAndReportsItsState()
        {
            using (var modem = new StandIn("modem_stub.py"))
            {
                var callbacks = new Callbacks();
                var states = new BlockingCollection<ATModemStateEventArgs>();
                EventHandler<ATModemStateEventArgs> onState = (s, e) => states.Add(e);
                Interface.Instance.ATModemStateEvent += onState;
                var settings = new ComHSettingsBase { ListenerPort = StandIn.FreePort(), UseModem = true };
                // ComH reaches the modem through PortName, the port exposed by the process that
                // StandIn started.
                settings.ModemConfig.portName = modem.PortName;
                Interface.Instance.InitialiseComH(callbacks, settings);
                try
                {
                    ATModemStateEventArgs state = null;
                    // State events are taken one at a time until one reports SW_Registered at -76
                    // dBm, for up to 45 seconds; every earlier state is discarded.
                    Assert.IsTrue(StandIn.Until(() => states.TryTake(out state, 100)
                        && state.DriverState == ATDriverState.SW_Registered && state.SignalPowerdbm == -76, 45000),
                        "modem state never reported registered with signal power");

                    Interface.Instance.SendMsg(Encoding.ASCII.GetBytes("CONFIG=?"), "+41791234567");
                    // The line read back from the modem process shows the SMS went out with its
                    // number and text unchanged.
                    Assert.IsNotNull(modem.NextLine(l => l == "SENT 1 +41791234567 CONFIG=?", 20000), "SMS not sent");

                    // Tell makes the modem deliver an incoming SMS, which must reach the callbacks
                    // as an SMS-path message with the sender and the text split apart.
                    modem.Tell("SMS +41795550000 hello ComH");
                    MsgElement rx = callbacks.Next(m => m.ComPath == ComPath.SMS);
                    Assert.IsNotNull(rx, "incoming SMS not reported");
                    Assert.AreEqual("+41795550000", rx.PhoneNum);
                    Assert.AreEqual("hello ComH", rx.GetMsgAsString());
                }
                finally
                {
                    Interface.Instance.ATModemStateEvent -= onState;
                    Interface.Instance.ShutdownComH();
                }
            }
        }
    }
}
