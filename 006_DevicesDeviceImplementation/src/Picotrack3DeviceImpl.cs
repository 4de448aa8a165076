using System;
using System.Collections.Generic;

namespace Devices.DeviceImplementation
{
    /// <summary>
    /// Has the same power mode list and mapping as Picotrack 2; only the name and the
    /// characteristic string differ.
    /// </summary>
    public class Picotrack3DeviceImpl : TelematicDevice
    {
        public Picotrack3DeviceImpl()
        {

            DeviceName = "Picotrack 3";
            CharacteristicStrings.Add("pit3");
            IsGeofenceSupported = true;
            IsFTPConfigurationSupported = false;
            IsAedSupported = false;
            IsMessageSupproted = false;
            Message = string.Empty;
            Photo = new Uri("/ConfigToolGUI;component/Resources/picotrack.png", UriKind.Relative);
            // The index into this list is the order, and it must stay in line with the base table:
            // orders 0 to 5 map to codes 0, 1, 2, 4, 5, 9.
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
            // Codes without a case, such as 3 or 10, return order 0.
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
