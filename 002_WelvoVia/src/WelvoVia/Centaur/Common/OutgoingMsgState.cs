namespace WelvoVia.Centaur.Common
{
    /// <summary>
    /// State of the last message in an outbox (see OutboxState): Unsent until written, Sent
    /// after writing, Confirmed once the device acknowledged it.
    /// </summary>
    public enum OutgoingMsgState
    {
        Empty = 0,
        Unsent,
        Sent,
        Confirmed
    }
}
