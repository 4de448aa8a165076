namespace WelvoVia.Centaur.ComHandler
{
    /// <summary>
    /// State of the ComH modem, from the AT driver's state.
    /// </summary>
    public enum ComHModemStatus
    {
        Unknown,
        NoModemCommunication,
        FailedOpenComPort,
        WaitForResponse,
        SIMError,
        InvalidSIMPin,
        ModemDetected,
        ModemInitialisation,
        SearchingNetwork,
        Registered,
    }
}
