/*
 * Starts ATDriverIF on the port of a modem_stub.py process and walks one sequence: registration,
 * modem identity and network readings, a refused and an accepted SMS send with delivery report,
 * and an incoming SMS. Driver events arrive on other threads and are queued in
 * BlockingCollections, so the test thread waits on them with timeouts. Shutdown runs in finally,
 * before the modem process is disposed by the using block.
 */
using System;
using System.Collections.Concurrent;
using AT_ModemDriver;
using NUnit.Framework;

namespace WelvoVia.Tests.Modem
{
    [TestFixture]
    public class ATDriverTests
    {
        [Test, Timeout(90000)]
        public void DriverRegistersSendsReceivesAndReportsDelivery()
        {
            using (var modem = new StandIn("modem_stub.py"))
            {
                var driver = new ATDriverIF(new ModemDriverConfig { portName = modem.PortName });
                var states = new BlockingCollection<ATDriverState>();
                var infos = new BlockingCollection<ATInfoEventArgs>();
                var sms = new BlockingCollection<NewSMSEvArgs>();
                driver.NewDriverState += (s, e) => states.Add(e.DriverState);
                driver.EvATModem += (s, e) => { if (e is ATInfoEventArgs) infos.Add((ATInfoEventArgs)e); };
                driver.EvNewSMS += (s, e) => sms.Add(e);
                // Waits up to 15 s for an info event of the given kind and returns null if none
                // arrives.
                Func<ATDriverInfo, ATInfoEventArgs> nextInfo = info => StandIn.Take(infos, e => e.Info == info, 15000);

                Assert.AreEqual(ATDriverError.Ok, driver.Start(false));
                try
                {
                    ATDriverState state = ATDriverState.HW_NotInitialized;
                    // Each poll takes one state change with a 100 ms wait; earlier states are
                    // dropped until SW_Registered arrives, or until 45 s pass.
                    Assert.IsTrue(StandIn.Until(() => states.TryTake(out state, 100) && state == ATDriverState.SW_Registered, 45000),
                        "not registered");
                    // Signal power is polled for up to 15 s rather than read once, and the failure
                    // message shows the last value.
                    Assert.IsTrue(StandIn.Until(() => driver.GetSignalPower() == -76, 15000), "signal power " + driver.GetSignalPower());
                    Assert.AreEqual("356938035643809", driver.GetAllGSMSettings().imei);
                    Assert.AreEqual("Telit GE864-QUAD", driver.GetAllGSMSettings().modemtyp);
                    Assert.AreEqual("228012345678901", driver.GetAllGSMSettings().imsi);
                    Assert.AreEqual("07.02.504", driver.GetAllGSMSettings().firmware);
                    // Country and network codes are asserted only after the status flags report
                    // the network as known.
                    Assert.IsTrue(StandIn.Until(() => (driver.GetStatus() & GSM_Status.GSM_NETWORK_KNOWN) != 0, 15000), "network not known");
                    Assert.AreEqual("228", driver.GetAllGSMSettings().mcc);
                    Assert.AreEqual("01", driver.GetAllGSMSettings().mnc);

                    // No number and no SMS read yet to reply to: refused, and the state machine goes on.
                    Assert.AreEqual(ATDriverError.Ok, driver.SendSMS("", "nobody"));
                    Assert.IsNotNull(nextInfo(ATDriverInfo.SMSwithoutPhoneNo), "empty number not refused");

                    // Ok only means the send was accepted. MsgSent follows, and the modem process
                    // logs "SENT <id> <number> <text>". The delivery report then names SMS id 1
                    // and the number in clip.
                    Assert.AreEqual(ATDriverError.Ok, driver.SendSMS("+41791234567", "Hello tracker"));
                    Assert.IsNotNull(nextInfo(ATDriverInfo.MsgSent), "no MsgSent");
                    Assert.IsNotNull(modem.NextLine(l => l == "SENT 1 +41791234567 Hello tracker", 5000), "modem holds no such SMS");
                    ATInfoEventArgs delivered = nextInfo(ATDriverInfo.MsgDelivered);
                    Assert.IsNotNull(delivered, "no MsgDelivered");
                    Assert.AreEqual(1u, delivered.SMSId);
                    Assert.AreEqual("+41791234567", delivered.clip);

                    // Makes the modem process report an incoming SMS; the event carries the sender
                    // in No and the text as a char array.
                    modem.Tell("SMS +41790001111 Position please");
                    NewSMSEvArgs received;
                    Assert.IsTrue(sms.TryTake(out received, 20000), "no EvNewSMS");
                    Assert.AreEqual("+41790001111", received.No);
                    Assert.AreEqual("Position please", new string(received.SMS));
                }
                finally
                {
                    driver.Shutdown();
                }
            }
        }
    }
}
