/*
 * Describes the STD32 device, deriving from Device directly rather than TelematicDevice, so it
 * adds no trace-line detectors and sets only its name, flags and identifying patterns.
 */
using System;

namespace Devices.DeviceImplementation
{
    public class Std32Device : Device
    {
        public Std32Device()
        {
            IsGeofenceSupported = false;
            // Each entry is compiled as a regex by ContainsCharastericString, and a trace line
            // matching either one identifies this device.
            CharacteristicStrings.Add("C:MAIN SW-V:  V");
            CharacteristicStrings.Add("Product: STD32");
            DeviceName = "STD32";
            IsFTPConfigurationSupported = false;
            IsAedSupported = false;
            IsMessageSupproted = false;
            Message = string.Empty;

        }

        public override int ProtocolPowerModeToOrder(int powerModeFromProtocol)
        {
            throw new NotImplementedException();
        }

    }
}
