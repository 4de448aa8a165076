/*
 * Outbox that keeps the last VelmefenMessage sent. It refuses a new one while the previous message
 * is still unsent or, if it asked for an acknowledge, not yet confirmed. SendMessage validates the
 * argument and calls ValidateOutboxReady, which uses the overridable IsReady. Only then does it
 * hand the message to the base outbox.
 */
using System;
using WelvoVia.Centaur.Common;

namespace TrackingDevices.Velmefen
{
  internal class TelicOutboxState : OutboxState
  {
    #region Properties
    public VelmefenMessage LastMessage
    {
      get
      {
        return (VelmefenMessage)lastMessage;
      }
    }
    #endregion

    #region Constructors
    public TelicOutboxState()
    {
    }
    #endregion

    #region OutboxState Members

    /// <summary>
    /// Ready when there is no last message or the state is at its default value. Otherwise a
    /// message with AckRequest needs Confirmed, and any other message needs a state other than
    /// Unsent. Example: an AckRequest message in a non-default state other than Confirmed blocks
    /// the outbox.
    /// </summary>
    public override bool IsReady()
    {
      if (LastMessage == null || State == default(OutgoingMsgState))
        return true;

      if (TelicMessaging.IsSet(LastMessage.Header.MsgCodeMotivation, Messaging.TelicMsgMotivation.AckRequest))
      {
        if (State == OutgoingMsgState.Confirmed)
          return true;

        return false;
      }

      if (State != OutgoingMsgState.Unsent)
        return true;

      return false;
    }

    private void ValidateOutboxReady(VelmefenMessage outgoingMsg)
    {
      byte newMsgCode = outgoingMsg.Header.MsgCode;
      byte newMsgID = outgoingMsg.Header.MsgID;

      // When IsReady is false, LastMessage is non-null because a null last message makes IsReady
      // true. Reading its header below therefore does not fail on that account.
      if (!IsReady() && State == OutgoingMsgState.Unsent)
      {
        // {1:X} and {4:X} print the codes in hex, so a MsgCode of 42 appears as 2A.
        string message = string.Format("Last outgoing message (MsgID={0}, MsgCode={1:X}, {2}, {5}) was not sent, yet. New Message (MsgID={3}, MsgCode={4:X}, {6}) not written to outbox.",
          LastMessage.Header.MsgID, LastMessage.Header.MsgCode, State.ToString(), newMsgID, newMsgCode, LastMessage.Medium, outgoingMsg.Medium);
        throw new DeviceNotReadyException(message);
      }

      if (!IsReady()
        && TelicMessaging.IsSet(LastMessage.Header.MsgCodeMotivation, Messaging.TelicMsgMotivation.AckRequest)
        && State != OutgoingMsgState.Confirmed)
      {
        string message = string.Format("Last outgoing message (MsgID={0}, MsgCode={1:X}, {2}, {5}) was not confirmed, yet. New Message (MsgID={3}, MsgCode={4:X}, {6}) not written to outbox.",
          LastMessage.Header.MsgID, LastMessage.Header.MsgCode, State.ToString(), newMsgID, newMsgCode, LastMessage.Medium, outgoingMsg.Medium);
        throw new DeviceNotReadyException(message);
      }
    }

    public override void SendMessage(object outgoingMsg)
    {
      if (outgoingMsg == null) throw new ArgumentNullException("outgoingMsg");
      if (!(outgoingMsg is VelmefenMessage))
        throw new ArgumentException("Only VelmefenMessage is supported.");
      if (((VelmefenMessage)outgoingMsg).Header == null)
        throw new ArgumentException("Header must not be null for EventMessages");

      ValidateOutboxReady((VelmefenMessage)outgoingMsg);
      base.SendMessage(outgoingMsg);
    }

    public override string ToString()
    {
      string lastMsg = (LastMessage == null) ? "<no message>" : LastMessage.ToString();
      return string.Format("{1}: {0} (last Msg: {2})", State.ToString(), LastMsgStateChange.ToShortDateString(), lastMsg);
    }
    #endregion
  }
}
