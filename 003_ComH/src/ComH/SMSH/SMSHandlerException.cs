using System;

namespace ComH.SMSH
{
    /// <summary>
    /// Derives straight from Exception and shares no base with TCPListenerException, so code
    /// catching both must name each type or catch Exception.
    /// </summary>
    public class SMSHandlerException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SMSHandlerException() : base() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Message for exception cause</param>
        public SMSHandlerException(string message) : base(message) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Message for exception cause</param>
        /// <param name="innerException">Inner exception</param>
        public SMSHandlerException(string message, Exception innerException) : base(message, innerException) { }
    }
}
