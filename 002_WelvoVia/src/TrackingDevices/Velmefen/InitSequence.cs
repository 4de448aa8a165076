using System;
using System.ComponentModel;
using System.Linq;

namespace TrackingDevices.Velmefen
{
  /// <summary>
  /// Contains the initialisation sequence that is send from the device to the server
  /// </summary>
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class InitSequence
  {
    /// <summary>
    /// Device PRODUCTID
    /// </summary>
    public string ProductID { get; set; }

    /// <summary>
    /// Device DeviceIdentifier aka. IMEI 
    /// </summary>
    public string DeviceIdentifier { get; set; }

    /// <summary>
    /// MCC-code
    /// </summary>
    public UInt32 MCC { get; set; }

    /// <summary>
    /// MNC
    /// </summary>
    public UInt32 MNC { get; set; }

    /// <summary>
    /// Filled from the device's initialisation sequence; may be null if the sequence carried none.
    /// </summary>
    public string SWVersion { get; set; }

    /// <summary>
    /// String representation
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      // Returns a fixed text, so two init sequences cannot be told apart by their string form.
      return "InitSequence";
    }
  }
}
