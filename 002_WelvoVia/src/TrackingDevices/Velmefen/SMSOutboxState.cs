/*
 * Outbox for SMS links that reports itself ready at all times, so the readiness checks inherited
 * from TelicOutboxState.SendMessage never refuse a new message.
 */
using WelvoVia.Centaur.Common;

namespace TrackingDevices.Velmefen
{
  internal class SMSOutboxState : TelicOutboxState
  {
    #region Properties
    public new VelmefenMessage LastMessage
    {
      get
      {
        return (VelmefenMessage)lastMessage;
      }
    }
    #endregion

    #region Constructors
    public SMSOutboxState()
    {
    }
    #endregion

    #region OutboxState Members

    public override bool IsReady()
    {
      return true;
    }

    /// <summary>
    /// Output starts with SMS, then the short date of the last state change, the state, and the
    /// last message or &lt;no message&gt;.
    /// </summary>
    public override string ToString()
    {
      string lastMsg = (LastMessage == null) ? "<no message>" : LastMessage.ToString();
      return string.Format("SMS {1}: {0} (last Msg: {2})", State.ToString(), LastMsgStateChange.ToShortDateString(), lastMsg);
    }
    #endregion
  }
}
