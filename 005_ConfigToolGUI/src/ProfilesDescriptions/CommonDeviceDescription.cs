namespace ConfigToolGUI.ProfilesDescriptions
{
    /// <summary>
    /// Device profile: reporting intervals, operating and power mode, event mask, daily messages
    /// (minutes after midnight), motion and direction settings and the extended data logging
    /// settings.
    /// </summary>
    public class CommonDeviceDescription : TemplateProfileDescription
    {
        public CommonDeviceDescription()
        {
            DataLogingConfig6 = "0";
        }

        public int Interval { get; set; }
        public int Distance { get; set; }
        public string OperatingMode { get; set; }
        public string EventMask { get; set; }

        /// <summary>
        /// The power mode is the first hex digit of the operating mode, which is what the device
        /// is sent and reports.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int powerMode
        {
            get { return string.IsNullOrEmpty(OperatingMode) ? 0 : int.Parse(OperatingMode.Substring(0, 1), System.Globalization.NumberStyles.HexNumber); }
            set
            {
                OperatingMode = value.ToString("X") + (string.IsNullOrEmpty(OperatingMode) ? string.Empty : OperatingMode.Substring(1));
                OnPropertyChanged("OperatingMode");
            }
        }

        public bool EnableAcknowlage { get; set; }
        public int DailyMessageTime1 { get; set; }
        public int DailyMessageTime2 { get; set; }
        public int DailyMessageTime3 { get; set; }
        public int routineMessageHoursInterval { get; set; }
        public int MessageBundleSize { get; set; }
        public int MotionSensitivity { get; set; }
        public int StationaryDetectionTime { get; set; }
        public int Direction { get; set; }
        public int MinimumSpeed { get; set; }
        public int TCPConnectionTimeout { get; set; }
        public bool UseExtendedConfig { get; set; }
        public int DataLogingControlInterval { get; set; }
        public int DataLogingControlDistance { get; set; }
        public string DataLogingConfig6 { get; set; }
        public bool IsSMSAsFallbackDistAndInt { get; set; }
        public bool IsSMSAsFallbackEvnts { get; set; }
        public bool OverWriteMileage { get; set; }
        public int Mileage { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// FileName and profileName are not carried into the copy.
        /// </summary>
        public CommonDeviceDescription GetCopy()
        {
            var copy = (CommonDeviceDescription)MemberwiseClone();
            copy.ClearPropertyChangedHandlers();
            copy.profileName = null;
            copy.FileName = null;
            copy.isPredefined = false;
            return copy;
        }

        /// <summary>
        /// Compares the settings read back from a device: the device does not report mileage,
        /// the extended flags or the TCP timeout index, so those are left out.
        /// </summary>
        public bool IsEqualWithDevicesProfile(CommonDeviceDescription device)
        {
            return device != null &&
                   Interval == device.Interval &&
                   Distance == device.Distance &&
                   OperatingMode == device.OperatingMode &&
                   EventMask == device.EventMask &&
                   DailyMessageTime1 == device.DailyMessageTime1 &&
                   DailyMessageTime2 == device.DailyMessageTime2 &&
                   DailyMessageTime3 == device.DailyMessageTime3 &&
                   routineMessageHoursInterval == device.routineMessageHoursInterval &&
                   MotionSensitivity == device.MotionSensitivity &&
                   StationaryDetectionTime == device.StationaryDetectionTime &&
                   Direction == device.Direction &&
                   MinimumSpeed == device.MinimumSpeed;
        }
    }
}
