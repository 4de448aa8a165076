namespace WelvoVia.Centaur.PositionDatabase
{
    using WelvoVia.Centaur.DeviceProtocols;

    /// <summary>
    /// Class for access configuration of a historic database.
    /// </summary>
    public class HistoryDBSettingsBase : SettingsBase
    {
        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public string FileName { get; set; }

        /// <summary>
        /// Resets the settings.
        /// </summary>
        public override void ResetSettings()
        {
            // The default is a bare file name, so the database file resolves against the process
            // working directory.
            this.FileName = "Positions.sqlite";
        }
    }
}
