/*
 * Declares one timeout constant and the list of states for the driver's main state machine. The
 * states name steps of modem start-up, configuration, polling, SMS handling and error handling;
 * the enum itself defines no transitions.
 */
namespace AT_ModemDriver
{
    internal struct Timing
    {        
        /// <summary>
        /// Declared as double; every user of Timing.AT_TIMEOUT shares this one value of 3000.
        /// </summary>
        internal const double AT_TIMEOUT        = 3000;
    }

    /// <summary>
    /// FSM-Stzre
    /// </summary>
    internal enum FSMStates:uint
    {
        /// <summary>
        /// Only the first three states have explicit numbers, and the rest count on from 3.
        /// IOH_GSM_SWITCH_ON is 3 and AT_IDLE_ERROR is 59, and inserting a state shifts every later
        /// value.
        /// </summary>
        AT_START = 0,        
        AT_END = 1,
        AT_READY = 2,
        IOH_GSM_SWITCH_ON,
        AT_WAIT_FOR_GSMMODUL,
        AT_SEND_AT,
        AT_WFR_AT_RESPONSE,        
        AT_ERROR,
        AT_WFR_ATI,
        AT_WFR_CGNS,
        AT_WFR_CIMI,
        AT_DELAY,
        AT_SET_COPS0,
        AT_WFR_COPS0,
        AT_IS_PIN_NECESSARY,
        AT_WFR_CPIN_RESPONSE,
        AT_ENTER_PIN,
        AT_WFR_FINAL_OK,
        AT_SET_CREG,        
        AT_ATI,
        AT_CGNS,
        AT_CIMI,
        AT_CGMR,
        AT_WFR_CGMR,
        AT_SET_CMGF,
        AT_SET_CRC,
        AT_SET_CNMI,
        AT_SET_CSMP,
        AT_WFR_INITFINAL_OK,
        AT_CHECK_COPS,
        AT_SEND_FCOPS,        
        AT_CHECK_CREG,
        AT_CHECK_CSQ,
        AT_CHECK_CMGL,
        AT_CHECK_2CMGR,        
        AT_SEND_ATA,
        AT_SET_CPMS,
        AT_PREPARE_CMGS,
        AT_SEND_2CMGD,
        AT_WFR_2CMGR_OK,
        AT_WFR_2CMGD_OK,        
        AT_SEND_CMGS,
        AT_WFR_SMSCMDMODE,
        AT_WRITE_SMS,
        AT_WFR_CMGS,
        AT_RETRY_CPMS,
        AT_WFR_RETRYCPMS_OK,
        AT_GETBAND,
        AT_WFR_GETBAND_OK,
        AT_CHECK_CREG2,
        AT_WFR_CREG_RESPONSE,
        AT_POLL_CPIN,
        AT_WFR_POLL_CPIN_OK,
        AT_WFR_COPS_RESPONSE,
        AT_WFR_CSQ_RESPONSE,
        AT_SET_BAND,
        AT_FREE_INITCMD,
        AT_WFR_CPIN0000_OK,
        AT_GET_CPMS,
        AT_IDLE_ERROR
    };
}
