using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelvoVia.Centaur.Common;

namespace WelvoVia.Centaur.ModuleRequests
{
    /// <summary>
    /// Exception thrown when processing a request that is invalid.
    /// </summary>
    [Serializable]
    public class InvalidRequestException : WelvoViaException
    {
        /// <summary>
        /// Gets or sets the type of invalid request.
        /// </summary>
        /// <value>The type of error.</value>
        public RequestErrorType ErrorType
        { get; set; }

        /// <summary>
        /// Gets or sets additional information related to the error.
        /// </summary>
        /// <value>The error info.</value>
        public Dictionary<string, object> ErrorInfo
        { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidRequestException"/> class.
        /// </summary>
        public InvalidRequestException()
        {
            // NoError is set explicitly here, so a handler can see NoError when no error type was
            // supplied.
            ErrorType = RequestErrorType.NoError;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidRequestException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public InvalidRequestException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidRequestException"/> class.
        /// </summary>
        /// <param name="errorID">The type of invalid request error.</param>
        /// <param name="message">The exception message.</param>
        public InvalidRequestException(RequestErrorType errorID, string message)
            : base(message)
        {
            // ErrorType is set only by this overload, the next one, and the parameterless one,
            // which sets NoError. The message-and-inner-exception overload leaves it at the enum's
            // default value.
            ErrorType = errorID;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidRequestException"/> class.
        /// </summary>
        /// <param name="errorID">The type of invalid request error.</param>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public InvalidRequestException(RequestErrorType errorID, string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorType = errorID;
        }

        #region for serialization

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidRequestException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected InvalidRequestException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets a collection of key/value pairs that provide additional user-defined information about the exception.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IDictionary"/> object that contains key/value pairs that represent additional user-defined information about the exception.
        /// </returns>
        public override System.Collections.IDictionary Data
        {
            get
            {
                // Data returns ErrorInfo itself, so entries added through either property appear
                // in both. Assigning a new ErrorInfo changes what Data returns. The backing type
                // is Dictionary<string, object>, so adding a non-string key through the
                // non-generic IDictionary throws ArgumentException.
                return ErrorInfo ?? (ErrorInfo = new Dictionary<string, object>());
            }
        }

        #endregion
    }
}
