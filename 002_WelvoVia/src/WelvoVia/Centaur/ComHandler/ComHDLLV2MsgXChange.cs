using WelvoVia.Centaur.CommunicationManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace WelvoVia.Centaur.ComHandler
{
    using AT_ModemDriver;
    using ComH.Interface;
    using WelvoVia.Centaur.Common;
    using System.Diagnostics;
    using ModemErrorFlag = ComH.Interface.ModemError;

#region Simple Proxy to ComHandler
  /// <summary>
  /// This interface aggregates the events of the ComHandler that is then further condensed in ComHMessageHandler, 
  /// and to MobileTerminalLib through the CentaurComHandler.
  /// </summary>
  internal class ComHDLLV2MsgXChange : ComH.Interface.ICallbacks, IDisposable
  {

    /// <summary>
    /// The ComH interface is a single shared instance, so every wrapper created by this class
    /// drives and later shuts down the same handler.
    /// </summary>
    private ComH.Interface.Interface comHandler = ComH.Interface.Interface.Instance;
    private BasicComHSettingsBase Settings = new BasicComHSettingsBase();
    private ModemConnectivity modemStatus = new ModemConnectivity();

    /// <summary>
    /// Initialise a new instance of the <see cref="ComHDLLV2MsgXChange"/> class.
    /// </summary>
    /// <param name="settings">The configuration for the embedded ComH</param>
    /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="settings"/> is a null reference</exception>
    public ComHDLLV2MsgXChange(BasicComHSettingsBase settings)
    {
      if (settings == null)
      {
        throw new ArgumentNullException("settings");
      }
      // Only this reference is kept; later changes to the caller's settings object are read at the
      // next CreateComHSettings call.
      this.Settings = settings;
    }

    #region Wrapper Events
    /// <summary>
    /// Occurs when new message received. (Forwarding from ComHandler)
    /// </summary>
    public event EventHandler<NewMessageReceivedEventArgs> NewMessageReceived;
    
    /// <summary>
    /// Occurs when modem error detected. (Forwarding from ComHandler)
    /// </summary>
    public event EventHandler<ModemDriverErrorEventArgs> ModemErrorDetected;
    
    /// <summary>
    /// Occurs when modem status changed. (Forwarding from ComHandler)
    /// </summary>
    public event EventHandler<ModemStatusChangedEventArgs> ModemStatusChanged;
    
    /// <summary>
    /// Raised both for ComH message status callbacks and for SMS delivery reports from the modem.
    /// </summary>
    public event EventHandler<MessageStatusUpdatedEventArgs> MessageStatusUpdated;
    
    /// <summary>
    /// Occurs when socket connected. (Forwarding from ComHandler)
    /// </summary>
    public event EventHandler<ClientConnectedEventArgs> SocketConnected;
    
    /// <summary>
    /// Occurs when socket disconnected. (Forwarding from ComHandler)
    /// </summary>
    public event EventHandler<ClientDisconnectedEventArgs> SocketDisconnected;
    #endregion


    /// <summary>
    /// Returns the live instance that the modem state handler updates in place, not a snapshot;
    /// callers needing a stable value can use Clone.
    /// </summary>
    public ModemConnectivity ModemStatus  { get { return modemStatus; } }


    #region Static Converter functions (Interface/WelvoVia.Centaur)
    /// <summary>
    /// strip the COM header related informale from a message element to convert it to its plain message.
    /// </summary>
    /// <param name="msgEl">the message element that is to be converted</param>
    /// <param name="msg">the out message where we put the element's message with the transport info attached</param>
    public static void ConvertToDeviceMessage(ComH.Interface.MsgElement msgEl, ref DeviceMessage msg)
    {
      if (msgEl == null)
      {
        throw new ArgumentNullException("msgEl");
      }
      if (msg == null)
      {
        throw new ArgumentNullException("msg");
      }
      
      
      // The message bytes are assigned, not copied, so the device message shares the array with
      // the ComH element.
      msg.MessageBytes = msgEl.Msg;
      msg.Medium = Convert(msgEl.ComPath);
      // For TCP this carries the socket ID and for SMS the phone number, depending on the ComH
      // path.
      msg.ConnectionID = msgEl.Dest_Source;
        
    }

    
    /// <summary>
    /// Any path other than SMS or TCP maps to Other, so new ComH paths do not throw here.
    /// </summary>
    public static TransportMedium Convert(ComH.Interface.ComPath path)
    {

      switch (path)
      {
        case (ComPath.SMS):
          return TransportMedium.SMS;

        case (ComPath.TCP):
          return TransportMedium.TCP;

        default:
          return TransportMedium.Other;
      }

    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Establishes the ComH connection as configured.
    /// </summary>
    /// <exception cref="System.InvalidOperationException">Thrown when ComH connection cannot be initialized</exception>
    public void EstablishComHConnection()
    {
      // Create ComH configuration
      ComHSettingsBase compHConfig = CreateComHSettings();

      // Initialize ComH
      this.comHandler.InitialiseComH(this, compHConfig);
      // Handlers are attached only after InitialiseComH returns, so events ComH raises during
      // initialisation are not forwarded.
      this.comHandler.ClientDiscEvent += new EventHandler<ClientDisconnectedEventArgs>(ComHandler_ClientDiscEvent);
      this.comHandler.ClientConnEvent += new EventHandler<ClientConnectedEventArgs>(ComHandler_ClientConnEvent);
      this.comHandler.SMSDeliveredEvent += new EventHandler<SMSDeliveredEventArgs>(ComHandler_SMSDeliveredEvent);
      // Dispose does not detach this handler, so the shared ComH instance keeps a reference to
      // this object after disposal.
      this.comHandler.ATModemStateEvent += new EventHandler<ATModemStateEventArgs>(comHandler_ATModemStateEvent);
    }

    /// <summary>
    /// Gets the ComH version.
    /// </summary>
    /// <returns>Version string for the ComH version, or NULL-Reference at any error case</returns>
    public string GetComHVersion()
    {
      string comhVersion = string.Empty;
      // If ComH leaves the value untouched the caller receives an empty string.
      this.comHandler.GetComHInfo(ref comhVersion);
      return comhVersion;
    }

    /// <summary>
    /// Gets the connected socket IDs (of all TCP/IP connected devices).
    /// </summary>
    /// <returns><c>null</c> if there are no connections, or an array of the connected socket IDs</returns>
    public uint[] GetConnectedSocketIDs()
    {
      var socketList = this.comHandler.GetCurrentConnections();
      if (socketList == null)
      {
        return null;
      }

      // Copies the connection list, so later changes inside ComH do not alter the returned array.
      return socketList.ToArray();
    }

    /// <summary>
    /// Updates the modem port.
    /// </summary>
    public void UpdateModemPort()
    {
      // Settings are rebuilt from the current configuration, so port and baud rate changes made
      // since start take effect here.
      ComHSettingsBase config = CreateComHSettings();

      // stop the modem if it is running; otherwise the next line would throw an exception. 
      this.comHandler.StopATModem();

      this.comHandler.UpdateModemSettings(config.ModemConfig);
        
      // With no usable port or baud rate the modem stays stopped after the update.
      if (config.UseModem)
      {
        this.comHandler.StartATModem();
      }

    }

    public void ComHSendMsg(byte[] msg, uint socketID)
    {
      
        this.comHandler.SendMsg(msg, socketID);
      
    }

    public void ComHSendMsg(byte[] msg, string smsPhoneNumber)
    {
      this.comHandler.SendMsg(msg, smsPhoneNumber);
    }
    #endregion


    #region Wrapper Methods for ComH callbacks
    // This callback always is synchronized with another callback(s)
    public void ComHMsgs(object msgElement)
    {
      // Anything that is not a MsgElement is dropped silently.
      if (msgElement is MsgElement)
      {
        DeviceMessage msg = new DeviceMessage();
        ConvertToDeviceMessage((MsgElement)msgElement, ref msg);
        this.OnNewMessageReceived(new NewMessageReceivedEventArgs(msg));
      }
    }

    public void ComHStatus(object status)
    {
      if (status is MessageStatus)
      {
        MessageStatus msgStatus = (MessageStatus) status;
        // Both checks are needed because Convert(MessageStatus) dereferences MessageElement
        // without a null check.
        if (msgStatus == null || msgStatus.MessageElement == null)
          return;

        if (msgStatus.MessageElement.ComPath == ComPath.SMS)
        {
          // ignore any messages via SMS that are are not actually DELIVERED (but could also signal OTA notifications etc)
          if (msgStatus.MessageElement.Flag != MsgFlags.delivered)
            return;
        }


        // A DELIVERED SMS reaching here maps to Unknown, because Convert(MsgFlags) only handles
        // transmitted and failed.
        var args = Convert(msgStatus);
        OnMessageStatusUpdated(args);
      }
      else if( status is TCPIPStatus ) {
        TCPIPStatus TCPStatus = (TCPIPStatus)status;
        
      }
    }

    public void ComHErrors(object error)
    {
      if (error is TCPListenerError)
      {
        TCPListenerError listenerErr = (TCPListenerError)error;
        return;
      }
      if (error is ATModemDriverError)
      {
        OnModemErrorDetected(new ModemDriverErrorEventArgs(((ATModemDriverError)error).ATModemError));
      }
    }

    /// <summary>
    /// Ises the specified modemerror.
    /// </summary>
    /// <param name="modemerror">The modemerror.</param>
    /// <param name="flagToCheck">The flag to check.</param>
    /// <returns></returns>
    public bool IsSet(ModemErrorFlag modemerror, ModemErrorFlag flagToCheck)
    {
      // True only when every bit of flagToCheck is set; a zero flagToCheck is always reported as
      // set.
      if ((modemerror & flagToCheck) == flagToCheck)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    public void SetTraceLevel(TraceLevel level)
    {
      this.comHandler.SetTracingLevel(level);
    }

    #endregion
    #region IDisposable
    public void Dispose()
    {
      this.comHandler.ClientDiscEvent -= new EventHandler<ClientDisconnectedEventArgs>(ComHandler_ClientDiscEvent);
      this.comHandler.ClientConnEvent -= new EventHandler<ClientConnectedEventArgs>(ComHandler_ClientConnEvent);
      this.comHandler.SMSDeliveredEvent -= new EventHandler<SMSDeliveredEventArgs>(ComHandler_SMSDeliveredEvent);
      this.comHandler.ShutdownComH();
    }
    #endregion

    #region Events overriden methods
    protected void OnModemErrorDetected(ModemDriverErrorEventArgs e)
    {
      if (ModemErrorDetected != null)
      {
        this.ModemErrorDetected(this, e);
      }
    }

    protected void OnModemStatusChanged(ModemStatusChangedEventArgs e)
    {
      EventHandler<ModemStatusChangedEventArgs> handler = ModemStatusChanged;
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

    protected void OnNewMessageReceived(NewMessageReceivedEventArgs e)
    {
      EventHandler<NewMessageReceivedEventArgs> handler = NewMessageReceived;
      if (handler != null)
      {
        handler(this, e);
      }
    }

    protected void OnSocketConnected(ClientConnectedEventArgs e)
    {
      if (SocketConnected != null)
      {
        SocketConnected(this, e);
      }
    }

    protected void OnSocketDisconnected(ClientDisconnectedEventArgs e)
    {
      if (SocketDisconnected != null)
      {
        SocketDisconnected(this, e);
      }
    }
    #endregion

    #region Event Forwarding Methods from ComHandler
    private void comHandler_ATModemStateEvent(object sender, ATModemStateEventArgs e)
    {
      // The status event is raised only on a real change of band, signal or state, so repeated
      // identical modem reports stay quiet.
      if( e.Band != this.modemStatus.Band
            || e.SignalPowerdbm != this.modemStatus.SignalStrengthdBm
            || this.Convert(e.DriverState) != this.modemStatus.ReadyState)
      {
        this.modemStatus.ReadyState = this.Convert(e.DriverState);
        this.modemStatus.SignalStrengthdBm = e.SignalPowerdbm;
        this.modemStatus.Band = e.Band;
        Trace.WriteLine(this.modemStatus);
        // The event gets copies of the values, not the shared modemStatus object.
        this.OnModemStatusChanged(new ModemStatusChangedEventArgs(this.modemStatus.ReadyState, this.modemStatus.Band, this.modemStatus.SignalStrengthdBm));
      }


    }

    /// <summary>
    /// Driver states not listed map to Unknown; note that Ready means only that a modem was
    /// detected, not that it is registered.
    /// </summary>
    private ComHModemStatus Convert( ATDriverState aTDriverState )
    {
      // The map is rebuilt on every call; its entries decide which states count as Registered for
      // SMS sending.
      Dictionary<ATDriverState, ComHModemStatus> comhMap = new Dictionary<ATDriverState, ComHModemStatus>()
      {
        {ATDriverState.HW_CommunicationError,  ComHModemStatus.NoModemCommunication},
        {ATDriverState.HW_ComOpenError,  ComHModemStatus.FailedOpenComPort},
        {ATDriverState.HW_ComOpenOK,  ComHModemStatus.WaitForResponse},
        {ATDriverState.HW_SIMError,  ComHModemStatus.SIMError},
        {ATDriverState.HW_SIMPinError,  ComHModemStatus.InvalidSIMPin},
        {ATDriverState.SW_CommunicationOK,  ComHModemStatus.ModemDetected},
        {ATDriverState.SW_InitInProgress,  ComHModemStatus.ModemInitialisation},
        {ATDriverState.SW_NotRegistered,  ComHModemStatus.SearchingNetwork},
        {ATDriverState.SW_Registered,  ComHModemStatus.Registered}
      };

      ComHModemStatus comhState = ComHModemStatus.Unknown;
      if (comhMap.ContainsKey(aTDriverState))
      {
        comhState = comhMap[aTDriverState];
      }

      return comhState;
    }


    /// <summary>
    /// This function forwards events from ComHandler, that occur during the transmission of an SMS
    /// </summary>
    /// <param name="sender">if set, usually the ComHandler</param>
    /// <param name="e">the args associated with this event, e.g. the associated Message and the new status</param>
    private void ComHandler_SMSDeliveredEvent(object sender, SMSDeliveredEventArgs e)
    {
      DeviceMessage msg = new DeviceMessage();
      msg.Medium = TransportMedium.SMS;
      // The message carries only the SMS medium; the recipient number and network ID come from the
      // delivery report.
      var args = new MessageStatusUpdatedEventArgs(msg, e.Clip, CommunicationManagement.MessageStatus.Delivered, e.NetworkID);
      OnMessageStatusUpdated(args);
    }
    #endregion


    #region Helpers
    private MessageStatusUpdatedEventArgs Convert(MessageStatus comhStatus)
    {
      MessageStatusUpdatedEventArgs ret = new MessageStatusUpdatedEventArgs();
      DeviceMessage devmsg = new DeviceMessage();
      ConvertToDeviceMessage(comhStatus.MessageElement, ref devmsg);
      ret.Message = devmsg;
      // Cast to uint; a negative MsgID would wrap to a large value.
      ret.MessageID = (uint)comhStatus.MessageElement.MsgID;

      ret.Device = Convert(comhStatus.MessageElement);
      ret.Status = Convert(comhStatus.MessageElement.Flag);

      return ret;
    }

    private DeviceIdentification Convert(MsgElement msgElement)
    {
      return new DeviceIdentification()
      {
        Phonenumber = msgElement.PhoneNum,
      };
    }

    private CommunicationManagement.MessageStatus Convert(MsgFlags msgFlags)
    {
      switch (msgFlags)
      {
        case (MsgFlags.transmitted):
          return CommunicationManagement.MessageStatus.Transmitted;

        case (MsgFlags.failed):
          return CommunicationManagement.MessageStatus.SendingFailed; 
        
        default:
          return CommunicationManagement.MessageStatus.Unknown;
      }
    }


    /// <summary>
    /// Creates the com H settings.
    /// </summary>
    /// <returns></returns>
    private ComHSettingsBase CreateComHSettings()
    {
      ComHSettingsBase config = new ComHSettingsBase();
      config.ModemConfig = new ModemDriverConfig();
      config.TracingLevel = TraceLevel.Verbose;
      // ComH expects milliseconds, for example 30 seconds becomes 30000; large values overflow int
      // silently in unchecked code.
      config.ClientKickTime = ( this.Settings.ClientKickTimeSeconds * 1000 );
      config.ListenerPort = this.Settings.ListenerPort;

      // The modem is used only with both a non-empty port and a non-zero baud rate; a null port
      // passes this test.
      if (this.Settings.ModemCOMPort != string.Empty
            && this.Settings.ModemBaudrate != 0)
      {
        Trace.WriteLine("ComHandler uses Modem on port " 
          + this.Settings.ModemCOMPort + " @" + this.Settings.ModemBaudrate + " Baud");
        config.UseModem = true;
        config.ModemConfig.portName = this.Settings.ModemCOMPort;
        config.ModemConfig.Baudrate = this.Settings.ModemBaudrate;
      }
      else
      {
        Trace.WriteLine("ComHandler does not use Modem (port "
          + this.Settings.ModemCOMPort + " @" + this.Settings.ModemBaudrate + " Baud)");
        config.UseModem = false;
        // Placeholder port values still get filled in even with the modem off, because ModemConfig
        // is always set.
        config.ModemConfig.portName = "COM1";
        config.ModemConfig.Baudrate = 9600;
      }
      config.ModemConfig.InitFreeATCmd = this.Settings.ModemInitFreeATCmd;
      config.ModemConfig.InitATBANDParam = this.Settings.ModemInitATBANDParam;
      config.ModemConfig.logging = this.Settings.ModemLogging;

      return config;
    }

    #endregion



      /// <summary>
      /// Handles the ClientConnEvent event of the ComHandler control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="ClientConnectedEventArgs"/> instance containing the event data.</param>
      private void ComHandler_ClientConnEvent(object sender, ClientConnectedEventArgs e)
      {
            OnSocketConnected(e);
        }

        /// <summary>
      /// Handles the ClientDiscEvent event of the ComHandler control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="ClientDisconnectedEventArgs"/> instance containing the event data.</param>
      private void ComHandler_ClientDiscEvent(object sender, ClientDisconnectedEventArgs e)
      {
            OnSocketDisconnected(e);
      }

  }

  #endregion


}
