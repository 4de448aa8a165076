namespace AT_ModemDriver
{
    /// <summary>
    /// Fehlercodes bei RS232
    /// </summary>
    public enum RS232Error
    {
        /// <summary>
        /// alles ok.
        /// </summary>
        Ok = 0,
        /// <summary>
        /// Schreibfehler bei der Schnittstelle
        /// </summary>
        WriteError,
        /// <summary>
        /// Lesefehler bei der Schnittstelle
        /// </summary>
        ReadError,
        /// <summary>
        /// Port kann nach Benutzung nicht geschlossen werden
        /// </summary>
        CantClose,
        /// <summary>
        /// Port kann nicht geöffnet weren
        /// </summary>
        CantOpen,
    }   
}
