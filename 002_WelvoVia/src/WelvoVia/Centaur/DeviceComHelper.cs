namespace WelvoVia.Centaur
{
    using WelvoVia.Centaur.DeviceManagement;

    /// <summary>
    /// Interface for device communication.
    /// </summary>
    public class DeviceComHelper : IDeviceCommunicationHelper
    {
        /// <summary>
        /// Reference to the device administration.
        /// </summary>
        private DeviceManager DevManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceComHelper"/> class.
        /// </summary>
        /// <param name="devAdmin">The dev admin.</param>
        public DeviceComHelper(DeviceManager devAdmin)
        {
            this.DevManager = devAdmin;
        }

        /// <summary>
        /// Gets the device identifier.
        /// </summary>
        /// <param name="msgIdentifier">Any device identifier found in a message.</param>
        /// <returns>The DeviceID belonging to the identifier.  If nothing is found, returns 0.</returns>
        public uint GetDeviceID(string msgIdentifier)
        {
            // A result of 0 means no device matched the identifier, so callers must treat 0 as not
            // found.
            return this.DevManager.GetDeviceID(msgIdentifier);
        }

        /// <summary>
        /// Gets the device identifier.
        /// </summary>
        /// <param name="deviceID">The DeviceIdentification to look for.</param>
        /// <returns>The DeviceID belonging to the identifier.  If nothing is found, returns 0.</returns>
        public uint GetDeviceID(WelvoVia.Centaur.Common.DeviceIdentification deviceID)
        {
            // As in the string overload, 0 means no device was found.
            return this.DevManager.GetDeviceID(deviceID);
        }

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <param name="deviceID">The device identifier.</param>
        /// <returns>The device addressed by the given DeviceID. If not found, null is returned.</returns>
        public WelvoVia.Centaur.Devices.CommunicationDevice GetDevice(uint deviceID)
        {
            // Callers must handle null for an unknown device ID.
            return this.DevManager.GetDevice(deviceID);
        }
    }
}
