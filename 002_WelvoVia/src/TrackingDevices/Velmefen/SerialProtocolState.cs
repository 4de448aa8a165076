/*
 * Serial counterpart of the SMS protocol state, with the same inbox, acknowledge and statistics
 * flow and an SMSOutboxState as outbox. It reports itself transparent, and it ignores rather than
 * rejects unsuitable inbound messages.
 */
using System;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.DeviceProtocols;

namespace TrackingDevices.Velmefen
{
  internal class SerialProtocolState : ProtocolState
  {
    public MessagingStatistics Statistics { get; set; }

    #region Constructors
    /// <summary>
    /// Using SMSOutboxState means the outbox is always ready, so outgoing serial messages are never
    /// held back for a pending acknowledge.
    /// </summary>
    public SerialProtocolState()
      : base()
    {
      this.Inbox = new VelmefenInboxState();
      this.Outbox = new SMSOutboxState();
    }
    #endregion

    #region ProtocolState Members

    public override void ProcessIncoming(DeviceMsgContainer deviceMsgContainer)
    {
      if (deviceMsgContainer == null) throw new ArgumentNullException("deviceMsgContainer");
      if (deviceMsgContainer.ParsedMessage == null)
        throw new ArgumentException("deviceMsgContainer: the property Payload must not be null");
      // Messages that are not of this Message type, or whose IsInboxSupported returns false, are
      // dropped silently. They cause no exception, no inbox update, no acknowledge check and no
      // statistics.
      var incomingMsg = deviceMsgContainer.ParsedMessage as PribeRix.TrackingDevices.Velmefen.Configuration.Message;
      if (incomingMsg == null || !incomingMsg.IsInboxSupported()) return; 
      // current solution -  might change telic messaging hieracy completely

      Inbox.ReceiveMessage(deviceMsgContainer.ParsedMessage);

      if (Picotrack.PicotrackDevBehaviour.CheckAcknowledgeMatch((VelmefenInboxState)Inbox, (TelicOutboxState)Outbox))
      {
        // NOTE: according to doc. only Shipment Mode seems to operate in
        //       this way. CallHomeCyclic acknowledge according to seq_nr
        //       is missing.

        Outbox.State = OutgoingMsgState.Confirmed;
      }

      if (Statistics != null)
        Statistics.Incoming(deviceMsgContainer);

    }

    /// <summary>
    /// Outgoing messages must be VelmefenMessage, while incoming ones are checked against the
    /// Message type above.
    /// </summary>
    public override void ProcessOutgoing(object outgoingMsg)
    {
      if (outgoingMsg == null) throw new ArgumentNullException("outgoingMsg");
      if (!(outgoingMsg is VelmefenMessage))
        throw new ArgumentException("The given type is not supported.");

      Outbox.SendMessage(outgoingMsg);

      if (Statistics != null)
        Statistics.Outgoing(outgoingMsg as VelmefenMessage);
    }

    public override bool IsSupported(TransportMedium medium)
    {
      if (medium == TransportMedium.Serial) return true;
      return false;
    }

    public override bool IsTransparent()
    {
      return true;
    }
    #endregion
  }
}
