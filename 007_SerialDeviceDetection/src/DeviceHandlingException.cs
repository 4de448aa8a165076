/*
 * Public exception carrying a message and, optionally, the inner exception that caused it.
 */
using System;

namespace SerialDeviceDetection
{
    public class DeviceHandlingException : Exception
    {
        public DeviceHandlingException(string message, Exception innerException) 
            : base(message, innerException)
        { }

        public DeviceHandlingException(string message) : base(message)
        { }
    }
}
