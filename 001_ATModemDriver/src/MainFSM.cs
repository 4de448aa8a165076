/*
 * Runs the high-level modem driver as one background thread that loops with a 100 ms sleep per
 * pass. Each pass reads from the serial port, classifies the line in at_cmd_parser, and advances a
 * switch-based state machine that writes the next AT command. Initialisation covers echo-off,
 * band, an optional configured command, the PIN check, registration reports, identity queries, SIM
 * storage and text mode. After that, AT_READY dispatches work from at_polling_mask, which timers,
 * unsolicited lines and atcmd_cmgs fill. The constructor only stores references, Start launches
 * the thread, and Stop ends it through AT_END.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;

/// <summary>
///  Namespaces for Variant II test tool modem constants
/// </summary>
namespace AT_ModemDriver
{
    /// <summary>
    /// Main State Machine responsible for High Level Modem Handling after the Low-Level Hardware is set up by Low-Level Hardware Driver (AT_States.cs)
    /// </summary>
    internal class MainFSM
    {
        ///<summary>
        /// Maximum Number of stored SMSs at SIM and AT_device
        /// </summary>
        private const uint SMSLISTLENGTH = 21;

        /// <summary>
        /// Represents a Event Handler for ATDriverEvent
        /// </summary>
        internal event EventHandler<EventArgs> ATDriverEvent;

        /// <summary>
        /// Represents the handle for the modem State Machine
        /// </summary>
        private Thread MainThread;

        /// <summary>
        /// Represents the handle for the serial port
        /// </summary>
        private RS232 rs232;

        /// <summary>
        /// Supplies InitATBANDParam and InitFreeATCmd, which are read only during initialisation in
        /// AT_SET_BAND and AT_FREE_INITCMD.
        /// </summary>
        private ModemDriverConfig modemConfig;

        /// <summary>
        /// Represents GSM Settings
        /// </summary>
        private GSM_Settings gsm_settings;

        /// <summary>
        /// Represents SMS inbox
        /// </summary>
        private GSM_SMSInbox gsm_SMSinbox;
        /// <summary>
        /// Represents SMS outbox
        /// </summary>
        private GSM_SMSOutbox gsm_SMSoutbox;

        /// <summary>
        /// Represents error codes for AT commands
        /// </summary>
        private ATErrorCode at_errorcode;

        /// <summary>
        /// Represents states of modem SM
        /// </summary>
        private FSMStates at_state;
        /// <summary>
        /// Represents substates of moden SM
        /// </summary>
        private FSMStates at_substate;
        /// <summary>
        /// Represents status of GSM modem
        /// </summary>
        private GSM_Status at_GSM_Status;
        /// <summary>
        /// Bits of pending work. atcmd_pollrequest sets them only while the modem is switched on
        /// and no PIN is pending. AT_READY picks one bit, and the state that handles it clears it.
        /// GSM_RETRY_CPMS and GSM_SEND_CMGS are also set or cleared directly in the switch.
        /// </summary>
        private PollingMask at_polling_mask;

        /// <summary>
        /// Represents time
        /// </summary>
        private DateTime at1_timer;
        /// <summary>
        /// Represents time
        /// </summary>
        private DateTime at2_timer;
        /// <summary>
        /// Represents time
        /// </summary>
        private DateTime at3_timer;

        /// <summary>
        /// Represents SMS Index
        /// </summary>
        private uint at_tempSMSIndex;
        /// <summary>
        /// Represents new SMS index
        /// </summary>
        private uint at_newSMS_index;

        /// <summary>
        /// Represents SMS index
        /// </summary>
        private uint[] at_sms_index = new uint[SMSLISTLENGTH + 1];
        /// <summary>
        /// Represents SMS ?
        /// </summary>
        int ind_ver;

        /// <summary>
        /// Represents command counter for AT commands
        /// </summary>
        private int iAtCommCounter;
        /// <summary>
        /// Counts +CREG reports seen as registered. Any non-registered report resets it to 0.
        /// </summary>
        private uint at_gsmcounter;
        /// <summary>
        /// Time the current run of non-registered +CREG reports began, or DateTime.MinValue while
        /// registered. The parser clears the registration flags once this is more than 10 s old.
        /// </summary>
        private DateTime at_nogsmcounter;

        /// <summary>
        /// Counts errors and timeouts while init waits on the SIM storage (CPMS) step. It is reset
        /// when the PIN check reports READY, and in AT_ERROR during init or once it has passed 5.
        /// </summary>
        private uint at_MaxCPMS_Counter;
        /// <summary>
        /// Bit 0 makes AT_READY go to AT_SET_CPMS instead of any polled task except COPS. The mask
        /// is cleared to 0 when the PIN check reports READY.
        /// </summary>
        private uint at_initerror_mask;

        /// <summary>
        /// Represents FSM status (Main FSM)
        /// </summary>
        private Boolean FSMRunning = true;

        /// <summary>
        /// Represents Module Manufacturer
        /// </summary>
        private ATModuleManufacturer GSM_Module;

        /// <summary>
        /// Notifies observers of driver state
        /// </summary>
        internal event EventHandler<ATDriverStatusEventArgs> NewATDriverState;

        /// <summary>
        /// Event Hander for state of GSM driver
        /// </summary>
        /// <param name="Eva"></param>
        private void OnNewATDriverState(ATDriverStatusEventArgs Eva)
        {
            //Invoke Event to notify observers of state change
            if (this.NewATDriverState != null)
                this.NewATDriverState(this, Eva);
        }

        /// <summary>
        /// Create the GSM driver state machine; its thread is started by Start
        /// </summary>
        internal MainFSM(RS232 rs232ref, ModemDriverConfig modemDriverConfig)
        {
            // Only the references are stored here. No driver state is set up and no thread runs
            // until Start is called.
            modemConfig = modemDriverConfig;
            rs232 = rs232ref;
        }

        /// <summary>
        /// Start State machine
        /// </summary>
        internal void Start(bool logging)
        {
            // LogTracer is initialised before the thread exists, so every trace from at_init
            // onward goes through it.
            LogTracer.Initialise(logging);
            
            // Defaults to the TELIT_GE864 value. at_cmd_parser switches to SIERRA_MC8775 when the
            // ATI reply contains 'Sierra', and that changes which slots AT_CHECK_CMGL marks.
            GSM_Module = ATModuleManufacturer.TELIT_GE864;
            // FSMRunning must be true before the thread starts, because FSM's do-while loop stops
            // once it is false, for example after an earlier AT_END.
            FSMRunning = true;
            
            /* run functional model as thread */

            //Create Thread
            this.MainThread = new Thread(this.at_init);
            //Set name
            this.MainThread.Name = "Modem State Machine";
            //Set as background thread
            this.MainThread.IsBackground = true;
            //Start thread
            this.MainThread.Start();
        }

        /// <summary>
        /// Stop GSM Driver state machine
        /// Set state machine state to close
        /// </summary>
        internal void Stop()
        {
            // Only sets the state and does not wait. On its next pass the thread runs the AT_END
            // case, clears FSMRunning, raises Terminated and leaves the loop after that pass's
            // sleep.
            at_state = FSMStates.AT_END;
        }

        /// <summary>
        /// Tell GSM modem to send an SMS
        /// </summary>
        /// <param name="num">Phone number of Recipient</param>
        /// <param name="text">SMS Body</param>
        /// <param name="index">SMS Index</param>
        /// <returns>Error status: 
        /// 0: No Error
        /// 1: Modem Error; most likely No SIM inserted
        /// 2: Modem is still processing last SMS request</returns>
        internal Int32 atcmd_cmgs(String num, string text, Int32 index)
        {
            Int32 retVal;

            LogTracer.RecInfo("Send SMS function called!" + "Num: " + num + "\t text: " + text + "\t index: " + index);

            retVal = 0;

            // Refused with 1 unless the modem is marked switched on and registered with no PIN
            // pending. The FSM thread sets these flags in the CPIN and CREG handling, and AT_ERROR
            // clears them all.
            if ((at_GSM_Status & GSM_Status.GSM_EINGESCHALTET) != GSM_Status.GSM_EINGESCHALTET ||
                 (at_GSM_Status & GSM_Status.GSM_EINGEBUCHT) != GSM_Status.GSM_EINGEBUCHT ||
                (at_GSM_Status & GSM_Status.GSM_PIN_ERFORDERLICH) == GSM_Status.GSM_PIN_ERFORDERLICH) //24.03.2013 added check for PinError
            {
                //no SIM
                retVal = 1;
            }
            else if ((gsm_SMSoutbox.flag & GSMOutbox.GSMOUTBOX_UNSENT) == GSMOutbox.GSMOUTBOX_UNSENT)
            {
                //another SMS is processed event is pending
                retVal = 2;
            }
            else
            {
                //start send SMS as polling request
                gsm_SMSoutbox.flag |= GSMOutbox.GSMOUTBOX_UNSENT;
                // The outbox holds a single message. The UNSENT flag marks it busy until the FSM
                // sends it, gives up after three failed tries, or drops it for a missing number.
                // The tries are counted from 0 here.
                gsm_SMSoutbox.retrycounter = 0;
                gsm_SMSoutbox.db_index = index;
                text.ToCharArray();
                // A NUL is appended so the byte array has one spare slot, which AT_WRITE_SMS
                // overwrites with Ctrl-Z (0x1A) to end the text. For example, 'Hi' becomes 3 bytes
                // and is sent as 'H', 'i', 0x1A. Encoding.ASCII turns characters outside ASCII
                // into '?'.
                gsm_SMSoutbox.data = System.Text.Encoding.ASCII.GetBytes(text + '\0');
                // An empty number replies to the sender of the last message read by +CMGR. If none
                // was read yet, the inbox number is empty and AT_PREPARE_CMGS refuses the send.
                if (num == "")
                {
                    gsm_SMSoutbox.number = gsm_SMSinbox.number;  //reply to sender of SMS
                }
                else
                {
                    gsm_SMSoutbox.number = num;
                }

                // GSM_SEND_CMGS beats every other poll the next time AT_READY runs. If
                // registration is lost first, the UNSENT flag stays set, and the next registered
                // +CREG line requests the send again.
                atcmd_pollrequest(PollingMask.GSM_SEND_CMGS);
                retVal = 0;
            }
            return retVal;
        }

        /// <summary>
        /// Retrieve current status of GSM modem
        /// </summary>
        /// <returns>GSM Modem Status</returns>
        internal GSM_Status at_get_Status()
        {
            // Returns the flag word as the FSM thread last wrote it. After AT_ERROR it reads 0
            // until the PIN check sets flags again.
            return at_GSM_Status;
        }

        /// <summary>
        /// Retrieve GSM Settings, Inbox and Outbox
        /// </summary>
        /// <param name="GSMSetRef">Reference to GSM settings</param>
        /// <param name="GSMInboxRef">Refernce to current SMS in inbox</param>
        /// <param name="GSMOutboxRef">Refernce to current SMS in Outbox</param>
        internal void GetRefs(ref GSM_Settings GSMSetRef, ref GSM_SMSInbox GSMInboxRef, ref GSM_SMSOutbox GSMOutboxRef)
        {
            // The three fields are first assigned by atcmd_init when the FSM thread starts, so
            // calling this before that point returns their unassigned defaults.
            GSMSetRef = this.gsm_settings;
            GSMInboxRef = this.gsm_SMSinbox;
            GSMOutboxRef = this.gsm_SMSoutbox;
        }

        /// <summary>
        /// Set polling mask to signal certain GSM requests
        /// </summary>
        /// <param name="Id">Polling Mask to add</param>
        private void atcmd_pollrequest(PollingMask Id)
        {
            // Requests are dropped, not queued, while the modem is not switched on or a PIN is
            // still required. The 5 s and 60 s timers simply ask again later. Bits are ORed, so
            // repeated requests collapse into one.
            if ((at_GSM_Status & GSM_Status.GSM_EINGESCHALTET) == GSM_Status.GSM_EINGESCHALTET &&
               (at_GSM_Status & GSM_Status.GSM_PIN_ERFORDERLICH) != GSM_Status.GSM_PIN_ERFORDERLICH) //24.03.2013 added check for Pin required
            {
                at_polling_mask |= Id;
            }

            // Logged even when the request was dropped, so in that case the trace shows the mask
            // unchanged.
            LogTracer.RecInfo("Pollrequest: " + Id + "\tPollingMask: " + at_polling_mask);
        }

        /// <summary>
        /// Initialise AT driver variables
        /// </summary>
        private void atcmd_init()
        {
            // Every start of the thread enters the state machine at AT_START.
            at_state = FSMStates.AT_START;
            // at_init sets GSM_INITSETUPDONE just before calling this, so the first branch is
            // taken and the status word starts as that flag alone.
            if ((at_GSM_Status & GSM_Status.GSM_INITSETUPDONE) == GSM_Status.GSM_INITSETUPDONE)
            {
                // during unexpected re-start all runtime variables shall be initialised
                at_GSM_Status = GSM_Status.GSM_INITSETUPDONE;
            }
            else
            {
                //after HW-reset all setup init variables shall be initialised
                at_GSM_Status = 0;
            }
            // A default DateTime equals DateTime.MinValue, which FSM treats as due. The 5 s and 60
            // s polls therefore fire on the first pass, but atcmd_pollrequest drops them then
            // because the modem is not yet marked switched on.
            at1_timer = new DateTime();
            at2_timer = new DateTime();
            at3_timer = new DateTime();
            // Fresh settings, inbox and outbox objects replace anything held before, including an
            // unsent SMS.
            gsm_settings = new GSM_Settings();
            gsm_SMSinbox = new GSM_SMSInbox();
            gsm_SMSoutbox = new GSM_SMSOutbox();
            at_errorcode = ATErrorCode.AT_ERRCODE_NONE;
            at_polling_mask = PollingMask.GSM_POLLING_DISABLED;
            at_tempSMSIndex = 0;
            // 999 lies outside the 0 to 20 slot range, so no slot is marked until a +CMTI line
            // supplies a real index.
            at_newSMS_index = 999;
            at_gsmcounter = 0;
            at_nogsmcounter = DateTime.MinValue;
            // Clears slots 0 to 20, the range that every loop in this class scans.
            for (int i = 0; i < SMSLISTLENGTH; i++)
            {
                at_sms_index[i] = 0;
            }
            // FSM runs its loop on this thread and returns only after FSMRunning turns false.
            this.FSM();
        }

        /// <summary>
        /// Main thread for AT driver
        /// </summary>
        private void at_init()
        {
            // Entry point of the thread created in Start. The flag set here selects the restart
            // branch in atcmd_init.
            at_GSM_Status = GSM_Status.GSM_INITSETUPDONE;
            atcmd_init();
        }

        /// <summary>
        /// AT command parser
        /// 
        /// Parses Responses to AT commands
        /// </summary>
        /// <param name="atrecbuf">Incoming AT command</param>
        /// <returns>AT command class</returns>
        private AT_Responses at_cmd_parser(string atrecbuf)
        {
            // Classifies one received line. Later checks override earlier ones, so a line holding
            // both 'OK' and 'ERROR' yields ATRSP_ERROR. Besides returning the class, it updates
            // settings, inbox, SMS slots and status flags. In the AT_WFR_* identity states it also
            // stores the raw line.
            LogTracer.RecInfo("uart_read:" + atrecbuf);
            char[] AT_CR_LF = new char[512];

            AT_CR_LF = atrecbuf.ToCharArray();


            if (atrecbuf == null || atrecbuf == "")
            {
                AT_CR_LF = new char[512];
            }

            // Lines that match nothing below stay ATRSP_UNKNOWN. So do +CDS and !GETBAND lines,
            // which work only through their side effects.
            AT_Responses retVal = AT_Responses.ATRSP_UNKNOWN;

            //receive SMS directly after CMGR command
            if (at_tempSMSIndex == 1)
            {
                // at_tempSMSIndex is 1 only right after a +CMGR header was parsed. The next line
                // is then either the OK closing an empty body or the message text.
                if (string.Compare(atrecbuf, "OK") == 0)
                {
                    LogTracer.RecInfo("SMS send" + AT_CR_LF);
                    retVal = AT_Responses.ATRSP_OK;
                    at_tempSMSIndex = 0;
                }
                else
                {
                    //SMS body/data received
                    gsm_SMSinbox.data = AT_CR_LF;
                    LogTracer.RecInfo("SMS received: " + AT_CR_LF);
                    //Notify event subscribers
                    if (ATDriverEvent != null)
                        ATDriverEvent(this, new ATInfoEventArgs { Info = ATDriverInfo.NewMsg });
                    
                    // The method returns at once, so a body that contains 'OK', 'ERROR' or
                    // '+CMTI:' is not taken as a response. The closing OK arrives on a later pass
                    // and is classified normally.
                    at_tempSMSIndex = 0;
                    return retVal;
                }
            }

            //Check for AT commands
            if (AT_CR_LF[0] == '>')
            {
                // '>' is the modem's text prompt after AT+CMGS. AT_WFR_SMSCMDMODE waits for this
                // class before writing the body.
                retVal = AT_Responses.ATRSP_CMDMODE;
            }

            // These are substring tests, so any line containing 'OK' counts. A later match such as
            // 'ERROR' or '+CMGS:' replaces the result.
            if (atrecbuf.Contains("OK"))
            {
                retVal = AT_Responses.ATRSP_OK;
            }

            if (atrecbuf.Contains("SIM PIN"))
            {
                retVal = AT_Responses.ATRSP_SIMPIN;
            }

            if (atrecbuf.Contains("SIM PUK"))
            {
                retVal = AT_Responses.ATRSP_SIMPUK;
            }

            // 'SIM PIN' and 'READY' come from the +CPIN? reply. If a line held both, READY would
            // win because it is tested later.
            if (atrecbuf.Contains("READY"))
            {
                retVal = AT_Responses.ATRSP_READY;
            }

            // Tested after OK, SIM PIN, SIM PUK and READY, so ERROR takes precedence over them. A
            // '+CME ERROR' line also counts here.
            if (atrecbuf.Contains("ERROR"))
            {
                retVal = AT_Responses.ATRSP_ERROR;
            }

            if (atrecbuf.Contains("+CREG"))
            {
                retVal = AT_Responses.ATRSP_CREG;
                // Splits on spaces and commas. '+CREG: 1' gives two parts, so the status is part
                // 1. '+CREG: 1,5' gives three parts, so the status after the mode is part 2. A
                // part that does not parse keeps the previous at_CREG_val.
                string[] ArrWords = atrecbuf.Split(' ', ',');
                Int32 CREG_index;
                if (ArrWords.Length == 2)
                {
                    CREG_index = 1;
                }
                else if (ArrWords.Length > 2)
                {
                    CREG_index = 2;
                }
                else
                {
                    CREG_index = 0;
                }
                if (CREG_index > 0)
                {
                    Int32 tmp;
                    Boolean tmpParsed = Int32.TryParse(ArrWords[CREG_index], out tmp);
                    if (tmpParsed)
                    {
                        gsm_settings.at_CREG_val = tmp;
                    }
                }
                // Values 1 and 5 count as registered. The driver state moves to SW_Registered only
                // from SW_NotRegistered or SW_InitInProgress, so hardware and SIM error states are
                // kept. A waiting outbox SMS is requested again here, which resumes a send held
                // back while unregistered.
                if (gsm_settings.at_CREG_val == 1 || gsm_settings.at_CREG_val == 5)
                {
                    if (ATDriverIF.state == ATDriverState.SW_NotRegistered || ATDriverIF.state == ATDriverState.SW_InitInProgress)
                    {
                        ATDriverIF.state = ATDriverState.SW_Registered;
                        OnNewATDriverState(new ATDriverStatusEventArgs(ATDriverState.SW_Registered));
                    }
                    if ((gsm_SMSoutbox.flag & GSMOutbox.GSMOUTBOX_UNSENT) == GSMOutbox.GSMOUTBOX_UNSENT)
                    {
                        atcmd_pollrequest(PollingMask.GSM_SEND_CMGS);
                    }
                    // Registration sets the flag at once and resets the no-registration clock.
                    // Losing registration clears the flag only after 10 s of non-registered
                    // reports.
                    at_GSM_Status |= GSM_Status.GSM_EINGEBUCHT;
                    at_nogsmcounter = DateTime.MinValue;
                    at_gsmcounter++;
                }
                else
                {
                    if (ATDriverIF.state == ATDriverState.SW_Registered || ATDriverIF.state == ATDriverState.SW_InitInProgress)
                    {
                        ATDriverIF.state = ATDriverState.SW_NotRegistered;
                        OnNewATDriverState(new ATDriverStatusEventArgs(ATDriverState.SW_NotRegistered));
                    }
                    at_gsmcounter = 0;
                    // The first non-registered report starts the clock, and later ones keep that
                    // start time. For example, with reports every 5 s from t=0, the flags are
                    // cleared at the first report where more than 10 s have passed, at t=10 or
                    // t=15 s.
                    if (at_nogsmcounter == DateTime.MinValue)
                    {
                        at_nogsmcounter = DateTime.Now;
                    }
                    TimeSpan timeelapsedCREGError = DateTime.Now - at_nogsmcounter;
                    
                    // if more than 10s no GSM registration
                    if (timeelapsedCREGError > TimeSpan.FromSeconds(10))
                    {
                        // Without registration, the data-available and network-known flags are
                        // dropped as well. GSM_NETWORK_KNOWN comes back only through a later +COPS
                        // reply in AT_WFR_COPS_RESPONSE.
                        at_GSM_Status &= ~GSM_Status.GSM_EINGEBUCHT;
                        at_GSM_Status &= ~GSM_Status.GSM_DATA_AVAILABLE;
                        at_GSM_Status &= ~GSM_Status.GSM_NETWORK_KNOWN;
                    }
                }
            }

            if (atrecbuf.Contains("+CSQ"))
            {
                retVal = AT_Responses.ATRSP_CSQ;
                // '+CSQ: 17,99' splits into '+CSQ:', '17' and '99', and the second part is stored,
                // so at_CSQ_val becomes 17. A failed parse keeps the previous value.
                string[] ArrWords = atrecbuf.Split(' ', ',');
                if (ArrWords.Length > 1)
                {
                    Int32 tmp;
                    Boolean tmpParsed = Int32.TryParse(ArrWords[1], out tmp);
                    if (tmpParsed)
                    {
                        gsm_settings.at_CSQ_val = tmp;
                    }
                }
            }

            if (atrecbuf.Contains("+COPS:"))
            {
                retVal = AT_Responses.ATRSP_COPS;
                // Example: +COPS: 0,2,"22801" without quotes splits on the comma into 3 parts.
                // Format 2 is the numeric operator: mcc is the first 3 digits (228), mnc the rest.
                string[] ArrWords = atrecbuf.Replace("\"", "").Split(',');
                // A format other than exactly '2', fewer than five digits, or a bare '+COPS: 0'
                // leaves mcc and mnc unchanged.
                if (ArrWords.Length > 2 && ArrWords[1] == "2" && ArrWords[2].Length > 4)
                {
                    gsm_settings.mcc = ArrWords[2].Substring(0, 3);
                    gsm_settings.mnc = ArrWords[2].Substring(3);
                }
            }

            if (atrecbuf.Contains("+CMTI:"))
            {
                retVal = AT_Responses.ATRSP_CMTI;
                // '+CMTI: "SM",3' splits on the comma, so part 1, here '3', is the storage slot of
                // the new message. If it fails to parse, the previous at_newSMS_index is used.
                string[] ArrWords = atrecbuf.Split(',');
                if (ArrWords.Length > 1)
                {
                    UInt32 tmpUInt;
                    Boolean tmpParsed = UInt32.TryParse(ArrWords[1], out tmpUInt);
                    if (tmpParsed)
                    {
                        at_newSMS_index = tmpUInt;
                    }
                    // Slots 0 to 20 are marked 1, meaning to read. A larger index marks nothing,
                    // but GSM_GET_CMGR is still requested, and AT_CHECK_2CMGR then reads only
                    // slots that are already marked.
                    if (at_newSMS_index < SMSLISTLENGTH && at_sms_index.Length > at_newSMS_index)
                    {
                        at_sms_index[at_newSMS_index] = 1;
                    }
                    atcmd_pollrequest(PollingMask.GSM_GET_CMGR);
                    // An incoming message also shows the modem is registered, so the flag is set
                    // and the no-registration clock is cleared. FSM additionally queues a CREG
                    // check on this class.
                    at_GSM_Status |= GSM_Status.GSM_UNGELESENE_SMS;
                    at_GSM_Status |= GSM_Status.GSM_EINGEBUCHT;
                    at_nogsmcounter = DateTime.MinValue;
                }
            }

            if (atrecbuf.Contains("+CDS:"))
            {
                // A status report needs at least four comma parts. Part 1 is passed as SMSId, and
                // part 2, without its quotes, is passed as clip. A failed parse leaves SMSId at 0,
                // since TryParse writes 0.
                string[] ArrWords = atrecbuf.Split(',');
                retVal = AT_Responses.ATRSP_UNKNOWN;
                if (ArrWords.Length > 3)
                {
                    UInt32 tmpUint;
                    UInt32.TryParse(ArrWords[1], out tmpUint);
                    String clip = ArrWords[2];
                    char[] charsToTrim = { '"' };
                    clip = clip.Trim(charsToTrim);
                    if (ATDriverEvent != null)
                        ATDriverEvent(this, new ATInfoEventArgs { Info = ATDriverInfo.MsgDelivered, SMSId = tmpUint, clip = clip });
                }
            }

            if (atrecbuf.Contains("!GETBAND:"))
            {
                // The trimmed text after the first colon is stored as band, but only while
                // at_CREG_val is 1 or 5. Otherwise band becomes 'UNKNOWN'. Only the part before
                // any second colon is kept.
                string[] ArrWords = atrecbuf.Split(':');
                retVal = AT_Responses.ATRSP_UNKNOWN;
                LogTracer.RecInfo("GETBAND received" + atrecbuf);
                if (ArrWords.Length >= 2)
                {
                    char[] charsToTrim = { ' ' };
                    string bandValue = ArrWords[1].Trim(charsToTrim);
                    if (gsm_settings.at_CREG_val == 1 || gsm_settings.at_CREG_val == 5)
                    {
                        gsm_settings.band = bandValue;
                        LogTracer.RecInfo("BAND: " + bandValue);
                    }
                    else
                    {
                        gsm_settings.band = "UNKNOWN";
                    }
                }
            }

            if (atrecbuf.Contains("+CMGL:"))
            {
                retVal = AT_Responses.ATRSP_CMGL;
            }

            if (atrecbuf.Contains("+CMGR:"))
            {
                // ind_ver is the slot that AT_CHECK_2CMGR just requested. The header is tied to
                // that slot, and the index is not read from the reply.
                Boolean b_ver = false;
                if (at_sms_index.Length > ind_ver)
                {
                    b_ver = true;
                }

                // For a header like '+CMGR: "REC UNREAD","<number>",,"<date>,<time>"', comma part
                // 1 is the quoted number. Parts 3 and 4 rejoin the date and time that the split
                // separated, and the outer quotes are cut off. Setting at_tempSMSIndex to 1 makes
                // the next line the body.
                if (((atrecbuf.Contains("REC UNREAD")) || (atrecbuf.Contains("REC READ"))) && b_ver)
                {
                    at_sms_index[ind_ver] = 2;
                    retVal = AT_Responses.ATRSP_CMGR;
                    LogTracer.RecInfo("UNREAD SMS found" + ind_ver);
                    at_tempSMSIndex = 1;
                    string[] ArrWords = atrecbuf.Split(',');
                    if (ArrWords.Length > 4)
                    {
                        String zeit = ArrWords[3] + "," + ArrWords[4];
                        Int32 temp = zeit.LastIndexOf('"');
                        if (temp > 0)
                        {
                            gsm_SMSinbox.time = zeit.Substring(1, temp - 1);
                        }
                        String num = ArrWords[1];
                        Int32 numEnd = num.LastIndexOf('"');
                        if (numEnd > 0)
                        {
                            gsm_SMSinbox.number = num.Substring(1, numEnd - 1);
                        }
                    }
                }
                else
                {
                    // A +CMGR line with any other status still marks the slot as read (2), so
                    // AT_SEND_2CMGD deletes it. No body is captured for it.
                    at_sms_index[ind_ver] = 2;
                }
            }
            if (atrecbuf.Contains("+CMGW:"))
            {
                retVal = AT_Responses.ATRSP_CMGW;
            }

            if (atrecbuf.Contains("+CMGS:"))
            {
                retVal = AT_Responses.ATRSP_CMGS;
            }
            if (atrecbuf.Contains("+CPMS:"))
            {
                retVal = AT_Responses.ATRSP_CPMS;
                // Takes the first count in the reply. With quotes, as in '+CPMS: "SM",3,20', it is
                // the text between the first two commas ('3'). Without quotes, as in '+CPMS:
                // 3,20', it is the text between the first space and the next comma. Text that is
                // not a number parses to 0.
                String atpmsvalue = "";
                if (atrecbuf.Contains('"'))
                {
                    int Index1 = atrecbuf.IndexOf(',');
                    int Index2 = atrecbuf.IndexOf(',', Index1 + 1);
                    if (Index2 > Index1)
                    {
                        atpmsvalue = atrecbuf.Substring(Index1 + 1, Index2 - Index1 - 1);
                    }
                }
                else
                {
                    int Index = atrecbuf.IndexOf(' ');
                    int Index2 = atrecbuf.IndexOf(',', Index + 1);
                    if (Index2 > Index)
                    {
                        atpmsvalue = atrecbuf.Substring(Index + 1, Index2 - Index - 1);
                    }
                }

                int result;
                Int32.TryParse(atpmsvalue, out result);
                // A count above 0 means messages are stored, so a full scan via GSM_GET_CMGL is
                // requested and the unread flag is set. A count of 0 clears the flag.
                if (result > 0)
                {
                    atcmd_pollrequest(PollingMask.GSM_GET_CMGL);
                    at_GSM_Status |= GSM_Status.GSM_UNGELESENE_SMS;
                }
                else
                {
                    at_GSM_Status &= ~GSM_Status.GSM_UNGELESENE_SMS;
                }
            }

            UInt32 AT_Length;
            AT_Length = (UInt32)(atrecbuf.Length);
            // Identity replies have no prefix, so the current state tells them apart. Any line
            // longer than 3 characters received while waiting for ATI becomes modemtyp. The
            // closing 'OK' has only 2 characters and is not stored.
            if (at_state == FSMStates.AT_WFR_ATI)
            {
                if (AT_Length > 3)
                {
                    gsm_settings.modemtyp = atrecbuf;
                    if (atrecbuf.Contains("Sierra"))
                    {
                        GSM_Module = ATModuleManufacturer.SIERRA_MC8775;
                        LogTracer.RecInfo("Sierra Wireless Module detected");
                    }
                }
            }
            if (at_state == FSMStates.AT_WFR_CGNS)
            {
                // A line of 15 or more characters is stored as the IMEI. Any length other than
                // exactly 15 sets AT_ERROR, which the switch runs in this same pass and which
                // restarts initialisation.
                if (AT_Length > 14)
                {
                    gsm_settings.imei = atrecbuf;
                    if (gsm_settings.imei.Length != 15)
                    {
                        at_state = FSMStates.AT_ERROR;
                    }
                }
            }
            // IMSI and firmware are taken the same way, from any line over 3 characters in their
            // waiting state. A later long line in that state overwrites the earlier one.
            if (at_state == FSMStates.AT_WFR_CIMI)
            {
                if (AT_Length > 3)
                {
                    gsm_settings.imsi = atrecbuf;
                }
            }
            if (at_state == FSMStates.AT_WFR_CGMR)
            {
                if (AT_Length > 3)
                {
                    gsm_settings.firmware = atrecbuf;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Main Finite State Machine for handling the Serial connection with the GSM Modem
        /// 
        /// This function is running as thread.
        /// It Resets or restarts the GSM modem and handles AT command.
        /// </summary>
        internal void FSM()
        {
            // Each pass queues timed polls, reads the port once, parses the line, runs the case
            // for at_state, and then sleeps. Cases that send a command set a waiting state, put
            // the next state in at_substate and arm at1_timer as the deadline. The parser runs
            // before the switch, so a state it sets is handled in the same pass.
            string at_ReadString = "";
            string tempstring;
            AT_Responses at_atrsp;
            // act_state remembers the last logged state, so each change is traced once.
            FSMStates act_state = FSMStates.AT_READY; // for debug purpose

            do
            {
                at_ReadString = "";
                at_atrsp = AT_Responses.ATRSP_UNKNOWN;
                // Every 5 s operator, registration and signal polls are queued. AT_WFR_INITFINAL_OK
                // pulls this timer to 2 s after init so the first poll comes soon.
                if ((at2_timer == DateTime.MinValue) || (at2_timer < DateTime.Now))
                {
                    // The next run is scheduled before the requests are made, so the cycle counts
                    // from this pass.
                    at2_timer = DateTime.Now.AddMilliseconds(5000);
                    if ((at_polling_mask & PollingMask.GSM_RETRY_CPMS) == PollingMask.GSM_RETRY_CPMS)
                    {
                        at2_timer = DateTime.Now.AddMilliseconds(5000);
                    }
                    // AT_READY serves COPS only while registered. Until then the bit stays set and
                    // the other polls go ahead of it.
                    atcmd_pollrequest(PollingMask.GSM_GET_COPS);
                    atcmd_pollrequest(PollingMask.GSM_GET_CREG);
                    atcmd_pollrequest(PollingMask.GSM_GET_CSQ);
                }

                if ((at3_timer == DateTime.MinValue) || (at3_timer < DateTime.Now))
                {
                    // Every 60 s GSM_RETRY_CPMS is set, so the next CREG poll first resends the
                    // SIM storage selection through AT_RETRY_CPMS.
                    at3_timer = DateTime.Now.AddMilliseconds(60000);
                    atcmd_pollrequest(PollingMask.GSM_RETRY_CPMS);
                }

                // The parser runs only when the read reports Ok. On any other pass at_atrsp stays
                // ATRSP_UNKNOWN, and only timeouts can move the waiting states.
                RS232Error at_readStatus = rs232.uart_read(ref at_ReadString);
                if (at_readStatus == RS232Error.Ok)
                {
                    at_atrsp = this.at_cmd_parser(at_ReadString);
                }
                if (at_atrsp == AT_Responses.ATRSP_CMTI)
                {
                    // A new-message notice also queues a registration check.
                    atcmd_pollrequest(PollingMask.GSM_GET_CREG);
                }
                if (at_atrsp != AT_Responses.ATRSP_UNKNOWN)
                {
                    LogTracer.RecInfo("Received: " + at_ReadString);
                    LogTracer.RecInfo("Received Cmd: " + at_atrsp);
                }
                if (act_state != at_state)
                {
                    LogTracer.RecInfo("STATE: " + at_state + "\t Sub_STATE: " + at_substate);
                    act_state = at_state;
                }
                switch (at_state)
                {

                    //* HW TURN ON *//
                    case FSMStates.AT_START:
                        // Marks the hardware as on and moves to AT_WAIT_FOR_GSMMODUL. The driver
                        // state is announced here only when it is HW_ComOpenOK or
                        // HW_NotInitialized.
                        at_state = FSMStates.AT_WAIT_FOR_GSMMODUL;
                        at_GSM_Status |= GSM_Status.GSM_HW_TURNED_ON;
                        if (ATDriverIF.state == ATDriverState.HW_ComOpenOK)
                        {
                            OnNewATDriverState(new ATDriverStatusEventArgs(ATDriverIF.state));
                        }
                        if (ATDriverIF.state == ATDriverState.HW_NotInitialized)
                        {
                            OnNewATDriverState(new ATDriverStatusEventArgs(ATDriverIF.state));
                        }
                        break;

                    case FSMStates.AT_WAIT_FOR_GSMMODUL:					// Wait for GSM INIT Ready
                        // Resets the error code and iAtCommCounter before the first command. That
                        // counter is shared by the AT, COPS0 and PIN retry steps.
                        at_state = FSMStates.AT_SEND_AT;
                        at_errorcode = ATErrorCode.AT_ERRCODE_NONE;
                        iAtCommCounter = 0;
                        LogTracer.RecInfo("GSM Modul ON");
                        break;

                    case FSMStates.AT_READY:
                        // Chooses one task per pass in this order: COPS (only while registered),
                        // watchdog reset, CREG, CSQ, CMGL, CMGR. Two later checks override that
                        // choice. Bit 0 of at_initerror_mask sends the FSM to AT_SET_CPMS unless
                        // COPS was chosen, and a pending SMS send wins over everything. If no
                        // tested bit is set, the FSM stays here.
                        if (at_polling_mask != PollingMask.GSM_POLLING_DISABLED)
                        {
                            if ((at_polling_mask & PollingMask.GSM_GET_COPS) == PollingMask.GSM_GET_COPS &&
                                 (at_GSM_Status & GSM_Status.GSM_EINGEBUCHT) == GSM_Status.GSM_EINGEBUCHT)
                            {
                                at_state = FSMStates.AT_CHECK_COPS;
                            }
                            else if ((at_polling_mask & PollingMask.GSM_WATCHDOGRESET) == PollingMask.GSM_WATCHDOGRESET)
                            {
                                at_state = FSMStates.AT_ERROR;
                            }
                            else if ((at_polling_mask & PollingMask.GSM_GET_CREG) == PollingMask.GSM_GET_CREG)
                            {
                                at_state = FSMStates.AT_CHECK_CREG;
                            }
                            else if ((at_polling_mask & PollingMask.GSM_GET_CSQ) == PollingMask.GSM_GET_CSQ)
                            {
                                at_state = FSMStates.AT_CHECK_CSQ;
                            }
                            else if ((at_polling_mask & PollingMask.GSM_GET_CMGL) == PollingMask.GSM_GET_CMGL)
                            {
                                at_state = FSMStates.AT_CHECK_CMGL;
                            }
                            else if ((at_polling_mask & PollingMask.GSM_GET_CMGR) == PollingMask.GSM_GET_CMGR)
                            {
                                at_state = FSMStates.AT_CHECK_2CMGR;
                            }
                            if (((at_initerror_mask & 0x01) == 0x01) && (at_state != FSMStates.AT_CHECK_COPS))
                            {
                                at_state = FSMStates.AT_SET_CPMS;
                            }
                            if ((at_polling_mask & PollingMask.GSM_SEND_CMGS) == PollingMask.GSM_SEND_CMGS)
                            {
                                // Only the send bit is cleared here. The outbox UNSENT flag,
                                // checked again in AT_PREPARE_CMGS, keeps the message alive for
                                // later tries.
                                at_polling_mask &= ~PollingMask.GSM_SEND_CMGS;
                                at_state = FSMStates.AT_PREPARE_CMGS;
                            }
                        }
                        break;

                    //* Check AT Communication *//
                    case FSMStates.AT_SEND_AT:
                        // 'ate0' turns command echo off, so the modem does not send the command
                        // text back as a reply line.
                        rs232.uart_write("ate0\r");
                        at_state = FSMStates.AT_WFR_AT_RESPONSE;
                        at1_timer = DateTime.Now.AddMilliseconds(3000);
                        break;


                    case FSMStates.AT_WFR_AT_RESPONSE:
                        // Resends every 3 s, and after 10 unanswered tries (about 30 s) AT_ERROR
                        // restarts the whole sequence. The OK check comes last, so a reply that
                        // arrives on the timeout pass still wins.
                        if (at1_timer < DateTime.Now)
                        {
                            at_state = FSMStates.AT_SEND_AT;
                            iAtCommCounter++;
                        }
                        //If there are too many un-answered retries, we declare an Error
                        if (iAtCommCounter >= 10)
                        {
                            LogTracer.RecInfo("10 times no OK from GSM");
                            at_errorcode = ATErrorCode.AT_ERRCODE_NORESPONSE;
                            at_state = FSMStates.AT_ERROR;
                        }
                        if (at_atrsp == AT_Responses.ATRSP_OK)
                        {
                            // After OK the FSM waits 3 s in AT_DELAY and then continues at
                            // AT_SET_COPS0.
                            at_state = FSMStates.AT_DELAY;
                            at1_timer = System.DateTime.Now.AddMilliseconds(3000);
                            at_substate = FSMStates.AT_SET_COPS0;
                            // HW_NotInitialized and the two SIM error states are not overwritten
                            // here. They remain until the PIN check reports READY.
                            if (ATDriverIF.state != ATDriverState.HW_NotInitialized &&
                               ATDriverIF.state != ATDriverState.HW_SIMError &&
                               ATDriverIF.state != ATDriverState.HW_SIMPinError)
                            {
                                ATDriverIF.state = ATDriverState.SW_CommunicationOK;
                                OnNewATDriverState(new ATDriverStatusEventArgs(ATDriverState.SW_CommunicationOK));
                            }
                            iAtCommCounter = 0;
                            // Starts the no-registration clock here, so 10 s without a registered
                            // +CREG report counts from the moment communication works.
                            at_nogsmcounter = System.DateTime.Now;
                        }
                        break;

                    case FSMStates.AT_DELAY:
                        // A non-blocking wait. The loop keeps reading and parsing lines, and moves
                        // to at_substate once at1_timer has passed.
                        if (at1_timer > DateTime.Now)
                        {
                        }
                        else
                        {
                            at_state = at_substate;
                        }
                        break;
                    //* Handle Errors *//
                    case FSMStates.AT_ERROR:
                        // Resets the CPMS retry counter, reports a communication error unless a
                        // hardware or SIM error is already set, and raises ATErrorEventArgs. It
                        // then clears every status flag and restarts at AT_START on the next pass.
                        // at_polling_mask and the outbox are left as they are.
                        if ((at_GSM_Status & GSM_Status.GSM_INITACTIVE) == GSM_Status.GSM_INITACTIVE ||
                            at_MaxCPMS_Counter > 5)
                        {
                            at_MaxCPMS_Counter = 0;
                        }
                        // An error reached without a code is reported as NORESPONSE.
                        if (at_errorcode == ATErrorCode.AT_ERRCODE_NONE)
                        {
                            at_errorcode = ATErrorCode.AT_ERRCODE_NORESPONSE;
                        }
                        if (ATDriverIF.state != ATDriverState.HW_NotInitialized &&
                            ATDriverIF.state != ATDriverState.HW_SIMError &&
                            ATDriverIF.state != ATDriverState.HW_SIMPinError)
                        {
                            ATDriverIF.state = ATDriverState.HW_CommunicationError;
                            OnNewATDriverState(new ATDriverStatusEventArgs(ATDriverState.HW_CommunicationError));
                        }
                        if (ATDriverEvent != null)
                            ATDriverEvent(this, new ATErrorEventArgs { ErrorCode = at_errorcode });
                        // A status of 0 makes atcmd_pollrequest drop requests and atcmd_cmgs
                        // return 1 until the PIN check sets the switched-on flag again.
                        at_GSM_Status = 0;
                        at_state = FSMStates.AT_START;
                        break;

                    //* Start GSM initialisation *//
                    case FSMStates.AT_SET_COPS0:
                        // Sends nothing; it only waits another 3 s before AT_SET_BAND.
                        at1_timer = System.DateTime.Now.AddMilliseconds(3000);
                        at_state = FSMStates.AT_DELAY;
                        at_substate = FSMStates.AT_SET_BAND;
                        break;
                    case FSMStates.AT_WFR_COPS0:
                        // OK goes on to AT_SET_BAND. ERROR is retried through AT_DELAY while
                        // iAtCommCounter is at most 10, so up to 11 times, before a NOSIM error. A
                        // passed deadline is a NORESPONSE error.
                        if (at_atrsp == AT_Responses.ATRSP_OK)
                        {
                            at_state = FSMStates.AT_SET_BAND;
                            iAtCommCounter = 0;
                        }
                        if (at1_timer < DateTime.Now)
                        {
                            at_errorcode = ATErrorCode.AT_ERRCODE_NORESPONSE;
                            at_state = FSMStates.AT_ERROR;

                        }
                        if (at_atrsp == AT_Responses.ATRSP_ERROR)
                        {
                            if (iAtCommCounter <= 10)
                            {
                                at_substate = FSMStates.AT_SET_COPS0;
                                at1_timer = System.DateTime.Now.AddMilliseconds(3000);
                                at_state = FSMStates.AT_DELAY;
                                iAtCommCounter++;
                            }
                            else
                            {
                                at_errorcode = ATErrorCode.AT_ERRCODE_NOSIM;
                                at_state = FSMStates.AT_ERROR;
                            }
                        }
                        break;


                    case FSMStates.AT_SET_BAND:
                        // An empty InitATBANDParam sends '0'. The reply wait is 15 s, and in
                        // AT_WFR_FINAL_OK a timeout also moves on to at_substate. An ERROR reply
                        // therefore only delays init until the deadline passes.
                        string BandConfig = modemConfig.InitATBANDParam;
                        if (BandConfig.Length == 0)
                            BandConfig = "0";
                        string atSetBandString = "AT!BAND=" + BandConfig + "\r";
                        rs232.uart_write(atSetBandString);
                        at_state = FSMStates.AT_WFR_FINAL_OK;
                        at_substate = FSMStates.AT_FREE_INITCMD;
                        at1_timer = DateTime.Now.AddMilliseconds(15000);
                        break;

                    case FSMStates.AT_FREE_INITCMD:
                        // The configured command is sent as given, followed by CR. With none
                        // configured, the PIN check runs on the next pass directly, so either way
                        // the next step is AT_IS_PIN_NECESSARY.
                        if (modemConfig.InitFreeATCmd.Length > 0) {
                            rs232.uart_write(modemConfig.InitFreeATCmd + "\r");
                            at_state = FSMStates.AT_WFR_FINAL_OK;
                        }
                        else
                        {
                            at_state = FSMStates.AT_IS_PIN_NECESSARY;
                        }
                        at_substate = FSMStates.AT_IS_PIN_NECESSARY;
                        at1_timer = DateTime.Now.AddMilliseconds(15000);
                        break;

                    case FSMStates.AT_IS_PIN_NECESSARY:
                        // The reply chooses the path: 'SIM PIN' leads to PIN entry, 'READY' to the
                        // rest of init, and ERROR to a retry.
                        rs232.uart_write("at+cpin?\r");
                        at_state = FSMStates.AT_WFR_CPIN_RESPONSE;
                        at1_timer = System.DateTime.Now.AddMilliseconds(3000);
                        break;

                    case FSMStates.AT_WFR_CPIN_RESPONSE:
                        // The modem is marked switched on but PIN-required, which keeps
                        // atcmd_pollrequest idle. After the final OK, the shared wait state sends
                        // the PIN.
                        if (at_atrsp == AT_Responses.ATRSP_SIMPIN)
                        {
                            at_GSM_Status |= GSM_Status.GSM_EINGESCHALTET;
                            at_GSM_Status |= GSM_Status.GSM_PIN_ERFORDERLICH;
                            at1_timer = System.DateTime.Now.AddMilliseconds(3000);
                            at_substate = FSMStates.AT_ENTER_PIN;
                            at_state = FSMStates.AT_WFR_FINAL_OK;
                        }
                        // Starts the main init run. It sets the switched-on and init-active flags,
                        // reports SW_InitInProgress, and resets the CPMS counter and init error
                        // mask. The final OK then leads to AT_SET_CREG.
                        if (at_atrsp == AT_Responses.ATRSP_READY)
                        {
                            at_GSM_Status |= GSM_Status.GSM_EINGESCHALTET;
                            at_GSM_Status &= ~GSM_Status.GSM_PIN_ERFORDERLICH;					// reset GSM_PIN_ERFORDERLICH
                            at1_timer = System.DateTime.Now.AddMilliseconds(3000);
                            at_state = FSMStates.AT_WFR_FINAL_OK;
                            at_substate = FSMStates.AT_SET_CREG;
                            at_GSM_Status |= GSM_Status.GSM_INITACTIVE;
                            ATDriverIF.state = ATDriverState.SW_InitInProgress;
                            OnNewATDriverState(new ATDriverStatusEventArgs(ATDriverState.SW_InitInProgress));
                            at_MaxCPMS_Counter = 0;
                            at_initerror_mask = 0x00;
                        }
                        if (at_atrsp == AT_Responses.ATRSP_ERROR)
                        {
                            // ERROR is retried every 3 s while iAtCommCounter is below 5, so five
                            // retries. After that HW_SIMError is set and reported, and AT_ERROR
                            // keeps it.
                            if (iAtCommCounter < 5)
                            {
                                at_substate = FSMStates.AT_IS_PIN_NECESSARY;
                                at1_timer = System.DateTime.Now.AddMilliseconds(3000);
                                at_state = FSMStates.AT_DELAY;
                                iAtCommCounter++;
                            }
                            else
                            {
                                at_errorcode = ATErrorCode.AT_ERRCODE_NOSIM;
                                ATDriverIF.state = ATDriverState.HW_SIMError;
                                OnNewATDriverState(new ATDriverStatusEventArgs(ATDriverState.HW_SIMError));
                                at_state = FSMStates.AT_ERROR;
                            }
                        }
                        // No reply within 3 s is reported as NORESPONSE rather than as a SIM
                        // error.
                        if (at1_timer < DateTime.Now)
                        {
                            at_errorcode = ATErrorCode.AT_ERRCODE_NORESPONSE;
                            at_state = FSMStates.AT_ERROR;
                        }
                        break;

                    // One wait state serves ATI, CGSN, CIMI, CGMR and plain final-OK waits, and
                    // the parser has already stored any identity line. OK or a timeout moves on to
                    // at_substate. ERROR is ignored except during the CPMS step, so a missing
                    // reply costs only the deadline.
                    case FSMStates.AT_WFR_ATI:
                    case FSMStates.AT_WFR_CGNS:
                    case FSMStates.AT_WFR_CIMI:
                    case FSMStates.AT_WFR_FINAL_OK:
                    case FSMStates.AT_WFR_CGMR:
                        // at_substate is AT_SET_CMGF only while waiting on the CPMS storage
                        // command, so an ERROR there retries CPMS after 3 s. Once the counter
                        // passes 20, the delay ends in AT_ERROR with NORESPONSE.
                        if ((at_atrsp == AT_Responses.ATRSP_ERROR) && (at_substate == FSMStates.AT_SET_CMGF))
                        {
                            at_substate = FSMStates.AT_SET_CPMS;
                            at_state = FSMStates.AT_DELAY;
                            at1_timer = System.DateTime.Now.AddMilliseconds(3000);
                            at_MaxCPMS_Counter++;
                            if (at_MaxCPMS_Counter > 20)
                            {
                                at_errorcode = ATErrorCode.AT_ERRCODE_NORESPONSE;
                                at_substate = FSMStates.AT_ERROR;
                            }
                        }
                        if (at1_timer < DateTime.Now)
                        {
                            // A timeout during the CPMS step normally retries AT_SET_CPMS. When
                            // this increment brings the shared counter to 13 or more, init skips
                            // ahead to AT_SET_CMGF.
                            if (at_substate == FSMStates.AT_SET_CMGF)
                            {
                                at_substate = FSMStates.AT_SET_CPMS;
                                at_MaxCPMS_Counter++;
                                if (at_MaxCPMS_Counter > 12)
                                {
                                    at_substate = FSMStates.AT_SET_CMGF;
                                }
                            }
                            at_state = at_substate;

                        }
                        // OK normally moves on to at_substate. When a PIN was requested, this OK
                        // closes the +CPIN? reply, so the PIN is sent with a 17 s deadline and the
                        // PIN check is repeated afterwards.
                        if (at_atrsp == AT_Responses.ATRSP_OK)
                        {
                            if (at_substate == FSMStates.AT_ENTER_PIN)
                            {
                                tempstring = "AT+CPIN =\"0000\"\r";
                                at1_timer = DateTime.Now.AddMilliseconds(17000);
                                rs232.uart_write(tempstring);
                                at_state = FSMStates.AT_WFR_CPIN0000_OK;
                                at_substate = FSMStates.AT_IS_PIN_NECESSARY;
                            }
                            else
                            {
                                at_state = at_substate;
                            }
                        }
                        break;

                    case FSMStates.AT_WFR_CPIN0000_OK:
                        // ERROR after the PIN parks the FSM in AT_IDLE_ERROR. From there only Stop
                        // moves it.
                        if (at_atrsp == AT_Responses.ATRSP_ERROR)
                        {
                            ATDriverIF.state = ATDriverState.HW_SIMPinError;
                            at_state = FSMStates.AT_IDLE_ERROR;
                            OnNewATDriverState(new ATDriverStatusEventArgs(ATDriverState.HW_SIMPinError));
                        }
                        // A timeout goes straight back to the PIN check. OK first waits 5 s
                        // through AT_DELAY, which returns to the same at_substate.
                        if (at1_timer < DateTime.Now)
                        {
                            at_state = at_substate;
                        }
                        if (at_atrsp == AT_Responses.ATRSP_OK)
                        {
                            at_state = FSMStates.AT_DELAY;
                            at1_timer = DateTime.Now.AddMilliseconds(5000);
                        }
                        break;

                    case FSMStates.AT_SET_CREG:
                        // Turns on unsolicited +CREG reports, which the parser handles whenever
                        // they arrive. The identity queries follow.
                        rs232.uart_write("AT+CREG=1\r");
                        at_state = FSMStates.AT_WFR_FINAL_OK;
                        at_substate = FSMStates.AT_ATI;
                        at1_timer = DateTime.Now.AddMilliseconds(3000);
                        break;

                    case FSMStates.AT_ATI:
                        // Each identity query waits in its own AT_WFR_* state, so at_cmd_parser
                        // knows which field a bare reply line belongs to.
                        rs232.uart_write("ATI\r");
                        at_state = FSMStates.AT_WFR_ATI;
                        at_substate = FSMStates.AT_CGNS;
                        at1_timer = DateTime.Now.AddMilliseconds(3000);
                        break;

                    case FSMStates.AT_CGNS:
                        rs232.uart_write("AT+CGSN\r");
                        at_state = FSMStates.AT_WFR_CGNS;
                        at_substate = FSMStates.AT_CIMI;
                        at1_timer = DateTime.Now.AddMilliseconds(3000);
                        break;

                    case FSMStates.AT_CIMI:
                        rs232.uart_write("AT+CIMI\r");
                        at_state = FSMStates.AT_WFR_CIMI;
                        at_substate = FSMStates.AT_CGMR;
                        at1_timer = DateTime.Now.AddMilliseconds(3000);
                        break;

                    case FSMStates.AT_CGMR:
                        rs232.uart_write("AT+CGMR\r");
                        at_state = FSMStates.AT_WFR_CGMR;
                        at_substate = FSMStates.AT_SET_CMGF;
                        // GSM_RETRY_CPMS is set, so the first CREG poll also resends the storage
                        // selection. After the CGMR wait, init continues with AT_SET_CPMS.
                        at_polling_mask |= PollingMask.GSM_RETRY_CPMS;
                        at_substate = FSMStates.AT_SET_CPMS;
                        at1_timer = DateTime.Now.AddMilliseconds(3000);
                        break;

                    case FSMStates.AT_SET_CMGF:
                        // Text mode gives the '>' prompt and plain text bodies used in
                        // AT_WFR_SMSCMDMODE and AT_WRITE_SMS, and the quoted +CMGR header that the
                        // parser splits.
                        rs232.uart_write("AT+CMGF=1\r");
                        at_state = FSMStates.AT_WFR_FINAL_OK;
                        at_substate = FSMStates.AT_SET_CRC;
                        at1_timer = DateTime.Now.AddMilliseconds(3000);
                        break;

                    case FSMStates.AT_SET_CRC:
                        // Like the other AT_WFR_FINAL_OK steps, an ignored ERROR or a timeout here
                        // does not stop init.
                        rs232.uart_write("AT+CRC=1\r");
                        at_state = FSMStates.AT_WFR_FINAL_OK;
                        at_substate = FSMStates.AT_SET_CNMI;
                        at1_timer = DateTime.Now.AddMilliseconds(3000);
                        break;

                    case FSMStates.AT_SET_CNMI:
                        // The last two init commands wait in AT_WFR_INITFINAL_OK, where a missing
                        // reply is an error instead of being skipped.
                        rs232.uart_write("AT+CNMI= 1,1,0,1,0\r");
                        at_state = FSMStates.AT_WFR_INITFINAL_OK;
                        at_substate = FSMStates.AT_SET_CSMP;
                        at1_timer = DateTime.Now.AddMilliseconds(3000);
                        break;

                    case FSMStates.AT_SET_CSMP:
                        rs232.uart_write("AT+CSMP=49,167\r"); //set CSMP mode
                        at_state = FSMStates.AT_WFR_INITFINAL_OK;
                        at_substate = FSMStates.AT_READY;
                        at1_timer = DateTime.Now.AddMilliseconds(3000);
                        break;



                    case FSMStates.AT_WFR_INITFINAL_OK:
                        // No reply within 3 s sends the FSM to AT_ERROR. Each OK clears
                        // init-active. After the CSMP OK the FSM enters AT_READY. If the modem is
                        // not registered, SW_NotRegistered is reported, unless that is already the
                        // state.
                        if (at1_timer < DateTime.Now)
                        {
                            at_errorcode = ATErrorCode.AT_ERRCODE_NORESPONSE;
                            at_state = FSMStates.AT_ERROR;
                        }
                        if (at_atrsp == AT_Responses.ATRSP_OK)
                        {
                            at_state = at_substate;
                            at_GSM_Status &= (~GSM_Status.GSM_INITACTIVE);
                            at2_timer = DateTime.Now.AddMilliseconds(2000);
                            if (((at_GSM_Status & GSM_Status.GSM_EINGEBUCHT) != GSM_Status.GSM_EINGEBUCHT) && (ATDriverIF.state != ATDriverState.SW_NotRegistered))
                            {
                                ATDriverIF.state = ATDriverState.SW_NotRegistered;
                                OnNewATDriverState(new ATDriverStatusEventArgs(ATDriverState.SW_NotRegistered));
                            }
                        }
                        break;

                    case FSMStates.AT_SET_CPMS:
                        // Selects SIM storage for reading, writing and receiving, so the slots
                        // used by +CMTI, AT+CMGR and AT+CMGD are SIM slots. at_substate
                        // AT_SET_CMGF is how the shared wait state recognises this step.
                        rs232.uart_write("AT+CPMS = \"SM\",\"SM\",\"SM\"\r");
                        at_state = FSMStates.AT_WFR_FINAL_OK;
                        at_substate = FSMStates.AT_SET_CMGF;
                        at1_timer = DateTime.Now.AddMilliseconds(3000);
                        break;

                    case FSMStates.AT_GETBAND:
                        // The band is queried only while registered. Otherwise the CSQ poll ends
                        // in AT_READY without the stored-message count query.
                        if (gsm_settings.at_CREG_val == 1 || gsm_settings.at_CREG_val == 5)
                        {
                            rs232.uart_write("AT!GETBAND?\r");
                            at_state = FSMStates.AT_WFR_GETBAND_OK;
                            at_substate = FSMStates.AT_GET_CPMS;
                            at1_timer = DateTime.Now.AddMilliseconds(5000);
                            LogTracer.RecInfo("Send GETBAND");
                        }
                        else
                        {
                            LogTracer.RecInfo("NO GSM -> Don't send GETBAND");
                            at_state = FSMStates.AT_READY;
                            at_substate = FSMStates.AT_READY;
                        }
                        break;

                    case FSMStates.AT_WFR_GETBAND_OK:
                        // ERROR, a timeout and OK all continue with AT_GET_CPMS. The band value
                        // itself comes from the parser.
                        if (at_atrsp == AT_Responses.ATRSP_ERROR)
                        {
                            at_state = at_substate;
                        }
                        if (at1_timer < DateTime.Now)
                        {
                            at_state = at_substate;
                        }
                        if (at_atrsp == AT_Responses.ATRSP_OK)
                        {
                            LogTracer.RecInfo("GETBAND OK received");
                            at_state = at_substate;
                        }
                        break;

                    case FSMStates.AT_GET_CPMS:
                        // Asks for the stored-message count with a 7 s wait. The parser requests a
                        // full scan when the count is above 0.
                        rs232.uart_write("AT+CPMS?\r");
                        at1_timer = System.DateTime.Now.AddMilliseconds(7000);
                        at_state = FSMStates.AT_WFR_FINAL_OK;
                        at_substate = FSMStates.AT_READY;
                        break;

                    case FSMStates.AT_RETRY_CPMS:
                        // The retry bit is cleared before sending, and an ERROR reply sets it
                        // again for the next CREG poll. OK and ERROR both continue with the CREG
                        // query. No reply within 3 s is an error.
                        at_polling_mask &= ~PollingMask.GSM_RETRY_CPMS;
                        rs232.uart_write("AT+CPMS = \"SM\",\"SM\",\"SM\"\r");
                        at_state = FSMStates.AT_WFR_RETRYCPMS_OK;
                        at_substate = FSMStates.AT_CHECK_CREG2;
                        at1_timer = DateTime.Now.AddMilliseconds(3000);
                        break;

                    case FSMStates.AT_WFR_RETRYCPMS_OK:
                        if (at_atrsp == AT_Responses.ATRSP_ERROR)
                        {
                            at_polling_mask |= PollingMask.GSM_RETRY_CPMS;
                            at_state = at_substate;
                        }
                        if (at1_timer < DateTime.Now)
                        {
                            at_errorcode = ATErrorCode.AT_ERRCODE_NORESPONSE;
                            at_state = FSMStates.AT_ERROR;
                        }
                        if (at_atrsp == AT_Responses.ATRSP_OK)
                        {
                            at_state = at_substate;
                        }
                        break;

                    case FSMStates.AT_PREPARE_CMGS:
                        // A message already cleared from the outbox is skipped. A number of two
                        // characters or fewer is dropped with SMSwithoutPhoneNo and its UNSENT
                        // flag cleared.
                        if ((gsm_SMSoutbox.flag & GSMOutbox.GSMOUTBOX_UNSENT) != GSMOutbox.GSMOUTBOX_UNSENT)
                        {
                            at_state = FSMStates.AT_READY;
                        }
                        else if (gsm_SMSoutbox.number.Length <= 2)
                        {
                            gsm_SMSoutbox.flag &= ~GSMOutbox.GSMOUTBOX_UNSENT;
                            LogTracer.RecInfo("SMS without phonenumber");
                            if (ATDriverEvent != null)
                                ATDriverEvent(this, new ATInfoEventArgs { Info = ATDriverInfo.SMSwithoutPhoneNo });
                            at_state = FSMStates.AT_READY;
                        }
                        else
                        {
                            // Builds 'AT+CMGS="<number>",<type>' followed by CR. The Substring
                            // removes the CR from the prefix. Quotes, CR and LF are stripped from
                            // the number so they do not end the field or the command early. The
                            // type is 145 for a number starting with '+' and 129 otherwise.
                            tempstring = "AT+CMGS=\"\r";
                            tempstring = tempstring.Substring(0, tempstring.Length - 1);
                            tempstring += gsm_SMSoutbox.number.Replace("\"", "").Replace("\r", "").Replace("\n", "");
                            Int32 type_of_address = 129;
                            if (gsm_SMSoutbox.number[0] == '+')
                            {
                                type_of_address = 145;
                            }
                            tempstring += "\",";
                            tempstring = tempstring + type_of_address.ToString() + '\r';
                            rs232.uart_write(tempstring);
                            at_state = FSMStates.AT_SEND_CMGS;
                        }
                        break;

                    case FSMStates.AT_SEND_CMGS:
                        // Only arms the 3 s deadline for the '>' prompt.
                        at_state = FSMStates.AT_WFR_SMSCMDMODE;
                        at1_timer = DateTime.Now.AddMilliseconds(3000);
                        break;

                    case FSMStates.AT_WFR_SMSCMDMODE:
                        // On '>' the body is written on the next pass. On timeout a Ctrl-Z and a
                        // NUL are written, and the try counts as a failure, as it does on ERROR.
                        // At 3 failures the UNSENT flag is cleared without a MsgNotSent event.
                        // Below 3, the send resumes when the next registered +CREG line requests
                        // it.
                        if (at_atrsp == AT_Responses.ATRSP_CMDMODE)
                        {
                            at_state = FSMStates.AT_WRITE_SMS;
                        }
                        if (at1_timer < DateTime.Now)
                        {
                            tempstring = "\u001A\0";
                            rs232.uart_write(tempstring);
                            at_state = FSMStates.AT_READY;
                            gsm_SMSoutbox.retrycounter += 1;
                            if (gsm_SMSoutbox.retrycounter >= 3)
                            {
                                gsm_SMSoutbox.flag &= ~GSMOutbox.GSMOUTBOX_UNSENT;
                            }
                        }
                        if (at_atrsp == AT_Responses.ATRSP_ERROR)
                        {
                            at_state = FSMStates.AT_READY;
                            gsm_SMSoutbox.retrycounter += 1;
                            if (gsm_SMSoutbox.retrycounter >= 3)
                            {
                                gsm_SMSoutbox.flag &= ~GSMOutbox.GSMOUTBOX_UNSENT;
                            }
                        }
                        break;

                    case FSMStates.AT_WRITE_SMS:
                        // Overwrites the trailing NUL from atcmd_cmgs with Ctrl-Z, which ends the
                        // text. The whole array is written at once, and the reply may take up to
                        // 60 s.
                        gsm_SMSoutbox.data[gsm_SMSoutbox.data.Length - 1] = 0x1A;
                        rs232.uart_write(gsm_SMSoutbox.data);
                        at_state = FSMStates.AT_WFR_CMGS;
                        at1_timer = DateTime.Now.AddMilliseconds(60000);
                        break;

                    case FSMStates.AT_WFR_CMGS:
                        // A '+CMGS:' line confirms the send: the outbox is freed, MsgSent is
                        // raised, and the trailing OK is awaited before AT_READY.
                        if (at_atrsp == AT_Responses.ATRSP_CMGS)
                        {
                            at1_timer = DateTime.Now.AddMilliseconds(3000);
                            at_state = FSMStates.AT_WFR_FINAL_OK;
                            at_substate = FSMStates.AT_READY;
                            gsm_SMSoutbox.retrycounter = 0;
                            gsm_SMSoutbox.flag &= ~GSMOutbox.GSMOUTBOX_UNSENT;
                            if (ATDriverEvent != null)
                                ATDriverEvent(this, new ATInfoEventArgs { Info = ATDriverInfo.MsgSent });
                        }
                        if (at_atrsp == AT_Responses.ATRSP_ERROR)
                        {
                            // ERROR or the passed deadline counts as a failed try. At 3 tries the
                            // outbox is freed, MsgNotSent is raised, the counter is reset and the
                            // FSM returns to AT_READY. Below 3 it stays in this state.
                            gsm_SMSoutbox.retrycounter++;
                            if (gsm_SMSoutbox.retrycounter >= 3)
                            {
                                gsm_SMSoutbox.flag &= ~GSMOutbox.GSMOUTBOX_UNSENT;
                                if (ATDriverEvent != null)
                                    ATDriverEvent(this, new ATInfoEventArgs { Info = ATDriverInfo.MsgNotSent });
                                gsm_SMSoutbox.retrycounter = 0;
                                at_state = FSMStates.AT_READY;
                            }
                        }
                        if (at1_timer < DateTime.Now)
                        {
                            gsm_SMSoutbox.retrycounter++;
                            if (gsm_SMSoutbox.retrycounter >= 3)
                            {
                                gsm_SMSoutbox.flag &= ~GSMOutbox.GSMOUTBOX_UNSENT;
                                if (ATDriverEvent != null)
                                    ATDriverEvent(this, new ATInfoEventArgs { Info = ATDriverInfo.MsgNotSent });
                                gsm_SMSoutbox.retrycounter = 0;
                                at_state = FSMStates.AT_READY;
                            }
                        }
                        break;

                    case FSMStates.AT_CHECK_CMGL:
                        // No AT+CMGL is sent here. Every slot is marked 1, and AT_CHECK_2CMGR
                        // reads and deletes them one at a time. The marking starts at slot 0 for
                        // SIERRA_MC8775 and at slot 1 otherwise.
                        at_polling_mask &= ~PollingMask.GSM_GET_CMGL;
                        if (GSM_Module == ATModuleManufacturer.SIERRA_MC8775)
                        {
                            for (UInt32 i = 0; i < SMSLISTLENGTH; i++)
                            {
                                at_sms_index[i] = 1;
                            }
                            at_newSMS_index = 0;
                        }
                        else //Default to TELIT
                        {
                            for (UInt32 i = 1; i < SMSLISTLENGTH; i++)
                            {
                                at_sms_index[i] = 1;
                            }
                            at_newSMS_index = 1;
                        }
                        at_substate = FSMStates.AT_READY;
                        at_state = FSMStates.AT_CHECK_2CMGR;
                        break;

                    case FSMStates.AT_CHECK_2CMGR:
                        // Takes the lowest slot marked 1, marks it 2 and records it in ind_ver for
                        // the parser, then sends AT+CMGR=<slot>. For example, with slots 3 and 7
                        // marked, slot 3 is read now and slot 7 after slot 3 has been deleted.
                        at_polling_mask &= ~PollingMask.GSM_GET_CMGR;
                        at1_timer = DateTime.Now.AddMilliseconds(3000);
                        Int32 idx;
                        for (idx = 0; idx < SMSLISTLENGTH; idx++)
                        {
                            if (at_sms_index[idx] == 1)
                            {
                                ind_ver = idx;
                                at_sms_index[idx] = 2;
                                break;
                            }
                        }
                        // idx equals SMSLISTLENGTH only when the loop ended without a match. In
                        // that case the FSM returns to AT_READY.
                        if (idx != SMSLISTLENGTH)
                        {
                            tempstring = "AT+CMGR=\r";
                            tempstring = tempstring.Substring(0, tempstring.Length - 1);
                            tempstring = tempstring + idx + '\r';
                            rs232.uart_write(tempstring);
                            at_substate = FSMStates.AT_SEND_2CMGD;
                            at_state = FSMStates.AT_WFR_2CMGR_OK;
                            at1_timer = DateTime.Now.AddMilliseconds(3000);
                        }
                        else
                        {
                            at_state = FSMStates.AT_READY;
                        }
                        break;

                    case FSMStates.AT_WFR_2CMGR_OK:
                        // A timeout, ERROR or OK all lead to deletion through AT_SEND_2CMGD. The
                        // body line reaches the parser between the header and this OK.
                        if (at1_timer < DateTime.Now)
                        {
                            at_state = at_substate;
                        }
                        if (at_atrsp == AT_Responses.ATRSP_ERROR)
                        {
                            at_state = at_substate;
                        }
                        if (at_atrsp == AT_Responses.ATRSP_OK)
                        {
                            at_state = at_substate;
                        }
                        break;

                    case FSMStates.AT_SEND_2CMGD:
                        Int32 k;
                        // Deletes the lowest slot marked 2 and sets it to 0, allowing up to 20 s
                        // for the reply. With none marked, the FSM returns to AT_READY.
                        for (k = 0; k < SMSLISTLENGTH; k++)
                        {
                            if (at_sms_index[k] == 2)
                            {
                                at_sms_index[k] = 0;
                                break;
                            }
                        }
                        if (k < SMSLISTLENGTH)
                        {
                            at1_timer = DateTime.Now.AddMilliseconds(20000);
                            tempstring = "AT+CMGD=\r";
                            tempstring = tempstring.Substring(0, tempstring.Length - 1);
                            tempstring = tempstring + k + '\r';
                            rs232.uart_write(tempstring);
                            at_state = FSMStates.AT_WFR_2CMGD_OK;
                            at_substate = FSMStates.AT_READY;
                        }
                        else
                        {
                            at_state = FSMStates.AT_READY;
                        }
                        break;

                    case FSMStates.AT_WFR_2CMGD_OK:
                        // ERROR, timeout and OK are handled alike. If any slot is still non-zero,
                        // the FSM goes back to AT_CHECK_2CMGR; only when all are 0 does it go to
                        // at_substate, which is AT_READY.
                        if (at_atrsp == AT_Responses.ATRSP_ERROR)
                        {
                            Int32 i;
                            for (i = 0; i < SMSLISTLENGTH; i++)
                            {
                                if (at_sms_index[i] != 0)
                                {
                                    break;
                                }
                            }
                            if (i != SMSLISTLENGTH)
                            {
                                at_state = FSMStates.AT_CHECK_2CMGR;
                            }
                            else
                            {
                                at_state = at_substate;
                            }
                        }
                        if (at1_timer < DateTime.Now)
                        {
                            Int32 i;
                            for (i = 0; i < SMSLISTLENGTH; i++)
                            {
                                if (at_sms_index[i] != 0)
                                {
                                    break;
                                }
                            }
                            if (i != SMSLISTLENGTH)
                            {
                                at_state = FSMStates.AT_CHECK_2CMGR;
                            }
                            else
                            {
                                at_state = at_substate;
                            }
                        }
                        if (at_atrsp == AT_Responses.ATRSP_OK)
                        {
                            Int32 i;
                            for (i = 0; i < SMSLISTLENGTH; i++)
                            {
                                if (at_sms_index[i] != 0)
                                {
                                    break;
                                }
                            }
                            if (i != SMSLISTLENGTH)
                            {
                                at_state = FSMStates.AT_CHECK_2CMGR;
                            }
                            else
                            {
                                at_state = at_substate;
                            }
                        }
                        break;

                    case FSMStates.AT_END:
                        // Clearing FSMRunning ends the loop after this pass's sleep. Terminated is
                        // raised on the FSM thread before it exits. A later Start creates a new
                        // thread that runs atcmd_init again.
                        FSMRunning = false;
                        if (ATDriverEvent != null)
                            ATDriverEvent(this, new ATInfoEventArgs { Info = ATDriverInfo.Terminated });
                        break;

                    case FSMStates.AT_CHECK_CREG:
                        // When the 60 s retry bit is set, the CPMS selection is resent first and
                        // the CREG query follows it.
                        if ((at_polling_mask & PollingMask.GSM_RETRY_CPMS) == PollingMask.GSM_RETRY_CPMS)
                        {
                            at_state = FSMStates.AT_RETRY_CPMS;
                        }
                        else
                        {
                            at_state = FSMStates.AT_CHECK_CREG2;
                        }
                        break;

                    case FSMStates.AT_CHECK_CREG2:
                        rs232.uart_write("AT+CREG?\r");
                        at_state = FSMStates.AT_WFR_CREG_RESPONSE;
                        at1_timer = DateTime.Now.AddMilliseconds(3000);
                        break;

                    case FSMStates.AT_WFR_CREG_RESPONSE:
                        // The parser has already applied the reported status. If the modem is
                        // still not registered, the SIM is checked with AT+CPIN? after the final
                        // OK; otherwise the FSM returns to AT_READY. No reply within 3 s restarts
                        // through AT_ERROR.
                        if (at_atrsp == AT_Responses.ATRSP_CREG)
                        {
                            at_errorcode = ATErrorCode.AT_ERRCODE_NONE;
                            at1_timer = System.DateTime.Now.AddMilliseconds(3000);
                            at_state = FSMStates.AT_WFR_FINAL_OK;
                            at_substate = FSMStates.AT_READY;
                            at_polling_mask &= ~PollingMask.GSM_GET_CREG;
                            if ((at_GSM_Status & GSM_Status.GSM_EINGEBUCHT) == 0)
                            {
                                at_substate = FSMStates.AT_POLL_CPIN;
                            }
                            else
                            {
                                at_substate = FSMStates.AT_READY;
                            }
                        }
                        if (at1_timer < DateTime.Now)
                        {
                            at_polling_mask &= ~PollingMask.GSM_GET_CREG;
                            at_state = FSMStates.AT_ERROR;
                        }
                        break;

                    case FSMStates.AT_POLL_CPIN:
                        rs232.uart_write("at+cpin?\r");
                        at_state = FSMStates.AT_WFR_POLL_CPIN_OK;
                        // Waits up to 25 s. READY returns to AT_READY after the final OK. 'SIM
                        // PIN' ends in AT_ERROR with AT_ERRCODE_PINLOST, after the OK or its
                        // timeout. No reply clears the registered flag and restarts.
                        at1_timer = DateTime.Now.AddMilliseconds(25000);
                        break;

                    case FSMStates.AT_WFR_POLL_CPIN_OK:
                        if (at_atrsp == AT_Responses.ATRSP_READY)
                        {
                            at_state = FSMStates.AT_WFR_FINAL_OK;
                            at_substate = FSMStates.AT_READY;
                        }
                        else if (at_atrsp == AT_Responses.ATRSP_SIMPIN)
                        {
                            at_state = FSMStates.AT_WFR_FINAL_OK;
                            at_substate = FSMStates.AT_ERROR;
                            at_errorcode = ATErrorCode.AT_ERRCODE_PINLOST;
                        }
                        else if (at1_timer < DateTime.Now)
                        {
                            at_state = FSMStates.AT_ERROR;
                            at_GSM_Status &= ~GSM_Status.GSM_EINGEBUCHT;
                            at_errorcode = ATErrorCode.AT_ERRCODE_NORESPONSE;
                        }
                        break;

                    case FSMStates.AT_CHECK_COPS:
                        rs232.uart_write("AT+COPS?\r");
                        at_state = FSMStates.AT_WFR_COPS_RESPONSE;
                        at1_timer = DateTime.Now.AddMilliseconds(3000);
                        break;

                    case FSMStates.AT_WFR_COPS_RESPONSE:
                        // If mcc is '000' and mnc starts with '00', GSM_NETWORK_KNOWN is cleared;
                        // any other value sets it. ERROR returns to AT_READY with the COPS bit
                        // still set, so COPS is asked again on the next idle pass while
                        // registered.
                        if (at_atrsp == AT_Responses.ATRSP_COPS)
                        {
                            at_polling_mask &= ~PollingMask.GSM_GET_COPS;
                            at1_timer = System.DateTime.Now.AddMilliseconds(3000);
                            at_state = FSMStates.AT_WFR_FINAL_OK;
                            at_substate = FSMStates.AT_READY;
                            if (gsm_settings.mcc[0] == '0' && gsm_settings.mcc[1] == '0' && gsm_settings.mcc[2] == '0' &&
                                gsm_settings.mnc[0] == '0' && gsm_settings.mnc[1] == '0')
                            {
                                at_GSM_Status &= ~GSM_Status.GSM_NETWORK_KNOWN;
                            }
                            else
                            {
                                at_GSM_Status |= GSM_Status.GSM_NETWORK_KNOWN;
                            }
                        }
                        if (at_atrsp == AT_Responses.ATRSP_ERROR)
                        {
                            at1_timer = System.DateTime.Now.AddMilliseconds(3000);
                            at_state = FSMStates.AT_READY;
                        }
                        if (at1_timer < DateTime.Now)
                        {
                            at_polling_mask &= ~PollingMask.GSM_GET_COPS;
                            at_state = FSMStates.AT_ERROR;
                        }
                        break;

                    case FSMStates.AT_CHECK_CSQ:
                        rs232.uart_write("AT+CSQ\r");
                        at_state = FSMStates.AT_WFR_CSQ_RESPONSE;
                        at1_timer = DateTime.Now.AddMilliseconds(3000);
                        break;

                    case FSMStates.AT_WFR_CSQ_RESPONSE:
                        // A CSQ reply leads on to the band query after the final OK. While
                        // registered, every CSQ poll is therefore followed by AT!GETBAND? and
                        // AT+CPMS?.
                        if (at_atrsp == AT_Responses.ATRSP_CSQ)
                        {
                            at1_timer = System.DateTime.Now.AddMilliseconds(3000);
                            at_state = FSMStates.AT_WFR_FINAL_OK;
                            at_substate = FSMStates.AT_GETBAND;
                            at_polling_mask &= ~PollingMask.GSM_GET_CSQ;
                        }
                        if (at1_timer < DateTime.Now)
                        {
                            at_polling_mask &= ~PollingMask.GSM_GET_CSQ;
                            at_state = FSMStates.AT_ERROR;
                        }
                        break;

                    case FSMStates.AT_IDLE_ERROR:
                        // Sends nothing. Lines are still read and parsed, and the timed polls are
                        // still dropped because a PIN is marked as required.
                        break;
                }	// Switch (at_state)

                // The 100 ms sleep sets the pace. Each state change costs at least one pass, and
                // deadlines are checked at that granularity.
                Thread.Sleep(100);

            } while (FSMRunning);


        }
    }
}
