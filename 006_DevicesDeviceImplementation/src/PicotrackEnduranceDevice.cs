using System;
using System.Collections.Generic;

namespace Devices.DeviceImplementation
{
    /// <summary>
    /// Uses the six mode base table, so its list has to keep that same order.
    /// </summary>
    public class PicotrackEnduranceDevice : TelematicDevice
    {
        public PicotrackEnduranceDevice()
        {
            DeviceName = "Picotrack Endurance";
            // This string is also matched as a regular expression, so the space is part of the
            // pattern and must appear in the trace line.
            CharacteristicStrings.Add("SW-V: endu");
            IsGeofenceSupported = true;
            IsAedSupported = false;
            IsFTPConfigurationSupported = false;
            IsMessageSupproted = false;
            Message = string.Empty;
            // List positions 0 to 5 map to protocol codes 0, 1, 2, 4, 5, 9 through the base table.
            PowerModes = new List<string>()
                         {
                             "Always On",
                             "GPS on request",
                             "Eco mode",
                             "Timer Sleep",
                             "Motion Sleep",
                             "Endurance"
                         };
            Photo = new Uri("/ConfigToolGUI;component/Resources/picotrack_endurance.png", UriKind.Relative);

        }

        public override int ProtocolPowerModeToOrder(int powerModeFromProtocol)
        {
            int   powerModeOrder = 0;
            // Unknown codes return order 0.
            switch (powerModeFromProtocol)
            {
                case 0:
                    powerModeOrder = 0; //always on on all devices, 
                    break;
                case 1:
                    powerModeOrder = 1; //gps on request on PIT2,PIT3.
                    break;
                case 2:
                    powerModeOrder = 2; //eco mode on PIT2,PIT3, battery saving on SBC3, battery saving mode on SBC/AVL.
                    break;
                case 4:
                    powerModeOrder = 3; //timer sleep on all devices (pit2,pit3, pit endurance, std32/std35(nyi), std32-35(nyi), pit-e v3)
                    break;
                case 5:
                    powerModeOrder = 4; //motion sleep on all devices above but std32/st35(nyi)
                    break;
                case 9:
                    powerModeOrder = 5; //endurance mode on all devices above.. 
                    break;
            }
            return powerModeOrder;
        }
    }
}
