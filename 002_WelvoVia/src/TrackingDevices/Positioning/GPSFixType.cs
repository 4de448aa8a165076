namespace TrackingDevices.Positioning
{
    /// <summary>
    /// GPS fix type
    /// </summary>
    public enum GPSFixType
    {
        /// <summary>
        /// No fix.
        /// </summary>
        NoFix = 0,  // GPS FixType 0 =No FIX ; 1 = 2D No Error US ; 101 = 2D SA Error; 2 = 3D No Error US; 102 3D SA Error 2D Solution ; Valid SA Bit 1 3D Solution; Valid SA Bit 1 4D Solution; Reliable SA Bit 0 4D Solution;
        /// <summary>
        /// 2D Fix.
        /// </summary>
        Fix2D = 2,
        /// <summary>
        /// 3D Fix.
        /// </summary>
        Fix3D = 3
    }
} 
