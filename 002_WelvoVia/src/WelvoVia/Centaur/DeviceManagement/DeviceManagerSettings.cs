namespace WelvoVia.Centaur.DeviceManagement
{
    /// <summary>
    /// The device manager's settings with the defaults of DeviceManagerSettingsBase.
    /// </summary>
    public class DeviceManagerSettings : DeviceManagerSettingsBase
    {
    }
}
