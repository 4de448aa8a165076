namespace TrackingDevices.Velmefen
{
    /// <summary>
    /// Base of all payloads a VelmefenMessage carries (events, status, configurations, terminal
    /// and maintenance data).
    /// </summary>
    public abstract class MessagePayload
    {
    }
}
