using System;
using System.Linq;
using WelvoVia.Centaur.Common;
using TrackingDevices.Velmefen.Messaging;
using WelvoVia.Centaur.DeviceProtocols;
using TrackingDevices.Positioning;

namespace TrackingDevices.Velmefen
{
    /// <summary>
    /// Decodes Velmefen messages: a text header followed by a fixed 64-byte binary payload, laid
    /// out little-endian.
    /// </summary>
    public static class VelmefenBinaryMessaging
    {
        /// <summary>
        /// Velmefen Protocol Spec is defined as: payload len=64
        /// </summary>
        private const int binaryMessagePayloadLength = 64;

        /// <summary>
        /// Returns the number of characters consumed. The identifier is 15 characters long when at
        /// least 15 remain before the payload, and 6 otherwise.
        /// </summary>
        public static int ParseHeaderDeviceIdentifier(String msg, int startIndex, out String deviceIdentifier)
        {
            if (msg == null)
                throw new ArgumentNullException("msg");

            // binary protocol is defined with length 64 byte
            if (startIndex < 0)
                throw new ArgumentException("startIndex has to be greater equal 0!");

            if (startIndex > msg.Length)
    			  throw new ArgumentException("startIndex greater that message array length");

            // At least 6 characters must follow startIndex before the payload size is even
            // checked.
            if (msg.Length - startIndex < 6)
                throw new IncompleteMessageException("The message is not long enough to parse device identifier.", msg);

            int length;
            int bytesRead = 0;

            // Trailing NULs are dropped, then twice the payload length is subtracted. For example,
            // a 150-character message with startIndex 2 gives 150 - 128 - 2 = 20, so a
            // 15-character identifier is read.
            length = msg.TrimEnd('\0').Length - 2 * binaryMessagePayloadLength - startIndex;

            if (length < 6)
                throw new IncompleteMessageException("The binary message is not long enough to contain payload and correct header (protocol spec: payload len = "+binaryMessagePayloadLength+").", msg);

            int identifierLen = (length >= 15 ? 15 : 6);
            try
            {
                // Substring throws if fewer than identifierLen characters remain. That exception
                // is rethrown as NotTelicMessageException so callers see a protocol error.
                deviceIdentifier = msg.Substring(startIndex, identifierLen);
                bytesRead += identifierLen;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw new NotTelicMessageException(String.Format("Message {0} is not a Velmefen header: MsgIdentifier could not be parsed.", msg), msg, ex);
            }
            return bytesRead;
        }

        /// <summary>
        /// The order of the steps is fixed: message numbers come first, then the identifier begins
        /// at the offset they end at. The return value is the total number of characters consumed
        /// from startIndex.
        /// </summary>
        public static int ParseHeaderExact(String msg, int startIndex, out MessageHeader header)
        {
            if (msg == null)
                throw new ArgumentNullException("msg");

            int bytesRead = 0;
            // Get messagenumbers, messagecode, deviceID from deviceMsg (String)
            byte msgID;
            byte msgCode;
            // Only the part after startIndex is passed, so the count that comes back is relative
            // to that offset.
            bytesRead += TelicMessaging.ParseHeaderNumbers(msg.Substring(startIndex + bytesRead), out msgID, out msgCode);
            string deviceIdentifier;
            bytesRead += ParseHeaderDeviceIdentifier(msg, startIndex + bytesRead, out deviceIdentifier);
            header = new MessageHeader();
            header.MsgCode = msgCode;
            header.MsgID = msgID;
            header.DeviceIdentifier = deviceIdentifier;
            return bytesRead;
        }

        public static int ParseHeaderBinLen(DeviceMessage devmsg, out uint binLen)
        {
			return TelicMessaging.ParseHeaderBinLen(devmsg, out binLen);
        }
 
        /// <returns>
        /// worked bytes for messages header. <br/>
        /// <see cref="ParseHeaderBinLen"/>
        /// </returns>
        public static int ParseHeader(DeviceMessage devmsg, out MessageHeader header, out uint binLen)
        {
            if (devmsg == null)
                throw new ArgumentNullException("devmsg");

            if (devmsg.MessageBytes == null)
                throw new ArgumentException("devmsg.MessageBytes==null");

            int bytesRead = 0;
            binLen = 0;
            bytesRead += ParseHeaderBinLen(devmsg, out binLen);
            bytesRead += ParseHeaderExact(devmsg.GetMessage(), bytesRead, out header);
            return bytesRead;
        }

