/*
 * Represents a client's login attempt, carrying a username and password. The constructor sets the
 * request type, expects a success event as the response, and starts with an empty LoginData.
 * Validate fails when Login is null or either field is null or empty: it switches the response
 * event to its error form and then throws. GetResponse returns WelcomeText, which stays null until
 * it is assigned.
 */
using WelvoVia.Centaur.ModuleRequests;

namespace WelvoVia.Centaur.ClientAuthentication
{
  public class AuthenticationRequest : ClientRequestBase
  {
    public AuthenticationRequest() : base()
    {
      type = ClientRequestType.AuthenticationRequest;
      ResponseEvent = EventType.AuthenticationSuccess;

      // Credentials start empty, so Validate fails until both Username and Password are filled in.
      Login = new LoginData();
    }
    /// <summary>
    /// UserName and Password to log in to Server
    /// </summary>
    public LoginData Login { get; set; }
    /// <summary>
    /// True if login allowed, false otherwise
    /// </summary>
    public bool IsAuthenticated { get; set; }
    /// <summary>
    /// Welcome text
    /// </summary>
    public string WelcomeText { get; set; }

    public override void Validate()
    {
      if (!CheckRequest())
      {
        // Runs before the throw, so the response event already holds its error counterpart when
        // the exception propagates.
        SetErrorResponseType();
        throw new InvalidRequestException(RequestErrorType.InvalidParameters, "Authentication request needs username and password.");
      }
    }


    public override object GetResponse()
    {
      return WelcomeText;
    }

    private bool CheckRequest()
    {
      bool isValid = true;

      if (Login == null)
      {
        isValid = false;
      }
      else
      {
        if (string.IsNullOrEmpty(Login.Username))
        {
          isValid = false;
        }
        if (string.IsNullOrEmpty(Login.Password))
        {
          isValid = false;
        }
      }

      return isValid;
    }
  }
}
