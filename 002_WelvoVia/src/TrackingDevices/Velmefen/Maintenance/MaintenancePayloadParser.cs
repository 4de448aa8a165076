using System;
using System.Collections.Generic;
using System.Linq;
using TrackingDevices.Velmefen.Messaging;
using WelvoVia.Centaur.Common;
using System.Diagnostics;

namespace TrackingDevices.Velmefen.Maintenance
{
  /// <summary>
  /// Parses a maintenance message payload, splitting the payload into multiple 64 byte blocks and storing those blocks
  /// to a payload object that can be stored by the device and is automatically encapsuled by the message object
  /// <remarks>
  /// Maintenance messages are special in that they each contain multiple blocks, with each block half-way independent of
  /// the other blocks, but all containing different related information about the device.
  /// </remarks>
  /// </summary>
  public class MaintenancePayloadParser : PayloadParser
  {
    /// <summary>
    /// Parses the passed message (which is expected to be a maintenance message)
    /// </summary>
    /// <param name="msg">the received message</param>
    /// <param name="startIndex">the current start index for reading the received messages array structure</param>
    /// <exception cref="System.ArgumentNullException">Thrown when an argument is null</exception>
    /// <exception cref="System.ArgumentException">Thrown when an argument is invalid</exception>
    public override MessagePayload Parse(DeviceMessage msg, ref int startIndex)
    {
      if (msg == null)
      {
        throw new ArgumentNullException("msg");
      }
      if (msg.MessageBytes == null)
      {
        throw new ArgumentException("msg.MessageBytes");
      }
      // A negative startIndex is not rejected here and fails later when the block ID byte is read.
      if (startIndex >= msg.MessageBytes.Length)
      {
        throw new ArgumentException("startIndex does not define a valid Index in DeviceMessage.MessageBytes");
      }

      // startIndex is written back only after the loop, so an exception thrown before then leaves
      // the caller's index unchanged.
      int index = startIndex; // using a copy so we can alter this without altering the startIndex during processing
      List<BlockPayload> blocks = new List<BlockPayload>();
      int remaining = GetRemainingBytes(msg, index);

      // Trailing bytes shorter than one block, for example 40 left after two full blocks, are
      // never parsed and are left behind the returned index.
      while (remaining >= BlockPayload.SpecifiedBlockLength)
      {
        // get the type of message block we have coming up
        MaintenanceBlockID id = GetBlockID(msg, index);

        // Pass control to the appropriate sub parser for the given block
        BlockParser parser;
        // The parser table starts empty; until it is filled every block takes the unsupported path
        // below.
        if (this.MaintenanceBlockParsers.TryGetValue(id, out parser))
        {
          // Only DeviceProtocolException is caught; any other exception from a block parser ends
          // parsing of the whole message.
          int blockStart = index;
          try
          {
            // Parse the block at hand
            BlockPayload payload = parser.Parse(msg, ref index);
            blocks.Add(payload);
          }
          catch (WelvoVia.Centaur.DeviceProtocols.DeviceProtocolException e)
          {
            // Something happened while processing this block, we skip the block
            string err = string.Format("Error during processing MaintenanceBlock {0}, try skipping block:\n{1}",
              id.ToString(), e.ToString());
            // After a failure the index moves 64 bytes on from the start of the failed block,
            // regardless of where the parser left it.
            Trace.TraceWarning(err);

            /* Set the position to the next block to be parsed
             * as parser implementations might not set the index
             * for later use by this code. */
            index = blockStart + BlockPayload.SpecifiedBlockLength;
          }

        }
        else
        {
          // The blockID is not supported by this library.
          string err = string.Format("Received MaintenanceBlockID {0}, but this ID is not supported. Discarding this block.", id.ToString());
          // Unknown block types are skipped whole, so one unsupported block does not stop the
          // blocks after it from being parsed.
          Trace.TraceWarning(err);
          // Discard the current block by incrementing the startIndex with one block
          index = index + BlockPayload.SpecifiedBlockLength;
        }
        // calculate how many bytes left in this message
        remaining = GetRemainingBytes(msg, index);
      } // end while

      MaintenancePayload payloadObj = new MaintenancePayload();
      payloadObj.Blocks = blocks;
      // startIndex now points after the last whole block; the leftover partial block stays unread.
      startIndex = index;
      return payloadObj;
    }

    /// <summary>
    /// Calculates the remaining bytes after the startIndex
    /// </summary>
    /// <param name="msg"></param>
    /// <param name="sIndex"></param>
    /// <returns>remaining bytes</returns>
    private int GetRemainingBytes(DeviceMessage msg, int sIndex)
    {
      int retVal = msg.MessageBytes.Length - sIndex;
      return retVal;
    }

    /// <summary>
    /// Gets the messageblock id
    /// </summary>
    /// <param name="msg">The message</param>
    /// <param name="startIndex">the point in the message CURRENTLY being read</param>
    /// <returns></returns>
    private MaintenanceBlockID GetBlockID(DeviceMessage msg, int startIndex)
    {
      if (msg == null)
      {
        throw new ArgumentNullException("msg");
      }
      if (msg.MessageBytes == null)
      {
        throw new ArgumentException("msg.Messagebytes is null");
      }
      // An index equal to the length passes this check, but the byte read after it would then be
      // out of range.
      if (msg.MessageBytes.Length < startIndex)
      {
        string err = string.Format("Payload of Maintenanceblock is too short to read the BlockID. Tried to read it from index {0}, but length of message is only {1}.", startIndex, msg.MessageBytes.Length);
        throw new ArgumentException(err);
      }
      MaintenanceBlockID retVal = (MaintenanceBlockID)msg.MessageBytes[startIndex];
      return retVal;
    }


    /// <summary>
    /// Collection of the block parsers available
    /// </summary>
    public Dictionary<MaintenanceBlockID, BlockParser> MaintenanceBlockParsers = new Dictionary<MaintenanceBlockID, BlockParser>();
  }
}
