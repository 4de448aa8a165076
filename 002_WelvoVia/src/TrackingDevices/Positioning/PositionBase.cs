namespace TrackingDevices.Positioning
{
    /// <summary>
    /// A device position in decimal degrees.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class PositionBase
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
