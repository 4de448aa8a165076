namespace ConfigToolGUI
{
    /// <summary>
    /// State of a queued configuration job: waiting to be sent, or sent and awaiting its answer.
    /// </summary>
    internal enum ConfigurationSendingStatus
    {
        ToSend,
        Sending
    }
}
