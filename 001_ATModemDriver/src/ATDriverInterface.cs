/*
 * Collects the fixed vocabulary of the AT modem driver: a numbered code for each recognised modem
 * answer, the outgoing command strings, the answer prefixes, the supported module types and a bit
 * mask of polling jobs. Nothing here runs. Every type only holds constants, so changing a string
 * or a value changes what is sent to or recognised from the modem wherever that constant is used.
 */
using System;

namespace AT_ModemDriver
{
    /// <summary>
    /// Members after ATRSP_OK take consecutive values, so ATRSP_UNKNOWN is 1 and ATRSP_COPS is 15.
    /// Inserting a member in the middle renumbers everything after it.
    /// </summary>
    internal enum AT_Responses : uint
    {
        ATRSP_OK = 0,
        ATRSP_UNKNOWN,
        ATRSP_CMDMODE,
        ATRSP_SIMPIN,
        ATRSP_SIMPUK,
        ATRSP_READY,
        ATRSP_ERROR,
        ATRSP_CREG,
        ATRSP_CSQ,
        ATRSP_CMTI,
        ATRSP_CMGL,
        ATRSP_CMGR,
        ATRSP_CMGW,
        ATRSP_CMGS,        
        ATRSP_CPMS,
        ATRSP_COPS        
    }

    /// <summary>
    /// Every command except atcmd_BAND ends in a carriage return, the character that ends a command
    /// line for the modem; atcmd_termination holds that character alone. atcmd_AT sends ATE0, the
    /// standard command that turns off command echo.
    /// </summary>
    struct ATCmds
    {
        //active AT-Commands
        internal const string atcmd_AT =                "ate0\r";				//AT-Befehl
        internal const string atcmd_COPS0 =             "at+cops=0,2\r";        //the format used is [1] followed by [4]
        internal const string atcmd_AUTOBND =           "at#autobnd=1\r";       //Band 19 for TS8, Band 9 for TS10        
        internal const string atcmd_CPIN =              "at+cpin?\r";           //SIM-Identifier
        internal const string atcmd_SET_CREG =          "AT+CREG=1\r";          //Network-Registration
        internal const string atcmd_ATI =               "ATI\r";                //Modemmodulbezeichnung
        internal const string atcmd_CGNS =              "AT+CGSN\r";            //Modemmodulnummer        
        internal const string atcmd_CIMI =              "AT+CIMI\r";            //IMSI-Code (Ident mit SIM-Karte)
        internal const string atcmd_CGMR =              "AT+CGMR\r";            //Firmware-Version        
        internal const string atcmd_SET_CMGF =          "AT+CMGF=1\r";          //Textmode            
        internal const string atcmd_SET_CRC =           "AT+CRC=1\r";           //enable extended format of incoming indication 
        internal const string atcmd_SET_CNMI =          "AT+CNMI= 1,1,0,1,0\r"; //ergibt sich aus ready to operate, ok
        internal const string atcmd_CMGR =              "AT+CMGR=\r";			//read nth message. message number (n) is appended at the end //AT+CMGR=3        
        internal const string atcmd_2CMGD =             "AT+CMGD=\r";			//delete nth message. message number (n) is appended at the end //AT+CMGD=1
        internal const string atcmd_CMGS =              "AT+CMGS=\"\r";
        internal const string atcmd_ATA =                "ata\r";                //hang up
        internal const string atcmd_SET_CPMS =           "AT+CPMS = \"SM\",\"SM\",\"SM\"\r";
        internal const string atcmd_CREG =              "AT+CREG?\r";
        internal const string atcmd_COPS =              "AT+COPS?\r";           //Operatorliste
        internal const string atcmd_CSQ =               "AT+CSQ\r";             //Signalqualität
        /// <summary>
        /// Unlike the other commands, this one stops at the equals sign. A band value, as in
        /// AT!BAND=02, and then atcmd_termination must follow before the command line is complete.
        /// </summary>
        internal const string atcmd_BAND =              "AT!BAND=";             //GSM-Band setzen z.B. AT!BAND=02
        internal const string atcmd_CSMP =              "AT+CSMP=49,167\r";     //Texteigenschaften für SMS
        internal const string atcmd_GETBAND=            "AT!GETBAND?\r";        //Antwort Band 05,00,01
        internal const string atcmd_termination =       "\r";
        internal const string atcmd_GET_CMPS =          "AT+CPMS?\r";               
    }
    
