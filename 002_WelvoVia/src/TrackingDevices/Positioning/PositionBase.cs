namespace TrackingDevices.Positioning
{
    /// <summary>
    /// A device position in decimal degrees. As JSON, a GPSPositionExt keeps all its fields.
    /// </summary>
    [System.Text.Json.Serialization.JsonDerivedType(typeof(GPSPositionExt))]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class PositionBase
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
