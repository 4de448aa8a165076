/*
 * Holds one user's access flag; true lets that user's requests pass rights checks.
 */
using WelvoVia.Centaur.ModuleRequests;

namespace WelvoVia.Centaur.ClientAuthentication
{
  public class ClientRights
  {
    public bool AllowAccess { get; set; }

    public ClientRights(bool allowAccess)
    {
      AllowAccess = allowAccess;
    }
  }
}
