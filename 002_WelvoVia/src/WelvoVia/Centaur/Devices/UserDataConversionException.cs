using System;
using System.Runtime.Serialization;
using WelvoVia.Centaur.Common;

namespace WelvoVia.Centaur.Devices
{
    /// <summary>
    /// Raised when user data cannot be converted. Handlers that catch WelvoViaException also
    /// catch this type.
    /// </summary>
    public class UserDataConversionException : WelvoViaException
    {
        public UserDataConversionException()
        {
        }

        public UserDataConversionException(string message)
            : base(message)
        {
        }

        public UserDataConversionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected UserDataConversionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
