namespace WelvoVia.Centaur.DeviceManagement
{
    using System.Collections.Generic;
    using WelvoVia.Centaur.Devices;

    /// <summary>
    /// What to do with devices in a DBRequestDevice.
    /// </summary>
    public enum DeviceAction
    {
        Get,
        Add,
        Modify,
        Remove,
    }

    /// <summary>
    /// Administration of the device register: list, get, add, modify, remove.
    /// </summary>
    public interface IDeviceAdministration
    {
        List<uint> GetAllDeviceIDs();

        CommunicationDevice GetDevice(uint deviceID);

        void AddDevice(CommunicationDevice device);

        bool RemoveDevice(uint deviceID);

        bool ModifyDevice(CommunicationDevice device);
    }

    /// <summary>
    /// Finds devices for the communication layer by the identifiers found in messages.
    /// </summary>
    public interface IDeviceCommunicationHelper
    {
        /// <summary>
        /// Gets the DeviceID belonging to an identifier found in a message.
        /// </summary>
        uint GetDeviceID(string msgIdentifier);

        /// <summary>
        /// Gets the DeviceID matching the given identification.
        /// </summary>
        uint GetDeviceID(WelvoVia.Centaur.Common.DeviceIdentification deviceIdentification);

        /// <summary>
        /// Gets the device with the given DeviceID.
        /// </summary>
        CommunicationDevice GetDevice(uint deviceID);
    }
}
