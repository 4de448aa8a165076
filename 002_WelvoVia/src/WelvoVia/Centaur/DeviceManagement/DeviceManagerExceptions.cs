/*
 * Exception types for device manager failures. The base exception can carry the numeric device ID
 * that was asked for. The not-found exception can instead carry a string message identifier, so
 * each not-found exception records whichever key the failed lookup used.
 */
using System;
using WelvoVia.Centaur.Common;

namespace WelvoVia.Centaur.DeviceManagement
{
    #region class DeviceManagerException

    public class DeviceManagerException : WelvoViaException
    {
        /// <summary>
        /// Public, writable field. It stays 0 unless a constructor taking a device ID sets it, so a
        /// value of 0 cannot be told apart from a request for device 0.
        /// </summary>
        public uint RequestedDeviceID;

        #region .ctor

        public DeviceManagerException()
        {
        }

        public DeviceManagerException(string message)
            : base(message)
        {
        }

        public DeviceManagerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Use this when the failure concerns a specific device, so handlers can read the ID
        /// without parsing the message.
        /// </summary>
        public DeviceManagerException(string message, uint deviceID)
            : base(message)
        {
            RequestedDeviceID = deviceID;
        }

        public DeviceManagerException(string message, uint deviceID, Exception innerException)
            : base(message, innerException)
        {
            RequestedDeviceID = deviceID;
        }

        protected DeviceManagerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        #endregion //.ctor
    }

    #endregion //class DeviceManagerException

    #region class DeviceNotFoundException

    /// <summary>
    /// An Exception that indicates a requested device is not registered at the DeviceManager.
    /// </summary>
    public class DeviceNotFoundException : DeviceManagerException
    {
        /// <summary>
        /// Set only by the message-identifier constructors. After a device-ID lookup fails it stays
        /// null.
        /// </summary>
        public string RequestedMsgIdentifier { get; set; }

        #region .ctor
        public DeviceNotFoundException()
        {
        }

        /// <summary>
        /// Use this for a failed lookup by device ID. The base constructor already stores the ID.
        /// </summary>
        public DeviceNotFoundException(string message, uint deviceID)
            : base(message, deviceID)
        {
            RequestedDeviceID = deviceID;
        }

        public DeviceNotFoundException(string message, uint deviceID, Exception innerException)
            : base(message, deviceID, innerException)
        {
            RequestedDeviceID = deviceID;
        }

        /// <summary>
        /// Use this for a failed lookup by message identifier. RequestedDeviceID keeps its default
        /// of 0 here.
        /// </summary>
        public DeviceNotFoundException(string message, string msgIdentifier)
            : base(message)
        {
            RequestedMsgIdentifier = msgIdentifier;
        }

        public DeviceNotFoundException(string message, string msgIdentifier, Exception innerException)
            : base(message, innerException)
        {
            RequestedMsgIdentifier = msgIdentifier;
        }

        /// <summary>
        /// Serialization constructor; it passes info and context straight to the base.
        /// </summary>
        protected DeviceNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion //.ctor
    }

    #endregion //class DeviceNotFoundException
}
