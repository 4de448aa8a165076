/*
 * Checks the device model factory. Each model it builds must recognise its own trace line from the
 * table and none of the others. Power mode order indexes must survive a round trip through
 * protocol values on every model that has a power mode table. An undefined type number is refused
 * with NotSupportedException.
 */
using System;
using System.Linq;
using Devices;
using NUnit.Framework;

namespace WelvoVia.Tests.Devices
{
    [TestFixture]
    public class DeviceModelTests
    {
        // One characteristic trace line per model, as the tracker prints it.
        private static readonly object[] ModelLines =
        {
            new object[] { Device.DeviceType.Picotrac2, "SW-V: pit2 1.00 180809" },
            new object[] { Device.DeviceType.Picotrac3, "SW-V: pit3 2.01 190101" },
            new object[] { Device.DeviceType.PicotrackEndurance, "SW-V: endu 1.2" },
            new object[] { Device.DeviceType.Sbc3, "SW-V:  sbc3 3.0" },
            new object[] { Device.DeviceType.SbcAvl, "SW-V: savl 1.0" },
            new object[] { Device.DeviceType.Std32, "Product: STD32" },
            new object[] { Device.DeviceType.Std35, "C:MAIN SW-V:  st35 1.0" },
            new object[] { Device.DeviceType.EnduranceV3Velmefen, "SW-V: end3_V1 0.9" },
        };

        /// <summary>
        /// Runs once per row of ModelLines, with the model type and its line as arguments.
        /// </summary>
        [TestCaseSource(nameof(ModelLines))]
        public void FactoryBuildsModelThatRecognisesOnlyItsOwnLine(Device.DeviceType type, string line)
        {
            Device device = Device.DeviceFactory(type);
            Assert.IsTrue(device.ContainsCharastericString(line), device.DeviceName);
            // Every other row's line is tried as well, so a pattern that matched two models would
            // fail here.
            foreach (object[] other in ModelLines.Cast<object[]>().Where(o => (Device.DeviceType)o[0] != type))
                Assert.IsFalse(device.ContainsCharastericString((string)other[1]), device.DeviceName + " took " + other[1]);
        }

        [Test]
        public void PowerModeTablesMapBothWays()
        {
            foreach (Device.DeviceType type in Enum.GetValues(typeof(Device.DeviceType)))
            {
                Device device = Device.DeviceFactory(type);
                // Models with no power mode table are skipped.
                if (device.GetPowerModes() == null) continue;
                int count = device.GetPowerModes().Count();
                // Each order maps to a protocol value and must map back to the same order.
                for (int order = 0; order < count; order++)
                    Assert.AreEqual(order, device.ProtocolPowerModeToOrder(device.OrderPowerModeToProtocol(order)), device.DeviceName + " order " + order);
            }
        }

        [Test]
        public void UnknownTypeIsRefused()
        {
            Assert.Throws<NotSupportedException>(() => Device.DeviceFactory((Device.DeviceType)99));
        }
    }
}
