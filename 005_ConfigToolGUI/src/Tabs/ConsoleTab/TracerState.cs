namespace ConfigToolGUI.Tabs.ConsoleTab
{
    /// <summary>
    /// Whether the serial console writes the device's trace to a file.
    /// </summary>
    public enum TracerState
    {
        Disabled,
        Enabled
    }
}
