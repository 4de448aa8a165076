/*
 * Keeps an in-memory registry of communication devices keyed by a 32-bit device ID, together with
 * a map from message identifiers to those IDs, and stores the device list and per-device user data
 * as XML files. Starting the module loads both files and rebuilds the identifier map. If loading
 * fails, it moves the files aside to .sic copies and starts with no devices. It then runs a
 * one-minute timer that saves at a configured interval, and stopping saves once more. Add, remove
 * and modify keep the dictionary and the map in step, and these and incoming-message updates raise
 * DeviceUpdated after a change is applied. Derived classes plug their own user data type into the
 * load and save hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Diagnostics;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.CommunicationGateway;
using WelvoVia.Centaur.Devices;
using WelvoVia.Centaur.Modules;
using System.IO;
using System.Xml.Serialization;
using TrackingDevices.Positioning;
using System.Data.SQLite;

namespace WelvoVia.Centaur.DeviceManagement
{
    public class DeviceManager : ModuleBase, IDeviceAdministration, IDeviceCommunicationHelper
    {
        /// <summary>
        /// Fallback ID source for GenerateDeviceID. It is shared by every call, including ID
        /// reassignment during loading, and is pre-incremented before use, so the first ID it can
        /// hand out is 2.
        /// </summary>
        private uint DeviceIDCounter;
        /// <summary>
        /// Lookup from message identifier to device ID. It must always describe the same devices as
        /// Devices, so Add, Remove and Modify update both, and LoadDevices rebuilds it after
        /// replacing the dictionary.
        /// </summary>
        private MessageIdentfierMap MsgIDToDeviceMap = new MessageIdentfierMap();
        /// <summary>
        /// Master store of devices keyed by DeviceID. LoadBaseDevices and the failed-start path
        /// replace the whole instance rather than clearing it.
        /// </summary>
        protected Dictionary<UInt32, CommunicationDevice> Devices = new Dictionary<uint, CommunicationDevice>();
        private Timer Scheduler1min = new Timer();
        /// <summary>
        /// Counts timer ticks since the scheduler started. The save interval is checked against it
        /// with a modulo.
        /// </summary>
        private uint MinuteCount;
        /// <summary>
        /// Template cloned into a device's UserData the first time a non-position message arrives
        /// for a device that has none.
        /// </summary>
        private DeviceUserData userDataPrototype;
        protected DeviceManagerSettingsBase Settings;

        public event EventHandler<DeviceUpdatedEventArgs> DeviceUpdated;

        
        /// <summary>
        /// Private so that every public construction goes through the settings constructor, which
        /// chains here to seed the ID counter.
        /// </summary>
        private DeviceManager()
        {
            DeviceIDCounter = 1;
        }

        public DeviceManager(DeviceManagerSettingsBase settings, DeviceUserData deviceUserDataPrototype) : this()
        {
            this.Settings = settings;
            this.userDataPrototype = deviceUserDataPrototype;
        }

        /// <summary>
        /// Called from StartModule after loading or resetting, so periodic saves never run before
        /// the device list exists.
        /// </summary>
        public void StartScheduler()
        {
            // With AutoReset the timer fires every 60 000 ms until StopModule stops it, and each
            // tick runs Scheduler1min_Elapsed on a thread-pool thread.
            Scheduler1min.AutoReset = true;
            Scheduler1min.Interval = 1000 * 60;
            Scheduler1min.Start();
            Scheduler1min.Elapsed += Scheduler1min_Elapsed;
        }

        /// <summary>
        /// This method completes the given device ident with the stored data of the matching device
        /// and sets its DeviceID.
        /// </summary>
        /// <param name="devid"></param>
        public void Update(ref DeviceIdentification devid)
        {
            // Resolution goes through GetDeviceID(DeviceIdentification), which tries DeviceID,
            // then message identifier, then phone number. If nothing matches, its
            // DeviceNotFoundException propagates and devid is left unchanged.
            if (devid == null) throw new ArgumentNullException(nameof(devid));

            var id = GetDeviceID(devid);
            var dev = this.GetDevice(id); //This should not fail, because it didi GetDeviceID(devid) before
            // Stored values overwrite the caller's only when they are non-empty, so a field the
            // registry lacks keeps the value the caller supplied.
            if (!string.IsNullOrEmpty(dev.Label))
                devid.Name = dev.Label;
            if (!string.IsNullOrEmpty(dev.MsgIdentifier))
                devid.MessageDeviceIDStr = dev.MsgIdentifier;
            if (!string.IsNullOrEmpty(dev.Phonenumber))
                devid.Phonenumber = dev.Phonenumber;
            if (!string.IsNullOrEmpty(dev.IMEI))
                devid.IMEI = dev.IMEI;
            devid.DeviceID = id;
        }

        private void Scheduler1min_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Example with an interval of 10: saves happen on ticks 10, 20, 30 and so on. An
            // interval of 0 turns periodic saving off, and the first condition also prevents a
            // modulo by zero.
            ++MinuteCount;
            if (Settings.DeviceFileSaveIntervalMin != 0 && (MinuteCount % this.Settings.DeviceFileSaveIntervalMin) == 0)
            {
                try
                {
                    SaveDevices();
                }
                catch (DeviceManagerException ex)
                {
                    // Save failures on the timer are only traced, so a bad disk does not stop the
                    // timer. The next due interval tries again.
                    Trace.TraceWarning(ex.Message);
                }
            }
        }

        protected override void StartModule()
        {
            bool reload = false;
            try
            {
                LoadDevices();
            }
            catch (DeviceManagerException ex)
            {
                // LoadBaseDevices wraps the underlying error as InnerException, which is how a
                // missing file is told apart from unreadable content here.
                if (ex.InnerException is FileNotFoundException)
                {
                    FileNotFoundException fn = (FileNotFoundException)ex.InnerException;
                    Trace.TraceInformation("Devices database file could not be found: '{0}'. A new database will be created.", fn.FileName);
                    
                }
                else
                {
                    Trace.TraceWarning("Device files could not be loaded: '{0}'. A new database will be created.", ex.Message);
                }
                reload = true;
            }
            // Any load failure lands here. The existing files are renamed to .sic instead of being
            // overwritten by the next save, and the registry restarts empty.
            if (reload)
            {
                //keep existing data even if invalid for safety
                string message = "Device files could not be read. Starting with empty devices list.";
                Trace.TraceWarning(message);
                string oldfile = null;
                try
                {
                    oldfile = this.Settings.DevicesFile + ".sic";
                    // The previous .sic copy is deleted first because File.Move fails if the
                    // target exists. A missing source file makes Move throw, which is only traced.
                    File.Delete(oldfile);

                    File.Move(this.Settings.DevicesFile, oldfile);
                }
                catch (Exception e)
                {
                    Trace.TraceWarning("Creating safety copies of device file '{0}' failed. Create new files. Dataloss might occur. (" + e.Message + ")", Settings.DevicesFile); 
                }
                // The user data file name comes from the overridable GetUserDataFileName, so
                // derived classes that use a different naming scheme get their own file moved
                // aside.
                var oldUserDataFile = GetUserDataFileName(this.Settings.DevicesFile);

                var oldUserDatafile = oldUserDataFile + ".sic";
                try
                {
                    File.Delete(oldUserDatafile);
                    File.Move(oldUserDataFile, oldUserDatafile);
                }
                catch (Exception e)
                {
                    Trace.TraceWarning("Creating safety copies of device file '{0}' failed. Create new files. Dataloss might occur. (" + e.Message + ")", oldUserDataFile);
                }
                this.Devices = new Dictionary<uint, CommunicationDevice>();

            }
            StartScheduler();

        }

        protected override void StopModule()
        {
            // The timer is stopped before the final save so a scheduled save cannot run at the
            // same time. A failed save is raised to the caller as WelvoViaException instead
            // of only being logged.
            Scheduler1min.Stop();
            try
            {
                SaveDevices();
            }
            catch (DeviceManagerException ex)
            {
                throw new WelvoViaException("Failed saving devices to file " + Settings.DevicesFile + ".", ex);
            }

        }

        /// <summary>
        /// Reads an ID from the last up to nine characters of the string. Nine decimal digits are
        /// at most 999 999 999, which fits in a UInt32, so parsing cannot overflow. Example:
        /// "123456789012345" gives "789012345", which is 789012345. Null, empty or non-numeric
        /// tails return 0, which callers treat as "no ID".
        /// </summary>
        uint ExtractUInt32ID(string str)
        {
            if (str != null && str.Length > 0)
            {
                UInt32 id;
                int length = str.Length;
                if (length > 9) length = 9;
                string trailer = str.Substring(str.Length - length, length);
                if (UInt32.TryParse(trailer, out id))
                {
                    return id;
                }
            }
            return 0;
        }

        /// <summary>
        /// Prefers an ID taken from the device's own identifiers, in the order MsgIdentifier, IMEI,
        /// Phonenumber, so the same device tends to get the same ID again. Each candidate is used
        /// only if it is non-zero and not already a key in ExistingDevices. Otherwise the shared
        /// counter is advanced past every taken key.
        /// </summary>
        protected UInt32 GenerateDeviceID(CommunicationDevice device, Dictionary<uint, CommunicationDevice> ExistingDevices)
        {
            var id = ExtractUInt32ID(device.MsgIdentifier);
            if (id != 0 && !ExistingDevices.ContainsKey(id)) return id;

            id = ExtractUInt32ID(device.IMEI);
            if (id != 0 && !ExistingDevices.ContainsKey(id)) return id;

            id = ExtractUInt32ID(device.Phonenumber);
            if (id != 0 && !ExistingDevices.ContainsKey(id)) return id;

            // Keys are snapshotted into a list so the counter loop checks against a fixed set. The
            // loop throws once the counter reaches UInt32.MaxValue.
            var ids = ExistingDevices.Keys.ToList();

            do
            {
                DeviceIDCounter++;
                if (DeviceIDCounter == UInt32.MaxValue)
                {
                    throw new DeviceManagerException("No DeviceID could be generated. All IDs seem to be in use?");
                }
            } while (ids.Contains(DeviceIDCounter));
            return DeviceIDCounter;
        }
        /// <summary>
        /// Generates against the live registry. GetDevicesListToDict uses the other overload to
        /// check against the dictionary being built.
        /// </summary>
        protected UInt32 GenerateDeviceID(CommunicationDevice device)
        {
            return GenerateDeviceID(device, Devices);
        }

        /// <summary>
        /// There are two distinct failures: the identifier is unknown to the map, or the map points
        /// to an ID that is absent from Devices. Both throw DeviceNotFoundException, with different
        /// keys.
        /// </summary>
        public CommunicationDevice GetDevice(string MessageIdentifier)
        {
            if (MsgIDToDeviceMap.ContainsMsgIdentifier(MessageIdentifier))
            {
                
                UInt32 id = MsgIDToDeviceMap.GetDeviceID(MessageIdentifier);
                CommunicationDevice device;
                if (Devices.TryGetValue(id, out device))
                {
                    return device;
                }
                else
                {
                    throw new DeviceNotFoundException("Device with ID " + id + " appeared in the mapping but was not found in Devices.", id);
                }
            }
            else
            {
                throw new DeviceNotFoundException("No device with the message identifier '" + MessageIdentifier + "' found in the MsgID-to-device map.", MessageIdentifier);
            }
        }

        public UInt32 GetDeviceID(string msgIdentifier)
        {
            return GetDevice(msgIdentifier).DeviceID;
        }
        /// <summary>
        /// Tries DeviceID, then MessageDeviceIDStr, then Phonenumber, and returns the first that
        /// resolves. A found ID of 0 counts as not found because 0 is the sentinel here.
        /// </summary>
        public UInt32 GetDeviceID(DeviceIdentification deviceIdent)
        {
            if (deviceIdent == null) throw new ArgumentNullException(nameof(deviceIdent));
            // Holds the last key that was tried and failed, so the exception reports it with its
            // own type. A string key uses the string constructor, a UInt32 key uses the numeric
            // one, and if nothing was tried the exception carries 0.
            object failed = null;
            UInt32 result = 0;
            if (deviceIdent.DeviceID != 0)
            {
                try
                {
                    GetDevice(deviceIdent.DeviceID);
                    result = deviceIdent.DeviceID;
                }
                catch (DeviceNotFoundException) { result = 0; };
                if (result != 0) return result;
                failed = deviceIdent.DeviceID;
            }
            UInt32 id = 0;
            if (!String.IsNullOrEmpty(deviceIdent.MessageDeviceIDStr))
            {
                try
                {
                    id = GetDeviceID(deviceIdent.MessageDeviceIDStr);
                }
                catch (DeviceNotFoundException) { id = 0; };
                if (id != 0) return id;
                failed = deviceIdent.MessageDeviceIDStr;

            }
            UInt32 id1 = 0;
            if (!String.IsNullOrEmpty(deviceIdent.Phonenumber))
            {
                
                try
                {
                    id1 = GetDeviceIDbyPhonenumber(deviceIdent.Phonenumber);
                }
                catch (DeviceNotFoundException)
                {
                    id1 = 0;
                };
                if (id1 != 0) return id1;
                failed = deviceIdent.Phonenumber;
            }
            string message = "No Device found matching any of the given information: '" + deviceIdent.ToString() + "'.";
            if (failed is string) throw new DeviceNotFoundException(message, (string)failed);
            else if (failed is UInt32) throw new DeviceNotFoundException(message, (UInt32)failed);
            else throw new DeviceNotFoundException(message, 0);
        }

        /// <summary>
        /// Returns a new list, so callers can add or remove devices while iterating it.
        /// </summary>
        public List<UInt32> GetAllDeviceIDs()
        {
            if (Devices != null)
            {
                return Devices.Keys.ToList();
            }
            else
            {
                return new List<UInt32>();
            }
        }

        public CommunicationDevice GetDevice(UInt32 DeviceID)
        {
            CommunicationDevice device;
            if (Devices.TryGetValue(DeviceID, out device))
            {
                return device;
            }
            else
            {
                throw new DeviceNotFoundException("No device with ID " + DeviceID.ToString() + " found.", DeviceID);
            }
        }


        /// <summary>
        /// Matching is exact string equality, so formatting differences in a number do not match.
        /// </summary>
        private uint GetDeviceIDbyPhonenumber(string phonenumber)
        {
            if (Devices == null || Devices.Count == 0) throw new DeviceNotFoundException("No device with phonenumber '" + phonenumber + "' could be found. No devices available.", phonenumber);

            // Foundmatches is a deferred query. Count, ElementAt and the foreach each run the
            // filter over Devices again.
            var Foundmatches = Devices.Where(device => device.Value.Phonenumber == phonenumber).Select(device => device.Value);
            uint result;
            int count = Foundmatches.Count();
            switch (count)
            {
                case 0:
                    throw new DeviceNotFoundException("No device with phonenumber '" + phonenumber + "' in " + Devices.Count + " devices found.", phonenumber);
                case 1:
                    result = Foundmatches.ElementAt(0).DeviceID;
                    break;
                // A phone number shared by several devices is an error rather than a first-match
                // pick. Example: devices 12 and 40 with the same number produce "DeviceIDs 12; 40;
                // ".
                default:
                    var sb = string.Empty;
                    foreach (var fm in Foundmatches)
                    {
                        sb += fm.DeviceID.ToString() + "; ";
                    }
                    throw new DeviceNotFoundException("More than one device found that matches phonenumber '" + phonenumber + "': DeviceIDs " + sb, phonenumber);
            }
            return result;
        }
        public bool ContainsDevice(UInt32 DeviceID)
        {
            return Devices.ContainsKey(DeviceID);
        }

        /// <summary>
        /// This function checks the device's properties for validity.
        /// A device needs a non-empty Label.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        protected bool CheckDeviceProperties(CommunicationDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }
            if (device.Label == null || device.Label == "")
            {
                return false;
            }
            return true;
        }

        public void AddDevice(CommunicationDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // generate a DeviceID
            var deviceID = GenerateDeviceID(device);
            device.DeviceID = deviceID;

            if (!CheckDeviceProperties(device))
            {
                throw new DeviceManagerException("Device could not be added. The property Label has to be a valid text.");
            }

            try
            {
                // The map is updated before the dictionary, so a duplicate message identifier
                // throws before Devices changes. The error message then looks up the ID of the
                // device that already owns that identifier.
                MsgIDToDeviceMap.Add(device);
            }
            catch (ArgumentException e)
            {
                throw new DeviceManagerException("The device with ID " + MsgIDToDeviceMap.GetDeviceID(device.MsgIdentifier) + " already exits.", e);
            }
            device.DeviceID = deviceID;
            Devices.Add(deviceID, device);

            // Subscribers are notified only after both the map and the dictionary hold the device.
            OnDeviceUpdated(new DeviceUpdatedEventArgs(deviceID, DeviceAction.Add, Devices[deviceID])); 
        }

        public bool RemoveDevice(UInt32 deviceID)
        {
            if (!Devices.ContainsKey(deviceID)) {
                throw new DeviceNotFoundException(String.Format("Device {0} could not be removed, because it does not exist.", deviceID), deviceID);
            }
            var dev = Devices[deviceID];

            // The device object is taken from the dictionary before removal so the map can remove
            // its identifiers and the event can carry the removed device.
            MsgIDToDeviceMap.Remove(dev);
            var result = Devices.Remove(deviceID);
            if (result)
            {
                OnDeviceUpdated(new DeviceUpdatedEventArgs(deviceID, DeviceAction.Remove, dev));
            }
            return result;
        }

        /// <summary>
        /// newDevice.DeviceID selects the target. The other properties are the changes to apply.
        /// </summary>
        public bool ModifyDevice(CommunicationDevice newDevice)
        {
            bool result = false;
            if (newDevice == null)
            {
                throw new ArgumentNullException("device");
            }
            if (!Devices.ContainsKey(newDevice.DeviceID))
            {
                throw new DeviceNotFoundException(String.Format("Device {0} could not be modified, because it does not exist.", newDevice.DeviceID), newDevice.DeviceID);
            }

            // Changes are first applied to a clone, so a user data conversion failure leaves the
            // stored device untouched. The returned flag also tells whether anything changed.
            var tmpDev = (CommunicationDevice)Devices[newDevice.DeviceID].Clone();
            try
            {
                result = tmpDev.ApplyChanges(newDevice);
            }
            catch (UserDataConversionException ex)
            {
                throw new DeviceManagerException("Conversion of user data for device ID" + newDevice.DeviceID.ToString() + " failed.", newDevice.DeviceID, ex);
            }
            // With no change, the method returns false, touches nothing and raises no event.
            if (result)
            {
                // The mapping change is tried on a cloned map before the live device is changed.
                // If that throws, neither the device nor MsgIDToDeviceMap has been modified.
                var tempManager = (MessageIdentfierMap)MsgIDToDeviceMap.Clone();
                tempManager.UpdateDeviceIDMapping(tmpDev); //Pre-evaluates whether the update can be performed without throwing an exception

                Devices[newDevice.DeviceID].ApplyChanges(newDevice);

                MsgIDToDeviceMap.UpdateDeviceIDMapping(Devices[newDevice.DeviceID]);
                MsgIDToDeviceMap.DebugPrintMapping(newDevice.DeviceID);


                OnDeviceUpdated(new DeviceUpdatedEventArgs(newDevice.DeviceID, DeviceAction.Modify, Devices[newDevice.DeviceID]));

            }
            return result;
        }

        /// <summary>
        /// Updates the device's UserData property with the currently received message.
        /// A UnifiedPositionMessage updates the device's position instead.
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="message"></param>
        public void UpdateDeviceData(uint deviceID, object message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));

            // Position messages go to the typed overload, which uses Frame.DeviceID. The deviceID
            // argument is not used for them.
            if (message is UnifiedPositionMessage)
            {
                UpdateDeviceData((UnifiedPositionMessage)message);
                return;
            }

            bool result = false;
            
            CommunicationDevice dev = GetDevice(deviceID);
            // User data is created on demand from the prototype, so devices loaded without a user
            // data entry can still take messages.
            if (dev.UserData == null)
            {
                dev.UserData = (DeviceUserData)this.userDataPrototype.Clone();
                if (dev.UserData == null)
                {
                    string info = "The Userdata of Device " + deviceID + " was null. Not updating by message " + message.ToString() + ".";
                    Trace.TraceWarning(info);
                    return;
                }
            }
            // Conversion errors are rethrown as DeviceManagerException carrying the device ID.
            // UserData may already hold the newly cloned prototype at that point.
            try
            {
                result = dev.UserData.UpdateFrom(message);
            }
            catch (NotSupportedException ex)
            {
                throw new DeviceManagerException("Conversion from DataFrame to " + dev.UserData.GetType().ToString() + " failed.", deviceID, ex);
            }
            catch (UserDataConversionException ex)
            {
                throw new DeviceManagerException("Conversion from DataFrame to " + dev.UserData.GetType().ToString() + " failed.", deviceID, ex);
            }
         
            // UpdateFrom reports whether anything changed, and only a change raises the event.
            if (result)
            {
                OnDeviceUpdated(new DeviceUpdatedEventArgs(deviceID, DeviceAction.Modify, dev));
            }


                
        }


        /// <summary>
        /// Updates the given DeviceIDs position and last communication time with the given UnifiedPositionMessage.
        /// Triggers OnDeviceUpdated if necessary.
        /// </summary>
        /// <param name="Frame"></param>
        public void UpdateDeviceData(UnifiedPositionMessage Frame)
        {
            if (Frame == null)
            {
                throw new ArgumentNullException("DataFrame");
            }
            var dev = GetDevice(Frame.DeviceID);

            // A message without a position raises no event, but it still updates LastCommunication
            // below.
            if (Frame.DevicePosition != null)
            {
                dev.DevicePosition = Frame.DevicePosition;

                // DevicePositionUpdatedEventArgs carries the position rather than the device, so
                // its ModifiedDevice is null.
                OnDeviceUpdated(new DevicePositionUpdatedEventArgs(Frame.DeviceID, Frame.DevicePosition));
            }

            dev.TechData.LastCommunication = Frame.ReceiveTime;

        }

        protected void OnDeviceUpdated(DeviceUpdatedEventArgs e)
        {
            DeviceUpdated?.Invoke(this, e);
        }


        /// <summary>
        /// Base devices load first because LoadDeviceUserData attaches data only to IDs already in
        /// Devices. The map is rebuilt last from the final dictionary, including any IDs reassigned
        /// for duplicates.
        /// </summary>
        public void LoadDevices()
        {
            LoadBaseDevices(Settings.DevicesFile);
            this.LoadDeviceUserData();

            MsgIDToDeviceMap.Rebuilt(this.Devices.Values.ToArray());
        }

        /// <summary>
        /// Base devices are saved first. If that throws, the user data save is skipped and the
        /// exception reaches the caller.
        /// </summary>
        public void SaveDevices()
        {
            SaveBaseDevices(this.Settings.DevicesFile);
            SaveDeviceUserInfo();
           
        }

        /// <summary>
        /// Hook for derived classes, which can call LoadDeviceUserDataFromXMLFile with their own
        /// user data type.
        /// </summary>
        public virtual void LoadDeviceUserData()
        {
            //base class does not have any dependent data to be loaded
        }

        /// <summary>
        /// Hook for derived classes, which can call SaveDeviceUserDataToXMLFile with their own user
        /// data type.
        /// </summary>
        public virtual void SaveDeviceUserInfo()
        {
            //base class does not have any dependent data to be saved
        }

        /// <summary>
        /// Inserts "Info" before the extension in the same directory. Example: "data/Devices.xml"
        /// becomes "data/DevicesInfo.xml", and the default "Devices.xml" becomes "DevicesInfo.xml".
        /// </summary>
        protected virtual string GetUserDataFileName(string devicesFile)
        {
            string ext = Path.GetExtension(devicesFile);
            string path = Path.GetDirectoryName(devicesFile);
            string file = Path.GetFileNameWithoutExtension(devicesFile) + "Info";
            string dataFileName = Path.Combine(path, file + ext);
            return dataFileName;
        }

        private void LoadBaseDevices(string fileName)
        {
            XmlSerializer ser = new XmlSerializer(typeof(List<CommunicationDevice>));
            List<CommunicationDevice> list;
            var msg = "Loading File: '" + fileName + "'";
            Trace.WriteLine(msg + ".");

            FileStream fileStream = null;
            try
            {
               
                try
                {
                    fileStream = new FileStream(fileName, FileMode.Open);
                    // XmlSerializer reports malformed or mismatched XML as
                    // InvalidOperationException. Other errors, such as a missing file, go to the
                    // general handler. Both are wrapped so StartModule can inspect InnerException.
                    list = (List<CommunicationDevice>)ser.Deserialize(fileStream);
                }
                catch (InvalidOperationException ex)
                {
                    string message = string.Format("XML Error while loading devices from file {0}: {1}", fileName, ex.Message);
                    throw new DeviceManagerException(message, ex);
                }
                catch (Exception ex)
                {
                    string message = string.Format("Error while loading devices from file {0}: {1}", fileName, ex.Message);
                    throw new DeviceManagerException(message, ex);
                }
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

            // Devices is replaced only after the whole file has been read, so a failed load leaves
            // the previous dictionary in place.
            this.Devices = GetDevicesListToDict(list);
        }

        protected void LoadDeviceUserDataFromXMLFile<T>(string fileName) where T : DeviceUserData
        {
            SerializableDictionary<uint, T> userDataDict;
            XmlSerializer ser = new XmlSerializer(typeof(SerializableDictionary<uint, T>));
            FileStream fileStream = null;
            var msg = "Loading File: '" + fileName + "'";
            Trace.WriteLine(msg + ".");
            try
            {
                fileStream = new FileStream(fileName, FileMode.Open);

                userDataDict = (SerializableDictionary<uint, T>)ser.Deserialize(fileStream);
            }
            catch (Exception ex)
            {
                string message = string.Format("Error while saving devices to file {0}: {1}", fileName, ex.Message);
                throw new DeviceManagerException(message, ex);
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

            // Entries whose key has no loaded device are dropped. Matching devices get the
            // deserialized object as their UserData, replacing any existing one.
            foreach (var item in userDataDict)
            {
                if (Devices.ContainsKey(item.Key))
                {
                    Devices[item.Key].UserData = item.Value;
                }
            }
        }

        private void SaveBaseDevices(string fileName)
        {
            FileStream fileStream = null;
            try
            {
                Toolbox.Files.PathNaming.CreateIfNonExisting(fileName);
                XmlSerializer ser = new XmlSerializer(typeof(List<CommunicationDevice>));
                // FileMode.Create truncates an existing file, so the file always holds exactly the
                // current Devices values.
                fileStream = new FileStream(fileName, FileMode.Create);
                

                ser.Serialize(fileStream, Devices.Values.ToList());
            }
            catch (Exception ex)
            {
                string message = string.Format("Error while saving devices to file {0}: {1}", fileName, ex.Message);
                throw new DeviceManagerException(message, ex);
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

        }

        /// <summary>
        /// Only devices whose UserData is of type T are included. Devices without user data, or
        /// with another type, are left out of the saved file.
        /// </summary>
        private SerializableDictionary<uint, T> GetDeviceUserDataDict<T>() where T:DeviceUserData
        {
            SerializableDictionary<uint, T> dataDict = new SerializableDictionary<uint, T>();
            foreach (var dev in Devices)
            {
                if(dev.Value.UserData != null && dev.Value.UserData is T)
                {
                    dataDict.Add(dev.Key, (T)dev.Value.UserData);
                }
            }
            return dataDict;
        }

        protected void SaveDeviceUserDataToXMLFile<T>(string fileName) where T: DeviceUserData
        {
            var dataToSave = GetDeviceUserDataDict<T>();
            FileStream fileStream = null;
            try
            {
                Toolbox.Files.PathNaming.CreateIfNonExisting(fileName);
                XmlSerializer ser = new XmlSerializer(typeof(SerializableDictionary<uint, T>));
                fileStream = new FileStream(fileName, FileMode.Create);
                ser.Serialize(fileStream, dataToSave);
            }
            catch (Exception ex)
            {
                string message = string.Format("Error while saving devices to file {0}: {1}", fileName, ex.Message);
                throw new DeviceManagerException(message, ex);
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// Turns the loaded list into the dictionary. A device whose ID is already taken by an
        /// earlier entry gets a new ID, generated against the entries added so far, and its
        /// DeviceID is changed on the object. Example: two entries with ID 5 keep the first at 5,
        /// and the second moves to an ID from its identifiers or the counter.
        /// </summary>
        private Dictionary<UInt32, CommunicationDevice> GetDevicesListToDict(List<CommunicationDevice> devicelist)
        {
            Dictionary<UInt32, CommunicationDevice> result = new Dictionary<uint, CommunicationDevice>();
            if (devicelist == null) return result;

            foreach (CommunicationDevice dev in devicelist)
            {
                if (result.ContainsKey(dev.DeviceID)) 
                {
                    try
                    {
                        dev.DeviceID = GenerateDeviceID(dev, result);
                    }
                    catch (DeviceManagerException)
                    {
                        //Can't generate new device id because all IDs up to uint.MaxValue are in use
                        continue;
                    }
                }
                result.Add(dev.DeviceID, dev);
            }
            return result;
        }
    }

    /// <summary>
    /// Settings read by DeviceManager: the base device file path and the periodic save interval.
    /// </summary>
    public abstract class DeviceManagerSettingsBase : SettingsBase
    {
        public string DevicesFile
        {
            get;
            set;
        }

        /// <summary>
        /// Save interval in minutes of scheduler ticks. 0 disables periodic saving, leaving only
        /// the save on stop.
        /// </summary>
        public uint DeviceFileSaveIntervalMin
        {
            get;
            set;
        }

        public override void ResetSettings()
        {
            DevicesFile = "Devices.xml";
            DeviceFileSaveIntervalMin = 10;
        }

    }

    /// <summary>
    /// Payload of DeviceUpdated: the device ID, the kind of change, and the device object after the
    /// change, or the removed device for Remove.
    /// </summary>
    public class DeviceUpdatedEventArgs : EventArgs
    {
        public CommunicationDevice ModifiedDevice
        {
            get;
            set; }
        public DeviceAction OccuredAction
        {
            get;
            set; }

        public uint DeviceID { get; set; }

        public DeviceUpdatedEventArgs(uint deviceID, DeviceAction action, CommunicationDevice modifiedDev)
        {
            DeviceID = deviceID;
            OccuredAction = action;
            ModifiedDevice = modifiedDev;
        }
    }

    /// <summary>
    /// Raised for position updates and always reports Modify. ModifiedDevice is null, so
    /// subscribers read DevicePosition instead.
    /// </summary>
    public class DevicePositionUpdatedEventArgs:DeviceUpdatedEventArgs
    {
        public PositionBase DevicePosition
        {
            get;
            set;
        }

        public DevicePositionUpdatedEventArgs(uint deviceID, PositionBase updatedPos) : base(deviceID, DeviceAction.Modify, null)
        {
            OccuredAction = DeviceAction.Modify;
            DevicePosition = updatedPos;
            DeviceID = deviceID;
        }
    }
}
