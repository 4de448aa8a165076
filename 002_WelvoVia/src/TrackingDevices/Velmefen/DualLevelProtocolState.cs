using System;
using System.Linq;

using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.DeviceProtocols;
using TrackingDevices.Velmefen.Messaging;

namespace TrackingDevices.Velmefen
{
  /// <summary>
  /// The DualLevelProtocolState which handles the different Inbox and Outbox states of the DualLevelProtocol
  /// Use this class to Create the correct DualLevel State machine
  /// </summary>
  internal class DualLevelProtocolState : ProtocolState
  {
    /**
     * Private members
     */
    private TCPStateType currentStateType;
    /// <summary>
    /// The device-initiated pair is created eagerly, because ConnectionReset and IsTransparent
    /// dereference it without a null check.
    /// </summary>
    VelmefenInboxState DeviceInitInbox = new VelmefenInboxState();
    TelicOutboxState DeviceInitOutbox = new TelicOutboxState();
    /// <summary>
    /// The server-initiated pair stays null until the first server-initiated exchange; every reader
    /// of these two fields has to allow for null.
    /// </summary>
    VelmefenInboxState ServerInitInbox;
    TelicOutboxState ServerInitOutbox;

    #region Statistics
    public WelvoVia.Centaur.Common.MessagingStatistics Statistics { get; set; }
    #endregion



    /**
     * Constructors 
     */
    public DualLevelProtocolState()
    {

      // Set the default state type, important to check for unset references in SetActiveState() 
      this.SetActiveState(TCPStateType.TCPDeviceInitiated);
    }

    /**
     * Methods
     */
    /// <summary>
    /// Sets a given state-type as the currently active state, if the corresponding types are not existing, a new one is created
    /// Note: No local member should be references, only Base- CurrentOutbox() and CurrentInbox(). Set on the fly local state members
    ///       if it is null.
    /// </summary>
    /// <param name="type">the type of the state which should be set as active</param>
    private void SetActiveState(TCPStateType type)
    {
      // Any type other than the two handled cases leaves Inbox and Outbox unchanged but still
      // records the new type in currentStateType.
      switch (type)
      {
        case TCPStateType.TCPDeviceInitiated:
          // These null checks matter only if the fields are cleared elsewhere; the initialisers
          // already create this pair.
          if (this.DeviceInitInbox == null)
          {
            this.DeviceInitInbox = new VelmefenInboxState();
          }
          if (this.DeviceInitOutbox == null)
          {
            this.DeviceInitOutbox = new TelicOutboxState();
          }
          this.Inbox = this.DeviceInitInbox;
          this.Outbox = this.DeviceInitOutbox;
          break;
        case TCPStateType.TCPServerInitiated:
          if (this.ServerInitInbox == null)
          {
            this.ServerInitInbox = new VelmefenInboxState();
          }
          if (this.ServerInitOutbox == null)
          {
            this.ServerInitOutbox = new TelicOutboxState();
          }
          this.Inbox = this.ServerInitInbox;
          this.Outbox = this.ServerInitOutbox;
          break;
      }
      // currentStateType is assigned after the switch, so AutomaticLevelSwitch always compares
      // against the pair that was just activated.
      this.currentStateType = type;
    }

    /// <summary>
    /// called upon connection losses or device reconnects, resets all states
    /// </summary>
    public override void ConnectionReset()
    {
      // The server-initiated states are only reset, never released, so after a reconnect the
      // states stay allocated but hold no pending exchange.
      this.DeviceInitInbox.Reset();
      this.DeviceInitOutbox.Reset();

      if (this.ServerInitInbox != null)
      {
        this.ServerInitInbox.Reset();
      }
      if (this.ServerInitOutbox != null)
      {
        this.ServerInitOutbox.Reset();
      }
    }

    /// <summary>
    /// Switches back to the device-init mode, when sending a server-init message was acknowledged
    /// </summary>
    private void AutomaticLevelSwitch()
    {
      // Both the inbox and the outbox of the server-initiated pair must be ready before switching
      // back; a half-finished exchange keeps server-init active.
      if (this.currentStateType == TCPStateType.TCPServerInitiated && this.Inbox.IsReady() && this.Outbox.IsReady())
      {
        this.SetActiveState(TCPStateType.TCPDeviceInitiated);
      }
    }

