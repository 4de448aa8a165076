namespace WelvoVia.Centaur
{
  /// <summary>
  /// Provides external access interface for connection settings.
  /// </summary>
  public abstract class SettingsBase
  {
    /// <summary>
    /// Reset all settings to default.
    /// </summary>
    public abstract void ResetSettings();
    /// <summary>
    /// The constructor initializes all members with default values.
    /// </summary>
    public SettingsBase()
    {
      // Runs before derived constructor bodies, so those constructors may overwrite reset values.
      ResetSettings();
    }
  }
}
