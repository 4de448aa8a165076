namespace WelvoVia.Centaur.DeviceObserver
{
    public class ConfigObserverSettingsBase : SettingsBase
    {
        /// <summary>
        /// A bool value indicating whether or not configs shall be saved to and restored from file
        /// </summary>
        public bool SaveAndRestoreConfigs { get; set; }

        /// <summary>
        /// A string value describing a filename to store or restore configs from
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Resets all settings to their default values
        /// </summary>
        public override void ResetSettings()
        {
            // Defaults enable persistence, using a relative file name that resolves against the
            // current working directory.
            SaveAndRestoreConfigs = true;
            FileName = "DeviceConfigs.xml";
        }
    }
}
