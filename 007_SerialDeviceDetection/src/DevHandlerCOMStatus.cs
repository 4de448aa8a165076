/*
 * Says whether a device handler's serial port is open or closed.
 */
using System.IO.Ports;
namespace SerialDeviceDetection
{
    enum DevHandlerCOMStatus
    {
        PortOpen,
        PortClosed
    }
    
}
