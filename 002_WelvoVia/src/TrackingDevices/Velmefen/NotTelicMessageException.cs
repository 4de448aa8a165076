/*
 * Defines the exception raised when device input cannot be handled as a Velmefen message. It
 * carries whichever form of the offending input the caller has: a generic DeviceMessage, a parsed
 * VelmefenMessage or the raw string. Each constructor fills at most one of these three and passes
 * the text and device message to DeviceProtocolException.
 */
namespace TrackingDevices.Velmefen
{
  #region using

  using System;
  using System.Runtime.Serialization;

  using WelvoVia.Centaur.Common;
  using WelvoVia.Centaur.DeviceProtocols;

  #endregion

  [Serializable()]
  public class NotTelicMessageException : DeviceProtocolException
  {
    #region Construction

    public NotTelicMessageException()
      : base()
    { 
    }

    public NotTelicMessageException(string message)
      : base((DeviceMessage)null, message)
    { 
      DeviceMsg = null;
      MessageStr = null;
      TelicMsg = null;
    }

    public NotTelicMessageException(string message, string messageStr, Exception innerException) 
      : base((DeviceMessage)null, message)
    {
      DeviceMsg = null;
      MessageStr = messageStr;
      TelicMsg = null;
    }

    public NotTelicMessageException(string message, string messageStr)
        : base((DeviceMessage)null, message)
    {
        DeviceMsg = null;
        MessageStr = messageStr;
        TelicMsg = null;
    }

    /// <summary>
    /// deviceMsg goes both to the base class and to DeviceMsg; MessageStr is not assigned here and
    /// keeps its default of null.
    /// </summary>
    public NotTelicMessageException(string message, DeviceMessage deviceMsg, Exception innerException)
      : base(deviceMsg, message, innerException)
    {
      DeviceMsg = deviceMsg;
      TelicMsg = null;
    }

    /// <summary>
    /// Chains to the constructor above with a null inner exception.
    /// </summary>
    public NotTelicMessageException(string message, DeviceMessage deviceMsg)
      : this(message, deviceMsg, null)
    {
    }

    public NotTelicMessageException(string message, VelmefenMessage telicMsg, Exception innerException)
      : base((DeviceMessage)null, message, innerException)
    {
      DeviceMsg = null;
      TelicMsg = telicMsg;
    }

    /// <summary>
    /// Leaves all three properties at null.
    /// </summary>
    public NotTelicMessageException(string message, Exception innerException)
      : base((DeviceMessage)null, message, innerException)
    {
    }

    #endregion

    #region ISerializable Member

    protected NotTelicMessageException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { 
    }

    #endregion

    #region Properties

    /// <summary>
    /// The setters are public, so the properties can still be filled after construction.
    /// </summary>
    public DeviceMessage DeviceMsg { get; set; }

    public VelmefenMessage TelicMsg { get; set; }

    public string MessageStr { get; set; }

    #endregion
  }

}
