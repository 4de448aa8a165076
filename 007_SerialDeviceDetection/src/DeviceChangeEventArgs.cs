using System;

namespace SerialDeviceDetection
{
    /// <summary>
    /// Event args class for changing com port event
    /// </summary>
    public class DeviceChangeEventArgs : EventArgs
    {
        /// <summary>
        /// com port name
        /// </summary>
        public string ComPortName { get; set; }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ComPortName">ComPortName changed or added</param>
        public DeviceChangeEventArgs(string ComPortName)
        {
            // The name of the port that was changed or added.
            this.ComPortName = ComPortName;
        }
    }
}
