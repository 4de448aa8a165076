using System;

namespace WelvoVia.Centaur.Common
{
    /// <summary>
    /// Exception used to indicate that a requested operation cannot be performed because it is not from the same source.
    /// </summary>
    public class NotFromSameSourceException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotFromSameSourceException"/> class.
        /// </summary>
        public NotFromSameSourceException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotFromSameSourceException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public NotFromSameSourceException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotFromSameSourceException"/> class with a specified error message 
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public NotFromSameSourceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
