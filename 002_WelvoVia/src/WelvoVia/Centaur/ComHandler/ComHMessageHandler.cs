/*
 * Puts one ComHDLLV2MsgXChange behind a device-oriented API. Start builds the exchange from the
 * settings stored by SetConfig, subscribes to it, and forwards its received-message and status
 * events unchanged. Outgoing messages go over TCP to the socket registered for a device ID, or
 * over SMS to a phone number while the modem is Registered. The socket map is filled by
 * RegisterSocket and emptied per socket on disconnect events. SetConfig must run before Start, and
 * Stop or Dispose detach and dispose the exchange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelvoVia.Centaur.Common;

namespace WelvoVia.Centaur.ComHandler
{
  using WelvoVia.Centaur.CommunicationManagement;

  using ModemErrorFlag = ComH.Interface.ModemError;

  /// <summary>
  /// This class is the main ComHandler implementation class. It aggregates all other ComHandler functionality, 
  /// starts all other functions and returns them as a simple wrapper to the function calls.
  /// </summary>
  internal class ComHMessageHandler : IDisposable
  {
    #region Fields




    /// <summary>
    /// Links device IDs to TCP socket IDs. Entries are added by RegisterSocket and removed by
    /// socket ID when the exchange reports a disconnect, so a device is only reachable over TCP
    /// while its entry exists.
    /// </summary>
    private SynchedSocketMap socketMap;
    #endregion

    #region Initialization
    public ComHMessageHandler()
    {
      this.socketMap = new SynchedSocketMap();
    }
    #endregion
    #region Properties
    public BasicComHSettingsBase ComHSettings { get; set; }
    #endregion

    #region Wrapper Event Handler
    public event EventHandler<NewMessageReceivedEventArgs> NewMessageReceived;

    public event EventHandler<MessageStatusUpdatedEventArgs> MessageStatusUpdated;
    #endregion

    #region Properties
    public ComHDLLV2MsgXChange ComHMsgExchange { get; set; }
    #endregion

    #region Public Methods
    public void SetConfig(BasicComHSettingsBase settings)
    {
      // A null settings argument fails here rather than later in ConnectComH.
      this.ComHSettings = settings.Copy();
    }

    public void Start()
    {
      this.ConnectComH();
    }

    public void Stop()
    {
      this.DisconnectComH();
    }

    public bool RegisterSocket(uint socketID, uint deviceID)
    {
      return this.socketMap.RegisterSocket(socketID, deviceID);
    }
    

    public List<uint> GetConnectedTCPDeviceIDs()
    {
      return this.socketMap.GetConnectedDeviceIDs();
    }
    
    public TransportMedium[] GetAvailableBearers(uint deviceID ) {
      uint socket;
      
      List<TransportMedium> retVal = new List<TransportMedium>();
      // ComHMsgExchange is null before Start and after Stop, so this throws NullReferenceException
      // then. For example, a Registered modem and a device with a mapped socket give [SMS, TCP]. A
      // modem in any other state and no socket give an empty array.
      if (this.ComHMsgExchange.ModemStatus.ReadyState == ComHModemStatus.Registered )
      {
        retVal.Add( TransportMedium.SMS );
      }

      if (this.socketMap.TryGetSocketID(deviceID, out socket)) {
        retVal.Add(TransportMedium.TCP);
      }

      return retVal.ToArray();
    }

    public void SendMessage(uint deviceID, DeviceMessage devmsg)
    {
      uint socket;
      // Only the socket map decides reachability here. The text of the exception names
      // devmsg.Medium, but the message is always sent over the device's socket.
      if (!this.socketMap.TryGetSocketID(deviceID, out socket))
      {
        throw new DeviceNotOnlineException("No device with ID " + deviceID + " connected by "+ devmsg.Medium + ".", deviceID);
      }

      this.ComHMsgExchange.ComHSendMsg(devmsg.MessageBytes, socket);

    }

    public void SendMessage(string phoneNumber, DeviceMessage devmsg)
    {
      // ReadyState is refreshed by the exchange from AT modem state events. Only Registered allows
      // SMS, so states such as SearchingNetwork or SIMError reject the send.
      if (this.ComHMsgExchange.ModemStatus.ReadyState != ComHModemStatus.Registered ) {
        throw new MediumNotSupportedException("Device cannot be reached over SMS: Modem not ready.", devmsg.ConnectionID, devmsg.Medium);
      }

      this.ComHMsgExchange.ComHSendMsg(devmsg.MessageBytes, phoneNumber);
      
    }



    #endregion
    #region Wrapper methods (Events of the Communication made visible to outside)
    protected void OnNewMessageReceived(NewMessageReceivedEventArgs e)
    {
      EventHandler<NewMessageReceivedEventArgs> handler = NewMessageReceived;
      if (handler != null)
      {
        handler(this, e);
      }
    }

    protected void OnMessageStatusUpdated(MessageStatusUpdatedEventArgs e)
    {
      EventHandler<MessageStatusUpdatedEventArgs> handler = MessageStatusUpdated;
      if (handler != null)
      {
        handler(this, e);
      }
    }
    #endregion

    #region IDisposable
    public void Dispose()
    {
      this.Stop();
    }
    #endregion

    #region private methods

    /// <summary>
    /// Establishes the connection to the communication interface.
    /// </summary>
    /// <exception cref="System.InvalidOperationException">Thrown when <see cref="ComHSettings"/> have been not set prior to calling this method or ComHandler refused the connection.</exception>
    private void ConnectComH()
    {
      if (this.ComHSettings == null)
      {
        throw new InvalidOperationException("Configuration must be set before opening ComHandler");
      }

      try
      {
        // Calling Start again tears down the current exchange first. This keeps a single ComH
        // connection and one set of handlers subscribed.
        if (ComHMsgExchange != null)
        {
          DisconnectComH();
        }

        // Create the instance of the ComH message exchange interface handler, which wraps it with DeviceMessage compatible messages
        this.ComHMsgExchange = new ComHDLLV2MsgXChange(this.ComHSettings);
        // Only these three events are subscribed. SocketConnected, ModemErrorDetected and
        // ModemStatusChanged from the exchange are not handled here.
        this.ComHMsgExchange.NewMessageReceived += new EventHandler<NewMessageReceivedEventArgs>(ComHMsgExchange_NewMessageReceived);
        this.ComHMsgExchange.SocketDisconnected += new EventHandler<ComH.Interface.ClientDisconnectedEventArgs>(ComHMsgExchange_SocketDisconnected);
        this.ComHMsgExchange.MessageStatusUpdated += new EventHandler<MessageStatusUpdatedEventArgs>(ComHMsgExchange_MessageStatusUpdated);

        this.ComHMsgExchange.EstablishComHConnection();

      }
      catch (Exception)
      {
        // A failure in construction or EstablishComHConnection unsubscribes and disposes the
        // partly built exchange, leaving ComHMsgExchange null, before the original exception is
        // rethrown.
        this.DisconnectComH();
        throw;
      }

    }

    private void DisconnectComH()
    {
      if (ComHMsgExchange != null)
      {
        // detach handlers from wrapper class
        ComHMsgExchange.NewMessageReceived -= new EventHandler<NewMessageReceivedEventArgs>(ComHMsgExchange_NewMessageReceived);
        ComHMsgExchange.SocketDisconnected -= new EventHandler<ComH.Interface.ClientDisconnectedEventArgs>(ComHMsgExchange_SocketDisconnected);
        ComHMsgExchange.MessageStatusUpdated -= new EventHandler<MessageStatusUpdatedEventArgs>(ComHMsgExchange_MessageStatusUpdated);

        // And dispose the instance.
        ComHMsgExchange.Dispose();
        // Clearing the reference makes a repeated Stop or Dispose a no-op and lets ConnectComH
        // know there is nothing to tear down.
        ComHMsgExchange = null;

      }
    }
    #endregion

    #region event forwards

    private void ComHMsgExchange_MessageStatusUpdated(object sender, MessageStatusUpdatedEventArgs e)
    {
      OnMessageStatusUpdated(e);
    }

    private void ComHMsgExchange_SocketDisconnected(object sender, ComH.Interface.ClientDisconnectedEventArgs e)
    {
      // Removing the mapping stops GetAvailableBearers from listing TCP for the device. It also
      // makes SendMessage by device ID throw DeviceNotOnlineException until the socket is
      // registered again.
      this.socketMap.DeRegisterSocket( e.socketID );
    }

    /// <summary>
    /// Handles the NewMessageReceived event of the ComHMsgExchange.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="NewMessageReceivedEventArgs"/> instance containing the event data.</param>
    private void ComHMsgExchange_NewMessageReceived(object sender, NewMessageReceivedEventArgs e)
    {
      OnNewMessageReceived(e);
    }
    #endregion
  }
}
