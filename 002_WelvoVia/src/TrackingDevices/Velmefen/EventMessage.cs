using System;
using System.ComponentModel;
using TrackingDevices.Positioning;
using TrackingDevices.Velmefen.Messaging;
namespace TrackingDevices.Velmefen
{
  /// <summary>
  /// A single event, as encapsuled in an EventMessage, and sent by the device.
  /// <remarks>
  /// This class is created and destroyed in very quick succession.
  /// </remarks>
  /// </summary>
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class EventMessage : MessagePayload
  {
    
    /// <summary>
    /// ctor
    /// </summary>
    public EventMessage()
    {
      // GPSData is never null on a new event, so parsers can fill in its fields directly.
      GPSData = new GPSPositionExt();
      // Four digits is the default precision until a parser sets another value.
      LatLongPrecision = FloatPrecision.FourDigits;
    }

    /// <summary>
    /// Indicates whether this is an extended event
    /// </summary>
    public bool IsExtended { get; set; }

    /// <summary>
    /// The precision of the latitude and longitude that is sent with this event
    /// </summary>
    public FloatPrecision LatLongPrecision { get; set; }

    /// <summary>
    /// The eventcode, which indicates the type of the event
    /// </summary>
    public byte EventCode
    {
      get; 
      set;
    }

    /// <summary>
    /// The timestamp of this event (UTC time)
    /// </summary>
    public DateTime EventTimestamp
    {
      get; set;
    }

    /// <summary>
    /// Always set to 0xFFFF for picotrack.
    /// </summary>
    public UInt32 EventInfo
    {
      get; set;
    }

    /// <summary>
    /// The GPS position, including of a variety of more detailed information, like DOP, etc.
    /// Variables in this position can be set to '-1' to indicate they have not been set.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public GPSPositionExt GPSData
    {
      get; set;
    }

    /// <summary>
    /// The mileage that is attached to this event
    /// </summary>
    public UInt32 Mileage
    {
      get; set;
    }

    /// <summary>
    /// MobileCountryCode and MobileNetworkCode
    /// </summary>
    public UInt32 MCCMNC
    {
      get; set;
    }

    /// <summary>
    /// The digital input signals
    /// DIN1-3 are picotrack internal inputs. DIN4-10 are external
    /// DIN1-7: Has no single bit-field designation, so code may vary.
    /// </summary>
    public bool[] DigitalInputStatus
    {
      // The array is null until a parser assigns it; callers must check before indexing.
      get; set;
    }

    /// <summary>
    /// The digital output signals (for picotrack, only one is available)
    /// </summary>
    public bool[] DigitalOutputStatus
    {
      get; set;
    }

    /// <summary>
    /// Analog/Virtual Inputs
    /// The most important one here is the battery voltage
    /// </summary>
    public UInt16[] AnalogInputs
    {
      get; set;
    }

    /// <summary>
    /// Analog output / sensor
    /// </summary>
    public UInt16 AnalogOutput
    {
      get; set;
    }

    /// <summary>
    /// The stationary time of the event.
    /// <remarks>
    /// Unit is SECONDS
    /// </remarks>
    /// </summary>
    public UInt32 MotionStaticTime
    {
      get; set;
    }

    /// <summary>
    /// ToString, overriden
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      // Only the event code is shown, so two events with the same code print the same text.
      return string.Format("Event {0}", this.EventCode);
    }
  }
}
