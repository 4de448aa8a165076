using System;

namespace WelvoVia.Centaur.ModuleRequests
{
  /// <summary>
  /// Base class for all requests sent by clients.
  /// </summary>
  public abstract class ClientRequestBase
  {
    /// <summary>
    /// Event sent back to the client as response
    /// </summary>
    protected EventType responseType;
    /// <summary>
    /// Type of the request
    /// </summary>
    protected ClientRequestType type;

    protected ClientRequestBase()
    {
    }

    /// <summary>
    /// Returns the response data of the request
    /// </summary>
    /// <returns></returns>
    public abstract object GetResponse();
    /// <summary>
    /// Checks the request, throws InvalidRequestException if not valid
    /// </summary>
    public abstract void Validate();

    /// <summary>
    /// Read-only; each subclass sets type in its constructor.
    /// </summary>
    public ClientRequestType TypeOfRequest
    {
      get { return type; }
    }
    /// <summary>
    /// Object which sent the request
    /// </summary>
    public object Requester { get; set; }
    /// <summary>
    /// ID of client which sent the request
    /// </summary>
    public uint RequesterID { get; set; }

    public EventType ResponseEvent
    {
      get { return responseType; }
      set { responseType = value; }
    }

    /// <summary>
    /// Switches the response event to its error counterpart (offset 1000)
    /// </summary>
    public virtual void SetErrorResponseType()
    {
      // Example: event value 5 becomes 1005. Values of 1000 or above stay unchanged, so repeated
      // calls are harmless.
      int baseValue = (int)responseType;
      int errorValue = baseValue + 1000;
      if ((int)responseType < 1000)
      {
        responseType = (EventType)errorValue;
      }
    }
  }
}