    /// <summary>
    /// unterstützte Modemmodule
    /// </summary>
    public enum ATModuleManufacturer
    {
        /// <summary>
        /// Unbekannt
        /// </summary>
        UNKNOWN=0,
        /// <summary>
        /// TELIT GE864
        /// </summary>
        TELIT_GE864,
        /// <summary>
        /// Sierra Wireless MC8775
        /// </summary>
        SIERRA_MC8775}
    ;

    /// <summary>
    /// +CREG and +CSQ are stored without the colon that the other + prefixes include. +CDS: and
    /// !GETBAND: have no matching AT_Responses member, and ATRSP_UNKNOWN and ATRSP_CMDMODE have no
    /// string here.
    /// </summary>
    struct AT_Resp_Str
    {
        internal const string atrsp_OK =      "OK";
        /// <summary>
        /// SIM PIN, SIM PUK and READY are the standard values a +CPIN? query reports; they match
        /// ATRSP_SIMPIN, ATRSP_SIMPUK and ATRSP_READY.
        /// </summary>
        internal const string atrsp_SIMPIN =  "SIM PIN";
        internal const string atrsp_SIMPUK =  "SIM PUK";
        internal const string atrsp_READY =   "READY";
        internal const string atrsp_ERROR =   "ERROR";
        internal const string atrsp_CREG =    "+CREG";
        internal const string atrsp_CSQ =     "+CSQ";
        internal const string atrsp_CMTI =    "+CMTI:";
        internal const string atrsp_CMGL =    "+CMGL:";
        internal const string atrsp_CMGR =    "+CMGR:";
        internal const string atrsp_CMGW =    "+CMGW:";
        internal const string atrsp_CMGS =    "+CMGS:";        
        internal const string atrsp_CPMS =    "+CPMS:";
        internal const string atrsp_COPS =    "+COPS:";        
        internal const string atrsp_CDS =     "+CDS:";        
        internal const string atrsp_GETBAND = "!GETBAND:";
    }

    /// <summary>
    /// Polling commands
    /// </summary>
    [Flags]
    enum PollingMask : uint
    {
        /// <summary>
        /// Each member is a distinct single bit, so jobs are combined with | and tested with &amp;;
        /// for example, GSM_GET_CSQ | GSM_GET_CREG is 6. No member stands for 0, and bits 24 to 31
        /// have no name.
        /// </summary>
        GSM_POLLING_DISABLED     = (1 << 0),
        GSM_GET_CSQ              = (1 << 1),
        GSM_GET_CREG             = (1 << 2),
        GSM_WATCHDOGRESET        = (1 << 3),
        GSM_GET_COPS             = (1 << 4),
        GSM_GET_CMGL             = (1 << 5),
	    GSM_SEND_CMGS            = (1 << 6),
	    GSM_GET_CMGR             = (1 << 7),
	    GSM_AUTO_ANSW            = (1 << 8),
        GPRS_REQUEST             = (1 << 9),
        TCPIP_REQUEST            = (1 << 10),
        GSM_GET_OPLIST           = (1 << 11),
	    GSM_CHUPREQUEST          = (1 << 12),
	    GSM_GPRSDEATREQUEST      = (1 << 13),
        GSM_MONIREQUEST          = (1 << 14),
        GSM_TCPDISCREQUEST       = (1 << 15),
        AGPS_REQUEST             = (1 << 16),
        GSM_MICOFF_REQUEST       = (1 << 17),
        GSM_RETRY_CPMS           = (1 << 18),
        GSM_FREE_ATCMD           = (1 << 19),
        GSM_DATA_AUTO_ANSW       = (1 << 20),
        GSM_DATA_CLOSE           = (1 << 21),
        GSM_DATA_ORIGINATE       = (1 << 22),
        GSM_3GNETWORK_REQUEST    = (1 << 23)
    }
    ;
}
