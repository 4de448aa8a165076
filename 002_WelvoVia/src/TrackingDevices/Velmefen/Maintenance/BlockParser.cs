using System;
using WelvoVia.Centaur.Common;

namespace TrackingDevices.Velmefen.Maintenance
{
  /// <summary>
  /// Abstract base class for message parsing.
  /// <remarks>
  /// Used by the MaintenanceMessageParser to parse one block at a time
  /// </remarks>
  /// </summary>
  public abstract class BlockParser
  {
    /// <summary>
    /// Id that is always at index 0 in the block, and which indicated the type of block
    /// </summary>
    public abstract MaintenanceBlockID BlockID
    {
      get;
    }

    /// <summary>
    /// Parse the payload of one block, i.e. 64 bytes.
    /// startIndex is increased accordingly.
    /// </summary>
    /// <param name="msg"></param>
    /// <param name="startIndex">Index to start at in the msg.MessageBytes array. startIndex is set up to point to the next element after the block that was processed.</param>
    /// <exception cref="ArgumentNullException">Thrown when an argument is null</exception>
    /// <exception cref="ArgumentException">Thrown when an argument is invalid</exception>
    /// <returns></returns>
    public abstract BlockPayload Parse(DeviceMessage msg, ref int startIndex);


    /// <summary>
    /// Parses a voltage given in millivolts. This are two bytes.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="index"></param>
    protected float ParseVoltage(byte[] message, ref int index)
    {
      // Example: the bytes 0xAC 0x0D give 3500 mV, returned as 3.5 V.
      ushort millivolts = ParseUInt16(message, ref index);
      double vals = (double)millivolts / 1000;
      float retVal = (float)vals;
      return retVal;
    }

    /// <summary>
    /// Parses UInt16
    /// </summary>
    /// <param name="message"></param>
    /// <param name="index"></param>
    /// <returns></returns>
    protected UInt16 ParseUInt16(Byte[] message, ref int index)
    {
      // BitConverter uses the host byte order, so this reads little-endian only on little-endian
      // hosts; it throws if fewer than two bytes remain after index.
      UInt16 retVal = BitConverter.ToUInt16(message, index);
      index += 2;
      return retVal;
    }

    /// <summary>
    /// Out of four bytes generates a version, the last byte being the major version
    /// </summary>
    /// <param name="message"></param>
    /// <param name="index"></param>
    /// <returns></returns>
    protected Version ParseVersion(Byte[] message, ref int index)
    {
      // The byte order is revision, build, minor, major; for example 01 02 03 04 gives version
      // 4.3.2.1.
      int revision = ParseByte(message, ref index);
      int build = ParseByte(message, ref index);
      int minor = ParseByte(message, ref index);
      int major = ParseByte(message, ref index);
      Version retVal = new Version(major, minor, build, revision);
      return retVal;
    }

    /// <summary>
    /// Parses an UInt32
    /// </summary>
    /// <param name="msg"></param>
    /// <param name="startIndex"></param>
    /// <returns></returns>
    protected UInt32 ParseUInt32(Byte[] msg, ref int startIndex)
    {
      // Same host byte order rule as ParseUInt16; four bytes must remain after startIndex.
      UInt32 retVal = BitConverter.ToUInt32(msg, startIndex);
      startIndex += 4;
      return retVal;
    }

    /// <summary>
    /// Parses one byte of the given message.
    /// </summary>
    /// <param name="msg">message to parse</param>
    /// <param name="startIndex">the current start index, startIndex is increased by one</param>
    /// <returns>the byte at the former start index</returns>
    protected byte ParseByte(Byte[] msg, ref int startIndex)
    {
      // Throws IndexOutOfRangeException when startIndex is at or past the end of the array;
      // startIndex is then left unchanged.
      byte retVal = msg[startIndex];
      startIndex++;
      return retVal;
    }
  }
}
