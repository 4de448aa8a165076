using System;
using System.Collections.Generic;

namespace Devices.DeviceImplementation
{
    /// <summary>
    /// Shows six power modes and uses the base OrderPowerModeToProtocol table, which matches its
    /// six display entries.
    /// </summary>
    public class Picotrack2DeviceImpl : TelematicDevice
    {
        public Picotrack2DeviceImpl()
        {

            DeviceName = "Picotrack 2";
            CharacteristicStrings.Add("pit2");
            IsGeofenceSupported = true;
            IsFTPConfigurationSupported = false;
            IsAedSupported = false;
            IsMessageSupproted = false;
            Message = string.Empty;
            Photo = new Uri("/ConfigToolGUI;component/Resources/picotrack.png", UriKind.Relative);
            // The list index is the order: 0, 1, 2, 3, 4, 5 map to protocol codes 0, 1, 2, 4, 5,
            // 9.
            PowerModes = new List<string>()
                         {
                             "Always On",
                             "GPS on request",
                             "Eco mode",
                             "Timer Sleep",
                             "Motion Sleep",
                             "Endurance"
                         };
        }

        public override int ProtocolPowerModeToOrder(int powerModeFromProtocol)
        {
            int   powerModeOrder = 0;
            // Codes without a case, such as 3 or 10, return order 0, so they show as "Always On".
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
