using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.DeviceProtocols;
using TrackingDevices.Positioning;
using TrackingDevices.Velmefen.Configuration;
using System.Text.RegularExpressions;
using System.Globalization;

namespace TrackingDevices.Velmefen
{
    using Messaging;

    /// <summary>
    /// Provides functions for parsing Telic headers and payload data as well as generating headers and payload data.
    /// </summary>
    public static class TelicMessaging
    {
        #region Routing functions

        /// <summary>
        /// Set part of the message code. The other part remains untouched.
        /// </summary>
        /// <param name="msgCode">Updated code.</param>
        /// <param name="msgMotivation">The message motivation.</param>
        public static void UpdateMsgCode(ref byte msgCode, TelicMsgMotivation msgMotivation)
        {
            // Motivation occupies the low nibble of the message code; the high nibble (content
            // type) is kept. A motivation value above 0x0F would spill into the content type bits,
            // since only the old low nibble is cleared before the OR.
            msgCode &= 0xF0;
            msgCode |= (byte)msgMotivation;
        }

        /// <summary>
        /// Set part of the message code. The other part remains untouched.
        /// </summary>
        /// <param name="msgCode">Updated code.</param>
        /// <param name="msgContentType">The message content type.</param>
        public static void UpdateMsgCode(ref byte msgCode, TelicMsgContentType msgContentType)
        {
            // Content type occupies the high nibble. Example: content type 3 with motivation 0x05
            // gives 0x35.
            byte contentType = (byte)msgContentType;

            // Clear the old content type but keep the motivation nibble. Only the low four bits of
            // the content type survive the shift into a byte.
            msgCode &= 0x0F;
            msgCode |= (byte)(contentType << 4);
        }

        /// <summary>
        /// Get binary encoded message code out of the two <see cref="TelicMsgMotivation"/> and <see cref="TelicMsgContentType"/>.
        /// </summary>
        /// <param name="msgContentType">The message content type.</param>
        /// <param name="msgMotivation">The message motivation.</param>
        /// <returns>Binary encoded message code</returns>
        public static byte GetMsgCode(TelicMsgContentType msgContentType, TelicMsgMotivation msgMotivation)
        {
            // Both nibbles start at zero, so the two updates fully define the code regardless of
            // call order.
            byte MsgCode = 0;

            UpdateMsgCode(ref MsgCode, msgContentType);
            UpdateMsgCode(ref MsgCode, msgMotivation);

            return MsgCode;
        }

        /// <summary>
        /// Extract <see cref="TelicMsgContentType"/> from binary code.
        /// </summary>
        /// <param name="msgCode">Binary encoded content type.</param>
        /// <returns>Message content type</returns>
        public static TelicMsgContentType GetMsgCodeContentType(byte msgCode)
        {
            TelicMsgContentType ContentType = TelicMsgContentType.Acknowledge;

            // Inverse of UpdateMsgCode for content type. Example: 0x35 yields content type 3.
            byte contentType = (byte)((msgCode & 0xF0) >> 4);
            ContentType = (TelicMsgContentType)contentType;

            return ContentType;
        }

        /// <summary>
        /// Extract <see cref="TelicMsgContentType"/> from a message payload.
        /// </summary>
        /// <param name="payload">Payload to get the content type of.</param>
        /// <returns>Message content type</returns>
        public static TelicMsgContentType GetMsgCodeContentType(MessagePayload payload)
        {
            TelicMsgContentType ContentType = TelicMsgContentType.Acknowledge;

            // Order matters: specific payload classes are tested before ConfigPayloadBase, so a
            // subclass of ConfigPayloadBase matching an earlier branch never reaches the command
            // lookup below.
            if (payload is EventMessage)
            {
                ContentType = TelicMsgContentType.EventData;
            }
            else if (payload is BasicConfig)
            {
                ContentType = TelicMsgContentType.BasicConfiguration;
            }
            else if (payload is IPConfig)
            {
                ContentType = TelicMsgContentType.IPConfig;
            }
            else if (payload is AreaConfig)
            {
                ContentType = TelicMsgContentType.Geofencing;
            }
            else if (payload is Configuration.XConfigs.XpertConfig)
            {
                ContentType = TelicMsgContentType.ExpertConifg;
            }
            else if (payload is ConfigPayloadBase)
            {
                ConfigPayloadBase cfgPayload = (ConfigPayloadBase)payload;
                
                // For generic config payloads the content type follows from the first command CID
                // found, in this fixed priority order; a payload containing several command CIDs
                // is classified by the earliest one checked here.
                if (cfgPayload.Configurations.Configs.ContainsKey(ConfigID.cmdStatusReq))
                {
                    ContentType = TelicMsgContentType.IOConfigStatusResp;
                }
                else if (cfgPayload.Configurations.Configs.ContainsKey(ConfigID.cmdMoniReq))
                {
                    ContentType = TelicMsgContentType.GSMNetworkInfo;
                }
                else if (cfgPayload.Configurations.Configs.ContainsKey(ConfigID.cmdCONFIGReq))
                {
                    ContentType = TelicMsgContentType.BasicConfiguration;
                }
                else if (cfgPayload.Configurations.Configs.ContainsKey(ConfigID.cmdIPCONFIGReq))
                {
                    ContentType = TelicMsgContentType.IPConfig;
                }
                else if (cfgPayload.Configurations.Configs.ContainsKey(ConfigID.cmdAREAReq))
                {
                    ContentType = TelicMsgContentType.Geofencing;
                }
                else
                {
                    throw new NotTelicMessageException("Payload of type " + payload.GetType().ToString() + " doesn't contain any command CID.");
                }
            }
            else
            {
                throw new NotTelicMessageException("Payload of type " + payload.GetType().ToString() + " is not supported.");
            }

            return ContentType;
        }

        /// <summary>
        /// Extract <see cref="TelicMsgMotivation"/> from binary code.
        /// </summary>
        /// <param name="MsgCode">The binary encoded message motivation.</param>
        /// <returns>Message motivation.</returns>
        public static TelicMsgMotivation GetMsgCodeMotiviation(byte MsgCode)
        {
            // Motivation is the low nibble. Example: 0x35 yields motivation 0x05.
            byte motivation = (byte)(MsgCode & 0x0F);

            return (TelicMsgMotivation)motivation;
        }

