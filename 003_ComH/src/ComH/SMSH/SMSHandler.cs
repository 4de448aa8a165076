/*
 * Wraps the AT modem driver for SMS. It subscribes to driver events and republishes modem state,
 * errors, deliveries and incoming messages through Interface.ThrowEvent and NotifyHComIF. It also
 * makes sending synchronous: SendSMSTo starts a send and waits on SMSH_ARE. The EvATModem handler
 * sets SMSH_ARE once the driver reports MsgSent or MsgNotSent, passing the result back in
 * messagesent. A 5 s timer polls signal power and driver state in the background. The constructor
 * must finish before any send, and Stop ends the timer and shuts the driver down.
 */
using System;
using System.Text;
using System.Timers;
using System.Threading;

using AT_ModemDriver;
using ComH.Enums;
using System.Diagnostics;

namespace ComH.SMSH
{
    /// <summary>
    /// loads modemss settings and takes care of state transitions
    /// </summary>
    internal class SMSHandler
    {
        ATDriverIF ATDIF;


        /// <summary>
        /// Fires every 5000 ms on a thread-pool thread; it is started in the constructor and closed
        /// in Stop.
        /// </summary>
        System.Timers.Timer GetSignalPowerTimer;

        /// <summary>
        /// Auto-reset handshake between the driver's event thread and the thread blocked in
        /// SendSMSTo; one Set releases one waiter.
        /// </summary>
        AutoResetEvent SMSH_ARE;

        /// <summary>
        /// Outcome of the last send as reported by the driver; it is read only after SMSH_ARE is
        /// signalled or the wait times out.
        /// </summary>
        bool messagesent = false ;




        /// <summary>
        /// Gerr reports failure only through the UnableToStart branch. A constructor exception is
        /// rethrown, so the caller sees an exception rather than FailedToInitialise.
        /// </summary>
        internal SMSHandler(ref GenError Gerr)
		{
			ATDriverError err = ATDriverError.Ok;


            try
            {
                ATDIF = new ATDriverIF(Settings.SettingsComIF.Instance.ModemConfig);
            }
            catch (Exception e)
            {
                Trace.WriteLine("ModemError, received Exception: " + e.ToString());
                err = ATDriverError.UnableToStart;
                throw;
            }

            
            if (err == ATDriverError.UnableToStart)
            {
                Trace.WriteLine("ModemError: Unable to start Modem -> check: ComPort free; Modem connected");
                Gerr = GenError.FailedToInitialise;
                
            }
            else
            {
                Gerr = GenError.OK;

                ATDIF.EvNewSMS += new EventHandler<NewSMSEvArgs>(ATDIF_EvNewSMS);
                ATDIF.EvATModem += new EventHandler<EventArgs>(ATDIF_EvATModem);
                ATDIF.EvRS232Error += new EventHandler<RS232RxTxErrorEventArgs>(ATDIF_EvRS232Error);
                ATDIF.NewDriverState += new EventHandler<ATDriverStatusEventArgs>(ATDIF_NewDriverState);

                GetSignalPowerTimer = new System.Timers.Timer(5000);
                GetSignalPowerTimer.Elapsed += new ElapsedEventHandler(GetSignalPowerTimer_Elapsed);
                GetSignalPowerTimer.Start();

                // Created before ATDIF.Start, so no send-result event finds SMSH_ARE null.
                SMSH_ARE = new AutoResetEvent(false);

                ATDIF.Start(Settings.SettingsComIF.Instance.ModemConfig.logging);
            }
		}

        private void ATDIF_NewDriverState(object sender, ATDriverStatusEventArgs e)
        {
             // Each driver state change is republished with the signal power and band queried from
             // the driver at that moment.
             Interface.Interface.ThrowEvent( new Interface.ATModemStateEventArgs(e.DriverState, ATDIF.GetSignalPower(), ATDIF.GetAllGSMSettings().band));
        }


        /// <summary>
        /// mostly for information of user with debugging; user may watch sms-quality etc
        /// </summary>
        private void GetSignalPowerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Republishes the same kind of state event as a state change does, so subscribers get
            // updates even when the driver state has not changed.
            int SignalPower = ATDIF.GetSignalPower();

            GSM_Status status = ATDIF.GetStatus();
            GSM_Settings gsmset = ATDIF.GetAllGSMSettings();   
            ATDriverState state = ATDIF.GetDriverState();

            Interface.Interface.ThrowEvent(new Interface.ATModemStateEventArgs(state, SignalPower, gsmset.band));
        }

