/*
 * Decides whether the newest inbound and outbound messages of a link form an acknowledge pair, so
 * that protocol states can mark the outbox Confirmed. The check is a static helper, and the
 * private constructor prevents instances.
 */
namespace TrackingDevices.Velmefen.Picotrack
{
  // FIX for Picotrack 2 Service Release 201x.yy.xx ( no other telics until now )
  // for ITS-67
  class PicotrackDevBehaviour
  {
    private PicotrackDevBehaviour()
    { }

    /// <summary>
    /// Returns false whenever either state, its last message or that message's header is null. A
    /// match needs the same content type, MsgID and medium. It also needs one side's motivation to
    /// carry AckRequest and the other's AckResponse, and the request side's last state change must
    /// be no later than the response side's.
    /// </summary>
    public static bool CheckAcknowledgeMatch(VelmefenInboxState inbox, TelicOutboxState outbox)
    {
      if (inbox == null) return false;
      if (outbox == null) return false;

      VelmefenMessage outMsg = outbox.LastMessage;
      VelmefenMessage inMsg = inbox.LastMessage;

      if (outMsg == null || outMsg.Header == null) return false;
      if (inMsg == null || inMsg.Header == null) return false;

      Messaging.TelicMsgContentType outCode = outMsg.Header.MsgCodeContent;
      Messaging.TelicMsgMotivation outMotiv = outMsg.Header.MsgCodeMotivation;
      Messaging.TelicMsgContentType inCode = inMsg.Header.MsgCodeContent;
      Messaging.TelicMsgMotivation inMotiv = inMsg.Header.MsgCodeMotivation;
      WelvoVia.Centaur.Common.TransportMedium inMedium = inMsg.Medium;
      WelvoVia.Centaur.Common.TransportMedium outMedium = outMsg.Medium;

      bool genMatch = ((outCode == inCode) && (inMsg.Header.MsgID == outMsg.Header.MsgID) && (inMedium == outMedium));

      // auf confirmation test
      // in Mot hat ackreq und weder outbox confirmed, nicht out mot hat ackreq und in mot hat ack

      if (!genMatch) return false;

      bool andersrum = TelicMessaging.IsSet(inMotiv, Messaging.TelicMsgMotivation.AckRequest) &&
        TelicMessaging.IsSet(outMotiv, Messaging.TelicMsgMotivation.AckResponse);

      bool regulaer = TelicMessaging.IsSet(outMotiv, Messaging.TelicMsgMotivation.AckRequest) &&
                   TelicMessaging.IsSet(inMotiv, Messaging.TelicMsgMotivation.AckResponse);

      bool stateValid = false;
      // Example: an outbox AckRequest that changed at t=10 and an inbox AckResponse at t=12 set
      // regulaer, and 10 <= 12, so the result is true; with the inbox at t=8 it is false. If both
      // flags hold, either ordering suffices.
      if (andersrum && (inbox.LastMsgStateChange <= outbox.LastMsgStateChange)) stateValid = true;
      if (regulaer && (outbox.LastMsgStateChange <= inbox.LastMsgStateChange)) stateValid = true;
      if (!regulaer && !andersrum) stateValid = true;

      if ((andersrum || regulaer)
        && stateValid)
      {
        return true;
      }

      return false;
    }
  }
}
