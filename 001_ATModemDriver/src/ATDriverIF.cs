using System;

namespace AT_ModemDriver
{
    /// <summary>
    /// Stellt die Schnittstelle zwischen Treiber und Anwendung dar
    /// </summary>
    public class ATDriverIF
    {
        #region Events
        /// <summary>
        /// Eventhandler, dem auftritt, wenn eine neue SMS empfangen wird
        /// </summary>
        public event EventHandler<NewSMSEvArgs> EvNewSMS;

        /// <summary>
        /// Eventhandler, dem auftritt, wenn der ModemDriver eine Nachricht/Fehler
        /// </summary>
        public event EventHandler<EventArgs> EvATModem;

        /// <summary>
        /// Eventhandler, dem auftritt, wenn der ModemDriver eine Nachricht/Fehler
        /// </summary>
        /// <param name="args"></param>
        private void OnEvATModemError(ATErrorEventArgs args)
        {
            // Copying the delegate first means a handler removed on another thread cannot turn the
            // field null between the check and the call.
            EventHandler<EventArgs> tmpEvent = EvATModem;
            if (tmpEvent != null)
            {
                tmpEvent(this, args);
            }
        }

        private void OnEvATModemInfo(ATInfoEventArgs args)
        {
            // Info and error arguments are raised on the same EvATModem event, so subscribers must
            // test the runtime type of the args.
            EventHandler<EventArgs> tmpEvent = EvATModem;
            if (tmpEvent != null)
            {
                tmpEvent(this, args);
            }
        }

        /// <summary>
        /// Eventhandler, der auftritt, wenn ein RS232-Error entdeckt wird
        /// </summary>
        public event EventHandler<RS232RxTxErrorEventArgs> EvRS232Error;

        /// <summary>
        /// Eventhandler, dem auftritt, wenn der Konfigurationszustand des Treibers/Modems wechselt
        /// </summary>
        public event EventHandler<ATDriverStatusEventArgs> NewDriverState;

        private void OnNewDriverState(ATDriverStatusEventArgs EvA)
        {
            EventHandler<ATDriverStatusEventArgs> topicChanged = NewDriverState;
            if (topicChanged != null)
            {
                // This invokes the field rather than the local copy, so it loses the protection
                // the copy was taken for.
                NewDriverState(this, EvA);
            }
        }
        #endregion

        /// <summary>
        /// Static, so every ATDriverIF instance in the process shares one driver state.
        /// </summary>
        static public ATDriverState state { get; set; }
 
        private RS232 rs232;
        private MainFSM FSM;
        GSM_Settings gsm_set;
        GSM_SMSInbox gsm_inbox;
        GSM_SMSOutbox gsm_outbox;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="modemConfig">Konfiguration des Treibers</param>
        public ATDriverIF(ModemDriverConfig modemConfig)
        {
            // Only the error event is attached here; rs232_NewRS232State is never subscribed,
            // though Shutdown unsubscribes it.
            rs232 = new RS232(modemConfig.portName, modemConfig.Baudrate);
            rs232.RS232RxTxErrorDetected += new EventHandler<RS232RxTxErrorEventArgs>
                    (rs232_RS232RxTxErrorDetected);

            //gesamte Steuerung übernimmt der MainFSM
            FSM = new MainFSM(rs232,modemConfig);
            // The FSM is created with the config before Start, but it does no port work until
            // Start opens the port.
            FSM.ATDriverEvent += new EventHandler<EventArgs>(
                        FSM_ATDriverEvent);
            FSM.NewATDriverState += new EventHandler<ATDriverStatusEventArgs>
                                (FSM_NewATDriverState);
        }

        private void rs232_NewRS232State(object sender, RS232StateEventArgs e)
        {
            // Turns a serial state change into a driver state event.
            OnNewDriverState(new ATDriverStatusEventArgs(e.state));
        }

        private void FSM_NewATDriverState(object sender, ATDriverStatusEventArgs e)
        {
            OnNewDriverState(e);   
        }

        private void rs232_RS232RxTxErrorDetected(object sender, RS232RxTxErrorEventArgs e)
        {
            EventHandler<RS232RxTxErrorEventArgs> RS232RxTxE = EvRS232Error;
            if (RS232RxTxE != null)
            {
                RS232RxTxE(this, e);
            }
        }

        /// <summary>
        /// Fehlerbehandlung
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FSM_ATDriverEvent(object sender,EventArgs e)
        {

            if (e is ATErrorEventArgs)
            {
                // Forwards only the error code, in a fresh args object, so subscribers never get
                // the FSM's own instance.
                ATErrorEventArgs E=(ATErrorEventArgs)e;
                ATErrorEventArgs ATErrE = new ATErrorEventArgs();
                ATErrE.ErrorCode = E.ErrorCode;
                this.OnEvATModemError(ATErrE);
                return;
            }

            if (e is ATInfoEventArgs)
            {
                ATInfoEventArgs ATInfoE=(ATInfoEventArgs)e;

                if (ATInfoE.Info == ATDriverInfo.NewMsg)
                {
                    // The inbox reference must be fetched before its fields are read, because
                    // gsm_inbox is null until the first GetRefs call.
                    GetRefs();
                    EventHandler<NewSMSEvArgs> NewSMSE = EvNewSMS;
                    if (NewSMSE != null)
                    {
                        NewSMSEvArgs args = new NewSMSEvArgs();
                        // The fields are read at the moment the event fires; a later message can
                        // overwrite the inbox and change what the next event sees.
                        args.No = gsm_inbox.number;
                        args.SMS = gsm_inbox.data;
                        args.time = gsm_inbox.time;
                        NewSMSE(this, args);
                    }                    
                    return;
                }
                else if (ATInfoE.Info == ATDriverInfo.MsgSent)
                {
                    GetRefs();
                    ATInfoEventArgs ATInfoArgs = new ATInfoEventArgs();
                    ATInfoArgs.Info = ATInfoE.Info;
                    this.OnEvATModemInfo(ATInfoArgs);
                    return;
                }
                else
                {                    
                    // Every other info value is passed on unchanged, including OK, MsgNotSent and
                    // MsgDelivered.
                    this.OnEvATModemInfo(ATInfoE);    
                }
                
            }

                           
        }

