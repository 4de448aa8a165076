/*
 * Exception raised when device protocol handling fails, carrying the offending device message
 * alongside the text and any inner cause.
 */
using System;
using System.Runtime.Serialization;
using WelvoVia.Centaur.Common;

namespace WelvoVia.Centaur.DeviceProtocols
{
    public class DeviceProtocolException : Exception
    {
        /// <summary>
        /// Set only by the two constructors that take a message; stays null otherwise.
        /// </summary>
        public DeviceMessage ErrorneousMessage { get; set; }

        public DeviceProtocolException()
        {
        }

        public DeviceProtocolException(DeviceMessage devmsg, string message)
            : base(message)
        {
            ErrorneousMessage = devmsg;
        }

        public DeviceProtocolException(DeviceMessage devmsg, string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorneousMessage = devmsg;
        }

        /// <summary>
        /// Only the base exception data is restored, so ErrorneousMessage remains null.
        /// </summary>
        protected DeviceProtocolException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