    /// <summary>
    /// Handles processing of incomming messages. This method also stores the messages to the current inbox state.
    /// The state arrangement is performed here, according to wether the incomming message is a reponse or a new request.
    /// A central statistics object (if given) is provided with the data.
    /// </summary>
    /// <param name="deviceMsgContainer">the container holding the message which was parsed</param>
    /// <exception cref="System.ArgumentNullException">Thrown if some reference is null</exception>
    /// <exception cref="System.ArgumentException">Thrown if a wrong object type is given</exception>
    public override void ProcessIncoming(DeviceMsgContainer deviceMsgContainer)
    {
      if (deviceMsgContainer == null)
        throw new ArgumentNullException("deviceMsgContainer");
      if (deviceMsgContainer.ParsedMessage == null)
        throw new ArgumentException("deviceMsgContainer: the property Payload must not be null");

      // Only VelmefenMessage and InitSequence are accepted; any other parsed type is rejected
      // before any state is touched.
      if (!(deviceMsgContainer.ParsedMessage is VelmefenMessage) && !(deviceMsgContainer.ParsedMessage is InitSequence))
      {
        throw new ArgumentException("deviceMsgContainer: messages of type " + deviceMsgContainer.ParsedMessage.GetType().ToString()
          + " are not supported.");
      }

      // Ignore init sequences, they are just informative
      if (deviceMsgContainer.ParsedMessage is InitSequence)
        return;

      // The active pair is chosen before the message is stored, so an acknowledgement from the
      // device lands in the server-initiated inbox next to the request it answers.
      TCPStateType type = GetIncomingType(deviceMsgContainer);
      this.SetActiveState(type);

      // The acknowledgement check below reads the message that was just stored, so the receive has
      // to happen first.
      this.Inbox.ReceiveMessage(deviceMsgContainer.ParsedMessage);

      // Set outbox state to confirmed, if the incomming message is acknowledging an outgoing request
      if (Picotrack.PicotrackDevBehaviour.CheckAcknowledgeMatch((VelmefenInboxState)this.Inbox, (TelicOutboxState)this.Outbox))
      {
        this.Outbox.State = OutgoingMsgState.Confirmed;
      }

      // Statistics are optional; a null Statistics object only skips the counting.
      if (this.Statistics != null)
      {
        this.Statistics.Incoming(deviceMsgContainer);
      }

      // Switch back to device init mode, when in server-init and a response arrived
      this.AutomaticLevelSwitch();
    }

    /// <summary>
    /// Handles processing of outgoing messages. This method also stores the messages to the current outbox state.
    /// The state swich is performed here, according to wether the outgoing message is a reponse or a new request.
    /// A central statistics object (if given) is provided with the data.
    /// </summary>
    /// <param name="velmefenMsg">the message which should be sent</param>
    /// <exception cref="System.ArgumentNullException">Thrown if some reference is null</exception>
    /// <exception cref="System.ArgumentException">Thrown if a wrong object type is given</exception>
    public void ProcessOutgoing(VelmefenMessage velmefenMsg)
    {
      if (velmefenMsg == null)
        throw new ArgumentNullException("velmefenMsg");

      // If a message should be sent, but there is no unused socket, the communication is interrupted
      TCPStateType type = this.GetOutgoingType(velmefenMsg);
      // The transparency check runs before SetActiveState, so a rejected send leaves the active
      // pair and the outbox untouched.
      if (type == TCPStateType.TCPServerInitiated && !this.IsTransparent())
      {
        throw new DeviceNotReadyException(
          "Device not ready to send messages: Connection to device is not transparent.");
      }

      this.SetActiveState(type);

      // The message is stored before the level switch, so a response sent in device-init mode
      // never triggers a switch itself.
      this.Outbox.SendMessage(velmefenMsg);

      if (this.Statistics != null)
      {
        this.Statistics.Outgoing(velmefenMsg);
      }

      // Switch back to device init mode, when in server-init and a response was send
      this.AutomaticLevelSwitch();
    }

    /// <summary>
    /// Gets the protocol state object type for an outgoing velmefen message
    /// </summary>
    /// <param name="velmefenMsg">the message which should  be sent</param>
    /// <returns>wething this message is a response or a request</returns>
    private TCPStateType GetOutgoingType(VelmefenMessage velmefenMsg)
    {
      // An outgoing message with AckResponse set answers a device request and so belongs to the
      // device-initiated pair; anything else opens a new server-initiated exchange.
      TCPStateType retVal;
      // Outgoing messages, that are respond messages ...
      if (TelicMessaging.IsSet(velmefenMsg.Header.MsgCodeMotivation, TelicMsgMotivation.AckResponse))
      {
        retVal = TCPStateType.TCPDeviceInitiated;
      }
      else
      {
        retVal = TCPStateType.TCPServerInitiated;
      }
      return retVal;
    }