        /// <summary>
        /// Handler for RS232 errors
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ATDIF_EvRS232Error(object sender, RS232RxTxErrorEventArgs e)
        {
            // Copies the driver's caught exception and read/write flags into an interface
            // ATModemDriverError before notifying.
            Interface.ATModemDriverError err = new Interface.ATModemDriverError();
            {
                err.RS232Error = new Interface.RS232RxTxError()
                {
                    exception = e.CaughtException,
                    ErrorDuringRead = e.ErrorDuringRead,
                    ErrorDuringWrite = e.ErrorDuringWrite,
                };
            }
            NotificationH.NotifyHComIF.ErrorNotify(err);
        }

        private void ATDIF_EvATModem(object sender, EventArgs e)
        {
            if (e is ATErrorEventArgs)
            {
                ATErrorEventArgs ev = (ATErrorEventArgs)e;
                Interface.ATModemDriverError err = new Interface.ATModemDriverError();
                // The driver's error code is converted by numeric value, so both enums must keep
                // matching values.
                err.ATModemError = (Interface.ModemError)ev.ErrorCode;
                NotificationH.NotifyHComIF.ErrorNotify(err);
            }
            else if (e is ATInfoEventArgs)
            {
                ATInfoEventArgs ev = (ATInfoEventArgs)e;

                // Only the two send results release a waiting SendSMSTo. messagesent is assigned
                // before SMSH_ARE.Set, so the waiter reads the outcome of this send.
                if (ev.Info == ATDriverInfo.MsgSent || ev.Info == ATDriverInfo.MsgNotSent ) 
                {
                     Trace.WriteLine(" 2 Modem notify msgsend received! -> going to release sms transmitter thread");
                    if (ev.Info ==ATDriverInfo.MsgSent)
                        messagesent = true;
                    else
                    {
                        messagesent = false;
                    }
                    SMSH_ARE.Set();
                }

                if (ev.Info == ATDriverInfo.MsgDelivered)
                {
                    // Delivery reports are forwarded as events with the number and SMS id,
                    // independent of any pending send.
                    Interface.Interface.ThrowEvent(new Interface.SMSDeliveredEventArgs(ev.clip, ev.SMSId));
                }             
            }
        }

        private void ATDIF_EvNewSMS(object sender, NewSMSEvArgs e)
        {
            //create msgelement
            string Msg = new string(e.SMS);
            // The chars are turned back into bytes with ASCII, so any character outside 0–127
            // becomes '?' in Msg.
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

            Interface.MsgElement MsgElement = new Interface.MsgElement()
            {
                ComPath = Interface.ComPath.SMS,
                Flag = Interface.MsgFlags.received,
                PhoneNum = e.No,
                Timestamp = DateTime.Now,

                Msg = encoding.GetBytes(Msg)
            };

            NotificationH.NotifyHComIF.MsgNotify(MsgElement);
        }

        /// <summary>
        /// Stops
        /// </summary>
        internal void Stop()
        {
            ATDIF.EvNewSMS -= new EventHandler<NewSMSEvArgs>(ATDIF_EvNewSMS);
            ATDIF.EvATModem -= new EventHandler<EventArgs>(ATDIF_EvATModem);
            ATDIF.EvRS232Error -= new EventHandler<RS232RxTxErrorEventArgs>(ATDIF_EvRS232Error);

            // Stopping and closing the timer before ATDIF.Shutdown stops further signal polls from
            // being scheduled against the driver.
            GetSignalPowerTimer.Stop();
            GetSignalPowerTimer.Close();

            ATDIF.Shutdown();
            ATDIF = null;       
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="num">telephone number to send sms to</param>
        /// <param name="msg">the text (max: 160 chars, no special signs as increment/decrement)</param>
        /// <returns>OK or Error </returns>
        internal ErrSMSH SendSMSTo(string num, string msg)
        {
            ATDriverError error = ATDriverError.Ok;

            // Reset discards any signal left from an earlier result before this send starts
            // waiting.
            SMSH_ARE.Reset();
            error = ATDIF.SendSMS(num, msg);

            if (error == ATDriverError.Ok)
            {
                 Trace.WriteLine(" 1 'SendSMS' triggered -> goint to wait for modem to response");

                messagesent = false;

                // Waits up to 30 s for the modem's result. A timeout is reported as Error.
                if (SMSH_ARE.WaitOne(30000, false))
                {
                    Trace.WriteLine(" 3 sms transmitter released due to set ");
                }
                else
                {
                    Trace.WriteLine(" 3 sms transmitter released due to timeout");
                    error = ATDriverError.Error; //timeout
                }
          
            }

            // OK needs both an accepted command and a MsgSent report; a driver rejection, a
            // MsgNotSent report or the 30 s timeout all give Error. Example: the driver returns Ok
            // and the modem reports MsgNotSent after 4 s, so messagesent is false and Error is
            // returned.
            if (error == ATDriverError.Ok && messagesent)
                return ErrSMSH.OK;
            else
            {
                 Trace.WriteLine("Error occured during sending SMS: " + error.ToString());
                return ErrSMSH.Error;
            }
        }
    }
}
