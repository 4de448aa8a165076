namespace WelvoVia.Centaur.Common
{
    /// <summary>
    /// State of the last message in an inbox (see InboxState).
    /// </summary>
    public enum IncomingMsgState
    {
        Empty = 0,
        Received,
        Processed,
        Unused
    }
}
