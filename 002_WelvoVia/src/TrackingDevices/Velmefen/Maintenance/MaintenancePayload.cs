using System.Collections.Generic;
using System.Linq;
using TrackingDevices.Velmefen.Messaging;
using System.ComponentModel;

namespace TrackingDevices.Velmefen.Maintenance
{
  /// <summary>
  /// The payload that is attached to maintenance messages
  /// </summary>
  
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class MaintenancePayload : MessagePayload
  {
    /// <summary>
    /// A collection of block payloads extracted from the message object
    /// </summary>
    public List<BlockPayload> Blocks
    {
      get; set;
    }

    /// <summary>
    /// ctor
    /// </summary>
    public MaintenancePayload()
    {
      // Blocks starts empty, so a payload with no parsed blocks still yields an empty list rather
      // than null.
      this.Blocks = new List<BlockPayload>();
    }
  }
}
