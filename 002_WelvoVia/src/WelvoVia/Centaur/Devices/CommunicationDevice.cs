using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using System.ComponentModel;
using System.Xml.Schema;
using TrackingDevices.Positioning;


namespace WelvoVia.Centaur.Devices
{
    #region DEVICE_MANAGER
    /// <summary>
    /// A communication device.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class CommunicationDevice : ICloneable
    {
        #region PROPERTIES DATABASE
        /// <summary>
        /// Database id used for identification
        /// </summary>
        public UInt32 DeviceID
        {
            get;
            set;
        }

        /// <summary>
        /// represents a group or category of the deives
        /// </summary>
        public DeviceType Type
        {
            get;
            set;
        }

        /// <summary>
        /// display label in GUI
        /// </summary>
        public string Label
        {
            get;
            set;
        }

        public string GroupID
        {
            get;
            set;
        }

        /// <summary>
        /// IMEI identifier used with device identification
        /// </summary>
        public string IMEI
        {
            get;
            set;
        }

        /// <summary>
        /// only used for positioning devices tagging messages with a serial number
        /// </summary>
        public string MsgIdentifier
        {
            get;
            set;
        }

        /// <summary>
        /// telephone number
        /// </summary>
        public string Phonenumber
        {
            get;
            set;
        }
        #endregion // PROPERTIES DATABASE

        #region PROPERTIES SERIALIZATION
        /// <summary>
        /// additional user settings object
        /// note: deserialization of this object not supported by XMLSerializer because, 
        /// so this is always null when read from configs
        /// </summary>
        [XmlIgnore]
        public DeviceUserData UserData
        {
            get;
            set;
        }

        [XmlIgnore]
        public PositionBase DevicePosition
        {
            get;
            set;
        }

        public TechnicalDeviceInfo TechData
        {
            get;
            set;
        }
        #endregion // PROPERTIES SERIALIZED

        #region STATIC
        public static object ModifyProperty(object olddata, object newdata, ref bool modified)
        {
            // A null new value never clears a property; it keeps the old value.
            if (newdata == null) return olddata;
            // modified is only set to true, never back to false, so one flag can gather changes
            // across several calls.
            if (olddata == null || !olddata.Equals(newdata))
            {
                modified = true;
                return newdata;
            }
            else return olddata;
        }

        public static decimal ModifyProperty(decimal olddata, decimal newdata, decimal unmodifiedValue, ref bool modified)
        {
            // newdata equal to unmodifiedValue means "no change requested" and keeps the old
            // value.
            if (newdata.Equals(unmodifiedValue))
            {
                return olddata;
            }
            if (!olddata.Equals(newdata))
            {
                modified = true;
                return newdata;
            }
            else return olddata;
        }
        #endregion // STATIC

        #region METHODS

        public CommunicationDevice()
        {
            TechData = new TechnicalDeviceInfo();
        }

        /// <summary>
        /// Updates any properties of CommunicationDevice with given value and sets the "modified" parameter
        /// to (true) value if the device was modified.
        /// </summary>
        /// <param name="newDevice">the device to which this device should </param>
        /// <returns></returns>
        public bool ApplyChanges(CommunicationDevice newDevice)
        {
            bool modified = false;

            // Changes may only be applied from a device with the same ID.
            if (this.DeviceID != newDevice.DeviceID)
                throw new ArgumentException("Device cannot be modified. ID of new device (" + newDevice.DeviceID + ") does not match this device ID " + this.DeviceID + ".");

            if (this.Type != newDevice.Type)
            {
                this.Type = newDevice.Type;
                modified = true;
            }

            // set properties not returned by parsing the device response
            this.Type = (DeviceType)ModifyProperty(this.Type, newDevice.Type, ref modified);
            this.Label = (string)ModifyProperty(this.Label, newDevice.Label, ref modified);
            this.IMEI = (string)ModifyProperty(this.IMEI, newDevice.IMEI, ref modified);
            this.MsgIdentifier = (string)ModifyProperty(this.MsgIdentifier, newDevice.MsgIdentifier, ref modified);
            this.Phonenumber = (string)ModifyProperty(this.Phonenumber, newDevice.Phonenumber, ref modified);
            this.GroupID = (string)ModifyProperty(this.GroupID, newDevice.GroupID, ref modified);

            // With existing user data the update is delegated to UpdateFrom; the base class
            // version throws NotSupportedException.
            if (this.UserData != null)
                modified |= this.UserData.UpdateFrom(newDevice.UserData);
            else if (newDevice.UserData != null)
            {
                // New user data is cloned, so the two devices do not share it.
                this.UserData = (DeviceUserData)newDevice.UserData.Clone();
                modified = true;
            }
            return modified;
        }

        /// <summary>
        /// Get all device identifiers that have been set. IMEI identifier, MsgTag, serial number, and so on.
        /// Used to register a device and its identifiers in management lists to find devices from incoming messages.
        /// </summary>
        /// <returns></returns>
        public string[] GetDeviceIdentifiers()
        {
            List<string> deviceIdentifiers = new List<string>();

            // MsgIdentifier and IMEI are returned; the user data's identifiers are added by the map.
            if (MsgIdentifier != null && MsgIdentifier != String.Empty && !deviceIdentifiers.Contains(MsgIdentifier))
                deviceIdentifiers.Add(MsgIdentifier);
            if (!String.IsNullOrEmpty(IMEI) && !deviceIdentifiers.Contains(IMEI))
                deviceIdentifiers.Add(IMEI);
            
            return deviceIdentifiers.ToArray();
        }

        public override string ToString()
        {
            string output;

            string identifier = "";
            // Shown identifier preference: IMEI, then MsgIdentifier, then Phonenumber.
            if (!String.IsNullOrEmpty(IMEI))
                identifier = IMEI;
            else if (!String.IsNullOrEmpty(MsgIdentifier))
                identifier = MsgIdentifier;
            else if (!String.IsNullOrEmpty(Phonenumber))
                identifier = Phonenumber;
            else identifier = string.Empty;

            output = string.Format("{0} ({1}, ID={2})", this.Label, identifier, this.DeviceID.ToString());

            return output;
        }

        #endregion

        #region ICloneable Member

        public object Clone()
        {
            // MemberwiseClone shares TechData and DevicePosition with the original; only UserData
            // is cloned.
            CommunicationDevice newDevice = (CommunicationDevice)this.MemberwiseClone();

            if (this.UserData != null)
            {
                newDevice.UserData = (DeviceUserData)this.UserData.Clone();
            }
            return newDevice;
        }

        #endregion

    }


