namespace ConfigToolGUI.Properties
{
    /// <summary>
    /// User settings: the folder the serial console writes its trace files to, and whether the
    /// user has chosen it yet.
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("")]
        public string logsPath
        {
            get { return (string)this["logsPath"]; }
            set { this["logsPath"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("False")]
        public bool isLogsPathSet
        {
            get { return (bool)this["isLogsPathSet"]; }
            set { this["isLogsPathSet"] = value; }
        }
    }
}
