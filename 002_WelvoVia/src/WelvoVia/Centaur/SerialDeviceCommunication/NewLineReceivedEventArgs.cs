using System;
using WelvoVia.Centaur.Common;

namespace WelvoVia.Centaur.SerialDeviceCommunication
{
    /// <summary>
    /// Event for a received line from remote device
    /// </summary>
    public class NewLineReceivedEventArgs : EventArgs
    {
        public NewLineReceivedEventArgs(string line, Common.DeviceIdentification devid)
        {
            // All trailing CR and LF characters are removed in any mix, for example "abc\r\n"
            // becomes "abc". A null line throws NullReferenceException.
            TraceLine = line.TrimEnd(new char[] { '\n', '\r' });
            DeviceIdentifier = devid;
        }

        /// <summary>
        /// The received line
        /// </summary>
        public string TraceLine { get; set; }
        /// <summary>
        /// The remote device identification
        /// </summary>
        public Common.DeviceIdentification DeviceIdentifier { get; set; }
    };
}