    /// <summary>
    /// Gets the protocol state object type for an incoming message
    /// </summary>
    /// <param name="incomingMsg">the message which was received</param>
    /// <returns>wething this message is a response or a request</returns>
    private TCPStateType GetIncomingType(DeviceMsgContainer incomingMsg)
    {
      // Incoming direction is the mirror of outgoing: an AckResponse from the device answers a
      // server request.
      TCPStateType retVal;
      // ... are handled like Incoming device init response messages
      if (incomingMsg.ParsedMessage is VelmefenMessage)
      {
        VelmefenMessage tm = (VelmefenMessage)incomingMsg.ParsedMessage;
        if (TelicMessaging.IsSet(tm.Header.MsgCodeMotivation, TelicMsgMotivation.AckResponse))
        {
          retVal = TCPStateType.TCPServerInitiated;
        }
        else
        {
          retVal = TCPStateType.TCPDeviceInitiated;
        }
      }
      else if (incomingMsg.ParsedMessage is InitSequence)
      {
        // ProcessIncoming returns before reaching this method for InitSequence, so this branch is
        // reached only by other callers.
        retVal = TCPStateType.TCPDeviceInitiated;
      }
      else
      {
        throw new ArgumentException("No protocol states for incoming message " + incomingMsg.ParsedMessage.GetType().ToString()
          + " supported.");
      }
      return retVal;
    }

    /// <summary>
    /// Runs the base handling first, then checks whether a finished server-initiated exchange lets
    /// the state return to device-init.
    /// </summary>
    public override void InboxProcessed()
    {
      base.InboxProcessed();
      this.AutomaticLevelSwitch();
    }

    public override void OutboxSent()
    {
      base.OutboxSent();
      this.AutomaticLevelSwitch();
    }

    /// <summary>
    /// Checks if the given medium is supported by the protocol and the device
    /// </summary>
    /// <param name="medium"></param>
    /// <returns></returns>
    public override bool IsSupported(WelvoVia.Centaur.Common.TransportMedium medium)
    {
      // DualLevel Devices are supporting TCP connections
      if (medium == TransportMedium.TCP)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Returns indicating value, whether the connection to the device is open or not.
    /// </summary>
    /// <returns></returns>
    public override bool IsTransparent()
    {
      // Check if there was any kind of message received
      if (this.DeviceInitInbox.LastMessage == null || this.DeviceInitInbox.State == IncomingMsgState.Unused)
      {
        // Without any device-initiated message the connection counts as not open, so
        // server-initiated sends are refused until the device has reported.
        return false;
      }
      // Check if there was any message that demanded an acknowledgement
      if (TelicMessaging.IsSet(this.DeviceInitInbox.LastMessage.Header.MsgCodeMotivation, TelicMsgMotivation.AckRequest))
      {
        // The result of this call is discarded; it has no effect on the value returned here.
        Picotrack.PicotrackDevBehaviour.CheckAcknowledgeMatch(this.DeviceInitInbox, this.DeviceInitOutbox);
      }
      // Check if the last message from the server is acknowledged
      bool serverInitMessageUnconfirmed = false;
      // With no server-initiated exchange yet, nothing can be awaiting an acknowledgement.
      if (this.ServerInitInbox == null || this.ServerInitOutbox == null || this.ServerInitOutbox.LastMessage == null)
      {
        serverInitMessageUnconfirmed = false;
      }
      else if (TelicMessaging.IsSet(this.ServerInitOutbox.LastMessage.Header.MsgCodeMotivation, TelicMsgMotivation.AckRequest))
      {
        // Only a request that demanded an acknowledgement and is still Sent or Unsent blocks the
        // connection; an unacknowledged message with no AckRequest never does.
        if (this.ServerInitOutbox.State == OutgoingMsgState.Sent || this.ServerInitOutbox.State == OutgoingMsgState.Unsent)
        {
          serverInitMessageUnconfirmed = true;
        }
      }
      // Only if no message is awating acknowledgement, we can assume the device is connected
      if (serverInitMessageUnconfirmed == false)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Handles processing of outgoing messages. This method also stores the messages to the current outbox state.
    /// This method is an overload for the same method in the base class, as we know that we are not dealing with
    /// Teltonika protocols here.
    /// </summary>
    /// <param name="outgoingMsg"></param>
    public override void ProcessOutgoing(object outgoingMsg)
    {
      if (outgoingMsg == null)
      {
        throw new ArgumentNullException("outgoingMsg");
      }
      // Any other object type is rejected here before the typed overload runs.
      if (!(outgoingMsg is VelmefenMessage))
      {
        throw new ArgumentException("The given type of outgoingMsg is invalid.");
      }
      this.ProcessOutgoing((VelmefenMessage)outgoingMsg);
    }

  }
}
