using System;

namespace WelvoVia.Centaur.ClientAuthentication
{
  public class UserLoggedInEventArgs : EventArgs
  {
    /// <summary>
    /// ClientID is the request's RequesterID, and Username is the submitted login name.
    /// </summary>
    public UserLoggedInEventArgs(uint clientID, string username) : base()
    {
      ClientID = clientID;
      Username = username;
    }
    /// <summary>
    /// ID of client user is logged in for
    /// </summary>
    public uint ClientID { get; set; }
    /// <summary>
    /// User which is logged in
    /// </summary>
    public string Username { get; set; }
  }
}
