using System;
using System.Collections.Generic;

namespace Devices.DeviceImplementation
{
    /// <summary>
    /// Offers only four power modes, so order and protocol code differ from the base table, for
    /// example order 1 is code 4, where the base table gives code 1.
    /// </summary>
    public class EnduranceV3VelmefenVerImpl : TelematicDevice
    {
        public EnduranceV3VelmefenVerImpl()
        {
            DeviceName = "Picotrack Endurance V3 Velmefen";
            CharacteristicStrings.Add("end3_V1");
            // This list order must match both switch tables below, since the list index is the
            // order used there.
            PowerModes = new List<string>() { "Always On", "Timer Sleep", "Motion Sleep", "Endurance" };
            Photo = new Uri("/ConfigToolGUI;component/Resources/picotrack_endurance.png", UriKind.Relative);
        }

        public override int ProtocolPowerModeToOrder(int powerModeFromProtocol)
        {
            int   powerModeOrder = 0;
            // Codes with no case, such as 1, 2 or 10, fall back to order 0, which is "Always On".
            switch (powerModeFromProtocol)
            {
                case 0:
                    powerModeOrder = 0; //always on on all devices, 
                    break;
                case 4:
                    powerModeOrder = 1; //timer sleep on all devices 
                    break;
                case 5:
                    powerModeOrder = 2; //motion sleep on all devices
                    break;
                case 9:
                    powerModeOrder = 3; //endurance mode on all devices
                    break;
            }
            return powerModeOrder;
        }

        /// <summary>
        /// Overridden because the base table would send code 1 for order 1 instead of timer sleep.
        /// </summary>
        public override int OrderPowerModeToProtocol(int orderFromSpec)
        {
            int   powerModeFromProtocol = 0;
            // Must stay the exact inverse of ProtocolPowerModeToOrder above, or a value read from
            // the device will not come back unchanged when it is written.
            switch (orderFromSpec)
            {
                case 0:
                    powerModeFromProtocol = 0; //always on on all devices, 
                    break;
                case 1:
                    powerModeFromProtocol = 4; //timer sleep on all devices 
                    break;
                case 2:
                    powerModeFromProtocol = 5; //motion sleep on all devices
                    break;
                case 3:
                    powerModeFromProtocol = 9; //endurance mode on all devices
                    break;
            }
            return powerModeFromProtocol;
        }
    }
}
