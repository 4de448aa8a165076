namespace WelvoVia.Centaur
{
    using System.Collections.Generic;
    using System.Linq;
    using WelvoVia.Centaur.DeviceManagement;

    /// <summary>
    /// Interface for device administration.
    /// </summary>
    internal class DeviceAdminProxy : IDeviceAdministration
    {
        /// <summary>
        /// Reference to the device administration.
        /// </summary>
        private DeviceManager devManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceAdminProxy"/> class.
        /// </summary>
        /// <param name="devAdmin">The dev admin.</param>
        public DeviceAdminProxy(DeviceManager devAdmin)
        {
            // Every member passes its call to this manager unchanged, so the proxy exposes only
            // the operations listed here.
            this.devManager = devAdmin;
        }

        /// <summary>
        /// Gets all device i ds.
        /// </summary>
        /// <returns>
        /// A list with all DeviceIDs.
        /// </returns>
        public List<uint> GetAllDeviceIDs()
        {
            // The list comes from the device manager as it is returned.
            return this.devManager.GetAllDeviceIDs();
        }

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <param name="deviceID">The device identifier.</param>
        /// <returns>
        /// The device addressed by the given DeviceID. If not found, null is returned.
        /// </returns>
        public WelvoVia.Centaur.Devices.CommunicationDevice GetDevice(uint deviceID)
        {
            // Callers must handle null for an unknown device ID.
            return this.devManager.GetDevice(deviceID);
        }

        /// <summary>
        /// Determines whether the device is contained inside the database or not.
        /// </summary>
        /// <param name="deviceID">device identification, that is evaluated.</param>
        /// <returns>Returns true, if the device ID is contained; otherwise false.</returns>
        public bool ContainsDevice(uint deviceID)
        {
            return this.devManager.ContainsDevice(deviceID);
        }

        /// <summary>
        /// Adds the specified device to the managed device list.
        /// </summary>
        /// <param name="device">The CommunicationDevice to manage.</param>
        public void AddDevice(WelvoVia.Centaur.Devices.CommunicationDevice device)
        {
            this.devManager.AddDevice(device);
        }

        /// <summary>
        /// Removes the specified device from the managed devices.
        /// </summary>
        /// <param name="deviceID">The device identifier.</param>
        /// <returns>True if the device was removed; otherwise false.</returns>
        public bool RemoveDevice(uint deviceID)
        {
            // A false result means nothing was removed.
            return this.devManager.RemoveDevice(deviceID);
        }

        /// <summary>
        /// Modifies the device. The which is identified by the DeviceID is replaced by the given device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>
        /// True if succeeded; otherwise false.
        /// </returns>
        public bool ModifyDevice(WelvoVia.Centaur.Devices.CommunicationDevice device)
        {
            // The device to replace is found by the DeviceID of the given device, which must
            // already be managed for this to succeed.
            return this.devManager.ModifyDevice(device);
        }
    }
}