        /// <summary>
        /// Splits a raw device message into header and payload. Throws NotTelicMessageException
        /// when the payload is absent and the message is not an acknowledge, or when the payload
        /// cannot be parsed.
        /// </summary>
        public static void ParseMessage(DeviceMessage devmsg, out VelmefenMessage velmefenMsg)
        {
			if (devmsg == null)
                throw new ArgumentNullException("devmsg");

            if (devmsg.MessageBytes == null)
                throw new ArgumentException("devmsg.MessageBytes==null");

            int msgbytelength = devmsg.MessageBytes.Length;

            velmefenMsg = new VelmefenMessage();

            MessageHeader header;
            uint binLen;

            // Read header from message 
            msgbytelength -= ParseHeader(devmsg, out header, out binLen);
            
            velmefenMsg.BinLength = binLen;
            velmefenMsg.Header = header;
            velmefenMsg.Medium = devmsg.Medium;

            // counter is the index of the first payload byte, which equals the number of header
            // bytes consumed.
            int counter = devmsg.MessageBytes.Length - msgbytelength;

            //No payload-> Ack. Response
            if (msgbytelength == 0 || devmsg.MessageBytes[counter] == 0)
			{
				if (!TelicMessaging.IsSet(header.MsgCodeMotivation, TelicMsgMotivation.AckResponse))
				    throw new NotTelicMessageException("Message has no payload, but it is no acknowledge response.");
			}
            else
            {
                // all is set for parsing the payload -> into the right part by copying and calling telicpayload
                // note that messagebytes may contain junk at the end; also note that there is no "\0" at the end (Velmefen spec)
                string payload = devmsg.GetMessage().Substring(counter);
                // At most one trailing NUL is removed before the payload is parsed.
                if (payload[payload.Length - 1] == '\0')
                    payload = payload.Substring(0, payload.Length - 1);

                try
                {
                    velmefenMsg.Payload = TelicMessaging.ParsePayload(payload, header.MsgCodeContent);
                }
                catch (ArgumentException e)
                {
                    throw new NotTelicMessageException("Message payload could not be parsed (header: "+velmefenMsg.Header+").", payload, e);
                }
            }
        }


        /// <summary>
        /// LoggingData and EventData are both decoded as EventMessage. IOConfigStatusResp uses the
        /// same layout, repackaged as a StatusMessage. Any other type throws ArgumentException.
        /// </summary>
        public static MessagePayload ParseBinPayload(byte[] payload, TelicMsgContentType msgtype)
        {
            MessagePayload rstat;

            // ParseBinary has an intersection. Payloadcontent of velmefen stat can be extracted from log
            switch (msgtype)
            {
                case TelicMsgContentType.LoggingData:
                case TelicMsgContentType.EventData:
                    EventMessage evmsg;
                    VelmefenBinaryMessaging.ParseBinPayload(payload, out evmsg);
                    rstat = evmsg;
                    break;

                case TelicMsgContentType.IOConfigStatusResp:
                    StatusMessage statmsg;
                    VelmefenBinaryMessaging.ParseBinPayload(payload, out statmsg);
                    rstat = statmsg;
                    break;

                default:
                    throw new ArgumentException("Velmefen messagetype " + msgtype + " is not supported as binary message.");
            }
            return rstat;
        }

