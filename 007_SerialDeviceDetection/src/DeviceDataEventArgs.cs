using System;

namespace SerialDeviceDetection
{
    /// <summary>
    /// Event args class for receiving data events from device
    /// </summary>
    public class DeviceDataEventArgs : EventArgs
    {
        /// <summary>
        /// Data string received from device
        /// </summary>
        public string DataString { get; set; }
        /// <summary>
        /// Current detector
        /// </summary>
        public string DataKey { get; set; }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data">data from device</param>
        /// <param name="key">detector type</param>
        public DeviceDataEventArgs(string data, string key)
        {
            // DataString holds the received text from the device.
            DataString = data;
            // DataKey holds the type of the detector that matched.
            DataKey = key;
        }
    }
}
