namespace WelvoVia.Centaur
{
    /// <summary>
    /// Baseclass with common implementation details for setting related classes.
    /// </summary>
    public abstract class SettingsBase
    {
        /// <summary>
        /// Default constructor for initializing all settings to be the default ones.
        /// </summary>
        public SettingsBase()
        {
            // This is a virtual call in a constructor, so a subclass ResetSettings runs before the
            // subclass constructor body and sees only field initialisers.
            ResetSettings();
        }

        /// <summary>
        /// Method for clearing all variables to "factory default" values.
        /// </summary>
        public abstract void ResetSettings();
    }
}
