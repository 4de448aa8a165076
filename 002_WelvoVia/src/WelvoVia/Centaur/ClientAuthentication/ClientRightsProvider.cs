using System;
using System.Collections.Generic;
using System.Linq;
using WelvoVia.Centaur.ModuleRequests;

namespace WelvoVia.Centaur.ClientAuthentication
{
  public class ClientRightsProvider
  {
    /// <summary>
    /// True = if auth detials match, client gets access rights accorind to its entry in RightsCatalog
    /// </summary>
    private bool enableRightsManagement;
    /// <summary>
    /// Maps clients ID to username for which it is logged in
    /// </summary>
    private Dictionary<uint, string> clientIDUsernameMap = new Dictionary<uint, string>();
    /// <summary>
    /// A null authSettings gives an empty catalog with rights management off. Dictionary.Add throws
    /// if AllowedLogin has a null Username.
    /// </summary>
    public ClientRightsProvider(UserAuthenticationSettingsBase authSettings)
    {
      RightsCatalog = new Dictionary<string, ClientRights>();

      if (authSettings != null && authSettings.AllowedLogin != null)
      {
        RightsCatalog.Add(authSettings.AllowedLogin.Username, new ClientRights(true));
      }

      //copy flag for rights management from settings
      enableRightsManagement = authSettings != null && authSettings.EnableRightsManagement;
    }
    /// <summary>
    /// Dictionary of rights, username is a key
    /// </summary>
    public Dictionary<string, ClientRights> RightsCatalog { get; set; }

    /// <summary>
    /// Returns true if client sending request has rights to send it
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public bool IsAllowed(ClientRequestBase request)
    {
      if (request == null)
      {
        throw new ArgumentNullException("request");
      }

      // With rights management off, every request passes, including those from clients that never
      // logged in.
      if (!enableRightsManagement)
      {
        return true;
      }
      //its always allowed to send authentication request
      if (request is AuthenticationRequest)
      {
        return true;
      }
      if(RightsCatalog == null)
      {
        return false;
      }

      // Unmapped clients are denied, and so are mapped users missing from the catalog.
      if (!clientIDUsernameMap.ContainsKey(request.RequesterID))
      {
        return false;
      }
      else
      {
        string username = clientIDUsernameMap[request.RequesterID];
        return RightsCatalog.ContainsKey(username) && RightsCatalog[username].AllowAccess == true;
      }
    }
    /// <summary>
    /// Registers client as authenticated
    /// </summary>
    /// <param name="clientID"></param>
    /// <param name="userName"></param>
    public void LoggedIn(uint clientID, string userName)
    {
      //add+remove guarantees actual username
      if (clientIDUsernameMap.ContainsKey(clientID))
      {
        clientIDUsernameMap.Remove(clientID);
      }

      clientIDUsernameMap.Add(clientID, userName);
    }
    /// <summary>
    /// Clears auth information for client
    /// </summary>
    /// <param name="clientID"></param>
    public void LoggedOut(uint clientID)
    {
      // Removing an unknown ID does nothing.
      clientIDUsernameMap.Remove(clientID);
    }
  }
}
