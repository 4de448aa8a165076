/*
 * Keeps the inbox and outbox state of an SMS link and records each inbound message. It confirms
 * the pending outbound message when the two form an acknowledge pair, and forwards traffic to
 * optional statistics.
 */
using System;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.DeviceProtocols;

namespace TrackingDevices.Velmefen
{
  /// <summary>
  /// SMS link state; unlike serial, it rejects any incoming message that is not a VelmefenMessage.
  /// </summary>
  internal class SMSProtocolState : ProtocolState
  {
    public MessagingStatistics Statistics { get; set; }

    #region Constructors
    public SMSProtocolState()
      : base()
    {
      this.Inbox = new VelmefenInboxState();
      this.Outbox = new SMSOutboxState();
    }
    #endregion

    #region ProtocolState Members

    /// <summary>
    /// The message goes into the inbox before the acknowledge check because CheckAcknowledgeMatch
    /// compares the inbox's last message with the outbox's. Reversing the order would compare
    /// against the previous inbound message.
    /// </summary>
    public override void ProcessIncoming(DeviceMsgContainer deviceMsgContainer)
    {
      if (deviceMsgContainer == null) throw new ArgumentNullException("deviceMsgContainer");
      if (deviceMsgContainer.ParsedMessage == null)
        throw new ArgumentException("deviceMsgContainer: the property Payload must not be null");
      if (!(deviceMsgContainer.ParsedMessage is VelmefenMessage))
        throw new ArgumentException("deviceMsgContainer: messages of type " +
          deviceMsgContainer.ParsedMessage.GetType().ToString() +
          " are not supported. Only of type VelmefenMessage.");

      Inbox.ReceiveMessage(deviceMsgContainer.ParsedMessage);

      // The casts rely on the inbox and outbox types set in the constructor; SMSOutboxState
      // derives from TelicOutboxState. Replacing Inbox or Outbox with another type would make
      // these casts throw InvalidCastException.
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
    /// Statistics are counted only after SendMessage returns, so a message the outbox rejects with
    /// an exception is not recorded.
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
      if (medium == TransportMedium.SMS) return true;
      return false;
    }

    public override bool IsTransparent()
    {
      return false;
    }
    #endregion
  }
}
