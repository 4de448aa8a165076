namespace WelvoVia.Centaur.Common
{
    /// <summary>
    /// Thrown when an inbox, outbox or protocol state cannot take a message yet.
    /// </summary>
    public class DeviceNotReadyException : WelvoViaException
    {
        public DeviceNotReadyException(string message)
            : base(message)
        {
        }
    }
}
