/*
 * Decodes the minimum maintenance data block into a BlockPayload whose Status dictionary holds
 * versions, voltages, status words, digital I/O bits and runtime. Parse and ParseMinimumMTMessage
 * both check IsSupported first. The inherited Parse* helpers then read the fields in wire order
 * from a local index. On success the caller's ref index moves on by a fixed 64 bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

using WelvoVia.Centaur.Common;
using Toolbox.Time;

namespace TrackingDevices.Velmefen.Maintenance
{
  public class MinimumMTBlockParser : BlockParser
  {
    public MinimumMTBlockParser()
      : base()
    {
    }

    public override MaintenanceBlockID BlockID { get { return MaintenanceBlockID.MinimumMaintenanceData; } }

    /// <summary>
    /// Looks only at the total message length: 44 bytes or fewer is rejected, 45 or more is
    /// accepted. startIndex is not consulted.
    /// </summary>
    public bool IsSupported(DeviceMessage payload, int startIndex)
    {
      bool isLenghtOK = true;
      if (isLenghtOK)
      {
        isLenghtOK = false;
        int messageLength = payload.MessageBytes.Length;
        if (messageLength > 44)
          isLenghtOK = true;
      }

      return isLenghtOK;
    }

    #region BlockParser Members

    public override BlockPayload Parse(WelvoVia.Centaur.Common.DeviceMessage msg, ref int startIndex)
    {
      if (!IsSupported(msg, startIndex))
        throw new ArgumentException("Message is not a valid Maintainance-Message.");

      // do the magic!
      BlockPayload pl = ParseMinimumMTMessage(msg, ref startIndex);
      return pl;
    }

    protected BlockPayload ParseMinimumMTMessage(DeviceMessage msg, ref int startIndex)
    {
      if (!IsSupported(msg, startIndex))
        throw new NotTelicMessageException("Message is not a valid Maintainance-Message.");

      // Each Parse* call reads at indexPointer and advances it, so these lines must stay in the
      // block's byte order; moving one of them shifts every later field.
      int indexPointer = startIndex;
      byte[] bytes = msg.MessageBytes;
      byte blockID = ParseByte(bytes, ref indexPointer);

      byte payloadLength = ParseByte(bytes, ref indexPointer);

      uint timestamp = ParseUInt32(bytes, ref indexPointer);
      Version swVersion = ParseVersion(bytes, ref indexPointer);
      Version gsmVersion = ParseVersion(bytes, ref indexPointer);
      Version gpsVersion = ParseVersion(bytes, ref indexPointer);
      float batteryVoltage = ParseVoltage(bytes, ref indexPointer);
      float externalSupplyVoltage = ParseVoltage(bytes, ref indexPointer);
      uint dInputs = ParseUInt32(bytes, ref indexPointer);
      ushort dOutputs = ParseUInt16(bytes, ref indexPointer);
      uint systemStatus = ParseUInt32(bytes, ref indexPointer);
      uint gsmStatus = ParseUInt32(bytes, ref indexPointer);
      uint gpsStatus = ParseUInt32(bytes, ref indexPointer);
      uint rtcStatus = ParseUInt32(bytes, ref indexPointer);
      uint runtime = ParseUInt32(bytes, ref indexPointer);

      // The block ID is the byte read from the message, not this parser's BlockID.
      BlockPayload pl = new BlockPayload((MaintenanceBlockID)blockID);
      if (pl.Status == null)
        pl.Status = new Dictionary<StatusID, object>();

      pl.PayloadLength = payloadLength;

      pl.TimeStamp = TimeConverter.FromUnixTime(timestamp);

      // Dictionary.Add throws on a duplicate key, so Status must not already hold any of these
      // IDs.
      pl.Status.Add(StatusID.GPSSWVersion, gpsVersion);
      pl.Status.Add(StatusID.GSMSWVersion, gsmVersion);
      pl.Status.Add(StatusID.SWVersion, swVersion);

      pl.Status.Add(StatusID.BatteryVoltage, batteryVoltage);
      pl.Status.Add(StatusID.ExtSupplyVoltage, externalSupplyVoltage);

      // Enum casts do not validate, so bit patterns with no named member are kept as they are.
      pl.Status.Add(StatusID.GPSStatus, (GPSStatus)gpsStatus );
      pl.Status.Add(StatusID.GSMStatus, (GSMStatus)gsmStatus );
      pl.Status.Add(StatusID.RTCStatus, (RTCStatus)rtcStatus );
      pl.Status.Add(StatusID.SystemStatus, (SystemStatus)systemStatus );

      // BitArray numbers bits from the least significant bit of the first byte, in machine byte
      // order. On a little-endian host, dInputs = 5 sets bits 0 and 2 of 32, and the ushort
      // outputs give 16 bits.
      pl.Status.Add(StatusID.DigitalInputs, new BitArray(BitConverter.GetBytes(dInputs)));
      pl.Status.Add(StatusID.DigitalOutputs, new BitArray(BitConverter.GetBytes(dOutputs)));
      pl.Status.Add(StatusID.RuntimeSinceReset, runtime);

      startIndex = startIndex + 64;
      return pl;
    }

    #endregion
  }
}