        /// <summary>
        /// Status responses share the event layout, so the event parse is reused. Fields the binary
        /// layout lacks (GSM firmware, IMEI, software version) are set to empty strings rather than
        /// left null.
        /// </summary>
        private static void ParseBinPayload(byte[] payload, out StatusMessage statusmsg)
        {
            EventMessage eventmsg;
            ParseBinPayload(payload, out eventmsg);
            statusmsg = new StatusMessage();
            statusmsg.AnalogInputs = eventmsg.AnalogInputs;
            statusmsg.AnalogOutput = eventmsg.AnalogOutput;
            statusmsg.DigitalInputStatus = eventmsg.DigitalInputStatus;
            statusmsg.DigitalOutputStatus = eventmsg.DigitalOutputStatus;
            statusmsg.GPSData = eventmsg.GPSData;
            statusmsg.GSMFirmware = String.Empty;
            statusmsg.IMEI = String.Empty;
            statusmsg.IsExtended = eventmsg.IsExtended;
            statusmsg.LatLongPrecision = eventmsg.LatLongPrecision;
            statusmsg.MCCMNC = eventmsg.MCCMNC;
            statusmsg.Mileage = eventmsg.Mileage;
            statusmsg.MotionStaticTime = eventmsg.MotionStaticTime;
            statusmsg.SWVersion = String.Empty;
        }

        /// <summary>
        /// Parses a given binary Velmefen protocol log file message in binary Velmefen protocol version 1 format into an EventMessage.
        /// </summary>
        /// <param name="binMsg"> The binary message to parse. It has to be at least 50 bytes in length. </param>
        /// <param name="eventlog"> The parsed EventMessage. </param>
        public static void ParseBinPayload(byte[] binMsg, out EventMessage eventlog)
        {
            // checks
            if (binMsg == null)
                throw new ArgumentNullException("binMsg");

            // The guard takes 50 bytes, but the highest index read is 49 (EventInfo at 48..49), so
            // a shorter array would overflow.
            if (binMsg.Length < 50)
                throw new ArgumentException("binMsg has to be >39");

            // create return value
            eventlog = new EventMessage();

            // we ignore the message header here because it is right there at the beginning of the message anyway
            MessageHeader msghdr = new MessageHeader();

            int i = 0;

            // check protocol version
            byte b = binMsg[i];
            // The first byte must be 1. Any other value is treated as a damaged message or a wrong
            // password.
            if (b != 1)
                throw new NotTelicMessageException("Message could not be parsed (wrong protocol version): Damaged message or wrong password.");
            i++;

            // message code
            eventlog.EventCode = binMsg[i];
            i += 1;

            // I/O Status Bits: 4 Inputs and 4 eventually outputs:
            eventlog.DigitalInputStatus = new bool[4];
            for (int j = 0; j < 4; j++)
            {
                if ((binMsg[i] & (1 << j)) == (1 << j))
                    eventlog.DigitalInputStatus[j] = true;
                else
                    eventlog.DigitalInputStatus[j] = false;
            }
            i += 1;
            eventlog.DigitalOutputStatus = new bool[4];
            for (int j = 0; j < 4; j++)
            {
                // The outputs occupy the high nibble of a separate byte (index 3): bits 4..7 map
                // to outputs 0..3.
                if ((binMsg[i] & (1 << (j + 4))) == (1 << (j + 4)))
                    eventlog.DigitalOutputStatus[j] = true;
                else
                    eventlog.DigitalOutputStatus[j] = false;
            }
            i += 1;

            // timestamp of event
            uint uival = ((uint)binMsg[i + 3] << 24 | (uint)binMsg[i + 2] << 16 
                            | (uint)binMsg[i + 1] << 8 | binMsg[i + 0]);
            DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            eventlog.EventTimestamp = time.AddSeconds(uival);
            i += 4;

            //GPS-Daten lesen gps time/date
            uival = ((uint)binMsg[i + 3] << 24 | (uint)binMsg[i + 2] << 16
                    | (uint)binMsg[i + 1] << 8 | binMsg[i + 0]);
            time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            if (eventlog.GPSData == null)
                eventlog.GPSData = new GPSPositionExt();
            eventlog.GPSData.GPSTime = time.AddSeconds(uival);
            i += 4;

            //GPS longitude
            eventlog.LatLongPrecision = FloatPrecision.SixDigits;
            // The value is a signed 32-bit integer in microdegrees. For example, 8 123 456 gives
            // 8.123456°, and negative values are west.
            int ival = (int)(binMsg[i + 3] << 24 | binMsg[i + 2] << 16
                | binMsg[i + 1] << 8 | binMsg[i + 0]);
            eventlog.GPSData.Longitude = ival / 1e6;
            i += 4;

            //GPS latitude
            ival = (int)(binMsg[i + 3] << 24 | binMsg[i + 2] << 16
                | binMsg[i + 1] << 8 | binMsg[i + 0]);
            eventlog.GPSData.Latitude = ival / 1e6;
            i += 4;

            //mileage
            eventlog.Mileage = (uint)(binMsg[i + 3] << 24
                | binMsg[i + 2] << 16
                | binMsg[i + 1] << 8 | binMsg[i + 0]);
            i += 4;

            //GPS info

            // GPS Altitude
            eventlog.GPSData.Altitude = BitConverter.ToInt16(binMsg, i); //make that one shorter, because bitconverter has unused endianness special features
            i += 2;

            // Only the low nibble carries the fix type.
            eventlog.GPSData.FixType = (GPSFixType)(binMsg[i] & 0x0f);
            i += 1;

            eventlog.GPSData.Speed = binMsg[i];
            i += 1;

            // The course is stored in 2° steps, so 0..255 maps to 0..510.
            eventlog.GPSData.Course = binMsg[i] * 2;
            i += 1;

            eventlog.GPSData.SatsInView = binMsg[i];
            i += 1;

            // 3 analog inputs
            eventlog.AnalogInputs = new UInt16[3];
            eventlog.AnalogInputs[0] = binMsg[i];
            eventlog.AnalogInputs[1] = binMsg[i + 1];
            eventlog.AnalogInputs[2] = binMsg[i + 2];
            i += 3;

            // Motion Static Time (special adaptation)
            eventlog.MotionStaticTime = GetStationaryTimeFromBin(binMsg[i]);
            i += 1;

            // Extended
            eventlog.IsExtended = true;
            eventlog.GPSData.VDOP = binMsg[i];
            i += 1;
            eventlog.GPSData.HDOP = binMsg[i];
            i += 1;

            // Skips six bytes (indexes 35..40) that are not decoded.
            i += 6;

            // Mobile network code
            eventlog.MCCMNC = ((uint)binMsg[i + 2] << 16 | (uint)binMsg[i + 1] << 8 | binMsg[i]);
            i += 3;

            // byte 58+59+60: GSM Code

            i += 3;

            // Event Info
            eventlog.EventInfo = ((uint)binMsg[i + 1] << 8 | (uint)binMsg[i]);
            i += 2;
        }

