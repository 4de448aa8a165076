/*
 * Event data carrying the FoundSerialDevice that the port monitor found or removed.
 */
using System;

namespace SerialDeviceDetection
{
    class DeviceEventArgs : EventArgs
    {
        public FoundSerialDevice Device { get; set; }

        public DeviceEventArgs(FoundSerialDevice _Device)
        {
            Device = _Device;
        }
    }
}
