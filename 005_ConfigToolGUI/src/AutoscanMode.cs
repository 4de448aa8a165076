/*
 * Holds a name together with a configuration value string.
 */
namespace ConfigToolGUI
{
    public class AutoscanMode
    {
        public string Name { get; set; }
        public string ConfigurationValue { get; set; }
    }
}
