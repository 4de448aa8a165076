using TrackingDevices.Velmefen;
using TrackingDevices.Velmefen.Messaging;

namespace WelvoVia.Centaur.Common
{
    /// <summary>
    /// Class that stores incoming and outgoing message statistics.
    /// </summary>
    internal class MessagingStatistics
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessagingStatistics"/> class.
        /// </summary>
        public MessagingStatistics()
        {
            // All counters start at zero through Reset, so a new counter only has to be added to
            // Reset to be initialised here too.
            Reset();
        }

        /// <summary>
        /// Gets or sets the number of outgoing ack. requests.
        /// </summary>
        /// <value>The outgoing ack. requests.</value>
        public uint OutgoingAckRequests
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number of incoming ack. responses.
        /// </summary>
        /// <value>The incoming ack. responses.</value>
        public uint IncomingAckResponses
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number of incoming ack. requests.
        /// </summary>
        /// <value>The incoming ack. requests.</value>
        public uint IncomingAckRequests
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number of outgoing ack. responses.
        /// </summary>
        /// <value>The outgoing ack. responses.</value>
        public uint OutgoingAckResponses
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number of incoming messages.
        /// </summary>
        /// <value>The incoming messages.</value>
        public uint IncomingMessages
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number of outgoing messages.
        /// </summary>
        /// <value>The outgoing messages.</value>
        public uint OutgoingMessages
        {
            get;
            set;
        }

        /// <summary>
        /// Resets the message statistics.
        /// </summary>
        public void Reset()
        {
            OutgoingAckRequests = 0;
            IncomingAckResponses = 0;
            IncomingAckRequests = 0;
            OutgoingAckResponses = 0;
            IncomingMessages = 0;
            OutgoingMessages = 0;
        }

        /// <summary>
        /// Updates incoming message statistics.
        /// </summary>
        /// <param name="container">The container.</param>
        public void Incoming(DeviceMsgContainer container)
        {
            // A null container, or one whose parsed message is not a VelmefenMessage, leaves every
            // counter unchanged.
            if (container == null)
            {
                return;
            }

            if (container.ParsedMessage is VelmefenMessage)
            {
                Incoming((VelmefenMessage)container.ParsedMessage);
            }
        }

        /// <summary>
        /// Updates incoming message statistics.
        /// </summary>
        /// <param name="telicMsg">The telic MSG.</param>
        public void Incoming(VelmefenMessage telicMsg)
        {
            // A message without a header is not counted at all, not even in IncomingMessages.
            if (telicMsg == null || telicMsg.Header == null)
            {
                return;
            }

            // AckRequest is tested first, so a header with both flags set counts once, as an ack
            // request, never as an ack response too.
            if (telicMsg.Header.MsgCodeMotivation.IsSet(TelicMsgMotivation.AckRequest))
            {
                IncomingAckRequests++;
            }
            else if (telicMsg.Header.MsgCodeMotivation.IsSet(TelicMsgMotivation.AckResponse))
            {
                IncomingAckResponses++;
            }

            // Every counted message increments this total, whether or not it was an ack, so the
            // two incoming ack counters are always parts of it.
            IncomingMessages++;
        }

        /// <summary>
        /// Updates outgoing message statistics.
        /// </summary>
        /// <param name="telicMsg">The telic MSG.</param>
        internal void Outgoing(VelmefenMessage telicMsg)
        {
            if (telicMsg == null || telicMsg.Header == null)
            {
                return;
            }

            // Same rules as Incoming: ack request wins over ack response, and a null message or
            // header counts nothing.
            if (telicMsg.Header.MsgCodeMotivation.IsSet(TelicMsgMotivation.AckRequest))
            {
                OutgoingAckRequests++;
            }
            else if (telicMsg.Header.MsgCodeMotivation.IsSet(TelicMsgMotivation.AckResponse))
            {
                OutgoingAckResponses++;
            }

            // Counters are uint; past uint.MaxValue an increment wraps to 0 unless the build
            // enables overflow checking.
            OutgoingMessages++;
        }
    }
}
