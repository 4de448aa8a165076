/*
 * Feeds byte streams, built from text bodies and binary payloads, through a ProtocolHandler
 * holding one VelmefenProtocol, and collects every parsed message from the DeviceMsgProcessed
 * event. The cases cover a TCP stream with an init sequence ahead of a framed event, an
 * acknowledgement built and parsed back, a malformed frame that is skipped while a partial frame
 * is held back, SMS bodies with no frame around them, a made message parsed back field by field,
 * and a binary event plus a maintenance block. Imei is internal because the device register tests
 * reuse it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NUnit.Framework;
using TrackingDevices.Positioning;
using TrackingDevices.Velmefen;
using TrackingDevices.Velmefen.Maintenance;
using TrackingDevices.Velmefen.Messaging;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.DeviceProtocols;

namespace WelvoVia.Tests.Protocols
{
    /// <summary>
    /// Telic/Velmefen frames over TCP and SMS, through ProtocolHandler as the communicators use it.
    /// </summary>
    [TestFixture]
    public class VelmefenProtocolTests
    {
        internal const string Imei = "356000000000001";
        // code, time, info, GPS time, lon, lat, fix, speed, course, sats, HDOP, VDOP, altitude,
        // mileage, MCCMNC, DIN, DOUT, AIN x3, AOUT, motion time, accuracy
        private const string GpsAndRest = "140326102955,008123456,48123456,3,045,180,9,1,2,0510,123456,26201,1010,01,100,200,300,5,60,12";

        /// <summary>
        /// Frames a text body for TCP: byte 0 holds the length of the body plus the binary tail,
        /// bytes 1 to 3 stay zero, the payload starts at offset 4, and one zero byte ends the
        /// frame. A 40-character body with no tail gives a 45-byte frame with 40 in byte 0. The
        /// cast keeps only the low byte, so a payload must stay under 256 bytes.
        /// </summary>
        internal static byte[] TcpFrame(string body, params byte[] binaryTail)
        {
            byte[] text = Encoding.ASCII.GetBytes(body);
            byte[] frame = new byte[4 + text.Length + binaryTail.Length + 1];
            frame[0] = (byte)(text.Length + binaryTail.Length);
            text.CopyTo(frame, 4);
            binaryTail.CopyTo(frame, 4 + text.Length);
            return frame;
        }

        internal static List<DeviceMsgContainer> Process(DeviceProtocol protocol, byte[] bytes, TransportMedium medium)
        {
            // Each call uses a new handler, so no instance state from an earlier parse is shared
            // with this one.
            ProtocolHandler handler = new ProtocolHandler();
            handler.SupportedProtocols.Add(protocol);
            List<DeviceMsgContainer> parsed = new List<DeviceMsgContainer>();
            handler.DeviceMsgProcessed += (s, e) => parsed.Add(e.Message);
            handler.ProcessMessage(new DeviceMessage(bytes, medium, 3));
            return parsed;
        }

        private static void AssertPosition(GPSPositionExt gps)
        {
            // The expected values come from GpsAndRest: its time field gives the GPS time in UTC,
            // the coordinate fields are millionths of a degree (008123456 gives 8.123456), and fix
            // 3 maps to Fix3D.
            Assert.AreEqual(new DateTime(2026, 3, 14, 10, 29, 55, DateTimeKind.Utc), gps.GPSTime);
            Assert.AreEqual(DateTimeKind.Utc, gps.GPSTime.Kind);
            Assert.AreEqual(8.123456, gps.Longitude, 1e-5);
            Assert.AreEqual(48.123456, gps.Latitude, 1e-5);
            Assert.AreEqual(GPSFixType.Fix3D, gps.FixType);
            Assert.AreEqual(45f, gps.Speed);
            Assert.AreEqual(180f, gps.Course);
            Assert.AreEqual(9, gps.SatsInView);
            Assert.AreEqual(510f, gps.Altitude);
            // Accuracy is the last field of GpsAndRest, so a correct value shows that every field
            // before it was read in its place.
            Assert.AreEqual(12f, gps.Accuracy);
        }

        [Test, Timeout(10000)]
        public void TcpStreamWithInitSequenceAndEventIsSplitParsedAndAcknowledged()
        {
            VelmefenProtocol protocol = new VelmefenProtocol();
            // The init sequence is plain text ended by a zero byte, and the event frame follows it
            // in the same buffer, so the handler must find where the text ends before it reads the
            // length-prefixed frame.
            byte[] init = Encoding.ASCII.GetBytes("PPPP" + Imei + "|262|01|1.23\0");
            // In the body, the first two digits are the message ID, 7 as asserted below, the next
            // two select the kind of message, and the IMEI follows before the event code 5, event
            // time and event info 7.
            byte[] evt = TcpFrame("0731" + Imei + "5,140326103000,7," + GpsAndRest);

            List<DeviceMsgContainer> parsed = Process(protocol, init.Concat(evt).ToArray(), TransportMedium.TCP);

            // Each message gets its own container: the init sequence and the event are reported
            // separately, in stream order.
            Assert.AreEqual(2, parsed.Count);
            InitSequence seq = (InitSequence)parsed[0].ParsedMessage;
            Assert.AreEqual(Imei, seq.DeviceIdentifier);
            Assert.AreEqual(262, seq.MCC);
            Assert.AreEqual(1, seq.MNC);
            Assert.AreEqual("1.23", seq.SWVersion);

            VelmefenMessage msg = (VelmefenMessage)parsed[1].ParsedMessage;
            Assert.AreEqual(Imei, parsed[1].ProtocolClientIdentifier);
            Assert.AreEqual(7, msg.Header.MsgID);
            Assert.AreEqual(TelicMsgContentType.EventData, msg.Header.MsgCodeContent);
            EventMessage payload = (EventMessage)msg.Payload;
            Assert.AreEqual(5, payload.EventCode);
            Assert.AreEqual(new DateTime(2026, 3, 14, 10, 30, 0, DateTimeKind.Utc), payload.EventTimestamp);
            Assert.AreEqual(7u, payload.EventInfo);
            AssertPosition(payload.GPSData);
            Assert.AreEqual(123456u, payload.Mileage);
            // The DIN field 1010 reads left to right as inputs 0 to 3, giving true, false, true,
            // false, and the three AIN fields come through as 100, 200 and 300.
            CollectionAssert.AreEqual(new[] { true, false, true, false }, payload.DigitalInputStatus);
            CollectionAssert.AreEqual(new ushort[] { 100, 200, 300 }, payload.AnalogInputs);

            // This TCP event asks for an acknowledgement; the SMS event further down does not.
            Assert.IsTrue(protocol.IsResponseRequested(msg));
            VelmefenMessage ack = (VelmefenMessage)protocol.GenerateResponseSkeleton(msg);
            DeviceMessage ackFrame = protocol.GenerateMessage(ack, 3);
            // Byte 0 of the made frame holds its length minus the four header bytes and the
            // trailing zero, the same layout TcpFrame builds.
            Assert.AreEqual(ackFrame.MessageBytes.Length - 5, ackFrame.MessageBytes[0]);
            Assert.AreEqual(0, ackFrame.MessageBytes[ackFrame.MessageBytes.Length - 1]);
            // Parsing the acknowledgement back shows the handler accepts frames the protocol made:
            // same message ID and IMEI, AckResponse motivation and no payload.
            VelmefenMessage ackBack = (VelmefenMessage)Process(protocol, ackFrame.MessageBytes, TransportMedium.TCP).Single().ParsedMessage;
            Assert.AreEqual(7, ackBack.Header.MsgID);
            Assert.AreEqual(Imei, ackBack.Header.DeviceIdentifier);
            Assert.AreEqual(TelicMsgContentType.EventData, ackBack.Header.MsgCodeContent);
            Assert.AreEqual(TelicMsgMotivation.AckResponse, ackBack.Header.MsgCodeMotivation);
            Assert.IsNull(ackBack.Payload);

            // 27 characters: as short as a complete init sequence may be
            byte[] shortInit = Encoding.ASCII.GetBytes("PPPP35123456789012|262|1|1\0");
            seq = (InitSequence)Process(protocol, shortInit, TransportMedium.TCP).Single().ParsedMessage;
            // A 14-digit identifier is accepted whole, so the identifier need not have the 15
            // digits of Imei.
            Assert.AreEqual("35123456789012", seq.DeviceIdentifier);
        }

        [Test, Timeout(10000)]
        public void BadFramesAreConsumedButAnIncompleteLastFrameIsLeftForTheNextRead()
        {
            // The first frame has an event time that cannot be parsed, the second is valid, and
            // the stream ends with only the first 30 bytes of another copy of the valid frame.
            byte[] bad = TcpFrame("0131" + Imei + "5,notatime,7," + GpsAndRest);
            byte[] good = TcpFrame("0231" + Imei + "5,140326103000,7," + GpsAndRest);
            byte[] stream = bad.Concat(good).Concat(good.Take(30)).ToArray();
            ProtocolHandler handler = new ProtocolHandler();
            handler.SupportedProtocols.Add(new VelmefenProtocol());
            List<DeviceMsgContainer> parsed = new List<DeviceMsgContainer>();
            handler.DeviceMsgProcessed += (s, e) => parsed.Add(e.Message);

            // ProcessMessage returns how many bytes it consumed: both whole frames, bad or good,
            // but not the trailing 30 bytes, which stay unconsumed for the next read.
            int consumed = handler.ProcessMessage(new DeviceMessage(stream, TransportMedium.TCP, 3));

            Assert.AreEqual(bad.Length + good.Length, consumed);
            // Only the valid frame is reported; the malformed one produces no container.
            Assert.AreEqual(2, ((VelmefenMessage)parsed.Single().ParsedMessage).Header.MsgID);
        }

        [Test, Timeout(10000)]
        public void SmsEventAndStatusResponseAreParsed()
        {
            VelmefenProtocol protocol = new VelmefenProtocol();
            // SMS bodies carry no length byte and no trailing zero, and here the event info field
            // is empty, which parses as 0.
            DeviceMsgContainer evt = Process(protocol, Encoding.ASCII.GetBytes("1230" + Imei + "9,140326103000,," + GpsAndRest), TransportMedium.SMS).Single();
            VelmefenMessage msg = (VelmefenMessage)evt.ParsedMessage;
            Assert.AreEqual(12, msg.Header.MsgID);
            Assert.AreEqual(TransportMedium.SMS, msg.Medium);
            Assert.IsFalse(protocol.IsResponseRequested(msg));
            EventMessage payload = (EventMessage)msg.Payload;
            Assert.AreEqual(9, payload.EventCode);
            Assert.AreEqual(0u, payload.EventInfo);
            AssertPosition(payload.GPSData);

            // A status body lists software version, GSM firmware and IMEI ahead of the same run of
            // fields an event has, so GpsAndRest is reused from a later starting point.
            DeviceMsgContainer status = Process(protocol, Encoding.ASCII.GetBytes("1340" + Imei + "1.23,FW01," + Imei + "," + GpsAndRest), TransportMedium.SMS).Single();
            StatusMessage statusMsg = (StatusMessage)((VelmefenMessage)status.ParsedMessage).Payload;
            Assert.AreEqual("1.23", statusMsg.SWVersion);
            Assert.AreEqual("FW01", statusMsg.GSMFirmware);
            Assert.AreEqual(Imei, statusMsg.IMEI);
            AssertPosition(statusMsg.GPSData);
            // MCCMNC and motion time come from the GpsAndRest fields 26201 and 60.
            Assert.AreEqual(26201u, statusMsg.MCCMNC);
            Assert.AreEqual(60u, statusMsg.MotionStaticTime);
        }

        [Test, Timeout(10000)]
        public void MadeMessageParsesBackToTheSameValues()
        {
            EventMessage evt = new EventMessage
            {
                EventCode = 4,
                EventTimestamp = new DateTime(2026, 3, 14, 23, 59, 58, DateTimeKind.Utc),
                EventInfo = 2,
                IsExtended = true,
                LatLongPrecision = FloatPrecision.SixDigits,
                Mileage = 42,
                MCCMNC = 26202,
                DigitalInputStatus = new[] { false, true },
                DigitalOutputStatus = new[] { true },
                AnalogInputs = new ushort[] { 1, 2, 3 },
                MotionStaticTime = 30,
            };
            evt.GPSData = new GPSPositionExt
            {
                GPSTime = new DateTime(2026, 3, 14, 23, 59, 50, DateTimeKind.Utc),
                Longitude = 13.404954, Latitude = 52.520008, FixType = GPSFixType.Fix2D,
                Speed = 88, Course = 270, SatsInView = 7, HDOP = 2, VDOP = 3, Altitude = 34, Accuracy = 5
            };
            VelmefenMessage msg = new VelmefenMessage { Medium = TransportMedium.TCP, Payload = evt };
            // GetMsgCode combines content type and motivation into one code, and AckRequest must
            // survive the round trip, as asserted below.
            msg.Header = new MessageHeader(42, TelicMessaging.GetMsgCode(TelicMsgContentType.EventData, TelicMsgMotivation.AckRequest), Imei);

            // MakeMessage builds the TCP frame, which is then fed back through a new protocol
            // instance.
            DeviceMessage made = TelicMessaging.MakeMessage(msg);
            VelmefenMessage back = (VelmefenMessage)Process(new VelmefenProtocol(), made.MessageBytes, TransportMedium.TCP).Single().ParsedMessage;

            Assert.AreEqual(42, back.Header.MsgID);
            Assert.AreEqual(TelicMsgMotivation.AckRequest, back.Header.MsgCodeMotivation);
            EventMessage got = (EventMessage)back.Payload;
            Assert.AreEqual(evt.EventTimestamp, got.EventTimestamp);
            Assert.AreEqual(DateTimeKind.Utc, got.EventTimestamp.Kind);
            Assert.AreEqual(evt.GPSData.GPSTime, got.GPSData.GPSTime);
            Assert.AreEqual(DateTimeKind.Utc, got.GPSData.GPSTime.Kind);
            Assert.AreEqual(FloatPrecision.SixDigits, got.LatLongPrecision);
            // With SixDigits precision the coordinates must come back to within 1e-5.
            Assert.AreEqual(evt.GPSData.Longitude, got.GPSData.Longitude, 1e-5);
            Assert.AreEqual(evt.GPSData.Latitude, got.GPSData.Latitude, 1e-5);
            Assert.AreEqual(evt.GPSData.FixType, got.GPSData.FixType);
            Assert.AreEqual(evt.GPSData.Speed, got.GPSData.Speed);
            Assert.AreEqual(evt.GPSData.Course, got.GPSData.Course);
            Assert.AreEqual(evt.GPSData.HDOP, got.GPSData.HDOP);
            Assert.AreEqual(evt.GPSData.VDOP, got.GPSData.VDOP);
            Assert.AreEqual(evt.GPSData.Altitude, got.GPSData.Altitude);
            Assert.AreEqual(evt.GPSData.Accuracy, got.GPSData.Accuracy);
            Assert.AreEqual(evt.MCCMNC, got.MCCMNC);
            CollectionAssert.AreEqual(evt.DigitalInputStatus, got.DigitalInputStatus);
            CollectionAssert.AreEqual(evt.AnalogInputs, got.AnalogInputs);
            Assert.AreEqual(evt.MotionStaticTime, got.MotionStaticTime);

            // without analog inputs the later fields keep their places
            evt.AnalogInputs = null;
            // AnalogOutput comes after the analog inputs, so reading 7 back, with motion time and
            // accuracy unchanged, shows that a missing input list does not shift the fields that
            // follow.
            evt.AnalogOutput = 7;
            made = TelicMessaging.MakeMessage(msg);
            got = (EventMessage)((VelmefenMessage)Process(new VelmefenProtocol(), made.MessageBytes, TransportMedium.TCP).Single().ParsedMessage).Payload;
            Assert.AreEqual(7, got.AnalogOutput);
            Assert.AreEqual(evt.MotionStaticTime, got.MotionStaticTime);
            Assert.AreEqual(evt.GPSData.Accuracy, got.GPSData.Accuracy);
        }

        [Test, Timeout(10000)]
        public void BinaryEventPayloadAndMaintenanceTerminalMessageAreParsed()
        {
            // A 50-byte binary event payload with fields at fixed offsets; the multi-byte values
            // go in through BitConverter, and the MCCMNC bytes show the byte order the parser
            // expects: low byte 0x59 first and high byte 0x66 second give 0x6659, which is 26201.
            byte[] bin = new byte[50];
            bin[0] = 1;                                   // protocol version
            bin[1] = 6;                                   // event code
            bin[2] = 0x05;                                // inputs 0 and 2
            bin[3] = 0x20;                                // output 1
            BitConverter.GetBytes(1773484200u).CopyTo(bin, 4);   // 2026-03-14 10:30:00 UTC
            BitConverter.GetBytes(1773484195u).CopyTo(bin, 8);
            // Coordinates are signed integers in millionths of a degree, so -8123456 reads back as
            // -8.123456.
            BitConverter.GetBytes(-8123456).CopyTo(bin, 12);
            BitConverter.GetBytes(48123456).CopyTo(bin, 16);
            BitConverter.GetBytes(777u).CopyTo(bin, 20);
            BitConverter.GetBytes((short)-12).CopyTo(bin, 24);
            bin[26] = 3; bin[27] = 50; bin[28] = 45; bin[29] = 8;
            bin[33] = 125;                                // (125 - 118) minutes stationary
            bin[42] = 0x59; bin[43] = 0x66;               // MCCMNC 26201
            bin[48] = 0x34; bin[49] = 0x12;               // event info

            EventMessage evt;
            VelmefenBinaryMessaging.ParseBinPayload(bin, out evt);
            Assert.AreEqual(6, evt.EventCode);
            // The input byte 0x05 sets bits 0 and 2, read from the lowest bit up, which gives
            // true, false, true, false over four inputs.
            CollectionAssert.AreEqual(new[] { true, false, true, false }, evt.DigitalInputStatus);
            CollectionAssert.AreEqual(new[] { false, true, false, false }, evt.DigitalOutputStatus);
            Assert.AreEqual(new DateTime(2026, 3, 14, 10, 30, 0, DateTimeKind.Utc), evt.EventTimestamp);
            Assert.AreEqual(-8.123456, evt.GPSData.Longitude, 1e-9);
            Assert.AreEqual(48.123456, evt.GPSData.Latitude, 1e-9);
            Assert.AreEqual(777u, evt.Mileage);
            Assert.AreEqual(-12f, evt.GPSData.Altitude);
            Assert.AreEqual(90f, evt.GPSData.Course);
            // Byte 33 set to 125 gives 125 - 118 = 7 minutes, reported as 420 seconds.
            Assert.AreEqual(420u, evt.MotionStaticTime);
            Assert.AreEqual(26201u, evt.MCCMNC);
            // Bytes 48 and 49 (0x34 then 0x12) are read low byte first, giving 0x1234.
            Assert.AreEqual(0x1234u, evt.EventInfo);

            byte[] block = new byte[64];
            block[0] = (byte)MaintenanceBlockID.MinimumMaintenanceData;
            block[1] = 48;
            BitConverter.GetBytes(1773484200u).CopyTo(block, 2);
            block[6] = 4; block[7] = 3; block[8] = 2; block[9] = 1;          // SW 1.2.3.4
            BitConverter.GetBytes((ushort)4100).CopyTo(block, 18);           // battery mV
            BitConverter.GetBytes(5u).CopyTo(block, 22);                     // inputs 0 and 2
            // The block goes in as TcpFrame's binary tail after the text header, so byte 0 of the
            // frame counts both.
            DeviceMsgContainer c = Process(new VelmefenProtocol(), TcpFrame("0250" + Imei + "1101", block), TransportMedium.TCP).Single();

            MaintenancePayload maintenance = (MaintenancePayload)((VelmefenMessage)c.ParsedMessage).Payload;
            BlockPayload parsed = maintenance.Blocks.Single();
            Assert.AreEqual(MaintenanceBlockID.MinimumMaintenanceData, parsed.BlockID);
            Assert.AreEqual(new DateTime(2026, 3, 14, 10, 30, 0, DateTimeKind.Utc), parsed.TimeStamp);
            Assert.AreEqual(new Version(1, 2, 3, 4), parsed.Status[StatusID.SWVersion]);
            // 4100 millivolts reads back as 4.1 volts.
            Assert.AreEqual(4.1f, (float)parsed.Status[StatusID.BatteryVoltage], 1e-4);
            System.Collections.BitArray inputs = (System.Collections.BitArray)parsed.Status[StatusID.DigitalInputs];
            // The value 5 sets bits 0 and 2, the same pattern as the input byte of the binary
            // event.
            Assert.IsTrue(inputs[0] && !inputs[1] && inputs[2]);
        }
    }
}