        #region public
        /// <summary>
        /// Treiber starten. Dazu USB-Modem am USB-Hub anstecken (bzw. an die freigegebene Schnittstelle).
        /// </summary>
        /// <returns>ATDRIVER_OK, falls die Schnittstelle geöffnet und der Treiber erfolgreich gestartet werden konnte.</returns>
        public ATDriverError Start(bool logging)
        {
            //1. RS232 starten
            try
            {
                // Any exception while opening the port is turned into Error, and the FSM is then
                // never started.
                rs232.Open();
            }
            catch
            {
                return ATDriverError.Error;
            }

            // The logging flag here takes effect, not ModemDriverConfig.logging.
            FSM.Start(logging);
           
            return ATDriverError.Ok;           
        }

       
        /// <summary>
        /// Treiber und Schnittstelle schließen
        /// </summary>
        public void Shutdown()
        {
            // Terminated is raised before the FSM stops, so handlers can learn that they must no
            // longer touch the port.
            OnEvATModemInfo(new ATInfoEventArgs(ATDriverInfo.Terminated));

            FSM.Stop();

            FSM.ATDriverEvent -= new EventHandler<EventArgs>(
                            FSM_ATDriverEvent);
            FSM.NewATDriverState -= new EventHandler<ATDriverStatusEventArgs>
                                (FSM_NewATDriverState);

            rs232.RS232RxTxErrorDetected -= new EventHandler<RS232RxTxErrorEventArgs>
                    (rs232_RS232RxTxErrorDetected);
            rs232.NewRS232State -= new EventHandler<RS232StateEventArgs>(rs232_NewRS232State); 
            
            rs232.Dispose();            
        }

        /// <summary>
        /// Senden einer SMS (auf die erste SIM-ID umgeschaltet (falls nicht schon umgeschaltet)).
        /// Eigentliches Senden asynchron und welchnet sich mit der Rückmeldung.
        /// </summary>
        /// <param name="num">GSM-Telefonnummer (muss fehlerfrei sein)</param>
        /// <param name="text">der Text der SMS</param>
        /// <returns>ENUM-Error</returns>
        public ATDriverError SendSMS(string num, string text)
        {            
            // The return codes are 0 ok, 1 GSM not ready, 2 a message is still waiting to be sent;
            // anything else maps to Error.
            int ret=FSM.atcmd_cmgs(num, text, 1);

            if (ret == 1)           
                return ATDriverError.GSMNotReady;                        
            else if (ret == 2)
                return ATDriverError.StillUnsentMsg;                        
            else if (ret == 0)
                return ATDriverError.Ok;
            else
                return ATDriverError.Error;                                    
        }

        /// <summary>
        /// Signalpegel ermitteln
        /// </summary>
        /// <returns>-110db bei Fehler sonst aktueller Signalpegel in db</returns>        
        public int GetSignalPower()
        {
            GetRefs();
            int csq = gsm_set.at_CSQ_val;
            int dbm;
            // A CSQ value of 99 means unknown or not detectable, and it is reported as the floor
            // value -110.
            if (csq == 99)
            {
                return -110;
            }
            else
            {
                // The formula is dBm = 2 * csq - 110, for example csq 15 gives -80 and csq 31
                // gives -48.
                dbm = csq * -2 + 110;
                return -dbm;
            }                                
        }

        /// <summary>
        /// Status des GSM-Modems melden.
        /// </summary>
        /// <returns>Status des GSM-Modems</returns>
        public GSM_Status GetStatus()
        {
            return FSM.at_get_Status();
        }

        /// <summary>
        /// liefert alle GSM-Parameter (inklusive SMS-Inbox bzw. SMS-Outbox).
        /// </summary>
        /// <returns></returns>
        public GSM_Settings GetAllGSMSettings()
        {
            GetRefs();
            // This returns the FSM's live object, not a snapshot, so callers can see its values
            // change.
            return gsm_set;
        }

        /// <summary>
        /// aktueller Status des Treibers. Kann z.B. für die GUI abgefragt werden.
        /// </summary>
        /// <returns></returns>
        public ATDriverState GetDriverState()
        {
            return state;
        }

        /// <summary>
        /// Referenzen auf SMS etc holen
        /// </summary>
        private void GetRefs()
        {
            // Refs are fetched only while any of them is still null; after that the cached
            // references are reused.
            if (gsm_set == null || gsm_inbox == null || gsm_outbox == null)
            {
                FSM.GetRefs(ref gsm_set, ref gsm_inbox, ref gsm_outbox);
            }                        
        }
        #endregion
    }
}
