using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Devices.DeviceImplementation;
using SerialDeviceDetection;

namespace Devices
{
    /// <summary>
    /// Base for every tracker model: subclasses fill the characteristic strings, filters, power
    /// mode names and feature flags in their constructors, and each one decides how protocol power
    /// mode codes map to display order.
    /// </summary>
    public abstract class Device
    {
        protected readonly List<string> CharacteristicStrings = new List<string>();
        protected readonly List<Detector> Filters = new List<Detector>();

        /// <summary>
        /// Display names in the order the configuration UI lists them; an index into this list is
        /// the "order" used by the power mode conversion methods. Stays null for models that never
        /// assign it.
        /// </summary>
        protected List<string> PowerModes;

        /// <summary>
        /// The numeric values are explicit, so reordering or inserting members does not change a
        /// value that may already be stored.
        /// </summary>
        public enum DeviceType
        {
            Sbc3 = 0,
            SbcAvl = 1,
            Picotrac2 = 2,
            PicotrackEndurance = 3,
            Std32 = 4,
            Std35 = 5,
            Picotrac3 = 6,
            EnduranceV3Velmefen = 7
        }

        public string DeviceName { get; protected set; }

        public abstract int ProtocolPowerModeToOrder(int powerModeFromProtocol);

        public string Message { get; protected set; }

        public override string ToString()
        {
            return DeviceName;
        }

        /// <summary>
        /// Every entry is compiled as a regular expression, so characters such as '.' or '(' in a
        /// characteristic string act as pattern syntax. Returns false when the model has no
        /// characteristic strings.
        /// </summary>
        public bool ContainsCharastericString(string traceLine)
        {
            return CharacteristicStrings.Select(characteristicString => new Regex(characteristicString)).Any(regExp => regExp.IsMatch(traceLine));
        }

        public bool IsFTPConfigurationSupported { get; protected set; }

        public bool IsGeofenceSupported { get; protected set; }

        public bool IsAedSupported { get; protected set; }

        public bool IsMessageSupproted { get; protected set; }

        /// <summary>
        /// Will return the URI to the device image.
        /// </summary>
        public Uri Photo { get; protected set; }

        /// <summary>
        /// Specs powerMode orders do not match protocol powerMode orders, there for tthis methods will convert from the spec order (as defined in the spec) to the protocol order)
        /// </summary>
        /// <param name="orderFromSpec">An order as defined in the spec</param>
        /// <returns>the mode in the same order it is defined in the protocols class in the framework</returns>
        public virtual int OrderPowerModeToProtocol(int orderFromSpec)
        {
            // Any order outside 0 to 6 falls through the switch and returns 0, the always on code,
            // instead of failing.
            int   powerModeFromProtocol = 0;
            switch (orderFromSpec)
            {
                case 0:
                    powerModeFromProtocol = 0; //always on on all devices, 
                    break;
                case 1:
                    powerModeFromProtocol = 1; //gps on request on PIT2,PIT3.
                    break;
                case 2:
                    powerModeFromProtocol = 2; //eco mode on PIT2,PIT3, battery saving on SBC3, battery saving mode on SBC/AVL.
                    break;
                // Protocol code 3 is skipped, so from this point on the order and the code differ,
                // for example order 3 gives code 4 and order 5 gives code 9.
                case 3:
                    powerModeFromProtocol = 4; //timer sleep on all devices (pit2,pit3, pit endurance, std32/std35(nyi), std32-35(nyi), pit-e v3)
                    break;
                case 4:
                    powerModeFromProtocol = 5; //motion sleep on all devices above but std32/st35(nyi)
                    break;
                case 5:
                    powerModeFromProtocol = 9; //endurance mode on all devices above.. 
                    break;
                case 6:
                    powerModeFromProtocol = 10; //gps powered on request, ONLY on avl unit
                    break;
            }
            return powerModeFromProtocol;
        }

        /// <summary>
        /// Returns the list itself and not a copy, and it is null for models that never set
        /// PowerModes.
        /// </summary>
        public IEnumerable<string> GetPowerModes()
        {
            return PowerModes;
        }

        /// <summary>
        /// Builds a fresh instance for each call. An enum value without a case, such as a cast
        /// integer, throws NotSupportedException.
        /// </summary>
        public static Device DeviceFactory(DeviceType deviceType)
        {
            switch (deviceType)
            {
                case DeviceType.Picotrac2:
                    return new Picotrack2DeviceImpl();
                case DeviceType.Picotrac3:
                    return new Picotrack3DeviceImpl();
                case DeviceType.PicotrackEndurance:
                    return new PicotrackEnduranceDevice();
                case DeviceType.Sbc3:
                    return new Sbc3Device();
                case DeviceType.SbcAvl:
                    return new SbcAvlDevice();
                case DeviceType.Std32:
                    return new Std32Device();
                case DeviceType.Std35:
                    return new Std35Device();
                case DeviceType.EnduranceV3Velmefen:
                    return new EnduranceV3VelmefenVerImpl();
                default:
                    throw new NotSupportedException("The device type " + deviceType + " is not recognized.");
                    
            }
        }
    }
}
