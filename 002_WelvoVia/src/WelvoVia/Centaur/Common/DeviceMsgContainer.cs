using System;

namespace WelvoVia.Centaur.Common
{
    /// <summary>
    /// Holds a raw device message together with its parsed content and the identifiers of its sender.
    /// </summary>
    public class DeviceMsgContainer
    {
        #region Members

        /// <summary>
        /// The counter is static and not synchronised, so IDs are unique only while containers are
        /// created from one thread at a time; it wraps after UInt32.MaxValue.
        /// </summary>
        private static UInt32 messageIDCounter;
        private string clientMsgIdentifier;
        private UInt32 messageID;

        #endregion

        /// <summary>
        /// This constructor leaves ClientID at 0.
        /// </summary>
        public DeviceMsgContainer(DeviceMessage rawmsg, string protocolClientIdentifier, object payload)
        {
            messageID = GetNextMessageID();
            clientMsgIdentifier = protocolClientIdentifier;
            ParsedMessage = payload;
            RawMessage = rawmsg;
        }

        /// <summary>
        /// This constructor leaves ProtocolClientIdentifier null.
        /// </summary>
        public DeviceMsgContainer(DeviceMessage rawmsg, UInt32 clientIDNumber, object payload)
        {
            messageID = GetNextMessageID();
            ClientID = clientIDNumber;
            ParsedMessage = payload;
            RawMessage = rawmsg;
        }

        /// <summary>
        /// The message as it was received.
        /// </summary>
        public DeviceMessage RawMessage
        {
            get;
            set;
        }

        public UInt32 ClientID
        {
            get;
            set;
        }

        public string ProtocolClientIdentifier
        {
            get { return clientMsgIdentifier; }
        }

        public UInt32 MessageID
        {
            get { return messageID; }
        }

        /// <summary>
        /// The object representation of the message content.
        /// </summary>
        public object ParsedMessage
        {
            get;
            set;
        }

        public static UInt32 GetNextMessageID()
        {
            messageIDCounter++;
            return messageIDCounter;
        }
    } // class
} // namespace
