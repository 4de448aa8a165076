using System;
using System.Collections.Generic;

namespace Devices.DeviceImplementation
{
    /// <summary>
    /// SBC3 has no eco mode, so after order 1 its orders sit one position lower than in the base
    /// table: order 2 is code 4, where the base table gives code 2.
    /// </summary>
    public class Sbc3Device : TelematicDevice
    {
        /// <summary>
        /// Overridden because the base table would map order 2 to code 2, which
        /// ProtocolPowerModeToOrder below does not handle.
        /// </summary>
        public override int OrderPowerModeToProtocol(int orderFromSpec)
        {
            int powerModeFromProtocol = 0;  
            // Must stay the inverse of ProtocolPowerModeToOrder: 0, 1, 2, 3, 4 map to 0, 1, 4, 5,
            // 9. Orders outside that range give code 0.
            switch (orderFromSpec)
            {
                case 0:
                    powerModeFromProtocol = 0; //always on on all devices, 
                    break;
                case 1:
                    powerModeFromProtocol = 1; //battery saving on SBC3
                    break;
                case 2:
                    powerModeFromProtocol = 4; //timer sleep on all devices (pit2,pit3, pit endurance, std32/std35(nyi), std32-35(nyi), pit-e v3)
                    break;
                case 3:
                    powerModeFromProtocol = 5; //motion sleep on all devices above but std32/st35(nyi)
                    break;
                case 4:
                    powerModeFromProtocol = 9; //endurance mode on all devices above.. 
                    break;
            }
            return powerModeFromProtocol;
        }

        public Sbc3Device()
        {
            IsGeofenceSupported = true;
            DeviceName = "SBC3";
            // Two spaces after "SW-V:" are part of the pattern.
            CharacteristicStrings.Add("SW-V:  sbc3");
            IsAedSupported = true;
            IsFTPConfigurationSupported = true;
            IsMessageSupproted = false;
            Message = string.Empty;
            // The five entries line up by index with orders 0 to 4 in both switch tables.
            PowerModes = new List<string>()
                         {
                             "Always On",
                             "Battery Saving Mode",
                             "Timer Sleep",
                             "Motion Sleep",
                             "Endurance Mode"
                         };
            Photo = new Uri("/ConfigToolGUI;component/Resources/sbc3.png", UriKind.Relative);
        }

        public override int ProtocolPowerModeToOrder(int powerModeFromProtocol)
        {
            int   powerModeOrder = 0;
            // Code 2 and other codes without a case return order 0.
            switch (powerModeFromProtocol)
            {
                case 0:
                    powerModeOrder = 0; //always on on all devices, 
                    break;
                case 1:
                    powerModeOrder = 1; //gps on request on PIT2,PIT3.
                    break;
                case 4:
                    powerModeOrder = 2; //timer sleep on all devices (pit2,pit3, pit endurance, std32/std35(nyi), std32-35(nyi), pit-e v3)
                    break;
                case 5:
                    powerModeOrder = 3; //motion sleep on all devices above but std32/st35(nyi)
                    break;
                case 9:
                    powerModeOrder = 4; //endurance mode on all devices above.. 
                    break;
            }
            return powerModeOrder;
        }
    }
}
