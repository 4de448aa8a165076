namespace ComH.Enums
{
    /// <summary>
    /// Enums for SMSH error handling
    /// </summary>
    public enum ErrSMSH
    {
        /// <summary>
        /// No error
        /// </summary>
        OK,
        /// <summary>
        /// Unspecified error
        /// </summary>
        Error
    }
}
