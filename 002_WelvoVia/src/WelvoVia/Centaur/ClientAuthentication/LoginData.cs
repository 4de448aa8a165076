/*
 * A plain username and password pair; both stay null until assigned.
 */
namespace WelvoVia.Centaur.ClientAuthentication
{
  public class LoginData
  {
    public string Username { get; set; }
    public string Password { get; set; }
  }
}
