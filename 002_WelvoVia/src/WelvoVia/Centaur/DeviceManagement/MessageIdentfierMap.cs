/*
 * Maps message identifier strings to device IDs, so an incoming message can be traced to the
 * device that sent it. Add, UpdateDeviceIDMapping and Rebuilt build a new dictionary and assign it
 * to msgIDMap only after every identifier was added, so a throw leaves the old map in place.
 * Remove instead edits the current dictionary directly. A device's identifiers come from its own
 * GetDeviceIdentifiers, then from its UserData, and each identifier points to one device ID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using WelvoVia.Centaur.Devices;


namespace WelvoVia.Centaur.DeviceManagement 
{

    /// <summary>
    /// Class that maps a device message identifier to a device.
    /// It is used to find out from which device a received message is coming.
    /// </summary>
    public class MessageIdentfierMap : ICloneable
    {
        #region Members

        /// <summary>
        /// Key is a message identifier, value the device ID; several keys may share one device ID,
        /// one per identifier a device exposes.
        /// </summary>
        private Dictionary<string, UInt32> msgIDMap = new Dictionary<string, UInt32>();

        #endregion


        #region Methods 

        public MessageIdentfierMap()
        {
        }
        public MessageIdentfierMap(Dictionary<string,UInt32> initialMap)
        {
            // Stores the given dictionary itself, not a copy, so later changes the caller makes to
            // it show up here; Clone passes a fresh copy for this reason.
            this.msgIDMap = initialMap;
        }

        public bool ContainsMsgIdentifier(string messageIdentifier)
        {
            // Null or empty returns false instead of reaching ContainsKey, which throws on a null
            // key.
            return (!String.IsNullOrEmpty(messageIdentifier) && msgIDMap.ContainsKey(messageIdentifier));
        }

        /// <summary>
        /// Get the device ID of a given messageIdentifier
        /// </summary>
        /// <param name="messageIdentifier"></param>
        /// <returns></returns>
        public UInt32 GetDeviceID(string messageIdentifier)
        {
            if (String.IsNullOrEmpty(messageIdentifier) || !msgIDMap.ContainsKey(messageIdentifier))
                throw new DeviceNotFoundException("No device found for message identifier '" + messageIdentifier + "'.", messageIdentifier);

            return msgIDMap[messageIdentifier];
        }

        /// <summary>
        /// Converts the user data of a device into a device mapping and replace the old mappings of that device. 
        /// </summary>
        /// <param name="device">A communication device for which the information should be updated</param>
        public void UpdateDeviceIDMapping(CommunicationDevice device)
        {
            if (device == null)
                throw new ArgumentNullException("device");
                       
            Dictionary<string, UInt32> updatedMap = new Dictionary<string, UInt32>(msgIDMap);

            // Removal must come first: AddDevice throws when the device ID is already a value in
            // the map, so updating a device that has any identifier mapped would fail without this
            // step.
            RemoveDevice(ref updatedMap, device);
            AddDevice(ref updatedMap, device);
            // Swapping the reference only after both steps succeed keeps msgIDMap unchanged if
            // AddDevice throws.
            this.msgIDMap = updatedMap;
        }

        public void Add(CommunicationDevice device)
        {
            Dictionary<string, UInt32> updatedMap = new Dictionary<string, uint>(msgIDMap);
            AddDevice(ref updatedMap, device);            
            this.msgIDMap = updatedMap;
            DebugPrintDeviceMappingList();    
        }

        public void Remove(CommunicationDevice device)
        {
            RemoveDevice(ref msgIDMap, device);
            DebugPrintDeviceMappingList();
        }

        public void Rebuilt(CommunicationDevice[] devices)
        {
            if(devices == null)
                throw new ArgumentNullException("devices");
            
            // Built from scratch, so devices missing from the array lose all their identifiers; a
            // repeated device ID that has identifiers makes the second AddDevice throw, and the
            // old map stays assigned.
            Dictionary<string, UInt32> newMap = new Dictionary<string, uint>();
            if (devices != null)
            {
                foreach (CommunicationDevice dev in devices)
                {
                    AddDevice(ref newMap, dev);
                }
            }
            this.msgIDMap = newMap;
            DebugPrintDeviceMappingList();
        }

        public void DebugPrintDeviceMappingList()
        {
            List<UInt32> deviceIDList = new List<uint>();

            // A device with several identifiers appears once per identifier among the values, so
            // deviceIDList keeps each device ID from being printed more than once.
            foreach (UInt32 deviceID in msgIDMap.Values)
            {
                if (!deviceIDList.Contains(deviceID))
                {
                    DebugPrintMapping(deviceID);
                    deviceIDList.Add(deviceID);
                }
            }
        }

        public void DebugPrintMapping(UInt32 deviceID)
        {
            IEnumerable<string> l = this.msgIDMap.Where(kvp => kvp.Value == deviceID).Select(kvp => kvp.Key);
            System.Text.StringBuilder sb = new StringBuilder();
            sb.Append("DeviceID " + deviceID + ":\t ");
            if (l.Count() == 0)
            {
                sb.Append("<none>");
                return;
            }
            foreach (string s in l)
            {
                sb.Append(string.Format("'{0}'\t ", s));
            }
            Debug.WriteLine(sb);
        }

        private static void RemoveDevice(ref Dictionary<string, uint> updatedMap, CommunicationDevice device)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            if (updatedMap == null)
                throw new ArgumentNullException("updatedMap");

            // get all keys for which the specified device ID is in the device message identifier list and remove the key value pairs
            IEnumerable<string> keysForDeviceID = updatedMap.Where( kvp => kvp.Value == device.DeviceID).Select(kvp => kvp.Key);
            // ToArray materializes the lazy Where query first; removing keys while it still
            // enumerates the dictionary would throw InvalidOperationException.
            foreach (string key in keysForDeviceID.ToArray())
            {
                updatedMap.Remove(key);
            }
        }

        private static void AddDevice(ref Dictionary<string, uint> updatedMap, CommunicationDevice device)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            if (updatedMap == null)
                throw new ArgumentNullException("updatedMap");

            // A device ID may be present only once; re-registering requires RemoveDevice
            // beforehand, as UpdateDeviceIDMapping does.
            if (updatedMap.ContainsValue(device.DeviceID))
				throw new ArgumentException("Device " + device.DeviceID + " is already registered in MessageIDMap.");

            // first add all device message identifiers to the map
            AddDeviceDataMsgIDs(ref updatedMap, device);
            // User-data identifiers come second, so one equal to an identifier already added for
            // the same device ID is replaced by AddMsgIdentifier instead of rejected.
            AddUserDataMsgIDs(ref updatedMap, device);
        }

        private static void AddDeviceDataMsgIDs(ref Dictionary<string,uint> updatedMap, CommunicationDevice device)
        {
            if(device == null)
                throw new ArgumentNullException("device");
            if(updatedMap == null)
                throw new ArgumentNullException("updatedMap");

            foreach (string msgIdentifier in device.GetDeviceIdentifiers())
            {
                try
                {
                    AddMsgIdentifier(ref updatedMap, msgIdentifier, device.DeviceID);
                }
                catch (ArgumentException e)
                {
                    // The ArgumentException is rewrapped as DeviceManagerException; identifiers
                    // added before the failure stay only in the dictionary passed in, which Add,
                    // UpdateDeviceIDMapping and Rebuilt hand over as a copy.
                    throw new DeviceManagerException("The devices' message identifier could not be added: " + e.Message);
                }                
            }
        }

        private static void AddUserDataMsgIDs(ref Dictionary<string,uint> updatedMap, CommunicationDevice device)
        {
			if (device.UserData == null)
				return;
			
			if(device == null)
                throw new ArgumentNullException("device");
            if(updatedMap == null)
                throw new ArgumentNullException("updatedMap");

            DeviceUserData userData = device.UserData;

            foreach (string msgIdentifier in userData.GetDeviceIdentifiers (device))
            {
                // do not set empty or null identifiers, because this may happen when IMEI was not decrypted correctly yet
                if (msgIdentifier != null && msgIdentifier != String.Empty) 
                {
                    try
                    {
                        AddMsgIdentifier(ref updatedMap, msgIdentifier, device.DeviceID);
                    }
                    catch (ArgumentException e)
                    {
                        throw new DeviceManagerException("The user message identifier generated by user defined properties (e. g. encrypted IMEI) could not be added: " + e.Message);
                    }
                }
            }
        }

        private static void AddMsgIdentifier (ref Dictionary<string,uint> updatedMap, string msgIdentifier, UInt32 deviceID)
        {
            if (updatedMap == null)
                throw new ArgumentNullException("updatedMap");

            // Example: with {"A"→5}, adding "A" for device 7 throws an ArgumentException naming
            // device 5, while adding "A" for device 5 removes and re-adds the same pair, leaving
            // the map unchanged.
            if (updatedMap.ContainsKey(msgIdentifier))
            {
				if (updatedMap [msgIdentifier] != deviceID)
					throw new ArgumentException ("Device " + updatedMap [msgIdentifier] + " is already registered with same MsgIdentifier '" + msgIdentifier + "'.");
				else 
					updatedMap.Remove (msgIdentifier);
            }
            updatedMap.Add (msgIdentifier, deviceID);
        }

        #endregion  // METHODS

        #region ICloneable Member
        public object Clone()
        {
            // Copying the dictionary keeps the clone independent, since the constructor stores the
            // reference it is given and Remove edits in place.
            Dictionary<string, uint> newMap = new Dictionary<string, uint>(msgIDMap);
            MessageIdentfierMap newObj = new MessageIdentfierMap(newMap);
            return newObj;
        }
	#endregion
    } // .class
} // .namespace
