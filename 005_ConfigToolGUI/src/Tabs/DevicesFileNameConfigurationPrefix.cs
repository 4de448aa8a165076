namespace ConfigToolGUI.Tabs
{
    /// <summary>
    /// Implements structure used to set prefix for file names of 
    /// proper device
    /// </summary>
    public class DevicesFileNameConfigurationPrefix
    {
        /// <summary>
        /// Text shown in the prefix combo box.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Text put in front of the file name, for example "AVL_".
        /// </summary>
        public string Value { get; set; }
    }
}
