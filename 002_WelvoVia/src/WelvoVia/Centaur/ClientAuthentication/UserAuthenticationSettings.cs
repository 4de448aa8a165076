namespace WelvoVia.Centaur.ClientAuthentication
{
  /// <summary>
  /// The authentication settings with the defaults of UserAuthenticationSettingsBase.
  /// </summary>
  public class UserAuthenticationSettings : UserAuthenticationSettingsBase
  {
  }
}
