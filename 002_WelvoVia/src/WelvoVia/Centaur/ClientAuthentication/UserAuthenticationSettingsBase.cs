using WelvoVia.Centaur;

namespace WelvoVia.Centaur.ClientAuthentication
{
  /// <summary>
  /// Contains the settings for UserAuthentication protocol.
  /// </summary>
  public abstract class UserAuthenticationSettingsBase : SettingsBase
  {
    /// <summary>
    /// Login and password for the server, null = no logging on server
    /// </summary>
    public LoginData AllowedLogin { get; set; }
    /// <summary>
    /// Tells if rights management is enabled for user
    /// </summary>
    public bool EnableRightsManagement { get; set; }


    /// <summary>
    /// AllowedLogin is never null right after a reset.
    /// </summary>
    public override void ResetSettings()
    {
      AllowedLogin = new LoginData();
      AllowedLogin.Username = "user";
      AllowedLogin.Password = "7777";

      EnableRightsManagement = false;
    }

    /// <summary>
    /// Runs after ResetSettings from the base constructor. Only EnableRightsManagement is set
    /// again, and AllowedLogin keeps its reset value.
    /// </summary>
    public UserAuthenticationSettingsBase()
    {
      EnableRightsManagement = false;
    }

  }
}
