using System;

namespace TrackingDevices.Positioning
{
    /// <summary>
    /// A GPS position with the fix data the trackers send (time in UTC, speed, course, DOPs,
    /// altitude in metres, accuracy in metres).
    /// </summary>
    public class GPSPositionExt : PositionBase
    {
        public DateTime GPSTime { get; set; }

        public GPSFixType FixType { get; set; }

        public float Speed { get; set; }

        public float Course { get; set; }

        public byte SatsInView { get; set; }

        public byte HDOP { get; set; }

        public byte VDOP { get; set; }

        public float Altitude { get; set; }

        public float Accuracy { get; set; }
    }
}
