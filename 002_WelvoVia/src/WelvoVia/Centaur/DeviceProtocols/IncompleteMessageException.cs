/*
 * Marks a device message as not yet complete; ProcessMessage catches it ahead of the general
 * DeviceProtocolException handler and, for the last split message, stops without counting its
 * bytes as processed.
 */
using System;
using WelvoVia.Centaur.Common;

namespace WelvoVia.Centaur.DeviceProtocols
{
    /// <summary>
    /// Exception used to discard messages from being processed because the message is not complete.
    /// </summary>
    internal class IncompleteMessageException : DeviceProtocolException
    {
        public IncompleteMessageException(string message) : base(null, message) { }
        public IncompleteMessageException(string message, string processedString)
            : this(message, processedString, null) { }
        public IncompleteMessageException(string message, DeviceMessage deviceMsg, Exception innerException)
            : base(deviceMsg, message, innerException) { }
        /// <summary>
        /// Only this constructor, and the two-string one that chains to it, set ProcessedString;
        /// the others leave it null.
        /// </summary>
        public IncompleteMessageException(string message, string processedString, Exception innerException)
            : base(null, message, innerException) 
        {
            this.ProcessedString = processedString;
        }

        public string ProcessedString
        {
            get;
            set;
        }
    }
}
