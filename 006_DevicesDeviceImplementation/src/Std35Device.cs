/*
 * Describes the STD35 device, deriving directly from Device so no trace-line detectors are added;
 * unlike STD32 it reports geofence support.
 */
using System;

namespace Devices.DeviceImplementation
{
    public class Std35Device : Device
    {
        public Std35Device()
        {
            // ContainsCharastericString compiles each entry as a regex and returns true when a
            // trace line matches either one.
            CharacteristicStrings.Add("C:MAIN SW-V:  st35");
            CharacteristicStrings.Add("Product: STD35");
            IsGeofenceSupported = true;
            DeviceName = "STD35";
            IsFTPConfigurationSupported = false;
            IsAedSupported = false;
            IsMessageSupproted = false;
            Message = string.Empty;
        }

        public override  int ProtocolPowerModeToOrder(int powerModeFromProtocol)
        {
            throw new NotImplementedException();
        }
    }
}
