using System;
using AT_ModemDriver;

namespace ComH.Interface
{
    /// <summary>
    /// Reports modem driver state. Signal power uses -9999 and the band uses "unknown" as their
    /// not-available values.
    /// </summary>
    public class ATModemStateEventArgs : EventArgs
    {
        /// <summary>
        /// A flag indicating whether the driver is ok
        /// or has a failure state requiring manual intervention.
        /// </summary>
        public ATDriverState DriverState { get; set; }

        /// <summary>
        /// A measure of the networksignalstrength,
        /// in dBm, -9999 if not available
        /// </summary>
        public int SignalPowerdbm { get; set; }

        /// <summary>
        /// GSM Band currently in use
        /// "unknown" if not known
        /// </summary>
        public string Band { get; set; }

        /// <summary>
        /// The values are stored as given. The sentinel values are up to the caller.
        /// </summary>
        public ATModemStateEventArgs(ATDriverState state, int sigPower, string band)
        {
            DriverState = state;
            SignalPowerdbm = sigPower;
            Band = band;
        }
    }
}
