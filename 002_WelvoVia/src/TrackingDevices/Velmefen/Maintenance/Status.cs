using System;
using System.Linq;

namespace TrackingDevices.Velmefen.Maintenance
{
    /// <summary>
    /// Defines a status id used in Maintenance Blocks.
    /// </summary>
    public enum StatusID
    {
        /// <summary>
        /// Invalid status id. Reserved for marking not yet assigned fields. 
        /// </summary>
        Invalid = 0,
        /// <summary>
        /// SW version of MCU (ASIM or IO01).
        /// </summary>
        SWVersion = 1,
        /// <summary>
        /// SW version of modem GSM firmware.
        /// </summary>
        GSMSWVersion = 2,
        /// <summary>
        /// SW version of GPS chip.
        /// </summary>
        GPSSWVersion = 3,
        /// <summary>
        /// Battery voltage.
        /// </summary>
        BatteryVoltage = 4,
        /// <summary>
        /// External supplay voltage
        /// </summary>
        ExtSupplyVoltage = 5,
        /// <summary>
        /// Digital inputs.
        /// </summary>
        DigitalInputs = 6,
        /// <summary>
        /// Digital outputs.
        /// </summary>
        DigitalOutputs = 7,
        /// <summary>
        /// Status of the system.
        /// </summary>
        SystemStatus = 8,
        /// <summary>
        /// Status of the GSM modem.
        /// </summary>
        GSMStatus = 9,
        /// <summary>
        /// Status of the GPS chip.
        /// </summary>
        GPSStatus = 10,
        /// <summary>
        /// Status of the real time clock.
        /// </summary>
        RTCStatus = 11,
        /// <summary>
        /// Time elapsed from last fast reset (per mobile/power reset)
        /// </summary>
        RuntimeSinceReset = 12,
        /// <summary>
        /// ASIM 1 status/SW version.
        /// </summary>
        ASIM1Status = 13,
        /// <summary>
        /// ASIM 2 status/SW version.
        /// </summary>
        ASIM2Status = 14,
        /// <summary>
        /// ASIM 3 status/SW version.
        /// </summary>
        ASIM3Status = 15,
        /// <summary>
        /// ASIM 4 status/SW version.
        /// </summary>
        ASIM4Status = 16
    }

    /// <summary>
    /// Status ID's for Maintenance Block with MBlockID= 128.
    /// </summary>
    public enum MaintenanceBlockID {
        /// <summary>
        /// Device status
        /// </summary>
        MinimumMaintenanceData = 0x01,

        /// <summary>
        /// Status information for ASIMs.
        /// </summary>
        ASIMStatusData = 0x80
    }

    /// <summary>
    /// Defines a GPS status code.
    /// </summary>
    [Flags]
    public enum GPSStatus
    {
        /// <summary>
        /// GPS receiver is switched off.
        /// </summary>
        GPSOff = 0x00,
        /// <summary>
        /// GPS receiver is reported to have no fix.
        /// </summary>
        NoFix = 0x01,
        /// <summary>
        /// GPS receiver is reported to have a n 2D fix.
        /// </summary>
        Fix2D = 0x02,
        /// <summary>
        /// GPS receiver is reported to have a n 3D fix.
        /// </summary>
        Fix3D = 0x03
    }

    /// <summary>
    /// Defines a GSM modem status code.
    /// </summary>
    [Flags]
    public enum GSMStatus
    {
        /// <summary>
        /// GSM modem is switched off.
        /// </summary>
        Off = 0x00
    }

    /// <summary>
    /// Defines a RTC status code.
    /// </summary>
    [Flags]
    public enum RTCStatus
    {
        /// <summary>
        /// RTC is off.
        /// </summary>
        RTCOff = 0x00
    }

    /// <summary>
    /// Defines a system status code.
    /// </summary>
    [Flags]
    public enum SystemStatus
    {
        /// <summary>
        /// Device off/
        /// </summary>
        Off = 0x00
    }
}
