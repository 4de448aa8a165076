/*
 * Tracks one incoming and one outgoing message slot for a device protocol, each holding the last
 * message as an object plus a state enum. Every assignment through State also stamps the UTC time
 * of the change. InboxState accepts a new message only when none is stored or the last one is
 * Processed or Empty, then marks it Received. OutboxState accepts one only when none is stored or
 * the state is Empty, then marks it Unsent. Callers move the state on between these calls, and
 * Reset returns a box to Empty without clearing the stored message.
 */
namespace WelvoVia.Centaur.Common
{
  #region using

  using System;
    using TrackingDevices;

  #endregion

  public class InboxState
  {
    #region Data

    private DateTime lastStateChange;
    private IncomingMsgState msgState;

    protected object lastMessage;

    #endregion

    #region Construction

    public InboxState()
    {
      // Reset goes through the State setter, so a new inbox starts Empty with LastMsgStateChange
      // set to the time of construction.
      Reset();
    }

    #endregion

    #region Properties

    // Start IncomingMsg
    public DateTime LastMsgStateChange
    {
      get { return lastStateChange; }
    }
    public IncomingMsgState State
    {
      get { return msgState; }
      set
      {
        lastStateChange = DateTime.UtcNow;
        msgState = value;
      }
    }
    public object LastMessage
    {
      get { return lastMessage; }
    }
    // End IncomingMsg
    #endregion

    #region Methods

    // Returns true if no message is pending.
    public virtual bool IsReady()
    {
      if ((lastMessage == null || (msgState == IncomingMsgState.Processed) || (msgState == IncomingMsgState.Empty)))
        return true;
      return false;
    }

    public virtual void ReceiveMessage(object incomingMsg)
    {
      if (incomingMsg == null)
        throw new ArgumentNullException("incomingMsg");
      if (!IsReady())
      {
        string str = "Inbox not ready to receive. Last message '";
        if (lastMessage != null)
          str += lastMessage.ToString();
        else
          str += "null";
        str += "' was not processed.";
        // Reaching here means lastMessage is non-null, because IsReady returns true whenever it is
        // null.
        throw new DeviceNotReadyException("Inbox not ready to receive. Last message '" + lastMessage.ToString()
          + "' was not processed.");
      }
      // The previous message is overwritten, the state becomes Received and the timestamp is
      // updated.
      lastMessage = incomingMsg;
      State = IncomingMsgState.Received;
    }

    public virtual void Reset()
    {
      State = IncomingMsgState.Empty;
    }

    #endregion
  }

  public class OutboxState
  {
    #region Data

    private DateTime lastStateChange;
    private OutgoingMsgState msgState;

    protected object lastMessage;

    #endregion

    #region Construction

    public OutboxState()
    {
      Reset();
    }

    #endregion

    #region Properties

    public OutgoingMsgState State
    {
      get { return msgState; }
      set
      {
        msgState = value;
        lastStateChange = DateTime.UtcNow;
      }
    }

    // Start OutgoingMsg

    public DateTime LastMsgStateChange
    {
      get { return lastStateChange; }
    }

    public object LastMessage
    {
      get { return lastMessage; }
    }

    // end OutgoingMsg

    #endregion

    #region Methods

    public virtual void Reset()
    {
      State = OutgoingMsgState.Empty;
    }

    // Returns true if no message is waiting.
    public virtual bool IsReady()
    {
      // Unlike the inbox, only Empty counts as ready once a message is stored. After SendMessage
      // the caller must set State to Empty, directly or through Reset, before the next send.
      if (lastMessage == null || (msgState == OutgoingMsgState.Empty))
        return true;
      return false;
    }

    public virtual void SendMessage(object outgoingMsg)
    {
      if (outgoingMsg == null)
        throw new ArgumentNullException("outgoingMsg");
      if (!IsReady())
        throw new DeviceNotReadyException("Protocolstate not ready to send!");

      lastMessage = outgoingMsg;
      State = OutgoingMsgState.Unsent;
    }

    #endregion
  }
}
