/*
 * Keeps the active settings as the Copy of what the caller passes. SetModemSettings replaces only
 * the modem part and needs SetSettings to have run first, since the field starts null.
 */
using AT_ModemDriver;
using ComH.Interface;

namespace ComH.Settings
{
    internal static class SettingsComIF
    {
        private static ComHSettingsBase ComHSettings;

        internal static ComHSettingsBase Instance
        {
            get { return ComHSettings; }
        }

        internal static void SetSettings(ComHSettingsBase Sets)
        {
            ComHSettings = Sets.Copy();
        }

        internal static void SetModemSettings(ModemDriverConfig modemsettings)
        {
            ComHSettings.ModemConfig = modemsettings.Copy();
        }
    }
}
