/*
 * Checks the mediators that connect the general tab's view model with each profile tab.
 * Constructing a mediator is enough to link the two tabs. After that they share one profile list,
 * and selecting a profile on either side selects it on the other. For the AED tab, the list flows
 * only from that tab to the general tab. The last test ties the device tab's power mode index to
 * the operating mode string of the current profile.
 */
using ConfigToolGUI;
using ConfigToolGUI.ProfilesDescriptions;
using NUnit.Framework;

namespace WelvoVia.Tests.ConfigTool
{
    [TestFixture, Timeout(10000)]
    public class MediatorTests
    {
        [Test]
        public void GeneralTabAndProfileTabsShareTheChosenProfile()
        {
            var first = new APNDescription { profileName = "a" };
            var second = new APNDescription { profileName = "b" };
            var general = new GeneralTabViewModel();
            var network = new NetworkTabViewModel(new[] { first, second });
            // The mediator object is not stored, yet the tabs stay linked.
            new MainApnMediator(general, network);

            network.CurrentProfile = second;
            // The general tab receives the same list instance, not a copy.
            Assert.AreSame(network.ApnProfiles, general.ApnProfiles);
            Assert.AreSame(second, general.CurrentApnProfile);
            general.CurrentApnProfile = first;
            Assert.AreSame(first, network.CurrentProfile);

            var server = new ServerTabViewModel(new[] { new IPDescription(), new IPDescription() });
            new MainIpMediator(general, server);
            general.CurrentIpProfile = server.IpProfiles[1];
            Assert.AreSame(server.IpProfiles[1], server.CurrentProfile);

            var common = new CommonTabViewModel(new[] { new CommonDeviceDescription(), new CommonDeviceDescription() });
            new MainCommonMediator(general, common);
            common.CurrentProfile = common.CommonProfiles[1];
            Assert.AreSame(common.CommonProfiles[1], general.CurrentCommonProfile);
        }

        [Test]
        public void AedProfileListFlowsOnlyFromTheAedTab()
        {
            var general = new GeneralTabViewModel();
            var aed = new AedTabViewModel(new[] { new AedProfile { ProfileName = "a" } });
            new MainAedMediator(general, aed);

            // Adding a profile on the AED tab selects it on the general tab, and the new profile
            // starts with three protocols available for its slots.
            aed.AddNewProfile();
            Assert.AreSame(aed.AedProfiles, general.AedProfiles);
            Assert.AreSame(aed.AedProfiles[1], general.CurrentAedProfile);
            Assert.AreEqual(3, aed.AedProfiles[1].SlotsAvailableProtocols.Count);

            general.CurrentAedProfile = aed.AedProfiles[0];
            Assert.AreSame(aed.AedProfiles[0], aed.CurrentAedProfile);
            // Clearing the list on the general tab leaves the AED tab's list in place.
            general.AedProfiles = null;
            Assert.IsNotNull(aed.AedProfiles);
        }

        [Test]
        public void PowerModeChosenOnTheDeviceTabIsTheOperatingModeSent()
        {
            var profile = new CommonDeviceDescription { OperatingMode = "00000001" };
            var common = new CommonTabViewModel(new[] { profile }) { DeviceType = new global::Devices.DeviceImplementation.Picotrack2DeviceImpl() };

            // On a Picotrack2 device, power mode index 5 turns the leading 0 of the operating mode
            // into 9 and keeps the rest, so 00000001 becomes 90000001.
            common.CurrentDevicePowerModeIndex = 5;
            Assert.AreEqual("90000001", profile.OperatingMode);
            // The profile's powerMode maps back to order 5 through the device's own table.
            Assert.AreEqual(5, common.DeviceType.ProtocolPowerModeToOrder(profile.powerMode));
        }
    }
}
