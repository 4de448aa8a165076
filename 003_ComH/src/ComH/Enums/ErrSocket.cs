namespace ComH.Enums
{
    /// <summary>
    /// Enums for Socket error handling
    /// </summary>
    public enum ErrSocket
    {
        /// <summary>
        /// No error
        /// </summary>
        OK,
        /// <summary>
        /// Unspecified error
        /// </summary>
        Failed,
        /// <summary>
        /// Cient unknown
        /// </summary>
        UnknownClient,
        /// <summary>
        /// undefined error
        /// </summary>
        UndefinedError
    }
}
