using System;

namespace ComH.SocketH
{
    /// <summary>
    /// Adds no fields of its own, so any listener detail must travel in the message text or the
    /// optional inner exception.
    /// </summary>
    public class TCPListenerException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public TCPListenerException() : base() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Message for exception cause</param>
        public TCPListenerException(string message) : base(message) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Message for exception cause</param>
        /// <param name="innerException">Inner exception</param>
        public TCPListenerException(string message, Exception innerException) : base(message, innerException) { }
    }
}
