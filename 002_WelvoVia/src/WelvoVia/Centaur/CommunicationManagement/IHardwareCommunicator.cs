namespace WelvoVia.Centaur.CommunicationManagement
{
    using System;
    using WelvoVia.Centaur.Common;

    /// <summary>
    /// Called once when the device opens a connection transparently.
    /// </summary>
    public delegate void TransparentConnectionOpened(uint deviceID, TransportMedium medium);

    /// <summary>
    /// Status of a sent message.
    /// </summary>
    public enum MessageStatus
    {
        Unknown,
        Transmitted,
        SendingFailed,
        Delivered,
    }

    /// <summary>
    /// A link to devices over one or more media (TCP/SMS, serial) that the communication gateway
    /// joins.
    /// </summary>
    public interface IHardwareCommunicator
    {
        /// <summary>
        /// Occurs when a device message was received and parsed.
        /// </summary>
        event EventHandler<DeviceMsgReceivedEventArgs> DeviceMsgReceived;

        /// <summary>
        /// Occurs when a device connected transparently.
        /// </summary>
        event EventHandler<TransparentConnectionEventArgs> TransparentlyConnected;

        /// <summary>
        /// Occurs when the status of a sent message changed.
        /// </summary>
        event EventHandler<MessageStatusUpdatedEventArgs> MessageStatusUpdated;

        /// <summary>
        /// Gets the media over which the device can be reached now.
        /// </summary>
        TransportMedium[] GetAvailableBearers(uint deviceID);

        /// <summary>
        /// Sends a message object to the device.
        /// </summary>
        void SendMessage(uint deviceID, object msg);

        /// <summary>
        /// Sends a plain text to the device.
        /// </summary>
        void SendMessage(uint deviceID, string val);
    }
}
