/*
 * Pairs a serial port with the estimator that recognised its data; the monitor matches entries by
 * port name.
 */
using System.IO.Ports;

namespace SerialDeviceDetection
{
    class FoundSerialDevice
    {
        public SerialPort sp;
        public DeviceEstimatorBase estimator;

        public FoundSerialDevice(SerialPort sp_arg, DeviceEstimatorBase estimator_arg)
        {
            sp = sp_arg;
            estimator = estimator_arg;
        }
    }
}
