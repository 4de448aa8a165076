using System.Linq.Expressions;
using WelvoVia.Centaur.Common;

namespace TrackingDevices.Velmefen
{
    /// <summary>
    /// Describes a type of the status information.
    /// </summary>
    public enum StatusType
    {
        /// <summary>
        /// invalid or not suppoted id.
        /// </summary>
        Unknown,
        /// <summary>
        /// SW version
        /// </summary>
        SoftwareVersion,
        /// <summary>
        /// Real time clock  - unused
        /// </summary>
        RealTimeClock,
        /// <summary>
        /// Latitude.
        /// </summary>
        Latitude,
        /// <summary>
        /// Longitude.
        /// </summary>
        Longitude,
        /// <summary>
        /// Battery voltage.
        /// </summary>
        BatteryVoltage,
        /// <summary>
        /// Customer IMEI.
        /// </summary>
        CustomerIMEI,
        /// <summary>
        /// Factory IMEI.
        /// </summary>
        IMEI,
        /// <summary>
        /// IMSI.
        /// </summary>
        IMSI,
        /// <summary>
        /// GSM SW version.
        /// </summary>
        GSMFirmware,
        /// <summary>
        /// GPS firmware version.
        /// </summary>
        GPSVersion,
        /// <summary>
        /// Mileage (distance since last cold reset of the system).
        /// </summary>
        Mileage,
        /// <summary>
        /// GSM signal strength (BER)
        /// </summary>
        GSMSignalStrength,
        /// <summary>
        /// Remaining time of the tracking interval
        /// </summary>
        timerTS,
        /// <summary>
        /// Remaining time of the minimum tracking interval (sending of data is suppressed until Timer MS = 0).
        /// </summary>
        timerMS,
        /// <summary>
        /// Keep alive time.
        /// </summary>
        timerNM,
        /// <summary>
        /// Current GPS fix.
        /// </summary>
        GPSfix,
        /// <summary>
        /// Certyficate(s) currently written in the device.
        /// </summary>
        FTCertyficate,
        /// <summary>
        /// Internal temperature
        /// </summary>
        Temp0,
        /// <summary>
        /// ASIM 1 temperature (valid only for TP01).
        /// </summary>
        Temp1,
        /// <summary>
        /// ASIM 2 temperature (valid only for TP01).
        /// </summary>
        Temp2,
        /// <summary>
        /// ASIM 3 temperature (valid only for TP01).
        /// </summary>
        Temp3,
        /// <summary>
        /// ASIM 4 temperature (valid only for TP01).
        /// </summary>
        Temp4,
        /// <summary>
        /// Communication supervision temperature (valid only for TP01).
        /// </summary>
        Temp5,
        /// <summary>
        /// Compass temperature (valid only for TP01).
        /// </summary>
        Temp6,
        /// <summary>
        /// GPS temperature (valid only for TP01).
        /// </summary>
        Temp7
        //Temp0 + index is used in the code (which does not have to be Telic-specific) - i.e. to make these values consecutive
    }
}
