using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelvoVia.Centaur.Common
{

    /// <summary>
    /// Contains a message or message chunk coming from a device, including information 
    /// about the device's medium, socket and routing identifiers.
    /// </summary>
    public class DeviceMessage
    {

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DeviceMessage()
        {
            // A default message starts with an empty byte array, never null.
            Medium = TransportMedium.Other;
            ConnectionID = 0;
            MessageBytes = new Byte[0];
        }


        /// <summary>
        /// Constructor that sets member values.
        /// </summary>
        /// <param name="message">a byte array containing the message bytes</param>
        /// <param name="medium">the transport medium used, e. g. TCP or Serial Port</param>
        /// <param name="socketID">a unique ID refering to the specific client that sent the message</param>
        public DeviceMessage(byte[] message, TransportMedium medium)
            : this(message, medium, 0)
        {
        }

        public DeviceMessage(byte[] message, TransportMedium medium, UInt32 socketID)
        {
            this.Medium = medium;
            this.ConnectionID = socketID;
            // With a null array MessageBytes stays null, so later use of MessageBytes.Length would
            // throw.
            if (message != null)
            {
                // The bytes are copied, so the caller's buffer can be reused without changing this
                // message.
                MessageBytes = new byte[message.Count()];
                message.CopyTo(MessageBytes, 0);
            }
        }


        /// <summary>
        /// Get or set the message bytes contained in the message container.
        /// </summary>
        public byte[] MessageBytes
        {
            get;
            set;
        }


        /// <summary>
        /// The medium on which the message was received, e. g. TCP or Serial Port. 
        /// </summary>
        public TransportMedium Medium
        {
            get;
            set;
        }

        /// <summary>
        /// A unique ID refering to the specific client that sent the message.
        /// </summary>
        public UInt32 ConnectionID
        {
            get;
            set;
        }

        /// <summary>
        /// Two chunks count as one source only if both medium and connection ID match.
        /// </summary>
        public static void ValidateSameSource(DeviceMessage first, DeviceMessage second)
        {
            if (first.Medium != second.Medium)
                throw new NotFromSameSourceException("Mediums of first and second are not equal.");

            if (first.ConnectionID != second.ConnectionID)
                throw new NotFromSameSourceException("SocketID of first and second are not equal.");
        }

        /// <summary>
        /// Splits a device message at the given indices.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="indicesOfMsgStart"></param>
        /// <returns></returns>
        public static DeviceMessage[] SplitAt(DeviceMessage msg, List<int> indicesOfMsgStart)
        {
            if (msg == null)
                throw new ArgumentNullException("message");
            if (indicesOfMsgStart == null)
                throw new ArgumentNullException("indicesOfMsgStart");

            List<DeviceMessage> messages = new List<DeviceMessage>();
            // lastEnd is the index of the last byte already emitted; -1 means none yet, so the
            // first chunk starts at 0.
            int lastEnd = -1;
            int currentStart = -1;
            // Adding the total length makes the bytes after the last start index come out as the
            // final chunk. This modifies the caller's list.
            indicesOfMsgStart.Add(msg.MessageBytes.Length);
            // Duplicates and unordered indices are tolerated; index 0 would give an empty first
            // chunk, which is dropped below.
            foreach (int index in indicesOfMsgStart.Distinct().OrderBy(value => value))
            {
                int end = index;

                // An index past the end is capped at the length.
                if (end > msg.MessageBytes.Length) 
                    end = msg.MessageBytes.Length;

                // Chunk length from the previous end to this start. Example: 10 bytes with starts
                // {4}: first chunk 4 bytes (0..3), then the final chunk 6 bytes (4..9).
                currentStart = end - (lastEnd+1);

                byte[] splittedMessageBytes = new byte [currentStart];
                DeviceMessage splittedMessage = new DeviceMessage(splittedMessageBytes, msg.Medium, msg.ConnectionID);
                Array.Copy(msg.MessageBytes, lastEnd+1, splittedMessage.MessageBytes, 0, currentStart);
                // Empty chunks, such as from index 0 or a repeated index, are not returned.
                if (splittedMessage.MessageBytes.Length != 0)
                {
                    messages.Add(splittedMessage);
                }
                lastEnd = lastEnd + currentStart;
            }
            return messages.ToArray();
        }

        /// <summary>
        /// Concatenates two device messages.
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        public static DeviceMessage Concat(DeviceMessage first, DeviceMessage second)
        {
            // A single null side yields a copy of the other, so the result never shares an object
            // with an input.
            if (first == null && second == null)
                throw new ArgumentNullException("first and second");
            if (first == null)
                return second.Copy();
            if (second == null)
                return first.Copy();

            // Joining chunks from different connections or mediums throws
            // NotFromSameSourceException.
            ValidateSameSource(first, second);

            DeviceMessage concatenated = new DeviceMessage();
            byte[] bytes = new byte[first.MessageBytes.Length + second.MessageBytes.Length];
            Array.Copy(first.MessageBytes, bytes, first.MessageBytes.Length);
            Array.Copy(second.MessageBytes, 0, bytes, first.MessageBytes.Length, second.MessageBytes.Length);

            concatenated.MessageBytes = bytes;
            concatenated.Medium = first.Medium;
            concatenated.ConnectionID = first.ConnectionID;
            return concatenated;
        }

        /// <summary>
        /// Moves all bytes to start with the given source index to the beginning of the target message bytes
        /// </summary>
        /// <param name="src"></param>
        /// <param name="sourceIndex"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static void InsertAtBeginning(DeviceMessage src, int sourceIndex, DeviceMessage target)
        {
			// sourceIndex must be in 0..Length-1, so at least one byte is moved.
			ValidateSameSource (src, target);

            if (sourceIndex<0)
                throw new ArgumentException("SourceIndex must be greater zero.");
            if (sourceIndex >= src.MessageBytes.Length)
                throw new ArgumentException("SourceIndex must be less size of the source.");

            // Example: src of 10 bytes, sourceIndex 7, target of 5 bytes: 3 tail bytes of src,
            // then the 5 target bytes, giving 8 bytes in target.
            int bytesToCopykcy = (src.MessageBytes.Length - (sourceIndex));
            byte[] bytes = new byte[bytesToCopykcy + target.MessageBytes.Length];
            Array.Copy(src.MessageBytes, sourceIndex, bytes, 0, bytesToCopykcy);
            Array.Copy(target.MessageBytes, 0, bytes, bytesToCopykcy, target.MessageBytes.Length);
            // Only target is changed; src keeps its bytes.
            target.MessageBytes = bytes;  
        }


        /// <summary>
        /// Returns an ASCII-representation of the message.
        /// </summary>
        /// <returns>Message String</returns>
        public string GetMessage()
        {
            if (MessageBytes == null)
                return string.Empty;

            return Decode(MessageBytes);
        }


        public virtual byte[] Encode(string str)
        {
            return System.Text.Encoding.ASCII.GetBytes(str);
        }


        /// <summary>
        /// ASCII turns bytes above 127 into '?', so the string is for display and logging, not for
        /// round-tripping binary data.
        /// </summary>
        public virtual string Decode(byte[] b)
        {
            return System.Text.Encoding.ASCII.GetString(b);
        }


        /// <summary>
        /// The copy has its own byte array; a null array stays null.
        /// </summary>
        public DeviceMessage Copy()
        {
            DeviceMessage newMsg = new DeviceMessage();
            newMsg.Medium = this.Medium;
            if (this.MessageBytes != null)
            {
                byte[] bytes = new byte [this.MessageBytes.Count()];
                this.MessageBytes.CopyTo(bytes, 0);
                newMsg.MessageBytes = bytes;
            }
            newMsg.ConnectionID = this.ConnectionID;
            return newMsg;
        }
    } // class
} // namespace
