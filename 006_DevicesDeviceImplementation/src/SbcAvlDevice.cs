using System;
using System.Collections.Generic;

namespace Devices.DeviceImplementation
{
    /// <summary>
    /// Uses all seven orders of the base table, including order 6 for code 10.
    /// </summary>
    public class SbcAvlDevice : TelematicDevice
    {
        public SbcAvlDevice()
        {
            DeviceName = "SBC AVL";
            // The AVL model is recognised from either firmware string, since
            // ContainsCharastericString is true when any one of them matches.
            CharacteristicStrings.Add("SW-V: savl");
            CharacteristicStrings.Add("SW-V: avl2");
            IsGeofenceSupported = true;
            IsFTPConfigurationSupported = true;
            IsAedSupported = false;
            IsMessageSupproted = true;
            // Non empty text here, shown together with IsMessageSupproted being true.
            Message = "AVL device will not go to sleep during this connection.";
            // The seven entries map by index to protocol codes 0, 1, 2, 4, 5, 9, 10 through the
            // base table.
            PowerModes = new List<string>()
                         {
                             "Always On",
                             "Battery saving mode",
                             "Eco mode",
                             "Timer Sleep",
                             "Motion Sleep",
                             "Endurance",
                             "GPS powered on request"
                         };
            Photo = new Uri("/ConfigToolGUI;component/Resources/sbcavl.png", UriKind.Relative);
        }
        //Hardcode with the specific powermode here
        public override int ProtocolPowerModeToOrder(int powerModeFromProtocol)
        {
            int powerModeOrder = 0;
            // Must stay the inverse of the base OrderPowerModeToProtocol. Code 3 and unknown codes
            // return order 0.
            switch (powerModeFromProtocol)
            {
                case 0:
                    powerModeOrder = 0; //always on
                    break;
                case 1:
                    powerModeOrder = 1; //battery saving on SBC3/battery saving mode on SBC/AVL
                    break;
                case 2:
                    powerModeOrder = 2; // eco mode on PIT2,PIT3, eco mode on SBC/avl
                    break;
                case 4:
                    powerModeOrder = 3; //timer sleep on all devices 
                    break;
                case 5:
                    powerModeOrder = 4; //motion sleep on all devices above
                    break;
                case 9:
                    powerModeOrder = 5; // endurance on all devices above
                    break;
                case 10:
                    powerModeOrder = 6; //gps powered on request on avl only
                    break;


            }
            return powerModeOrder;
        }

        /// <summary>
        /// This override only calls the base implementation, so orders and codes follow the base
        /// table.
        /// </summary>
        public override int OrderPowerModeToProtocol(int orderFromSpec)
        {
            return base.OrderPowerModeToProtocol(orderFromSpec);
        }
    }
}
