/*
 * Data holder for a device status report: software and modem versions, identity, GPS fix, mileage,
 * network code, digital and analog I/O, and motion time. StatusPayload is an empty abstract base
 * with no members.
 */
using WelvoVia.Centaur.Common;

namespace TrackingDevices.Velmefen
{
  [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
  public class StatusMessage : MessagePayload
  {

    #region Properties

    public bool IsExtended { get; set; }

    public FloatPrecision LatLongPrecision { get; set; }

    public string SWVersion { get; set; }

    public string GSMFirmware { get; set; }

    public string IMEI { get; set; }

    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public TrackingDevices.Positioning.GPSPositionExt GPSData { get; set; }

    public uint Mileage { get; set; }

    public uint MCCMNC { get; set; }

    public bool[] DigitalInputStatus { get; set; }

    public bool[] DigitalOutputStatus { get; set; }

    public ushort[] AnalogInputs { get; set; }

    public ushort AnalogOutput { get; set; }

    public uint MotionStaticTime { get; set; }

    #endregion

    #region Methods

    #region Constructors
    /// <summary>
    /// Only GPSData and LatLongPrecision get values here. The string and array properties start as
    /// null and the numbers as zero, so readers must handle unset fields.
    /// </summary>
    public StatusMessage()
      : base()
    {
      GPSData = new TrackingDevices.Positioning.GPSPositionExt();
      LatLongPrecision = FloatPrecision.FourDigits;
    }
    #endregion

    #endregion

  }



  public abstract class StatusPayload
  {
    protected StatusPayload()
    {
    }


  }
}
