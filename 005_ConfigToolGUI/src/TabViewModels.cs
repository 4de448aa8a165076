/*
 * View models for the main window's tabs, built on a base that raises PropertyChanged only when a
 * setter stores a different value. The server, network, device and AED view models each wrap a
 * loaded profile list in an ObservableCollection and preselect its first entry. The general view
 * model holds the same collections and current profiles, which the window links to the per-tab
 * ones. The device view model turns a power-mode list index into the protocol value through the
 * current Device. The AED view model builds new profiles from the slots of existing ones.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ConfigToolGUI.ProfilesDescriptions;
using Devices;

namespace ConfigToolGUI
{
    /// <summary>
    /// Raises PropertyChanged only when a property gets another object, so the mediators that
    /// copy values between two view models stop after one round.
    /// </summary>
    public abstract class TabViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetField<T>(ref T field, T value, string propertyName)
        {
            // Reference types are compared by identity only, so assigning a different but equal
            // object still raises the event. Value types such as bool and int are compared with
            // Equals, so setting true over true raises nothing.
            if (ReferenceEquals(field, value) || (typeof(T).IsValueType && Equals(field, value)))
            {
                return;
            }
            field = value;
            OnPropertyChanged(propertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The delegate is copied first, so a handler removed on another thread between the
            // null check and the call cannot leave the call on null.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The general tab: which parts of the configuration are sent and which profile of each part.
    /// </summary>
    public class GeneralTabViewModel : TabViewModelBase
    {
        /// <summary>
        /// The IP, basic and APN parts are selected for sending from the start; area, Xpert and AED
        /// start unselected.
        /// </summary>
        private bool _useIpConfig = true, _useCommonConfig = true, _useApnConfig = true, _useAreaConfig, _useXpertConfig, _useAedConfig;
        private ObservableCollection<APNDescription> _apnProfiles;
        private APNDescription _currentApnProfile;
        private ObservableCollection<IPDescription> _ipProfiles;
        private IPDescription _currentIpProfile;
        private ObservableCollection<CommonDeviceDescription> _commonProfiles;
        private CommonDeviceDescription _currentCommonProfile;
        private ObservableCollection<AedProfile> _aedProfiles;
        private AedProfile _currentAedProfile;

        public bool UseIpConfig { get { return _useIpConfig; } set { SetField(ref _useIpConfig, value, "UseIpConfig"); } }
        public bool UseCommonConfig { get { return _useCommonConfig; } set { SetField(ref _useCommonConfig, value, "UseCommonConfig"); } }
        public bool UseApnConfig { get { return _useApnConfig; } set { SetField(ref _useApnConfig, value, "UseApnConfig"); } }
        public bool UseAreaConfig { get { return _useAreaConfig; } set { SetField(ref _useAreaConfig, value, "UseAreaConfig"); } }
        public bool UseXpertConfig { get { return _useXpertConfig; } set { SetField(ref _useXpertConfig, value, "UseXpertConfig"); } }
        public bool UseAedConfig { get { return _useAedConfig; } set { SetField(ref _useAedConfig, value, "UseAedConfig"); } }

        public ObservableCollection<APNDescription> ApnProfiles { get { return _apnProfiles; } set { SetField(ref _apnProfiles, value, "ApnProfiles"); } }
        public APNDescription CurrentApnProfile { get { return _currentApnProfile; } set { SetField(ref _currentApnProfile, value, "CurrentApnProfile"); } }
        public ObservableCollection<IPDescription> IpProfiles { get { return _ipProfiles; } set { SetField(ref _ipProfiles, value, "IpProfiles"); } }
        public IPDescription CurrentIpProfile { get { return _currentIpProfile; } set { SetField(ref _currentIpProfile, value, "CurrentIpProfile"); } }
        public ObservableCollection<CommonDeviceDescription> CommonProfiles { get { return _commonProfiles; } set { SetField(ref _commonProfiles, value, "CommonProfiles"); } }
        public CommonDeviceDescription CurrentCommonProfile { get { return _currentCommonProfile; } set { SetField(ref _currentCommonProfile, value, "CurrentCommonProfile"); } }
        public ObservableCollection<AedProfile> AedProfiles { get { return _aedProfiles; } set { SetField(ref _aedProfiles, value, "AedProfiles"); } }
        public AedProfile CurrentAedProfile { get { return _currentAedProfile; } set { SetField(ref _currentAedProfile, value, "CurrentAedProfile"); } }
    }

    /// <summary>
    /// The server tab: IP profiles and the one shown.
    /// </summary>
    public class ServerTabViewModel : TabViewModelBase
    {
        private IPDescription _currentProfile;

        public ServerTabViewModel(IEnumerable<IPDescription> profiles)
        {
            IpProfiles = new ObservableCollection<IPDescription>(profiles);
            // The field is set directly, so no PropertyChanged is raised while constructing. An
            // empty profile list leaves the current profile null; the other tab view models start
            // the same way.
            _currentProfile = IpProfiles.FirstOrDefault();
        }

        /// <summary>
        /// The collection instance never changes after construction. The window gives this same
        /// instance to GeneralTabVM, so a profile added here appears in both lists.
        /// </summary>
        public ObservableCollection<IPDescription> IpProfiles { get; private set; }
        public IPDescription CurrentProfile { get { return _currentProfile; } set { SetField(ref _currentProfile, value, "CurrentProfile"); } }
    }

    /// <summary>
    /// The network tab: APN profiles and the one shown.
    /// </summary>
    public class NetworkTabViewModel : TabViewModelBase
    {
        private APNDescription _currentProfile;

        public NetworkTabViewModel(IEnumerable<APNDescription> profiles)
        {
            ApnProfiles = new ObservableCollection<APNDescription>(profiles);
            _currentProfile = ApnProfiles.FirstOrDefault();
        }

        public ObservableCollection<APNDescription> ApnProfiles { get; private set; }
        public APNDescription CurrentProfile { get { return _currentProfile; } set { SetField(ref _currentProfile, value, "CurrentProfile"); } }
    }

    /// <summary>
    /// The device tab: device profiles, the one shown, and the power modes of the device in use
    /// (connected or emulated); the power mode index is that device's order of the profile's mode.
    /// </summary>
    public class CommonTabViewModel : TabViewModelBase
    {
        private CommonDeviceDescription _currentProfile;
        private Device _deviceType;
        private int _currentDevicePowerModeIndex;

        public CommonTabViewModel(IEnumerable<CommonDeviceDescription> profiles)
        {
            CommonProfiles = new ObservableCollection<CommonDeviceDescription>(profiles);
            _currentProfile = CommonProfiles.FirstOrDefault();
        }

        public ObservableCollection<CommonDeviceDescription> CommonProfiles { get; private set; }
        public CommonDeviceDescription CurrentProfile { get { return _currentProfile; } set { SetField(ref _currentProfile, value, "CurrentProfile"); } }

        public Device DeviceType
        {
            get { return _deviceType; }
            set
            {
                // DeviceType first goes through SetField, which skips an unchanged device.
                SetField(ref _deviceType, value, "DeviceType");
                // PowerModes is computed from DeviceType, so its change is announced here as well.
                // It is raised even when SetField found the same device and did nothing.
                OnPropertyChanged("PowerModes");
            }
        }

        public IEnumerable<string> PowerModes
        {
            // Null until a device is set. The window sets one at start, taken from the emulation
            // device list, and replaces it with the real model on connection.
            get { return DeviceType == null ? null : DeviceType.GetPowerModes(); }
        }

        /// <summary>
        /// The index is a position in PowerModes, while the profile stores the protocol value the
        /// device maps that position to.
        /// </summary>
        public int CurrentDevicePowerModeIndex
        {
            get { return _currentDevicePowerModeIndex; }
            set
            {
                SetField(ref _currentDevicePowerModeIndex, value, "CurrentDevicePowerModeIndex");
                // The mapping is written on every set, even when SetField saw the same index. A
                // negative index, such as -1, or a missing profile or device leaves powerMode as
                // it is.
                if (CurrentProfile != null && DeviceType != null && value >= 0)
                {
                    CurrentProfile.powerMode = DeviceType.OrderPowerModeToProtocol(value);
                }
            }
        }
    }

    /// <summary>
    /// The AED tab: AED profiles, the one shown, and new profiles made from the first one's slots.
    /// </summary>
    public class AedTabViewModel : TabViewModelBase
    {
        private AedProfile _currentAedProfile;

        public AedTabViewModel(IEnumerable<AedProfile> profiles)
        {
            AedProfiles = new ObservableCollection<AedProfile>(profiles);
            _currentAedProfile = AedProfiles.FirstOrDefault();
        }

        public ObservableCollection<AedProfile> AedProfiles { get; private set; }
        public AedProfile CurrentAedProfile { get { return _currentAedProfile; } set { SetField(ref _currentAedProfile, value, "CurrentAedProfile"); } }

        public void AddNewProfile()
        {
            var newProfile = new AedProfile { ProfileName = "New AED profile", IsEditable = true };
            // Three slots are always created. For each slot index, the first profile that has a
            // slot at that position gives the protocol list. Example: with profiles holding 2 and
            // 3 slots, slots 0 and 1 copy the first profile and slot 2 copies the second. A slot
            // index no profile has gets a single None protocol with number 0.
            for (var slot = 0; slot < 3; slot++)
            {
                var template = AedProfiles.Select(p => p.SlotsAvailableProtocols.ElementAtOrDefault(slot)).FirstOrDefault(s => s != null);
                newProfile.SlotsAvailableProtocols.Add(new AedSlot
                {
                    AvailableProtocols = template != null ? new List<AedProtocol>(template.AvailableProtocols) : new List<AedProtocol> { new AedProtocol { Name = "None", AedNumber = 0 } }
                });
            }
            // Adding to the shared collection makes the profile appear on the general tab too.
            AedProfiles.Add(newProfile);
            // Going through the property raises PropertyChanged, so the tab's selection moves to
            // the new profile.
            CurrentAedProfile = newProfile;
        }
    }

    /// <summary>
    /// The 1-Wire tab: the eight sensor slots (address, offset, last temperature) and the autoscan
    /// choices.
    /// </summary>
    internal class OneWireTabViewModel : TabViewModelBase
    {
        public OneWireTabViewModel()
        {
            // Created once. The window keeps this same object as its local copy of the device's
            // 1-Wire state, so values written there show on this tab.
            CurrentOneWireTemperatureSensorConfiguration = new OneWireTemperatureDescription();
            // Each mode pairs the name shown with its configuration value string: Off is "0", On
            // is "1".
            AutoscanModes = new List<AutoscanMode>
            {
                new AutoscanMode { Name = "Off", ConfigurationValue = "0" },
                new AutoscanMode { Name = "On", ConfigurationValue = "1" }
            };
        }

        public OneWireTemperatureDescription CurrentOneWireTemperatureSensorConfiguration { get; private set; }
        public List<AutoscanMode> AutoscanModes { get; private set; }
    }
}
