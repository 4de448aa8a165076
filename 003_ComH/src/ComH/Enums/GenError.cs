namespace ComH.Enums
{
    /// <summary>
    /// Enums for general error handling
    /// </summary>
    public enum GenError
    {
        /// <summary>
        /// All good
        /// </summary>
        OK,
        /// <summary>
        /// Failed to initialise
        /// </summary>
        FailedToInitialise
    }
}
