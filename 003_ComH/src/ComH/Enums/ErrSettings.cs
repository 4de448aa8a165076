namespace ComH.Enums
{
    /// <summary>
    /// Enums for Settintgs error handling
    /// </summary>
    public enum ErrSettings
    {
        /// <summary>
        /// No problems
        /// </summary>
        OK,
        /// <summary>
        /// File to setings can't be deserialised
        /// </summary>
        FailedToDeserialise,
        /// <summary>
        /// No file exist to where the settings should be read from
        /// </summary>
        FileNotCreatedYet,
        /// <summary>
        /// Failed to seriailse the settings to a file
        /// </summary>
        FailedToSerialise,
        /// <summary>
        /// Failed to read from settings
        /// </summary>
        FailedToRead,
        /// <summary>
        /// Failed to set the new settings
        /// </summary>
        FailedToSet
    }
}
