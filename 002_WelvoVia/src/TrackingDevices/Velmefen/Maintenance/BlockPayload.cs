using System;
using System.Collections.Generic;
using System.Linq;
using TrackingDevices.Velmefen.Messaging;
namespace TrackingDevices.Velmefen.Maintenance
{
  /// <summary>
  /// Contains a payload extracted from a maintenance message block
  /// <remarks>
  /// To be used in a list of BlockPayloads that are contained in another message payload
  /// </remarks>
  /// </summary>
  public class BlockPayload 
  {
    /// <summary>
    /// The default length of a packet block
    /// </summary>
    public const byte SpecifiedBlockLength = 64;


    /// <summary>ctor</summary>
    /// <param name="id">The id of the parsed message block</param>
    public BlockPayload(MaintenanceBlockID id)
    {
      // The block ID is set once here; it has no public setter.
      this.blockID = id;
      // Status starts empty, never null, so parsers can add entries without creating the
      // dictionary.
      this.Status = new Dictionary<StatusID, object>();
    }

    /// <summary>
    /// the MaintenanceblockID
    /// </summary>
    public MaintenanceBlockID BlockID
    {
      get
      {
        return this.blockID;
      }
    }

    /// <summary>
    /// The timestamp of when the block was created
    /// </summary>
    public DateTime TimeStamp { get; set; }
    
    /// <summary>
    /// The received length of this block
    /// </summary>
    public byte PayloadLength { get; set; }

    /// <summary>
    /// Available status fields inside the block
    /// </summary>
    /// <example>
    /// StatusID.STATUS_BATTERY_VOLTAGE -> 3.5 (a float)
    /// StatusID.TIMESTAMP_OPERATIONAL -> a DateTime struct
    /// </example>
    public Dictionary<StatusID, object> Status
    {
      get;
      set;
    }

    /// <summary>
    /// The constant raw blockID that defines the type of block.
    /// </summary>
    protected MaintenanceBlockID blockID
    {
      get;
      set;
    }
  }

  
}
