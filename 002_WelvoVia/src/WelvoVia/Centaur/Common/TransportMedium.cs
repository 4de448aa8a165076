namespace WelvoVia.Centaur.Common
{
    /// <summary>
    /// The medium a device message travels over. Stored by name (see EnumUtils.TryParse in the
    /// database adapters), so the names must stay.
    /// </summary>
    public enum TransportMedium
    {
        Other = 0,
        Serial,
        TCP,
        UDP,
        SMS,
        GPRS,
        Umts,
        TransportMediumSIM
    }
}
