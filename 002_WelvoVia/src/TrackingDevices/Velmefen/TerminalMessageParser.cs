using System;
using System.Collections.Generic;
using System.Globalization;
using WelvoVia.Centaur.Common;
using TrackingDevices.Velmefen.Messaging;

namespace TrackingDevices.Velmefen
{
    /// <summary>
    /// This parser redirects/interprets a terminal message to the specific payload parser.
    /// The payload parser takes the terminal interface and channel id to determin the payload type...
    /// </summary>
    public class TerminalMessageParser : PayloadParser
    {
        /// <summary>
        /// This table is used to classify a terminal interface and channel id being sent in a velmefen message.
        /// </summary>
        public Dictionary<ushort, PayloadParser> ParserTable = new Dictionary<ushort, PayloadParser>();

        /// <see cref="PayloadParser.Parse"/>
        public override MessagePayload Parse(DeviceMessage msg, ref int startIndex)
        {
            // Checking arguments.
            if (startIndex >= msg.MessageBytes.Length)
            {
                throw new ArgumentException("Cannot parse msg because startIndex is out of bounds.");
            }

            if (ParserTable == null)
            {
                throw new InvalidOperationException("ParserTable was not initalized correctly. Cannot parse.");
            }

            // All messages with terminal interface id and channel id in the velmefen spec use this payload parser.
            
            // Type = High Byte = Interface Id, Low Byte = Channel Id --> The type interprets/determines the Payload
            // See spec of NFS protocol for interface id and channel id...
            var idx = startIndex;
            // ParseType works on the local copy idx, so the caller's startIndex is changed only
            // after the delegated parser has succeeded.
            var type = ParseType(msg, ref idx);

            MessagePayload result;
            if (ParserTable.ContainsKey(type))
            {
                var parser = ParserTable[type];

                result = parser.Parse(msg, ref idx);
            }
            else
            {
                // An unknown type throws and leaves startIndex unchanged.
                throw new NotTelicMessageException(string.Format("Terminal message of type 0x{0} could not be processed, because no appropriate TerminalMessageParser could be found.", type.ToString("X")));
            }

            startIndex = idx;

            return result;
        }

        /// <summary>
        /// This method parses out the terminal interface and channel id. startIndex is adapted as appropriate.
        /// </summary>
        /// <param name="msg">Message to parse.</param>
        /// <param name="startIndex">Start index of parsing.</param>
        /// <returns>The type of this message.</returns>
        private static ushort ParseType(DeviceMessage msg, ref int startIndex)
        {
            int idx = startIndex;

            // Checking arguments
            if (idx >= msg.MessageBytes.Length)
            {
                throw new ArgumentException("Cannot parse msg because startIndex is out of bounds.");
            }

            // Read terminal interface id and channel id...
            // The low byte of the type indicates the interface and the high byte indicates the message type to be interpreted by the interface specified by the low nibble.
            if (idx + 2 >= msg.MessageBytes.Length)
            {
                throw new ArgumentException("Cannot parse msg because message is too short to parse terminal InterfaceID and ChannelID.");
            }

            var intStr = msg.GetMessage().Substring(startIndex, 4);
            ushort type;
            // The type is four hex characters; for example "0A03" gives 0x0A03, high byte 0x0A and
            // low byte 0x03.
            if (!ushort.TryParse(intStr, NumberStyles.HexNumber, null, out type))
            {
                throw new NotTelicMessageException("TerminalMessage detected, but Terminal/InterfaceID is not a number.");
            }
            
            idx += 4;

            startIndex = idx;

            return type;
        }
    }
}