       /// <summary>
       /// This layout differs from ParseBinPayload: the header starts at index 0, coordinates are
       /// in 1e-5 degrees, and there is no MCC/MNC. The highest index read is 38, so 39 bytes is
       /// the minimum.
       /// </summary>
       public static void ParseBinPayload_Picotrack1(byte[] binMsg, out EventMessage eventlog)
        {
            // checks
            if (binMsg == null)
                throw new ArgumentNullException("binMsg");
            if (binMsg.Length < 39)
                throw new ArgumentException("binMsg has to be >39");
    
            // create return value
            eventlog = new EventMessage();
    
            // we ignore the message header here because it is right there at the beginning of the message anyway
            MessageHeader msghdr = new MessageHeader();
        
            int i = 0;
    
            // The identifier is taken from bytes 1..3 as a 24-bit little-endian number, padded to
            // 6 digits (for example, 42 gives "000042"). Byte 0 is not read.
            msghdr.DeviceIdentifier = ((uint)binMsg[i+3] << 16 |(uint)binMsg[i+2] << 8 | (uint)binMsg[i+1]).ToString("D6");
            i += 4;
        
            // message code
            eventlog.EventCode = binMsg[i];
            i += 1;
            

            // timestamp of event
            uint uival = ((uint)binMsg[i+3] << 24 | (uint)binMsg[i+2] << 16 
                              | (uint)binMsg[i+1] << 8 | (uint)binMsg[i+0]) ;                          
            DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);                         
            eventlog.EventTimestamp = time.AddSeconds(uival);
            i += 4;

