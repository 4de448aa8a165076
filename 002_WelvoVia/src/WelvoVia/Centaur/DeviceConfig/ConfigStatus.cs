namespace WelvoVia.Centaur.DeviceConfig
{
    /// <summary>
    /// State of one configuration item.
    /// </summary>
    public enum ConfigStatus
    {
        Empty,
        Pending,
        Sent,
        Acknowledged,
        Failure,
        TimeOuted,
        Canceled,
        Invalid,
    }

    /// <summary>
    /// What a DeviceConfigRequest asks for.
    /// </summary>
    public enum ConfigRequestType
    {
        GetConfigRequest,
        SetConfigRequest,
        CancelConfigRequest,
        GetLastKnownConfig,
    }
}
