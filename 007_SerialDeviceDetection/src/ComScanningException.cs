/*
 * Exception that SerialDeviceDetector throws when its scan thread cannot be started or joined.
 */
using System;

namespace SerialDeviceDetection
{
    class ComScanningException : Exception
    {
        public ComScanningException()
        {}
        
        public ComScanningException(string message)
            : base(message)
        {}

        public ComScanningException(string message, Exception inner)
            : base(message, inner)
        {}
    }
}