        /// <summary>
        /// Check if a specific <see cref="TelicMsgMotivation"/> flag is set.
        /// </summary>
        /// <param name="motivation">Motivation to check.</param>
        /// <param name="flagToCheck">Flag to check in <paramref name="motivation"/>.</param>
        /// <returns>true if <paramref name="flagToCheck"/> is set in <paramref name="motivation"/>, false otherwise.</returns>
        public static bool IsSet(this TelicMsgMotivation motivation, TelicMsgMotivation flagToCheck)
        {
            // True only when every bit of flagToCheck is set; a combined flag needs all its bits
            // present.
            if ((((byte)motivation) & ((byte)flagToCheck)) == (byte)flagToCheck)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Find the index of the next synchronization bytes occuring after start index.
        /// </summary>
        /// <returns>Synch byte index or -1 if none found.</returns>
        private static int FindNextSynch(DeviceMessage devmsg, int startIndex)
        {
            // Matches a decimal digit, optionally preceded by two NUL characters. The match index
            // points at the start of the match, so callers derive the packet start from it.
            Regex regex = new Regex(@"\x00{2}?\d");
            Match m = regex.Match(devmsg.GetMessage(), startIndex);
            if (m.Success)
                return m.Index;
            else 
                return -1;
        }


        /// <summary>
        /// Searches for the synch characters in the message and splits it into n parts at their start positions. For TCP messages only.<br/>
        /// Detection works for parts as short as 5 characters. First position <see cref="DeviceMessage.MessageBytes"/> will be included in the resulting <see cref="DeviceMessage"/>.
        /// </summary>
        /// <param name="devmsg">The <see cref="DeviceMessage"/> to split into parts.</param>
        /// <returns>The splitted parts ordered by thier position in the incoming message.</returns>
        /// <exception cref="OverflowException">Indicates that the DeviceMessage has been split at a wrong position (should be treated as a bug).</exception>
        public static DeviceMessage[] SplitRecBinaryPackage(DeviceMessage devmsg)
        {
            // Binary splitting relies on the TCP length prefix; other media carry one packet per
            // message and are returned unsplit.
            if (devmsg == null)
                throw new ArgumentNullException("devmsg");

            if (devmsg.Medium != TransportMedium.TCP)
                return new DeviceMessage[] { devmsg };

            List<int> posToCutAt = new List<int>();
            int firstIndex = 0;
            int index = -1;

            int i = firstIndex;
            do
            {
                // Each packet is located by the synch pattern found at or after position i.
                index = FindNextSynch(devmsg, i);

                if (index == i)
                    index = FindNextSynch(devmsg, i);

                if (index != -1 )
                {
                    // The packet starts two bytes before the synch match, where the 16-bit
                    // little-endian length field is read.
                    int decIndex = index - 2;
                    posToCutAt.Add(decIndex);
                    UInt16 indexedMsgLen = BitConverter.ToUInt16(devmsg.MessageBytes, decIndex);
                    // Jump past the length-prefixed packet: 4 bytes of length/zero prefix plus the
                    // payload length plus one trailing byte. Example: cut at 0 with length 30
                    // continues searching at 35.
                    i = decIndex + indexedMsgLen + 4 +1; //skip to the end of the current package to save time
                }
                else
                {
                    // No further synch found: the remainder from i becomes the last part.
                    posToCutAt.Add(i);
                    break;
                }
            } while (i + 1 < devmsg.MessageBytes.Length);

            // Parts are cut at the collected start positions, in ascending order of their
            // position.
            DeviceMessage[] splitted = DeviceMessage.SplitAt(devmsg, posToCutAt);

            return splitted;
        }

        /// <summary>
        /// Separates text packages using \0 as a delimiter. For TCP messages only. Quite slow.
        /// </summary>
        /// <param name="devmsg">The <see cref="DeviceMessage"/> to split into parts.</param>
        /// <returns>The splitted parts ordered by thier position in the incoming message.</returns>
       /// <exception cref="OverflowException">Indicates that the DeviceMessage has been split at a wrong position (should be treated as a bug).</exception>
        public static DeviceMessage[] SplitRecTextPackage(DeviceMessage devmsg)
        {

            if (devmsg == null)
                throw new ArgumentNullException("devmsg");

            // Only TCP streams can contain several concatenated text packets.
            if (devmsg.Medium != TransportMedium.TCP)
                return new DeviceMessage[] { devmsg };

            byte[] bytes = devmsg.MessageBytes;
            int i = 0;
            // Collect the positions of all NUL bytes; the cut points are derived only from these.
            var indexedZeroBytes = from b in bytes
                                   select new { b = b, index = i++ } into t
                                   where t.b == 0
                                   select t.index;

            var index = indexedZeroBytes.ToArray();
            int runLength = 0;
            int lastSpecialByte = 0;

            List<int> listToCutAt = new List<int>();
            bool cutAfterThis = false;

            int lastCutPosition = 0;

            for (int o = 0; o < index.Length; o++)
            {
                int zero = index[o];

                // Count consecutive NUL bytes; a gap resets the run to 1.
                if (lastSpecialByte == zero-1)
                {
                    runLength++;
                }
                else
                {
                    runLength = 1;
                }

                // A run of three or more NULs marks the binary length prefix of a following
                // packet, so a cut is placed at the start of that run. A cut at position 0 is
                // skipped because the first part already starts there.
                if (runLength >= 3)
                {
                    lastCutPosition = zero - runLength;
                    if(lastCutPosition > 0)
                        listToCutAt.Add(lastCutPosition);

                    cutAfterThis = true;
                }

                // After such a run, the next isolated NUL is the terminator of that packet, so the
                // next part starts right after it.
                if (cutAfterThis && lastSpecialByte != zero - 1 )
                {
                    listToCutAt.Add(zero + 1);
                    cutAfterThis = false;
                }

                lastSpecialByte = zero;
            }

            DeviceMessage[] splitted = DeviceMessage.SplitAt(devmsg, listToCutAt);
            
            return splitted;
        }

        /// <summary>
        /// Gets the <see cref="MessageType"/> of the incoming message.
        /// </summary>
        /// <param name="devmsg">Message from the device</param>
        /// <returns><see cref="MessageType"/> the message is parsed as.</returns>
        public static MessageType GetMessageType(DeviceMessage devmsg)
        {
            if (devmsg == null)
                throw new ArgumentNullException("devmsg");

            // A bare "+++" or a single NUL carries no data and is ignored.
            if (devmsg.GetMessage() == "+++" || devmsg.GetMessage() == "\0")
            {
                return MessageType.Ignore;
            }
            else if (TelicMessaging.IsInitSequence(devmsg.GetMessage()))
            {
                return MessageType.InitSequence;
            }
            else if (TelicMessaging.IsBeginningOfProtocolMsg(devmsg.GetMessage()))
            {
                return MessageType.ProtocolMessage;
            }
            else
            {
                return MessageType.Unknown;
            }
        }

        #endregion

        #region Parsing functions
        /// <summary>
        /// Parses Telic payload given as string and returns object representing the payload, depending on the message type.
        /// </summary>
        /// <param name="payload">Telic payload only, ASCII.</param>
        /// <param name="msgtype">Type of the payload (that is message, see <see cref="TelicMsgContentType"/>).</param>
        /// <returns>Object representing the payload.</returns>
        public static MessagePayload ParsePayload(string payload, TelicMsgContentType msgtype)
        {
            MessagePayload retVal;

            // LoggingData and EventData share the same field layout and are both parsed as
            // EventMessage. Unsupported types throw ArgumentException, which ParseMessage turns
            // into NotTelicMessageException.
            switch (msgtype)
            {
                case TelicMsgContentType.LoggingData:
                case TelicMsgContentType.EventData:
                    EventMessage event1;
                    TelicMessaging.ParsePayload(payload, out event1);
                    retVal = event1;
                    break;
                case TelicMsgContentType.IOConfigStatusResp:
                    StatusMessage status;
                    TelicMessaging.ParsePayload(payload, out status);
                    retVal = status;
                    break;
                case TelicMsgContentType.BasicConfiguration:
                    BasicConfig basconf;
                    VelmefenConfig.ParsePayload(payload, out basconf);
                    retVal = basconf;
                    break;
                case TelicMsgContentType.IPConfig:
                    IPConfig ipcfg;
                    VelmefenConfig.ParsePayload(payload, out ipcfg);
                    retVal = ipcfg;
                    break;
                case TelicMsgContentType.Geofencing:
                    AreaConfig geof;
                    VelmefenConfig.ParsePayload(payload, out geof);
                    retVal = geof;
                    break;
                case TelicMsgContentType.ExpertConifg:
                    Configuration.XConfigs.XpertConfig expert;
                    VelmefenConfig.ParsePayload(payload, out expert);
                    retVal = expert;
                    break;
                default:
                    throw new ArgumentException("Telic messagetype " + msgtype.ToString() + " is not supported.");
            }

            return retVal;
        }

        /// <summary>
        /// Parse payload of a status message.
        /// </summary>
        /// <param name="payload">The payload to parse from.</param>
        /// <param name="statusResp">Parsed status message object.</param>
        /// <returns>Number of bytes parsed from payload.</returns>
        public static int ParsePayload(string payload, out StatusMessage statusResp)
        {
            if (payload == null)
                throw new ArgumentNullException("payload");

            statusResp = new StatusMessage();

            char[] separators = { ',' };
            string[] sepstr = payload.Split(separators);
            bool parseresult = false;
            // Fields are matched by position after splitting on commas. Case 3 consumes the ten
            // GPS fields (3 to 12) and advances i; the "- 1" compensates for the loop increment.
            // Field 22 (accuracy) therefore has to be listed although it is reached only after 21.
            for (int i = 0; i < sepstr.Length; i++)
            {
                string s = sepstr[i];
                switch (i)
                {
                    case 0:
                        statusResp.SWVersion = s;
                        break;
                    case 1:
                        statusResp.GSMFirmware = s;
                        break;
                    case 2:
                        statusResp.IMEI = s;
                        break;
                    case 3:
                        GPSPositionExt gps = new GPSPositionExt();
                        FloatPrecision prec;
                        int parsed = TelicMessaging.ParseExtGPS(sepstr, i, ref gps, out prec);
                        statusResp.GPSData = gps;
                        statusResp.LatLongPrecision = prec;
                        // Example: ParseExtGPS returns 10 at i = 3, so i becomes 12 and the loop
                        // continues with field 13.
                        i = parsed + i - 1;
                        break;
                    case 22:
                        float accuracy;
                        // Unparsable optional numeric fields are silently skipped and keep their
                        // defaults.
                        parseresult = float.TryParse(s, out accuracy);
                        if (parseresult)
                        {
                            statusResp.GPSData.Accuracy = accuracy;
                        }
                        break;
                    case 13:
                        uint mileage;
                        parseresult = uint.TryParse(s, out mileage);
                        if (parseresult)
                        {
                            statusResp.Mileage = mileage;
                        }
                        break;
                    case 14:
                        uint mccmnc;
                        parseresult = uint.TryParse(s, out mccmnc);
                        if (parseresult)
                        {
                            // A parsable MCC/MNC or motion time marks the message as extended,
                            // which controls what MakePayload writes back.
                            statusResp.IsExtended = true;
                            statusResp.MCCMNC = mccmnc;
                        }
                        break;
                    case 15:
                        bool[] inStatus;
                        ParseDigitalIO(s, out inStatus);
                        statusResp.DigitalInputStatus = inStatus;
                        break;
                    case 16:
                        bool[] outStatus;
                        ParseDigitalIO(s, out outStatus);
                        statusResp.DigitalOutputStatus = outStatus;
                        break;
                    case 17:
                        ushort[] analogInputs;
                        parsed = TelicMessaging.ParseAnalogIO(sepstr, i, 3, out analogInputs);
                        statusResp.AnalogInputs = analogInputs;
                        // Three analog inputs occupy fields 17 to 19; i is moved to 19 so the loop
                        // continues at 20. Fewer parsed fields at the end of the payload move i
                        // correspondingly.
                        i = parsed + i - 1;
                        break;
                    case 20:
                        ushort analogOut;
                        parseresult = ushort.TryParse(s, out analogOut);
                        if (parseresult)
                        {
                            statusResp.AnalogOutput = analogOut;
                        }
                        break;
                    case 21:
                        uint motionTime;
                        parseresult = uint.TryParse(s, out motionTime);
                        if (parseresult)
                        {
                            statusResp.IsExtended = true;
                            statusResp.MotionStaticTime = motionTime;
                        }
                        break;
                    default:
                        break;
                }
            }

            // The whole payload counts as parsed, even when trailing fields were ignored.
            return payload.Length;
        }

        /// <summary>
        /// Parses the payload of a number of different messages (WakeUp, Timer, Logging, Position, State change).
        /// </summary>
        /// <param name="payload">The payload to parse from.</param>
        /// <param name="telicLog">Generic message object that can be used as one of those (Data Type A, B, C or D).</param>
        /// <returns>Number of bytes parsed from payload.</returns>
        public static int ParsePayload(string payload, out EventMessage telicLog)
        {
            if (payload == null)
                throw new ArgumentNullException("payload");

            telicLog = new EventMessage();

            char[] separators = { ',' };
            string[] sepstr = payload.Split(separators);
            bool parseresult = false;

            // Fields 0 and 1 (event code and timestamp) are mandatory and throw when invalid; all
            // later fields are optional. A missing or empty timestamp also throws.
            for (int i = 0; i < sepstr.Length; i++)
            {
                string str = sepstr[i];

                switch (i)
                {
                    case 0:
                        byte type;
                        parseresult = byte.TryParse(str, out type);
                        if (parseresult)
                        {
                            telicLog.EventCode = type;
                        }
                        else
                        {
                            throw new NotTelicMessageException("EventCode", payload, null);
                        }
                        break;
                    case 1:
                        DateTime eventTimestamp;
                        // Timestamps are in UTC, format ddMMyyHHmmss. Example: "010203040506" is 1
                        // Feb 2003 04:05:06 UTC; AdjustToUniversal keeps the result in UTC.
                        parseresult = DateTime.TryParseExact(str, "ddMMyyHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out eventTimestamp);
                        if (parseresult)
                        {
                            telicLog.EventTimestamp = eventTimestamp;
                        }
                        else
                        {
                            throw new NotTelicMessageException("EventTimestamp", payload, null);
                        }
                        break;
                    case 2:
                        uint eventInfo;
                        // An empty event info field is valid and means 0.
                        if (str != "")
                        {
                            parseresult = uint.TryParse(str, out eventInfo);
                            // An invalid event info skips the rest of this iteration and leaves
                            // EventInfo at its default; later fields are still parsed.
                            if (!parseresult) continue;
                            telicLog.EventInfo = eventInfo;
                        }
                        else
                        {   // no event info available
                            telicLog.EventInfo = 0;
                        }
                        break;
                    case 3:
                        GPSPositionExt gps = new GPSPositionExt();
                        FloatPrecision prec;
                        int parsed = TelicMessaging.ParseExtGPS(sepstr, i, ref gps, out prec);
                        telicLog.GPSData = gps;
                        telicLog.LatLongPrecision = prec;
                        // Skip past the GPS fields; see the status parser for the index
                        // arithmetic.
                        i = parsed + i - 1;
                        break;
                    case 22:
                        float acc;
                        parseresult = float.TryParse(str, out acc);
                        if (parseresult)
                        {
                            // Accuracy is written back only for extended messages, so a parsed
                            // accuracy marks the message as extended.
                            telicLog.IsExtended = true;
                            telicLog.GPSData.Accuracy = acc;
                        }
                        break;
                    case 13:
                        uint mileage;
                        parseresult = uint.TryParse(str, out mileage);
                        if (parseresult)
                        {
                            telicLog.Mileage = mileage;
                        }
                        break;
                    case 14:
                        uint mccmnc;
                        parseresult = uint.TryParse(str, out mccmnc);
                        if (parseresult)
                        {
                            telicLog.IsExtended = true;
                            telicLog.MCCMNC = mccmnc;
                        }
                        break;
                    case 15:
                        bool[] inStatus;
                        ParseDigitalIO(str, out inStatus);
                        telicLog.DigitalInputStatus = inStatus;
                        break;
                    case 16:
                        bool[] outStatus;
                        ParseDigitalIO(str, out outStatus);
                        telicLog.DigitalOutputStatus = outStatus;
                        break;
                    case 17:
                        ushort[] analogInputs;
                        parsed = TelicMessaging.ParseAnalogIO(sepstr, i, 3, out analogInputs);
                        telicLog.AnalogInputs = analogInputs;
                        i = parsed + i - 1;
                        break;
                    case 20:
                        ushort analogOut;
                        parseresult = ushort.TryParse(str, out analogOut);
                        if (parseresult)
                        {
                            telicLog.AnalogOutput = analogOut;
                        }
                        break;
                    case 21:
                        uint motionTime;
                        parseresult = uint.TryParse(str, out motionTime);
                        if (parseresult)
                        {
                            telicLog.IsExtended = true;
                            telicLog.MotionStaticTime = motionTime;
                        }
                        break;
                    default:
                        break;
                }
            }

            // The whole payload counts as parsed, even when trailing fields were ignored.
            return payload.Length;
        }

        /// <summary>
        /// Makes the Telic payload string of a payload object.
        /// </summary>
        /// <param name="payload">Payload object to make the payload string from.</param>
        /// <returns>Payload ready to be put in a Telic message.</returns>
        public static string MakePayload(MessagePayload payload)
        {
            if (payload == null)
                throw new ArgumentNullException("payload");

            string generatedCommand;

            // ConfigPayloadBase is tested first, so a payload deriving from it is always encoded
            // by VelmefenConfig.
            if (payload is ConfigPayloadBase)
            {
                generatedCommand = VelmefenConfig.MakePayload((ConfigPayloadBase)payload);
            }
            else if (payload is EventMessage)
            {
                generatedCommand = TelicMessaging.MakePayload((EventMessage)payload);
            }
            else
            {
                throw new ArgumentException("Messagepayload of type " + payload.GetType().ToString() + " is not supported.");
            }

            return generatedCommand;
        }

        /// <summary>
        /// Make payload from an event message.
        /// </summary>
        /// <param name="eventMsg">Event message to be made payload from.</param>
        /// <returns>Payload ready to be put in a Telic message.</returns>
        public static string MakePayload(EventMessage eventMsg)
        {
            if (eventMsg == null)
                throw new ArgumentNullException("eventMsg");

            // Extended-only fields (HDOP, VDOP, MCC/MNC, motion time, accuracy) are left empty for
            // non-extended messages, but their commas are always written so the field positions
            // stay fixed for the parser.
            bool isExtended = eventMsg.IsExtended;

            StringBuilder sb = new StringBuilder();

            //EventCode
            sb.Append(eventMsg.EventCode.ToString("D") + ",");

            //Event Timestamp
            sb.Append(eventMsg.EventTimestamp.ToString("ddMMyyHHmmss") + ",");

            //Event Info
            sb.Append(eventMsg.EventInfo + ",");

            //GPS Fix Timestamp
            sb.Append(eventMsg.GPSData.GPSTime.ToString("ddMMyyHHmmss") + ",");

            //Check Precision (default: 6 digits)
            int neededDigits;

            // The fixed-point scale must match the parser: four digits when the message was
            // received with four-digit precision, six otherwise. Example: longitude 8.123456 at
            // six digits becomes 008123456: six-digit values are padded to the nine (latitude:
            // eight) characters by which the parser tells six decimal places. Values are rounded,
            // not truncated.
            if (eventMsg.LatLongPrecision == FloatPrecision.FourDigits)
            {
                neededDigits = (int)Math.Round(eventMsg.GPSData.Longitude * 10000);
            }
            else
            {
                neededDigits = (int)Math.Round(eventMsg.GPSData.Longitude * 1000000);
            }

            sb.Append(neededDigits.ToString(eventMsg.LatLongPrecision == FloatPrecision.FourDigits ? "D" : "D9") + ",");

            if (eventMsg.LatLongPrecision == FloatPrecision.FourDigits)
            {
                neededDigits = (int)Math.Round(eventMsg.GPSData.Latitude * 10000);
            }
            else
            {
                neededDigits = (int)Math.Round(eventMsg.GPSData.Latitude * 1000000);
            }
            sb.Append(neededDigits.ToString(eventMsg.LatLongPrecision == FloatPrecision.FourDigits ? "D" : "D8") + ",");

            //FixType
            int fixType = (int)eventMsg.GPSData.FixType;
            // Fix type is written as its numeric enum value.
            sb.Append(fixType.ToString() + ",");

            //Speed
            neededDigits = (int)eventMsg.GPSData.Speed;
            // Speed and course are truncated to integers and zero-padded to three digits. Example:
            // 45.9 becomes "045".
            sb.Append(neededDigits.ToString("D3") + ",");

            //Course
            neededDigits = (int)eventMsg.GPSData.Course;
            sb.Append(neededDigits.ToString("D3") + ",");

            //Sats in View
            sb.Append(eventMsg.GPSData.SatsInView.ToString("D") + ",");

            //HDOP & VDOP
            if (isExtended)
                sb.Append(eventMsg.GPSData.HDOP.ToString("D"));
            sb.Append(",");

            if (isExtended)
                sb.Append(eventMsg.GPSData.VDOP.ToString("D"));
            sb.Append(",");

            //Altitude
            short altitude = (short)eventMsg.GPSData.Altitude;
            // Altitude is truncated to a short and padded to four digits; negative values keep
            // their minus sign before the padded digits.
            sb.Append(altitude.ToString("D4") + ",");

            //Mileage
            sb.Append(eventMsg.Mileage.ToString("D") + ",");

            //MCC & MNC
            if (isExtended)
                sb.Append(eventMsg.MCCMNC.ToString("D"));
            sb.Append(",");

            //Status inputs
            if (eventMsg.DigitalInputStatus != null)
            {
                for (int i = 0; i < eventMsg.DigitalInputStatus.Length; i++)
                {
                    if (eventMsg.DigitalInputStatus[i])
                    {
                        sb.Append("1");
                    }
                    else
                    {
                        sb.Append("0");
                    }
                }
            }
            sb.Append(",");

            //State outputs
            if (eventMsg.DigitalOutputStatus != null)
            {
                for (int i = 0; i < eventMsg.DigitalOutputStatus.Length; i++)
                {
                    if (eventMsg.DigitalOutputStatus[i])
                    {
                        sb.Append("1");
                    }
                    else
                    {
                        sb.Append("0");
                    }
                }
            }
            sb.Append(",");

            //Analog Sensors
            if (eventMsg.AnalogInputs != null)
            {
                // Always three analog fields with their commas, missing entries left empty; when
                // the array is null the three fields are written empty, so the following fields
                // keep their positions.
                for (int i = 0; i <= 2; i++)
                {
                    if (eventMsg.AnalogInputs.Length - 1 >= i)
                    {
                        sb.Append(eventMsg.AnalogInputs[i].ToString("D"));
                    }
                    sb.Append(",");
                }
            }
            else
            {
                sb.Append(",,,");
            }

            //Analog Output
            if (eventMsg.AnalogOutput != 0)
            {
                sb.Append(eventMsg.AnalogOutput.ToString("D"));
            }
            sb.Append(",");

            //motion time
            if (isExtended)
                sb.Append(eventMsg.MotionStaticTime.ToString("D"));
            sb.Append(",");

            //GPS accuracy in meters
            if (isExtended)
            {
                // Accuracy is the last field and has no trailing comma; it is truncated to whole
                // meters.
                neededDigits = (int)eventMsg.GPSData.Accuracy;
                sb.Append(neededDigits.ToString("D"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Get binary length out of an array of received bytes.
        /// </summary>
        /// <param name="messageBytes">Binary data.</param>
        /// <returns>Binary length of the message. Payload+5.</returns>
        /// <exception cref="System.ArgumentException">Thrown when <paramref name="messageBytes"/> is shorter than 1 Byte.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="messageBytes"/> is null.</exception>
        public static uint GetBinLen(byte[] messageBytes)
        {
            if (messageBytes == null)
                throw new ArgumentNullException("MessageBytes");

            // BitConverter reads two bytes, so an array of exactly one byte still throws there.
            if (messageBytes.Length <= 0)
                throw new ArgumentException("Message too short to get binary length (expected >0).");

            // The length is the first two bytes, little-endian, widened to 32 bits.
            UInt32 binLen = BitConverter.ToUInt16(messageBytes, 0);

            return binLen;
        }

        /// <summary>
        /// Computes length of complete message in case of a TCP network package.
        /// </summary>
        /// <param name="devmsg">Incoming network package.</param>
        /// <returns>Actual packet length of message, where payload size = (actual size) - 5.</returns>
        private static uint ComputeTCPBinLength(DeviceMessage devmsg)
        {
            // The four-byte length prefix and one trailing byte are not part of the length value.
            // Example: 40 received bytes give 35.
            uint binlen = (uint)(devmsg.MessageBytes.Length-5);
            return binlen;
        }

        /// <summary>
        /// Parses biary length and header of a Telic message into <paramref name="header"/>. For Telic TCP messages only.
        /// </summary>
        /// <param name="devmsg">Message we want to parse.</param>
        /// <param name="header">Resulting header which is parsed from the incoming message.</param>
        /// <param name="binLen">Binary length of parsed payload, 0x00 for no payload, 5 minimum value</param>
        /// <returns>Number of bytes parsed.</returns>
        public static int ParseHeader(WelvoVia.Centaur.Common.DeviceMessage devmsg, out MessageHeader header, out UInt32 binLen)
        {
            if (devmsg == null)
                throw new ArgumentNullException("devmsg");

            if (devmsg.MessageBytes == null)
                throw new ArgumentException("devmsg.MessageBytes==null");

            int bytesParsed = 0;
            binLen = 0;

            // For TCP the first four bytes hold the binary length; for other media nothing is
            // skipped.
            bytesParsed += TelicMessaging.ParseHeaderBinLen(devmsg, out binLen);
            // The header is parsed from the text after the length prefix, so the returned count
            // covers both.
            bytesParsed += TelicMessaging.ParseHeaderExact(devmsg.GetMessage().Substring(bytesParsed), out header);

            return bytesParsed;
        }

        /// <summary>
        /// Parses a Telic message in binary representation into a <see cref="VelmefenMessage"/> object. For Telic TCP messages only.
        /// </summary>
        /// <param name="devmsg">Message we want to parse.</param>
        /// <param name="telicMsg">Resulting <see cref="VelmefenMessage"/> with header and payload objects extracted from the incoming message.</param>
        /// <returns>Length of parsed binary message.</returns>
        /// <exception cref="NotTelicMessageException">Thrown when the parameter is not a valid Telic message.</exception>
        /// <exception cref="IncompleteMessageException">Thrown when the received binary data is shorter then indicated by binary length.</exception>
        public static int ParseMessage(WelvoVia.Centaur.Common.DeviceMessage devmsg, out VelmefenMessage telicMsg)
        {
            //checks
            if (devmsg == null)
                throw new ArgumentNullException("devmsg");

            if (devmsg.MessageBytes == null)
                throw new ArgumentException("devmsg.MessageBytes==null");

            //parse
            int bytesParsed = devmsg.MessageBytes.Length;
            telicMsg = new VelmefenMessage();
            MessageHeader header;
            UInt32 binLen;
            bytesParsed -= ParseHeader(devmsg, out header, out binLen);
            //parsing over, save in out param
            telicMsg.BinLength = binLen;
            telicMsg.Header = header;
            telicMsg.Medium = devmsg.Medium;

            // Throws IncompleteMessageException so the caller can wait for more TCP data before
            // parsing the payload.
            ValidateBinLen(devmsg, binLen);

            int payloadStartIndex = devmsg.MessageBytes.Length - bytesParsed;

            // Nothing after the header, or a NUL right after it, means no payload; only
            // acknowledge responses may come without one.
            if (bytesParsed == 0 || devmsg.MessageBytes[payloadStartIndex] == 0)
            {
                if (!IsSet(header.MsgCodeMotivation, TelicMsgMotivation.AckResponse))
                    throw new NotTelicMessageException("Message has no payload, but it is no acknowledge response (which does not need a payload).");
            }
            else
            {
                string payload = devmsg.GetMessage().Substring(payloadStartIndex);
                // Drop the trailing NUL terminator so it does not end up in the last field.
                if (payload[payload.Length - 1] == 0) payload = payload.Substring(0, payload.Length - 1);

                try
                {
                    telicMsg.Payload = ParsePayload(payload, header.MsgCodeContent);
                }
                catch (ArgumentException ae)
                {
                    // Wrap payload errors so callers only have to handle NotTelicMessageException
                    // for malformed data.
                    throw new NotTelicMessageException("Message payload could not be parsed (header: " + telicMsg.Header.ToString() + ").", payload, ae);
                }
            }

            // The whole received buffer is reported as consumed.
            return devmsg.MessageBytes.Length;
        }

        /// <summary>
        /// Validates the binary length of a device message according to the actual lenth of the incoming (string) message. For TCP-messages only!
        /// </summary>
        /// <param name="devmsg">Message we want to validate against.</param>
        /// <param name="receivedBinLen">parsed binary message length. Could be missing or truncated.</param>
        /// <exception cref="IncompleteMessageException">Thrown when the number of received bytes is smaller than indicated by the binary length..</exception>
        public static void ValidateBinLen(DeviceMessage devmsg, UInt32 receivedBinLen)
        {
            // Only TCP messages carry a binary length to check against.
            if (devmsg.Medium != TransportMedium.TCP)
                return;

            UInt32 computedBinLen = TelicMessaging.ComputeTCPBinLength(devmsg);

            // check if there is the whole message available
            if (computedBinLen < receivedBinLen)
            {
                throw new IncompleteMessageException("Expected a binary message length of " + receivedBinLen + ", but message length is only " + computedBinLen + ".");
            }
        }

        /// <summary>
        /// Parses Telic message header not including SYNCH, with limited error checking.
        /// </summary>
        /// <param name="header">Resulting header, only valid (not null) if parsing was successful. MsgIndexCount, MsgCode and DeviceIdentifier must not be null.</param>
        /// <returns>Number of bytes parsed.</returns>
        /// <param name="msg">Network message without SYNCH and Length (binary, first four bytes in a regular message from device).</param>
        public static int ParseHeaderExact(string msg, out MessageHeader header)
        {
            if (msg == null)
                throw new ArgumentNullException("msg");

            int bytes = 0;

            // MsgID and MsgCode
            byte msgID;
            byte msgCode;
            // The first four characters are the message number and code; the device identifier
            // follows directly.
            bytes += ParseHeaderNumbers(msg, out msgID, out msgCode);

            //Device ID
            string deviceIdentifier;
            bytes += ParseHeaderDeviceIdentifier(msg.Substring(bytes), out deviceIdentifier);

            // We successfully parsed it
            header = new MessageHeader();
            header.MsgCode = msgCode;
            header.MsgID = msgID;
            header.DeviceIdentifier = deviceIdentifier;

            return bytes;
        }

        /// <summary>
        /// Parses binary length of a message received over TCP.
        /// </summary>
        /// <param name="devmsg">Message containing binary length and other data.</param>
        /// <param name="binLen">Parsed binary length.</param>
        /// <returns>Number of bytes parsed. Zero or 4.</returns>
        public static int ParseHeaderBinLen(DeviceMessage devmsg, out UInt32 binLen)
        {
            if (devmsg == null)
                throw new ArgumentNullException("devmsg");

            if (devmsg.MessageBytes == null)
                throw new ArgumentException("devmsg.MessageBytes==null");

            int bytesParsed = 0;

            if (devmsg.Medium == TransportMedium.TCP)
            {
                if (devmsg.MessageBytes.Length < 4) throw new IncompleteMessageException("Message length < 4, can't parse binary length.");

                // There are no numbers above 255!!
                if (devmsg.MessageBytes[2] == '\0' || devmsg.MessageBytes[3] == '\0')
                {
                    //has TCP format
                    binLen = TelicMessaging.GetBinLen(devmsg.MessageBytes);

                    // A zero length cannot describe a valid header, so it is treated as not being
                    // a Telic message.
                    if (binLen == 0) throw new NotTelicMessageException("Binary length must not be zero.", devmsg, null);

                    //skip binLength
                    bytesParsed += 4;

                    return bytesParsed;
                }
                else
                {
                    throw new NotTelicMessageException("Binary length in message sent by " + devmsg.Medium.ToString() + " is not followed by 2x binary 0. Probably no binary length was transmitted.");
                }
            }
            else
            {
                // Non-TCP media have no length prefix; zero bytes are consumed.
                binLen = 0;
            }

            return bytesParsed;
        }

        public static bool TryParseHeaderNumbers(string msg, out byte msgNumber, out byte msgCode, out int bytesParsed)
        {
            bytesParsed = 0;
            msgNumber = 0;
            msgCode = 0;

            // The header numbers need four characters: two decimal digits for the message number
            // and two hex digits for the code.
            if (msg.Length < 4)
                return false;

            string msgNumberString = msg.Substring(0, 2);
            string msgCodeString = msg.Substring(2, 2);

            // The message number is decimal while the code is hexadecimal. Example: "0735" gives
            // number 7 and code 0x35. Byte.TryParse tolerates signs and surrounding spaces in
            // these two characters.
            if (!Byte.TryParse(msgNumberString, out msgNumber))
            {
                return false;
            }
            // bytesParsed reflects how far parsing got even when the call returns false.
            bytesParsed += 2;

            if (!Byte.TryParse(msgCodeString, System.Globalization.NumberStyles.HexNumber, null, out msgCode))
            {
                return false;
            }
            bytesParsed += 2;

            return true;
        }

        /// <summary>
        /// Parses the message number (attr: MsgID) and the message code (attr: MsgCode). 
        /// </summary>
        /// <param name="msg">Telic string message.</param>
        /// <param name="msgNumber">Telic message number.</param>
        /// <param name="msgCode">Telic message code.</param>
        /// <returns>Number of parsed bytes (4).</returns>
        public static int ParseHeaderNumbers(string msg, out byte msgNumber, out byte msgCode)
        {
            if (msg.Length < 4)
                throw new IncompleteMessageException("Message too short (<4) to parse header.");

            int bytesParsed;
            if (!TryParseHeaderNumbers(msg, out msgNumber, out msgCode, out bytesParsed))
            {
                //not a telic message
                throw new NotTelicMessageException(String.Format("Message {0} is not a Telic header: MsgNumber or MsgCode are invalid.", msg), msg);
            }

            return bytesParsed;
        }

        /// <summary>
        /// Parse DeviceIdentifier, expected to be a 15 digit IMEI number or 6 digit Centaur number.
        /// </summary>
        /// <param name="msg">Telic message string with device identifier at start position including trailing \0.</param>
        /// <param name="deviceIdentifier">Resulting device identifier.</param>
        /// <returns>Number of parsed bytes.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="msg"/> is null.</exception>
        /// <exception cref="IncompleteMessageException">Thrown when <paramref name="msg"/> is too short. Has to be at least 6 digits/chars.</exception>
        /// <exception cref="NotTelicMessageException">Thrown when device identifier could not be parsed (includes too short messages).</exception>
        public static int ParseHeaderDeviceIdentifier(string msg, out String deviceIdentifier)
        {
            if (msg == null)
                throw new ArgumentNullException("msg");

            if (msg.Length < 6)
                throw new IncompleteMessageException("Message too short to parse device identifier.");


            // The identifier length is taken from the run of leading digits: 15 or more means an
            // IMEI, 6 to 14 a six-digit number. Digits beyond the chosen length stay unparsed.
            int devIDStop = FindFirstNonDigit(msg, 0);

            int bytesParsed = 0;
            if (devIDStop >= 15)
            {
                //is IMEI
                deviceIdentifier = msg.Substring(0, 15);
                bytesParsed += 15;
            }
            else if (devIDStop >= 6)
            {
                //is 6 digit telic number
                deviceIdentifier = msg.Substring(0, 6);
                bytesParsed += 6;
            }
            else
            {
                //is too short
                throw new NotTelicMessageException(String.Format("Message {0} is not a Telic header: MsgIdentifier could not be parsed.", msg), msg);
            }

            return bytesParsed;
        }

        private static int FindFirstNonDigit(string str, int startIndex)
        {
            int i = startIndex;
            for (; i < str.Length; i++)
            {
                // Stops at the first non-digit; returns the string length if all remaining
                // characters are digits.
                if (!Char.IsDigit(str, i)) break;
            }
            return i;
        }
        #endregion

        #region Making functions
        /// <summary>
        /// Parses Telic payload given as string and returns object containing the parsed data. Payload includes SYNCH, but not length.
        /// </summary>
        /// <param name="msg">Complete network message, including SYNCH, but without length).</param>
        /// <param name="initSequence">Specialized object containing the parsed data.</param>
        /// <returns>Number of parsed bytes.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="msg"/> is null.</exception>
        /// <exception cref="IncompleteMessageException">Thrown when message is shorter than 26 bytes, too short for an init sequence (see <see cref="IsInitSequence"/>).</exception>
        /// <exception cref="NotTelicMessageException">Thrown if init sequence is invalid.</exception>
        public static int ParseMessage(string msg, out InitSequence initSequence)
        {
            if (msg == null)
            {
                throw new ArgumentNullException("msg");
            }
            else if (msg.Length < 26)
            {
                throw new IncompleteMessageException("Initsequence is too short (<26).", msg, null);
            }

            InitSequence parsed = new InitSequence();

            // An init sequence has exactly four '|'-separated parts: product ID plus device
            // identifier, MCC, MNC, software version.
            string[] sepstr = msg.Split(new char[] { '|' });
            if (sepstr.Length != 4)
            {
                throw new NotTelicMessageException(String.Format("Telic init sequence has to consist of four parts: '{0}'.", msg), msg);
            }

            if (sepstr[0].Length < 5)
            {
                throw new NotTelicMessageException(String.Format("Message is not a telic init sequence, parsing product ID failed: '{0}'.", msg), msg);
            }

            // The first four characters are the product ID; the rest of the first part is the
            // device identifier.
            parsed.ProductID = sepstr[0].Substring(0, 4);
            parsed.DeviceIdentifier = sepstr[0].Substring(4, sepstr[0].Length - 4);

            try
            {
                // Empty or non-numeric MCC/MNC fields throw FormatException, converted below to
                // NotTelicMessageException.
                parsed.MCC = uint.Parse(sepstr[1]);
                parsed.MNC = uint.Parse(sepstr[2]);
            }
            catch (FormatException fe)
            {
                throw new NotTelicMessageException(String.Format("Telic init sequence invalid: Wrong format of MCC ('{0}') or MNC ('{1}')", sepstr[1], sepstr[2]), msg, fe);
            }
            catch (OverflowException oe)
            {
                throw new NotTelicMessageException(String.Format("Telic init sequence invalid: invalid ranges of MCC (0 <= mcc <= 255) or MNC (mnc>0, uint)", sepstr[1], sepstr[2]), msg, oe);
            }

            // Strip the NUL terminator sent after the software version.
            parsed.SWVersion = sepstr[3].TrimEnd(new char[] { '\0' });

            initSequence = parsed;

            return msg.Length;
        }

        /// <summary>
        /// Make a network command containing an <see cref="InitSequence"/>.
        /// </summary>
        /// <param name="initseq">Init sequence from which the network message will be created.</param>
        /// <returns>Binary network message contining the inti sequence.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="initseq"/> is null.</exception>
        /// <exception cref="ArgumentException">Propety of parameter pbject is null.</exception>
        public static DeviceMessage MakeMessage(InitSequence initseq)
        {
            //Checks
            if (initseq == null)
                throw new ArgumentNullException("initseq");

            if (initseq.DeviceIdentifier == null)
                throw new ArgumentException("initseq.DeviceIdentifier == null");

            if (initseq.ProductID == null)
                throw new ArgumentException("initseq.ProductID == null");

            if (initseq.SWVersion == null)
                throw new ArgumentException("initseq.TelicSoftwareVersion == null");


            DeviceMessage retVal = new DeviceMessage();
            retVal.Medium = TransportMedium.TCP;

            //Generation
            int messageLength;
            // The identifier is normalised to 15 characters for IMEI-length values and 6
            // otherwise. Example: "1234" becomes "001234"; a 17-character value loses its first
            // two characters.
            if (initseq.DeviceIdentifier.Length >= 15)
            {
                messageLength = 15;
            }
            else
            {
                messageLength = 6;
            }

            //left pad (if too short) or left remove (if too long) for a fixed device identifier length of 15 or 6
            string paddedDeviceIdentifier = initseq.DeviceIdentifier;
            if (initseq.DeviceIdentifier.Length < messageLength)
            {
                paddedDeviceIdentifier = paddedDeviceIdentifier.PadLeft(messageLength, '0');
            }
            else if (initseq.DeviceIdentifier.Length > messageLength)
            {
                paddedDeviceIdentifier = paddedDeviceIdentifier.Remove(0, paddedDeviceIdentifier.Length - messageLength);
            }

            // MCC is padded to three digits and MNC to two, then the message is NUL-terminated as
            // received init sequences are.
            string convertedString = initseq.ProductID.ToString() + paddedDeviceIdentifier + "|" + initseq.MCC.ToString("D3") + "|" + initseq.MNC.ToString("D2") + "|" + initseq.SWVersion + "\0";

            retVal.MessageBytes = retVal.Encode(convertedString);

            return retVal;
        }

        /// <summary>
        /// Make a device message carrying a telic message.
        /// </summary>
        /// <param name="telicMsg">VelmefenMessage consisting of header and payload.</param>
        /// <returns>Encoded message ready to be processed by layers on lower level.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="telicMsg"/> is null.</exception>
        /// <exception cref="ArgumentException">If the <paramref name="telicMsg"/> has any null propeties.</exception>
        public static DeviceMessage MakeMessage(VelmefenMessage telicMsg)
        {
            if (telicMsg == null)
                throw new ArgumentNullException("telicMsg");

            if (telicMsg.Header == null)
                throw new ArgumentException("telicMsg has to have at least a header not being null.");

            //make header and payload
            string header = MakeHeader(telicMsg.Header);
            string payload;

            try
            {
                if (telicMsg.Payload != null) 
                    payload = MakePayload(telicMsg.Payload); 
                else 
                    payload = String.Empty;
            }
            catch (ArgumentException ex)
            {
                throw new NotTelicMessageException("Error making payload.", telicMsg, ex);
            }

            //compute length and create packet
            string message = header + payload;
            // BinLength covers header and payload only, not the prefix or terminator.
            telicMsg.BinLength = (UInt32)message.Length;

            int lengthNeeded = message.Length;
            // Non-SMS messages get a four-byte length prefix and one trailing NUL, hence 5 extra
            // bytes.
            if (telicMsg.Medium != TransportMedium.SMS)
            {
                lengthNeeded += 5;
            }

            DeviceMessage retVal = new DeviceMessage();
            retVal.MessageBytes = new byte[lengthNeeded];
            retVal.Medium = telicMsg.Medium;

            //add binary length
            int startPos;
            if (telicMsg.Medium != TransportMedium.SMS)
            {
                // Only the low byte of the length is written, so longer messages cannot be
                // expressed.
                if (message.Length > 255)
                    throw new NotTelicMessageException(String.Format("Generated message is too long. Only lengths < 256 are supported. Probably payload is too long ('{0}').", payload), telicMsg, null);

                // The remaining prefix bytes are zero; receivers rely on this to recognise the
                // prefix (see ParseHeaderBinLen).
                retVal.MessageBytes[0] = (byte)telicMsg.BinLength;
                retVal.MessageBytes[1] = 0;
                retVal.MessageBytes[2] = 0;
                retVal.MessageBytes[3] = 0x00;

                startPos = 4;

                // Trailing NUL terminator; the array is already zeroed, so this only makes the
                // format explicit.
                retVal.MessageBytes[lengthNeeded - 1] = 0;
            }
            else
            {
                startPos = 0;

                // SMS messages are limited to 160 characters and have no prefix or terminator.
                if (message.Length > 160)
                    throw new NotTelicMessageException(String.Format("Generated SMS message is too long. Only lengths < 160 are supported. Probably payload is too long ('{0}').", payload), telicMsg, null);
            }

            //copy header and payload to retVal
            Array.Copy(retVal.Encode(message), 0,
                       retVal.MessageBytes, startPos, message.Length);

            return retVal;
        }

        /// <summary>
        /// Checks if a string is a Telic init sequence (which is
        /// [device identifier](|[MCC]3)|[MNC]2|[sw version]). Insensitive to byte order.
        /// </summary>
        /// <param name="msg">Telic string message which may or may not be an init message.</param>
        /// <returns>True if message is init sequence.</returns>
        public static bool IsInitSequence(string msg)
        {
            if (msg == null)
                throw new ArgumentNullException("msg");

            // A NUL in the first four characters means a binary length prefix, so it is a protocol
            // message, not an init sequence.
            if (msg.Length >= 4 && msg.Substring(0, 4).Contains("\0"))
                return false;

            int firstDelim = msg.IndexOf("|");
            // The first delimiter must come within 22 characters: four of product ID plus at most
            // an 18-character identifier.
            if (firstDelim > 22 || firstDelim < 0)
            {
                return false;
            }

            if (msg.Split(new char[] { '|' }).Length != 4)
            {
                return false;
            }

            // Accepted total lengths range from 26 to 45 characters.
            if (msg.Length < 26 || msg.Length > 45)
                return false;
            return true;
        }

        /// <summary>
        /// Checks if a string is the beginning of a Telic init sequence by checking first delimiter '|' and 
        /// counting ocurance of further delimiters. Insensitive to byte order.
        /// </summary>
        /// <param name="msg">Telic string message which may or may not be an init message.</param>
        /// <returns>True if message could be init sequence.</returns>
        public static bool IsBeginningOfInitSequence(string msg)
        {
            if (msg == null)
                throw new ArgumentNullException("msg");

            if (msg.Length >= 4 && msg.Substring(0, 4).Contains("\0"))
                return false;

            int firstDelim = msg.IndexOf("|");
            // More lenient than IsInitSequence so that a partially received init sequence can be
            // recognised early.
            if (firstDelim > 30 || firstDelim < 0)
                return false;

            int maxLength = 50; // a little higher than final length (38 + 1 + 3 + 2 + 4?(sw ver) + 2(end))
            int checkLength = (int)Math.Min(maxLength, msg.Length);
            // Only the first 50 characters are checked, so trailing data from a following packet
            // does not change the delimiter count.
            if (msg.Substring(0, checkLength).Split(new char[] { '|' }).Length != 4)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if a string is the beginning of a Telic protocol message by checking the message number, the message code
        /// and the first six characters of the device identifier (three hex numbers each of two chars length).
        /// </summary>
        /// <param name="msg">Telic string message.</param>
        /// <returns>True if message could be a protocol message.</returns>
        public static bool IsBeginningOfProtocolMsg(string msg)
        {
            if (msg == null)
                throw new ArgumentNullException("msg");

            if (msg.Length < 10)
            {
                return false;
            }

            int i = 0;

            //for TCP remove first 4 chars since they are a binary length - not parsed here
            if (msg.Substring(0, 4).Contains("\0"))
            {
                i = 4;
            }

            byte msgNumber;
            byte msgCode;
            int bytesParsed;

            if (!TelicMessaging.TryParseHeaderNumbers(msg.Substring(i), out msgNumber, out msgCode, out bytesParsed))
                return false;


            //check 6 digit identifier
            for (int k = 0; k < 3; k++)
            {
                //check lenght
                if (msg.Length < i + bytesParsed + 2)
                {
                    return false;
                }
                //check if its a hex number (containt 0-9 or A-F)
                byte bt;
                if (!Byte.TryParse(msg.Substring(i + bytesParsed, 2), System.Globalization.NumberStyles.HexNumber, null, out bt))
                    return false;

                bytesParsed += 2;
            }

            return true;
        }

        /// <summary>
        /// Generates the header of an acknowledge response to an incoming message.
        /// </summary>
        /// <param name="incoming">Header of the incoming message.</param>
        /// <param name="ackRespHeader">Resulting header with the acknowledge response flag set and the command flag cleared.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="incoming"/> is null.</exception>
        public static void GenerateAck(MessageHeader incoming, out MessageHeader ackRespHeader)
        {
            if (incoming == null)
                throw new ArgumentNullException("incoming");

            ackRespHeader = new MessageHeader();
            ackRespHeader.DeviceIdentifier = incoming.DeviceIdentifier;
            ackRespHeader.MsgID = incoming.MsgID;
            ackRespHeader.MsgCode = incoming.MsgCode;

            // The acknowledge keeps the incoming ID, code and identifier so the device can match
            // it to its request; only the motivation flags change.
            ackRespHeader.MsgCodeMotivation |= TelicMsgMotivation.AckResponse;
            ackRespHeader.MsgCodeMotivation &= ~TelicMsgMotivation.Comand;
        }

        /// <summary>
        /// Creates the output string (which is not binary) of a Telic message header.
        /// </summary>
        /// <param name="header">Telic message header.</param>
        /// <returns>String of Telic header WITHOUT leading binary length.</returns>
        /// <exception cref="ArgumentNullException">If header is null.</exception>
        /// <exception cref="NotTelicMessageException">Is not a valid Telic header because either MsgID is out of bounds or DeviceIdentifier is empty.</exception>
        public static string MakeHeader(MessageHeader header)
        {
            if (header == null)
                throw new ArgumentNullException("header");
            // MsgID is written as two decimal digits, so values above 99 cannot be encoded. The
            // byte type already rules out negatives.
            if (header.MsgID > 99 || header.MsgID < 0)
                throw new NotTelicMessageException("header.MsgID has to be in the range of 0 <= MsgID <= 99. MsgID is " + header.MsgID);
            if (String.IsNullOrEmpty(header.DeviceIdentifier))
                throw new NotTelicMessageException("header.DeviceIdentifier mustn't be empty.");

            string converted;

            byte msgNumber = header.MsgID;

            // Same layout as parsed by ParseHeaderExact: two decimal digits, two hex digits, then
            // the identifier. Example: ID 7, code 0x35 and "123456" give "0735123456".
            converted = msgNumber.ToString("D2") + header.MsgCode.ToString("X2") + header.DeviceIdentifier;

            return converted;
        }

        /// <summary>
        /// Prüft die Daten eines Logging-Telegramms auf Plausibilität.
        /// </summary>
        public static bool IsPlausibleData(EventMessage evmsg)
        {
            // Event codes must be in 1 to 99.
            if (evmsg.EventCode > 99 || evmsg.EventCode == 0)
                return false;

            // Coordinates are checked against the geographic ranges only; 0/0 counts as plausible.
            if (evmsg.GPSData == null)
                return false;

            //latitude > 90
            if (evmsg.GPSData.Latitude < -90 || evmsg.GPSData.Latitude > 90)
                return false;

            //longitude > 180
            if (evmsg.GPSData.Longitude < -180 || evmsg.GPSData.Longitude > 180)
                return false;

            return true;
        }
        #endregion

        #region Parsing helper functions

        /// <summary>
        /// Parses the SCFGI GPS data fields and stores them in a new <see cref="GPSPositionExt"/> object.
        /// </summary>
        /// <param name="sepstr">Full splitted string of the complete payload.</param>
        /// <param name="startIndex">Index were GPS fields start.</param>
        /// <returns>Number of parsed GPS fields.</returns>
        private static int ParseExtGPS(string[] sepstr, int startIndex, ref GPSPositionExt gps, out FloatPrecision gpsPrec)
        {
            int count = 10;
            // Ten GPS fields are expected; a shorter payload parses only those present, and the
            // return value tells the caller how far to skip.
            if (count > sepstr.Length - startIndex) count = sepstr.Length - startIndex;

            // Fields that cannot be parsed keep the values already in gps.
            if (gps == null) gps = new GPSPositionExt();
            gpsPrec = FloatPrecision.SixDigits;

            //Datum/Zeit(10)
            bool parseResult;
            for (int idx = 0; idx < count; idx++)
            {
                string str = sepstr[idx + startIndex];

                switch (idx)
                {
                    case 0:
                        DateTime gpsTime;
                        // The GPS time is mandatory and uses the same UTC format as the event
                        // timestamp.
                        parseResult = DateTime.TryParseExact(str, "ddMMyyHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out gpsTime);
                        if (parseResult)
                        {
                            gps.GPSTime = gpsTime;
                        }
                        else
                        {
                            throw new NotTelicMessageException("GPSTime");
                        }
                        break;
                    case 1:
                        float single;
                        parseResult = Single.TryParse(str, out single);
                        if (parseResult)
                        {
                            // Nine or more characters mean six decimal places; shorter values are
                            // treated as four places, and the message is then flagged as
                            // four-digit precision so MakePayload encodes it the same way.
                            // Example: "8123456" (7 chars) gives 812.3456 for longitude. A leading
                            // minus counts toward the length.
                            if (str.Length >= 9)
                            {
                                gps.Longitude = single / 1000000f;
                            }
                            else
                            {
                                //bugfix for telic bin devices: sometimes a value of e.g. 43.412345 is sent with only 4 digits not including the dot: 434123456, should be 434120000
                                gps.Longitude = single / 10000f;
                                gpsPrec = FloatPrecision.FourDigits;
                            }
                        }
                        else
                        {
                            throw new NotTelicMessageException("Longitude");
                        }
                        break;
                    case 2:
                        parseResult = Single.TryParse(str, out single);
                        if (parseResult)
                        {
                            // Latitude uses a threshold of eight characters, one less than
                            // longitude because it has one digit fewer before the decimal point.
                            // Example: "48123456" gives 48.123456, "481234" gives 48.1234.
                            if (str.Length >= 8)
                            {
                                gps.Latitude = single / 1000000f;
                            }
                            else
                            {
                                //bugfix for telic bin devices: sometimes a value of e.g. 43.412345 is sent with only 4 digits not including the dot: 434123456, should be 434120000
                                gps.Latitude = single / 10000f;
                                gpsPrec = FloatPrecision.FourDigits;
                            }
                        }
                        else
                        {
                            throw new NotTelicMessageException("Latitude");
                        }
                        break;
                    case 3:
                        byte fixType;
                        parseResult = Byte.TryParse(str, out fixType);
                        if (parseResult)
                        {
                            // Only 2 and 3 map to a fix; every other parsable value means no fix,
                            // and an unparsable value leaves the fix type unchanged.
                            if (fixType == 2)
                                gps.FixType = GPSFixType.Fix2D;
                            else if (fixType == 3)
                                gps.FixType = GPSFixType.Fix3D;
                            else
                                gps.FixType = GPSFixType.NoFix;
                        }
                        break;
                    case 4:
                        parseResult = Single.TryParse(str, out single);
                        if (parseResult)
                        {
                            gps.Speed = single;
                        }
                        break;
                    case 5:
                        parseResult = Single.TryParse(str, out single);
                        if (parseResult)
                        {
                            gps.Course = single;
                        }
                        break;
                    case 6:
                        byte numSats;
                        parseResult = Byte.TryParse(str, out numSats);
                        if (parseResult)
                        {
                            gps.SatsInView = numSats;
                        }
                        break;
                    case 7:
                        byte hdop;
                        parseResult = Byte.TryParse(str, out hdop);
                        if (parseResult)
                        {
                            gps.HDOP = hdop;
                        }
                        break;
                    case 8:
                        byte vdop;
                        parseResult = Byte.TryParse(str, out vdop);
                        if (parseResult)
                        {
                            gps.VDOP = vdop;
                        }
                        break;
                    case 9:
                        parseResult = Single.TryParse(str, out single);
                        if (parseResult)
                        {
                            gps.Altitude = single;
                        }
                        break;
                    default:
                        break;
                }
            }

            return count;
        }

        /// <summary>
        /// Parses a binary encoded digital IO field. Each bit corresponds a boolean value, with the one at the str[0] beeing the first (either input or output status ).<br/>
        /// Example: "0011" => [false,false,true,true] 
        /// </summary>
        /// <param name="str">Status value, that is a binary number.</param>
        /// <param name="ioStatus">Array with either 0 or 1.</param>
        private static void ParseDigitalIO(string str, out bool[] ioStatus)
        {
            // The array length equals the field length; an empty field gives an empty array. Any
            // character other than '1' counts as false.
            ioStatus = new bool[str.Length];
            for (int statusIndex = 0; statusIndex < str.Length; statusIndex++)
            {
                if (str[statusIndex] == '1')
                {
                    ioStatus[statusIndex] = true;
                }
                else
                {
                    ioStatus[statusIndex] = false;
                }
            }
        }

        /// <summary>
        /// Parses analog IO (voltage) fields. Can return less numbered array or empty array on under-/overflow.
        /// </summary>
        /// <param name="sepstr">Full splitted string of the complete payload.</param>
        /// <param name="indexStart">Index to start reading from.</param>
        /// <param name="count">Number of analog IOs following.</param>
        /// <param name="analogIOs">Array with numerical values (between 0 and 4096).</param>
        /// <returns>number of fields parsed.</returns>
        private static int ParseAnalogIO(string[] sepstr, int indexStart, int count, out ushort[] analogIOs)
        {
            // Returns count even when no field exists, so the caller's index still skips the
            // analog positions.
            int parsedBytes = count;

            if (sepstr == null)
                throw new ArgumentNullException("sepstr");

            // No fields left: return a zero-filled array of the full count.
            if (indexStart >= sepstr.Length)
            {
                //no parsing possible, no analog ios:  sepstr[indexStart] throws an IndexOutOfBounds exception
                analogIOs = new ushort[parsedBytes];
                return parsedBytes;
            }

            //handle undefs
            if (sepstr.Length < count + indexStart) //array to short or last is incomplete
            {
                parsedBytes = sepstr.Length - indexStart;
            }

            analogIOs = new ushort[parsedBytes];

            for (int i = 0; i < parsedBytes; i++)
            {
                // Unparsable values become 0 because TryParse writes 0 on failure.
                UInt16.TryParse(sepstr[i + indexStart], out analogIOs[i]);
            }

            return parsedBytes;
        }
        #endregion
    }
}
