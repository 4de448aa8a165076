using System;
using System.Collections.Generic;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.DeviceProtocols;
using WelvoVia.Centaur.Devices;
using TrackingDevices.Velmefen.Messaging;

namespace TrackingDevices.Velmefen
{
    /// <summary>
    /// Provides the methods to generate entities for the Velmefen Protocol which can be handled by WelvoVia.
    /// </summary>
    public class VelmefenProtocol : DeviceProtocol
    {
        /// <summary>
        /// Holds the payload parser for each <see cref="TelicMsgContentType"/> if a seperate payload parser is specified for a <see cref="TelicMsgContentType"/>.
        /// If a content type has no special payload parser associated, a general Velmefen payload parser is used.
        /// </summary>
        public Dictionary<TelicMsgContentType, PayloadParser> MsgPayloadParser { get; set; }

        /// <summary>
        /// Creates a new instance of the <see cref="VelmefenProtocol"/>.
        /// </summary>
        public VelmefenProtocol()
        {
            // Register special payload parser.
            MsgPayloadParser = new Dictionary<TelicMsgContentType, PayloadParser>();
            // Terminal messages carrying minimum maintenance data blocks.
            var maintenanceParser = new Maintenance.MaintenancePayloadParser();
            maintenanceParser.MaintenanceBlockParsers.Add(Maintenance.MaintenanceBlockID.MinimumMaintenanceData, new Maintenance.MinimumMTBlockParser());
            var terminalParser = new TerminalMessageParser();
            terminalParser.ParserTable.Add((ushort)TerminalMsgType.MaintenanceMinimumData, maintenanceParser);
            MsgPayloadParser.Add(TelicMsgContentType.TerminalMessage, terminalParser);
        }

        /// <summary>
        /// Determines whether a response is requested for a <see cref="MessageHeader"/>.
        /// </summary>
        /// <param name="header">The header to analyze.</param>
        /// <returns>True if the header requests an acknowledge.</returns>
        public static bool IsResponseRequested(MessageHeader header)
        {
            if (header == null)
            {
                throw new ArgumentNullException("Header is null");
            }

            // Only the AckRequest motivation bit decides this; any other bits set alongside it do
            // not change the result.
            if (TelicMessaging.IsSet(header.MsgCodeMotivation, TelicMsgMotivation.AckRequest))
            {
                return true;
            }

            return false;
        }

        /// <see cref="DeviceProtocol.SplitMessages"/>
        public override DeviceMessage[] SplitMessages(DeviceMessage devmsg)
        {
            // Splitting is delegated entirely to the shared binary splitter, so this protocol
            // keeps no buffer of its own between calls.
            var result = TelicMessaging.SplitRecBinaryPackage(devmsg);
            return result;
        }

       /// <see cref="DeviceProtocol.IsResponseRequested"/>
        public override bool IsResponseRequested(object data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Only VelmefenMessage and InitSequence are accepted; any other type falls through to
            // the ArgumentException below, and null is rejected above.
            if (data is VelmefenMessage)
            {
                var msg = (VelmefenMessage)data;

                if (msg.Header == null)
                {
                    throw new ArgumentException("Velmefen Message Header is null");
                }

                return IsResponseRequested(msg.Header);
            }

            if (data is InitSequence)
            {
                // No response is requested for init sequence.
                return false;
            }

            // All bets are off...
            throw new ArgumentException("The datatype " + data.GetType() + " is not supported.");
        }
        

        /// <summary>
        /// Generates a <see cref="VelmefenMessage"/> containing the response to a <see cref="VelmefenMessage"/>.
        /// </summary>
        /// <param name="msg">The message to generate the response skeleton for.</param>
        /// <returns>A <see cref="VelmefenMessage"/> response skeleton.</returns>
        public VelmefenMessage GenerateResponseSkeleton(VelmefenMessage msg)
        {
            if (msg == null)
            {
                throw new ArgumentNullException("msg");
            }

            if (msg.Header == null)
            {
                throw new ArgumentException("msg.Header == null");
            }

            var response = new VelmefenMessage();
            response.Medium = msg.Medium;

            // When no acknowledge is requested, the returned skeleton has only Medium set and a
            // null Header, so callers must check Header before using it.
            if (TelicMessaging.IsSet(msg.Header.MsgCodeMotivation, TelicMsgMotivation.AckRequest))
            {
                // The header is cloned so that changing the motivation bits below leaves the
                // incoming message's header untouched.
                response.Header = (MessageHeader)msg.Header.Clone();
                response.Header.MsgCodeMotivation = msg.Header.MsgCodeMotivation;
                // The AckRequest bit is cleared before AckResponse is set, so the reply never asks
                // for an acknowledge in return; other motivation bits carry over unchanged.
                response.Header.MsgCodeMotivation &= ~TelicMsgMotivation.AckRequest;
                response.Header.MsgCodeMotivation |= TelicMsgMotivation.AckResponse;
                
                // An acknowledge carries only the header, so any payload is dropped.
                response.Payload = null;
            }

            return response;
        }

        /// <see cref="DeviceProtocol.GenerateResponseSkeleton(object)"/>
        public override object GenerateResponseSkeleton(object msg)
        {
            // A null msg fails neither type test and reaches the final throw, where msg.GetType()
            // raises NullReferenceException instead of ArgumentException.
            if (msg is VelmefenMessage)
            {
                return GenerateResponseSkeleton((VelmefenMessage)msg);
            }

            if (msg is InitSequence)
            {
                throw new ArgumentException("According to velmefen protocol no response message can be generated for an init sequence.");
            }

            throw new ArgumentException("No response on message of type " + msg.GetType() + " defined.");
        }

