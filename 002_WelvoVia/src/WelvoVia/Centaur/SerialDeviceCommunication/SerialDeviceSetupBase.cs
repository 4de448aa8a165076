using System;
using System.Linq;

namespace WelvoVia.Centaur.SerialDeviceCommunication
{
    using System;
    using System.Linq;

    /// <summary>
    /// Base class for any logic on how to setup a serial device. An instance of a derived class can be passed to the <see cref="SerialTelicCommunicator"/> class
    /// to setup a serial device.
    /// </summary>
    public abstract class SerialDeviceSetupBase
    {
        /// <summary>
        /// Raised when the device is configured and can accept/deliver incoming lines
        /// </summary>
        public event EventHandler ConnectionReady;

        /// <summary>
        /// Holds the 15-digit identity once the device has reported it, and is cleared to empty
        /// whenever the connection resets.
        /// </summary>
        public string DeviceIdentifierString { get; set; }

        public string NewLine { get; set; }

        public bool IsConnectionReady
        {
            get
            {
                return isInitialized;
            }
        }

        public string TransparentWelcomeMessage { get; set; }

        private bool isInitialized;

        public SerialDeviceSetupBase()
        {
            isInitialized = false;
        }

        /// <summary>
        /// Forgets the identity and ready state so that a device that reconnects must pass
        /// initialisation again.
        /// </summary>
        public virtual void DeviceDisconnected()
        {
            ResetConnection();
        }

        /// <summary>
        /// A newly attached device is treated as unknown until it reports its identity again.
        /// </summary>
        public virtual void DeviceConnected()
        {
            ResetConnection();
        }

        /// <summary>
        /// Clearing the identity matters because the communicator only forwards lines while it is
        /// non-empty.
        /// </summary>
        public void ResetConnection()
        {
            isInitialized = false;
            DeviceIdentifierString = string.Empty;
        }

        /// <summary>
        /// Notifies everyone that the connection to the device is ready to send/receive commands.
        /// </summary>
        protected void SetConnectionReady()
        {
            // Raises ConnectionReady only once per connection, even if the identity line arrives
            // repeatedly; ResetConnection re-arms it.
            if (!isInitialized)
            {
                isInitialized = true;
                OnConnectionReady();
            }
        }

        protected void OnConnectionReady()
        {
            isInitialized = true;
            // The handler list is copied first so a subscriber removed on another thread between
            // the null check and the call cannot cause a null reference.
            EventHandler backup = ConnectionReady;
            if (backup != null)
            {
                backup(this, new EventArgs());
            }
        }

        /// <summary>
        /// Interprets the new line received from the serial device and sets the initialized flag when the initialization is complete
        /// </summary>
        /// <param name="initLine"></param>
        public abstract void Receive(string initLine);

        /// <summary>
        /// Returns the Telic initialization command.
        /// </summary>
        public abstract string GetInitCommand();
    }
}
