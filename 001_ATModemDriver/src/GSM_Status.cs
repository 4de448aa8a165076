/*
 * Bit flags for the modem's current condition, so one uint reports several facts at once; for
 * example, GSM_EINGESCHALTET | GSM_EINGEBUCHT is 5.
 */
using System;

namespace AT_ModemDriver
{
    [Flags]
    public enum GSM_Status : uint
    {
        GSM_EINGESCHALTET          =(1 << 0),
        GSM_PIN_ERFORDERLICH       =(1 << 1),
        GSM_EINGEBUCHT             =(1 << 2),
        GSM_RINGING                =(1 << 3),
        GSM_CALL_AKTIV             =(1 << 4),
        GSM_UNGELESENE_SMS         =(1 << 5),
        GSM_CALLING				   =(1 << 6),
        GSM_ALERTING			   =(1 << 7),
        GSM_NOSIM				   =(1 << 8),
        GSM_HW_TURNED_ON		   =(1 << 9),
        GSM_NETWORK_KNOWN          =(1 << 10),
        GSM_INITACTIVE			   =(1 << 11),
        GSM_MCCMNC				   =(1 << 12),
        GPRS_EINGEBUCHT            =(1 << 13),
        TCPIP_CONNECTED			   =(1 << 14),
        AGPS_CONNECTED			   =(1 << 15),
        GSM_CMUXOPEN  			   =(1 << 16),
        GSM_INITSETUPDONE		   =(1 << 17),
        GSM_TCP_REQUESTED		   =(1 << 18),
        GSM_STARTDELAY_ACTIVE      =(1 << 19),
        GSM_STARTDELAY_REQUESTED   =(1 << 20),
        GSM_GPRS_DELAYED           =(1 << 21),
        CSD_CONNECTED			   =(1 << 22),
        GSM_PIN_2468_USED		   =(1 << 23),
        /// <summary>
        /// Bits 25 to 27 are unused.
        /// </summary>
        GSM_DATA_AVAILABLE         =(1 << 24),
        /// <summary>
        /// After bit 24 the numbering jumps to 28. Bits 30 and 31 also have no name, so a status
        /// with those bits set has no member to test them.
        /// </summary>
        GSM_CSD_REQUESTED		   =(1 << 28),
	    GSM_UMTS_NETWORK           =(1 << 29)    
    };
}