        /// <see cref="DeviceProtocol.GenerateMessage" />
        public override DeviceMessage GenerateMessage(object data, uint deviceId)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            DeviceMessage result;

            if (data is VelmefenMessage)
            {
                var msg = (VelmefenMessage)data;
                result = TelicMessaging.MakeMessage(msg);
            }
            else if (data is InitSequence)
            {
                var msg = (InitSequence)data;
                result = TelicMessaging.MakeMessage(msg);
            }
            else
            {
                throw new ArgumentException("A message of type " + data.GetType().ToString() + " cannot be generated by protocol " + GetType().ToString() + ".");
            }

            return result;
        }

        /// <see cref="DeviceProtocol.ParseMessage" />
        public override DeviceMsgContainer ParseMessage(DeviceMessage devmsg)
        {
            if (devmsg == null)
            {
                throw new ArgumentNullException("devmsg");
            }

            DeviceMsgContainer result = null;

            MessageType msgType = GetMessageType(devmsg);
            switch (msgType)
            {
                case MessageType.InitSequence:
                    result = ParseInitSequence(devmsg);
                    
                    break;
                case MessageType.ProtocolMessage:
                    result = ParseProtocolMsg(devmsg);
                    break;
                // Ignored messages leave result null, so callers of ParseMessage must accept a
                // null container.
                case MessageType.Ignore:
                    break;
                default:
                    throw new NotTelicMessageException("Message is not a VelmefenProtocol message.", devmsg);
            }

            return result;
        }

        /// <see cref="DeviceProtocol.IsSupported(DeviceMessage)" />
        public override bool IsSupported(DeviceMessage devmsg)
        {
            var str = devmsg.GetMessage();

            // The bare "+++" line is accepted here even though it is neither a protocol message
            // nor an init sequence.
            if (str == "+++") // constant
            {
                return true;
            }

            if (TelicMessaging.IsBeginningOfProtocolMsg(str) ||
                TelicMessaging.IsBeginningOfInitSequence(str))
            {
                return true;
            }

            return false;
        }

        /// <see cref="DeviceProtocol.IsSupported(DeviceType,TransportMedium)" />
        public override bool IsSupported(DeviceType devType, TransportMedium medium)
        {
            // Device type plays no part here; SMS and TCP are accepted for every device.
            if (medium == TransportMedium.SMS ||
                medium == TransportMedium.TCP)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the type of the msg.
        /// </summary>
        /// <param name="devmsg">The devmsg.</param>
        /// <returns>The message type or <see cref="MessageType.Unknown"/> if not valid message type.</returns>
        protected MessageType GetMessageType(DeviceMessage devmsg)
        {
            return TelicMessaging.GetMessageType(devmsg);
        }

        /// <summary>
        /// Parses an init sequence message.
        /// </summary>
        /// <param name="devmsg">The msg to parse.</param>
        /// <returns>The parsed msg.</returns>
        protected DeviceMsgContainer ParseInitSequence(DeviceMessage devmsg)
        {
            InitSequence initSeq;
            // The generic parser fills initSeq; its DeviceIdentifier becomes the container key, so
            // a parse that leaves initSeq null fails on the next line.
            TelicMessaging.ParseMessage(devmsg.GetMessage(), out initSeq);
            return new DeviceMsgContainer(devmsg, initSeq.DeviceIdentifier, initSeq);
        }

        /// <summary>
        /// Parses a protocol message.
        /// </summary>
        /// <param name="devmsg">The msg to parse.</param>
        /// <returns>The parsed msg.</returns>
        protected DeviceMsgContainer ParseProtocolMsg(DeviceMessage devmsg)
        {
            
            var devmsgLen = devmsg.MessageBytes.Length;
            var startIndex = 0;

            // Calculate the size of the header and check the integrity of the velmefen message.
            uint binLen;
            // The header is parsed first because its size moves startIndex to the first payload
            // byte, and binLen is needed for the length check that follows.
            var headerSize = TelicMessaging.ParseHeader(devmsg, out var header, out binLen);

            devmsgLen -= headerSize;
            startIndex += headerSize;

            var velmefenMsg = new VelmefenMessage();
            velmefenMsg.BinLength = binLen;
            velmefenMsg.Header = header;
            velmefenMsg.Medium = devmsg.Medium;

            // Check bin length
            TelicMessaging.ValidateBinLen(devmsg, binLen);

            // Content types without an entry in MsgPayloadParser fall back to the generic parser
            // below, which parses the whole message again, header included.
            if (MsgPayloadParser.ContainsKey(velmefenMsg.Header.MsgCodeContent))
            {
                // Use a special payload parser for this msg type.
                var parser = MsgPayloadParser[velmefenMsg.Header.MsgCodeContent];

                // Parse the payload for the messages
                velmefenMsg.Payload = parser.Parse(devmsg, ref startIndex);
            }
            else
            {
                // Use the generic payload parser for velmefen protocol messages..
                TelicMessaging.ParseMessage(devmsg, out velmefenMsg);
            }

            return new DeviceMsgContainer(devmsg, velmefenMsg.Header.DeviceIdentifier, velmefenMsg);
        }
    }
}
