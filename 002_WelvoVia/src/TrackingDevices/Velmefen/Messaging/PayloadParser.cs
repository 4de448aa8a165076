using WelvoVia.Centaur.Common;

namespace TrackingDevices.Velmefen.Messaging
{
  /// <summary>
  /// Abstract base class for parsers that extract the payload of a device message
  /// </summary>
  public abstract class PayloadParser
  {
    /// <summary>
    /// Parses the payload of the given message
    /// </summary>
    /// <param name="msg">the received message</param>
    /// <param name="startIndex">the current start index for reading the received messages array structure</param>
    /// <returns>the parsed payload</returns>
    public abstract MessagePayload Parse(DeviceMessage msg, ref int startIndex);
  }
}
