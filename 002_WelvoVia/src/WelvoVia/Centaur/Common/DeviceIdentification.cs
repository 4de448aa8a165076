/*
 * Bundles the ways a device can be identified (numeric ID, phone number, an ID string taken from a
 * message, name and IMEI) and renders them as one readable label. Only the parameterless
 * constructor sets the strings to empty; the other two leave them null, which ToString tolerates
 * by testing with IsNullOrEmpty.
 */
namespace WelvoVia.Centaur.Common
{
    public class DeviceIdentification
    {
        #region ctor
        public DeviceIdentification()
        {
            DeviceID = 0;
            Phonenumber = "";
            MessageDeviceIDStr = "";
            IMEI = "";
            Name = "";
        }
        public DeviceIdentification(uint deviceID)
        {
            this.DeviceID = deviceID;
        }
        public DeviceIdentification(string deviceIdentifierFromMessage)
        {
            this.MessageDeviceIDStr = deviceIdentifierFromMessage;
        }
        #endregion ctor
        #region properties
        public uint DeviceID { get; set; }
        public string Phonenumber { get; set; }
        public string MessageDeviceIDStr { get; set; }
        public string Name { get; set; }
        public string IMEI { get; set; }
        #endregion properties
        #region methods
        /// <summary>
        /// A nonzero DeviceID wins and is appended to any name, e.g. Name "Pump" with ID 7 gives
        /// "Device Pump (7)"; with ID 0, the phone number, then the message ID string replace any
        /// name text.
        /// </summary>
        public override string ToString()
        {
            string s = "";
            if (!string.IsNullOrEmpty(Name)) s = "Device " + Name;
            if (DeviceID != 0)
            {
                if (s == "") s = "Device ID " + DeviceID.ToString();
                else s = s + " (" + DeviceID.ToString() + ")";
            }
            else if (!string.IsNullOrEmpty(Phonenumber))
            {
                s = "Device with phonenumber " + Phonenumber.ToString();
            }
            else if (!string.IsNullOrEmpty(MessageDeviceIDStr))
            {
                s = "Device '" + MessageDeviceIDStr + "'";
            }
            else
            {
                s = "Unknown Device";
            }
            return s;
        }
        #endregion methods
    }
}
