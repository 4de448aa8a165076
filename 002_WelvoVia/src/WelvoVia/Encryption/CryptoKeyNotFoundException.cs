using System;

namespace WelvoVia.Encryption
{
    /// <summary>
    /// Exception indicating that a key for encrypted flash messages was not found.
    /// </summary>
    [Serializable]
    public class CryptoKeyNotFoundException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CryptoKeyNotFoundException"/> class.
        /// </summary>
        public CryptoKeyNotFoundException()
        {
        }

        #region Additional properties

        /// <summary>
        /// Gets or sets the ID of the device for which the key is missing.
        /// </summary>
        /// <value>The device ID.</value>
        public UInt32 DeviceID
        {
            // Stays 0 when the instance was built from a string identifier or with no arguments,
            // so a value of 0 does not show that device 0 was the one missing a key.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the device identifier.
        /// </summary>
        /// <value>The device identifier.</value>
        public string DeviceIdentifier
        {
            // Stays null when the instance was built from a numeric device ID or with no
            // arguments. No constructor sets both properties, so handlers should check which one
            // was filled.
            get;
            set;
        } 

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CryptoKeyNotFoundException"/> class.
        /// </summary>
        /// <param name="devID">The device ID of the tracking device that caused this exception.</param>
        /// <param name="message">The exception message.</param>
        public CryptoKeyNotFoundException(UInt32 devID, string message)
            : base(message)
        {
            // Only the numeric ID is recorded; DeviceIdentifier stays null here and in the
            // overload that also wraps an inner exception.
            DeviceID = devID;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CryptoKeyNotFoundException"/> class.
        /// </summary>
        /// <param name="deviceIdentifier">The device identifier of the tracking device that caused this exception.</param>
        /// <param name="message">The exception message.</param>
        public CryptoKeyNotFoundException(string deviceIdentifier, string message)
            : base(message)
        {
            // Only the string identifier is recorded; DeviceID stays 0 here and in the overload
            // that also wraps an inner exception.
            DeviceIdentifier = deviceIdentifier;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CryptoKeyNotFoundException"/> class.
        /// </summary>
        /// <param name="devID">The device ID of the tracking device that caused this exception.</param>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public CryptoKeyNotFoundException(UInt32 devID, string message, Exception innerException)
            : base(message, innerException)
        {
            DeviceID = devID;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CryptoKeyNotFoundException"/> class.
        /// </summary>
        /// <param name="deviceIdentifier">The device that caused this exception.</param>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public CryptoKeyNotFoundException(string deviceIdentifier, string message, Exception innerException)
            : base(message, innerException)
        {
            DeviceIdentifier = deviceIdentifier;
        }

        #region for serialization

        /// <summary>
        /// Initializes a new instance of the <see cref="CryptoKeyNotFoundException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected CryptoKeyNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
