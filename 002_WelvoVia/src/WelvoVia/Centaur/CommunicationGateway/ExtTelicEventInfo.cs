using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using TrackingDevices.Velmefen;

namespace WelvoVia.Centaur.CommunicationGateway
{
	/// <summary>
	/// Extended telic event infomation. Not the original telic event message but all relevant data.
	/// </summary>
	/// <remarks>Used to interact with userlayer. No complex type enumerations any more.</remarks>
	public class ExtTelicEventInfo
	{
		#region ctor, dtor
		public ExtTelicEventInfo() { }
		#endregion

		public uint DeviceID { get; set; }
		public byte MsgCode { get; set; }
		public byte MsgID { get; set; }
		public string DeviceIdentifierStr { get; set; }

		/// <summary>
		/// True if message occurred in response of a status request. 
		/// Values derived from status messages.
		/// </summary>
		public bool IsStatusResponse { get; set; }
		public WelvoVia.Centaur.Common.TransportMedium Medium { get; set; }
		public bool IsExtended { get; set; }
		public FloatPrecision LatLongPrecision { get; set; }
		public byte EventCode { get; set; }
		public DateTime EventTimestamp { get; set; }
		public uint EventInfo { get; set; }
		public uint Mileage { get; set; }
		public uint MCCMNC { get; set; }
		public bool[] DigitalInputStatus { get; set; }

		public bool[] DigitalOutputStatus { get; set; }
		public UInt16[] AnalogInputs { get; set; }
		public uint StationaryTime { get; set; }

		/// <summary>
		/// convert 32 bits to array of bools of size 4
		/// </summary>
		/// <param name="DigInputs"></param>
		/// <returns></returns>
		public BitArray GetDigitalInputs(uint DigInputs)
		{
			// Takes the low 4 bits of DigInputs; for example 0x0000000B gives bits true, true,
			// false, true (bit 0 first).
			byte[] intBytes = BitConverter.GetBytes(DigInputs);
			int i = BitConverter.ToInt32(intBytes, 0);
			int[] array = new[] { i };
			BitArray barr = new BitArray(array);
			// Shortening the BitArray drops all bits above bit 3.
			barr.Length = 4; // telic only supports 4bit
			return (barr);
		}

		public uint GetDigitalInputs(BitArray arr)
		{
			uint res = 0;
			/* convert BitArray to bool[] containing 32bits = 4bytes*/
			/* length = 8 bits = 1 byte */
			arr.Length = 4;
			// With Length 4 this gives 0 + 1 = 1 byte, so only bits 0 to 3 ever reach the result
			// (0 to 15).
			uint len = ((uint)(arr.Length / 8)) + 1;
			byte[] a = new byte[len];
			arr.CopyTo(a, 0);
			if (a.Length > 0) res = (uint) a[0];
			return (res);
		}

		/// <summary>
		/// Set value for analog input.
		/// In case index is out of range, the array is automatically resized with 
		/// minimum size 3.
		/// </summary>
		/// <param name="index">range[0, inifinity]</param>
		/// <param name="value">range[0 65535]</param>
		public void SetAnalogInput(byte index, ushort value)
		{
			// For example index 0 gives size 3 and index 5 gives size 6; existing values are kept
			// when the array grows.
			int newsize = index + 1;
			if (newsize < 3) newsize = 3;	// ensure minimum size
			// Once it exists, the array only grows; a smaller index never shrinks it.
			if (AnalogInputs == null) AnalogInputs = new ushort[newsize];
			else if (AnalogInputs.Length < newsize)
			{
				ushort[] resized = AnalogInputs;
				Array.Resize(ref resized, newsize);
				AnalogInputs = resized;
			}
			AnalogInputs[index] = value;
		}
		/// <summary>
		/// Converts telic message data to <see cref="ExtTelicEventInfo"/> details description.
		/// </summary>
		/// <param name="data"></param>
		public void ConvertFrom(VelmefenMessage data, DateTime receiveTime)
		{
			if (data == null) throw new ArgumentNullException("data");
			if (data.Payload == null) throw new ArgumentException("data.Payload==null");
			// Every other payload type is rejected before any field is written, so a failed call
			// leaves the object unchanged.
			if (!(data.Payload is EventMessage || data.Payload is StatusMessage))
				throw new ArgumentException("Only payloads of type EventMessage or StatusMessage are supported");

			this.MsgCode = data.Header.MsgCode;

			if (data.Payload is EventMessage)
			{	// event message
				EventMessage ems = (EventMessage)data.Payload;
				// Arrays are cloned so later changes to the source message do not show up here;
				// null becomes an empty array.
				if (ems.AnalogInputs != null) this.AnalogInputs = (ushort[])ems.AnalogInputs.Clone(); else this.AnalogInputs = new ushort[0];	// user interface currently does not support null inputs ->no exception
				if (ems.DigitalInputStatus != null) this.DigitalInputStatus = (bool[])ems.DigitalInputStatus.Clone(); else this.DigitalInputStatus = new bool[0];
				if (ems.DigitalOutputStatus != null) this.DigitalOutputStatus = (bool[])ems.DigitalOutputStatus.Clone(); else this.DigitalOutputStatus = new bool[0];
				this.EventCode = ems.EventCode;
				this.EventInfo = ems.EventInfo;
				this.EventTimestamp = ems.EventTimestamp;
				this.IsExtended = ems.IsExtended;
				this.IsStatusResponse = false;
				this.LatLongPrecision = ems.LatLongPrecision;
				this.MCCMNC = ems.MCCMNC;
				this.Medium = data.Medium;
				this.Mileage = ems.Mileage;
				this.StationaryTime = ems.MotionStaticTime;
				this.MsgCode = data.Header.MsgCode;
				this.MsgID = data.Header.MsgID;
				this.DeviceIdentifierStr = data.Header.DeviceIdentifier;
			}
			else
			{	// status message (contains only status)
				StatusMessage sms = (StatusMessage)data.Payload;
				if (sms.AnalogInputs != null) this.AnalogInputs = (ushort[])sms.AnalogInputs.Clone(); else this.AnalogInputs = new ushort[0];
				if (sms.DigitalInputStatus != null) this.DigitalInputStatus = (bool[])sms.DigitalInputStatus.Clone(); else this.DigitalInputStatus = new bool[0];
				if (sms.DigitalOutputStatus != null) this.DigitalOutputStatus = (bool[])sms.DigitalOutputStatus.Clone(); else this.DigitalOutputStatus = new bool[0];
				// Status messages carry no event, so the event fields are zeroed and the timestamp
				// falls back to receiveTime.
				this.EventCode = 0;
				this.EventInfo = 0;
				this.EventTimestamp = receiveTime;
				this.IsExtended = sms.IsExtended;
				this.IsStatusResponse = true; // reason for existance of this class
				this.LatLongPrecision = sms.LatLongPrecision;
				this.MCCMNC = sms.MCCMNC;
				this.Medium = data.Medium;
				this.Mileage = sms.Mileage;
				this.StationaryTime = sms.MotionStaticTime;
				this.MsgCode = data.Header.MsgCode;
				this.MsgID = data.Header.MsgID;
				this.DeviceIdentifierStr = data.Header.DeviceIdentifier;


			}
		}
	}
}