    /// <summary>
    /// Base class for additional device properties, e. g. serial number.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public abstract class DeviceUserData : ICloneable
    {
        public DeviceUserData() { }

        public DeviceUserData(DeviceUserData data)
        {
            UpdateFrom(data);
        }

        /// <summary>
        /// Updates this DeviceUserData with given content by copying all determined values from the given data.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>true if device data was updated</returns>
        public virtual bool UpdateFrom(DeviceUserData data)
        {
            // The base class supports no update and throws, so subclasses must override it to be
            // used by ApplyChanges.
            throw new NotSupportedException("The conversion from type " + data.GetType().ToString() + " is not implemented.");            
        }

        public virtual bool UpdateFrom(object frame)
        {
            throw new NotSupportedException("The conversion from type " + frame.GetType().ToString() + " is not implemented.");           
        }

        public virtual String[] GetDeviceIdentifiers(CommunicationDevice comdev)
        {
            // Adds no extra identifiers by default.
            return new String[0];
        }

        #region ICloneable Member

        public abstract object Clone();

        #endregion
    } // class


    /// <summary>
    /// Contains further information but is not relevant to configuration and 
    /// therefore not saved to the database, e. g. serialized.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class TechnicalDeviceInfo
    {

        public DateTime LastCommunication
        {
            get;
            set;
        }

        public DateTime LastConnect
        {
            get;
            set;
        }

        public bool IsConnected
        {
            get;
            set;
        }

        [XmlIgnore]
        public object CommunicationStates
        {
            get;
            set;
        }
    }
    #endregion // DEVICE MANAGER

    #region DEVILCE DATA

    /// <summary>
    /// DeviceUserData to add any device specific information as plain string key/value pairs. 
    /// Used to support unknown device types for end users to register an generic device.
    /// </summary>
    public class UnifiedDeviceUserData : DeviceUserData
    {
        /// <summary>
        /// dictionary containing any plaint text key-value user setting pairs, 
        /// may contain elements unknown to server application (server ignores those entries).
        /// clear text representation assumption of properties
        /// </summary>
        public Dictionary<string, string> UserProperties
        {
            get;
            set;
        }

        #region ICloneable Member

        public override object Clone()
        {
            UnifiedDeviceUserData newData = new UnifiedDeviceUserData();
            // The dictionary is copied but not its strings; a null dictionary stays null.
            newData.UserProperties = (this.UserProperties != null) ? new Dictionary<string, string>(this.UserProperties) : null;
            return newData;
        }

        #endregion
    }
    #endregion // DEVICE DATA
}
