using System;

using WelvoVia.Centaur.ModuleRequests;

namespace WelvoVia.Centaur.ClientAuthentication
{
  /// <summary>
  /// Handles authentication requests.
  /// Login succeeds only for the user name and password given in the settings,
  /// otherwise login failes
  /// </summary>
  public class UserAuthentication : IUIRequestHandler
  {

    #region UserLoggedIn
    /// <summary>
    /// Handler for user logged in event
    /// </summary>
    public event EventHandler<UserLoggedInEventArgs> UserLoggedIn;
    /// <summary>
    /// Invoke user logged in event
    /// </summary>
    /// <param name="e"></param>
    private void OnUserLoggedIn(UserLoggedInEventArgs e)
    {
      // The local copy keeps a subscriber that unsubscribes between the check and the call from
      // causing a null invocation.
      EventHandler<UserLoggedInEventArgs> handler = UserLoggedIn;
      if (handler != null)
      {
        // Subscribers run synchronously, and an exception from one leaves HandleClientRequest.
        handler(this, e);
      }
    }
    #endregion //UserLoggedIn

    #region Construction
    /// <summary>
    /// Protocol needs some user details to authenticate user.
    /// Currently we support only one pair of user name-password
    /// </summary>
    public UserAuthentication(UserAuthenticationSettingsBase initSettings)
    {
      settings = initSettings;
    }
    #endregion //Construction

    #region Request handling
    /// <summary>
    /// Authenticates the client sending an authentication request
    /// </summary>
    /// <param name="request"></param>
    public void HandleClientRequest(ref ClientRequestBase request)
    {
      if (request == null)
      {
        throw new ArgumentNullException("request");
      }

      AuthenticationRequest authRequest = request as AuthenticationRequest;
      if (authRequest != null)
      {
        // Validate throws on null or empty credentials, so LoginAllowed always gets a non-null
        // Login.
        authRequest.Validate();
        authRequest.IsAuthenticated = LoginAllowed(authRequest.Login);

        if (authRequest.IsAuthenticated)
        {
          // The success event is set explicitly before the welcome text is sent back.
          authRequest.ResponseEvent = EventType.AuthenticationSuccess;
          authRequest.WelcomeText = "You're authenticated.\nWelcome to Centaur!\n";
          // Raised only after IsAuthenticated and WelcomeText are set, so handlers see the final
          // request state.
          OnUserLoggedIn(new UserLoggedInEventArgs(authRequest.RequesterID, authRequest.Login.Username));
          return;
        }

        // WelcomeText is filled before throwing, so a caller that catches the exception can still
        // return it.
        authRequest.WelcomeText = "Authentication failed. Check username and password.\n";
        authRequest.SetErrorResponseType();
        throw new InvalidRequestException(RequestErrorType.LoginNotAuthenticated, "Authentication failed. Check username and password.\n");
      }

      request.SetErrorResponseType();
      // Any request type other than AuthenticationRequest ends here with an error event.
      throw new InvalidRequestException(RequestErrorType.OperationNotSupported,
        string.Format("Request of type {0} cannot be handled by {1}. Use type {2} instead.", request.GetType().ToString(), ToString(), "AuthenticationRequest"));
    }
    /// <summary>
    /// Returns true for authentication requests
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public bool CanHandle(ClientRequestBase request)
    {
      // Subclasses of AuthenticationRequest are also accepted.
      if (request is AuthenticationRequest)
      {
        return true;
      }

      return false;
    }
    #endregion //Request handling

    #region Members and methods
    /// <summary>
    /// Tries to authenticate user
    /// </summary>
    /// <param name="login"></param>
    /// <returns></returns>
    private bool LoginAllowed(LoginData login)
    {
      // Needs settings and settings.AllowedLogin to be non-null.
      if (login == null)
      {
        throw new ArgumentNullException("login");
      }

      //example for login: user/7777
      if (login.Password == settings.AllowedLogin.Password && login.Username == settings.AllowedLogin.Username)
      {
        return true;
      }

      return false;
    }
    /// <summary>
    /// Settings of the protocl
    /// </summary>
    protected UserAuthenticationSettingsBase settings;
    #endregion
  }
}
