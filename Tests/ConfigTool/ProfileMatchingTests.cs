/*
 * Tests how profiles are matched. APN and IP descriptions compare by their settings: a nameless
 * copy read from a device equals the stored profile, while a differently named one with the same
 * settings does not. Device profiles compare only the fields a device reports. Areas act as
 * dictionary keys. CAN descriptions find the stored profile whose bus settings and parameter list
 * fit.
 */
using System.Collections.Generic;
using ConfigToolGUI.ProfilesDescriptions;
using NUnit.Framework;

namespace WelvoVia.Tests.ConfigTool
{
    /// <summary>
    /// Profiles read back from a device carry no name; they must match the stored profile with the
    /// same settings, and only that one.
    /// </summary>
    [TestFixture, Timeout(10000)]
    public class ProfileMatchingTests
    {
        [Test]
        public void DeviceCopiesMatchStoredApnAndServerProfilesBySettings()
        {
            var storedApn = new APNDescription { profileName = "Office", APN = "internet", APNUser = "u", APNPassword = "p" };
            var fromDevice = new APNDescription { APN = "internet", APNUser = "u", APNPassword = "p" };
            // The cast makes the call use Equals(object), the overload under test.
            Assert.IsTrue(storedApn.Equals((object)fromDevice));
            fromDevice.APNPassword = "other";
            Assert.IsFalse(storedApn.Equals((object)fromDevice));
            // A profile with the same settings under another name is not equal; only the nameless
            // one matches the named one.
            Assert.IsFalse(storedApn.Equals((object)new APNDescription { profileName = "Home", APN = "internet", APNUser = "u", APNPassword = "p" }));

            var storedIp = new IPDescription { profileName = "Server", IPAddress = "localhost", port = 5000, mode = 1, WelvoVia = "+49" };
            Assert.IsTrue(storedIp.Equals((object)new IPDescription { IPAddress = "localhost", port = 5000, mode = 1, WelvoVia = "+49" }));
            Assert.IsFalse(storedIp.Equals((object)new IPDescription { IPAddress = "localhost", port = 5001, mode = 1, WelvoVia = "+49" }));
            // An IP profile is not equal to an APN profile.
            Assert.IsFalse(storedIp.Equals((object)storedApn));
        }

        [Test]
        public void DeviceProfileMatchIgnoresWhatTheDeviceDoesNotReport()
        {
            var stored = new CommonDeviceDescription { profileName = "Fleet", Interval = 60, Distance = 500, OperatingMode = "00000000", EventMask = "1", Direction = 30, MinimumSpeed = 6 };
            // GetCopy leaves the profile name null, as in a profile read from a device.
            var fromDevice = stored.GetCopy();
            Assert.IsNull(fromDevice.profileName);
            fromDevice.Mileage = 1234;
            fromDevice.UseExtendedConfig = true;
            fromDevice.TCPConnectionTimeout = 3;
            // Differences in Mileage, extended config and TCP timeout do not affect the match,
            // while an interval of 61 instead of 60 does.
            Assert.IsTrue(stored.IsEqualWithDevicesProfile(fromDevice));
            fromDevice.Interval = 61;
            Assert.IsFalse(stored.IsEqualWithDevicesProfile(fromDevice));
        }

        [Test]
        public void EqualAreasAreOneMapKeyAndTheAreaNumberIsItsIdentifier()
        {
            var drawn = new AreaDescription("Depot 3", 3, "11586828", "48033191", 100, 200);
            var markers = new Dictionary<AreaDescription, string> { { drawn, "marker" } };
            // The name is not part of the key: a null name with the same number and values finds
            // the entry, while a different number or 101 in place of 100 does not.
            Assert.IsTrue(markers.ContainsKey(new AreaDescription(null, 3, "11586828", "48033191", 100, 200)));
            Assert.IsFalse(markers.ContainsKey(new AreaDescription("Depot 3", 4, "11586828", "48033191", 100, 200)));
            Assert.IsFalse(markers.ContainsKey(new AreaDescription("Depot 3", 3, "11586828", "48033191", 101, 200)));
        }

        [Test]
        public void CanProfileIsFoundByBusSettingsAndParameters()
        {
            var parameter = new CanParameterList { ListIndex = "1", CanMessageId = "18FEF100", PosInBts = "8", LenInBts = "16", ValidTh = "0", ValidityType = "00", MatchVal = "0", MatchPosInBts = "0", MatchLenInBts = "0" };
            var stored = new SingleCanDescription { ProfilName = "Truck", CanbusBaudRate = "250", Endian = "l", AedUserId = "1", MessageIdMask = "0", CanParametersList = new List<CanParameterList> { parameter } };
            // A clone with the same parameters finds the stored profile itself.
            var fromDevice = (SingleCanDescription)stored.Clone();
            Assert.AreSame(stored, fromDevice.FindFitStoredConfig(new[] { stored }));

            // The clone's list is replaced by cloned entries, so changing the length below leaves
            // the stored parameter as it was.
            fromDevice.CanParametersList = new List<CanParameterList> { parameter.Clone() };
            fromDevice.CanParametersList[0].LenInBts = "8";
            // With length 8 instead of 16 no stored profile fits, and the result is a separate
            // description with no name.
            var found = fromDevice.FindFitStoredConfig(new[] { stored });
            Assert.AreNotSame(stored, found);
            Assert.IsNull(found.ProfilName);
        }
    }
}
