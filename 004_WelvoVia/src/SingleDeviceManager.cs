using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.DeviceManagement;
using WelvoVia.Centaur.Devices;

namespace WelvoVia
{
    /// <summary>
    /// DeviceManager without any Unit and Account management. Only one device is managed and the device will be always accessible.
    /// </summary>
    public class SingleDeviceManager : IDeviceCommunicationHelper
    {
        /// <summary>
        /// The ID of the single device managed by this class.
        /// </summary>
        public const uint IDOfSingleDevice = 1;

        #region IDeviceCommunicationHelper Members

        /// <summary>
        /// Every identifier maps to the same device, so messages from any unit are attributed to ID
        /// 1.
        /// </summary>
        public uint GetDeviceID(string msgIdentifier)
        {
            return SingleDeviceManager.IDOfSingleDevice;
        }

        public uint GetDeviceID(DeviceIdentification deviceIdentification)
        {
            return SingleDeviceManager.IDOfSingleDevice;
        }

        #endregion

        #region IDeviceProvider Members

        /// <summary>
        /// Returns the single device when deviceID is the ID of the single device.
        /// </summary>
        /// <param name="deviceID"></param>
        /// <returns>The device</returns>
        /// <exception cref="DeviceNotFoundException">
        /// The device is not found.
        /// </exception>
        public CommunicationDevice GetDevice(uint deviceID)
        {
            // Any ID other than IDOfSingleDevice throws, and callers treat that as an unknown
            // sender.
            if (deviceID != SingleDeviceManager.IDOfSingleDevice)
            {
                throw new DeviceNotFoundException("This device manager handles only one single device with ID 1.", deviceID);
            }

            // A new object is built on every call. State set on it, such as
            // TechData.CommunicationStates, does not survive to the next call.
            CommunicationDevice device = new CommunicationDevice();
            device.DeviceID = SingleDeviceManager.IDOfSingleDevice;
            device.Label = "Device";

            return device;
        }

        #endregion
    }
}