            // e info might be a static reset value in case of picotrack
            eventlog.EventInfo = (uint)binMsg[i] ;
            // The two bytes are added together, not combined as a 16-bit value. For example, 0x01
            // and 0x02 give 3.
            eventlog.EventInfo +=(uint)binMsg[i+1];
            i+=2;
            //GPS-Daten lesen gps time/date
            uival = ((uint)binMsg[i+3] << 24 | (uint)binMsg[i+2] << 16
                      | (uint)binMsg[i+1] << 8 | (uint)binMsg[i+0]);
            time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    
            if (eventlog.GPSData == null)
                eventlog.GPSData = new GPSPositionExt();
            eventlog.GPSData.GPSTime = time.AddSeconds(uival);
            i += 4;

            uint temp;
            
            //GPS longitude
            
            Int32 ival = (Int32)(binMsg[i + 3] << 24 | binMsg[i + 2] << 16
                | binMsg[i + 1] << 8 | binMsg[i + 0]);
            // Division is in single precision. For example, 812345 gives about 8.12345°, with
            // float rounding.
            eventlog.GPSData.Longitude = ival / 100000.0f;
            i += 4;

            //GPS latitude
            ival = (Int32)(binMsg[i + 3] << 24 | binMsg[i + 2] << 16
                | binMsg[i + 1] << 8 | binMsg[i + 0]);
            eventlog.GPSData.Latitude = ival / 100000.0f;
            i += 4;

            //GPS info

            eventlog.GPSData.FixType = (GPSFixType)(binMsg[i] & 0x0f);
            i += 1;

            // Speed 1 byte representing 320k steps (max 16000)
            eventlog.GPSData.Speed = binMsg[i];
            i += 1;
            // Course 1 byte representation of 360°/255 =1.4
            eventlog.GPSData.Course = binMsg[i] *2;
            i += 1;

            eventlog.GPSData.SatsInView = binMsg[i];
            i += 1;
            
            // reset counter
            i += 1;
            
            // altitude 
            Int32 outval = (Int32)(binMsg[i + 1] << 8 | binMsg[i + 0]);
            eventlog.GPSData.Altitude = (int)outval;
            i += 2;
            

            
            // 4 bytes unused, 2 bytes spare
            
            temp = (uint)(binMsg[i+3] << 24 | binMsg[i+2] << 16
                | binMsg[i+1] << 8 | binMsg[i+0]);
            i += 4;
            
            i += 2;
            
            // digital i/o field 2 bytes !!
            eventlog.DigitalInputStatus = new bool[4];
            for (int j = 0; j < 4; j++)
            {
                // Inputs and outputs share a single byte here: the low nibble holds inputs 0..3
                // and the high nibble holds outputs 0..3.
                if ((binMsg[i] & (1 << j)) == (1 << j))
                    eventlog.DigitalInputStatus[j] = true;
                else
                    eventlog.DigitalInputStatus[j] = false;
            }
            eventlog.DigitalOutputStatus = new bool[4];
            for (int j = 0; j < 4; j++)
            {
                if ((binMsg[i] & (1 << (j + 4))) == (1 << (j + 4)))
                    eventlog.DigitalOutputStatus[j] = true;
                else
                    eventlog.DigitalOutputStatus[j] = false;
            }
            i += 1;
            // analog(4) analog port 3 bytes in 1 byte in each ushort 8 bit
            // read analog as unsigned short (range 0 3,3V)
            eventlog.AnalogInputs = new UInt16[2];
            eventlog.AnalogInputs[0] = (UInt16)binMsg[i];
            eventlog.AnalogInputs[1] = (UInt16)binMsg[i + 1];
            i += 2;
            
            //no mcc-mnc info..
        }
        /// <summary>
        /// Returns the stationarytime in seconds from telicbyte representation value.
        /// </summary>
        /// <param name="b">telicbyte representation</param>
        /// <returns>stationarytime in seconds</returns>
        private static UInt32 GetStationaryTimeFromBin(byte b)
        {
            UInt32 time = 0;
            if (b < 120)
                time = (uint)b;
            else if (b <= 237)
                time = (uint)(b - 118) * 60;
            else
                time = (uint)(b - 236) * 3600;
            return time;
        }
    }//eoc
}//eon
