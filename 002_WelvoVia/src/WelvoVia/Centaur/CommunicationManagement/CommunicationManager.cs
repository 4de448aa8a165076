/*
 * Runs device communication between the low-level communication handler and the protocol layer.
 * Incoming raw messages enter through ComHandler_NewMessageReceived, where TCP data is buffered
 * per connection, and go to the protocol handler. Its DeviceMsgProcessed event delivers parsed
 * messages to ProtocolManager_DeviceMsgProcessed, which resolves the device, updates its
 * per-medium protocol state, raises DeviceMsgReceived, sends a requested ACK and, on a transparent
 * connection, fires TransparentlyConnected and the queued one-shot callbacks. Outgoing messages
 * are generated by the device's protocol, tracked in the same state object and handed to the
 * handler by medium. StartModule must run first, since it creates the handler and device lookup.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using WelvoVia.Centaur.ModuleRequests;
using WelvoVia.Centaur.Devices;
using WelvoVia.Centaur.ComHandler;
using WelvoVia.Centaur.Modules;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.DeviceProtocols;
using WelvoVia.Centaur.DeviceManagement;
using TrackingDevices.Messaging.Buffers;

namespace WelvoVia.Centaur.CommunicationManagement
{
    /// <summary>
    /// Handles the device communication from initiation to termination.
    /// </summary>
    public class CommunicationManager : ModuleBase, IHardwareCommunicator, IDisposable
    {
        #region Members
        /// <summary>
        /// Replaced by the constructor argument and handed to the communication handler each time
        /// the module starts.
        /// </summary>
        private BasicComHSettingsBase comHSettings = new BasicComHSettingsBase();
        /// <summary>
        /// One-shot callbacks per device ID, consumed by RunTransparentCallbacks, which drops a key
        /// once it has emptied that key's queue.
        /// </summary>
        private Dictionary<uint, Queue<TransparentConnectionOpened>> transparentCallbackList;
        /// <summary>
        /// Null until StartModule runs. Members that use it without a null check require a started
        /// module.
        /// </summary>
        private ComHandler.ComHMessageHandler comHandler = null;
        private WelvoVia.Centaur.DeviceProtocols.ProtocolHandler protocolMan = null;
        /// <summary>
        /// Resolves device IDs and devices; assigned only in StartModule.
        /// </summary>
        private IDeviceCommunicationHelper deviceFinder = null;
        /// <summary>
        /// Holds TCP data per connection ID until the protocol handler has processed it.
        /// </summary>
        private DeviceBufferCollection tcpMessageBuffer = null;

        public event EventHandler<DeviceMsgReceivedEventArgs> DeviceMsgReceived = null;
        /// <summary>
        /// Raised when an incoming message leaves a medium's protocol state transparent, before the
        /// queued callbacks run.
        /// </summary>
        public event EventHandler<TransparentConnectionEventArgs> TransparentlyConnected = null;
        public event EventHandler<MessageStatusUpdatedEventArgs> MessageStatusUpdated = null;
        #endregion


        #region Construction
        public CommunicationManager(BasicComHSettingsBase config, ProtocolHandler protocolManager)
        {
            // Trace.Assert reports the failure but does not stop construction, so a null handler
            // is still stored.
            Trace.Assert(protocolManager != null, "No ProtocolManager given. CommunicationManager will crash!");
            this.comHSettings = config;
            this.protocolMan = protocolManager;
            this.transparentCallbackList = new Dictionary<uint, Queue<TransparentConnectionOpened>>();
            this.tcpMessageBuffer = new DeviceBufferCollection();            
        }
        #endregion


        #region Properties

        /// <summary>
        /// Builds a new object on each read. Before the module starts, it carries the default
        /// ModemConnectivity created by Connectivity's constructor.
        /// </summary>
        public Connectivity ExternalConnectivity
        {
            get
            {
                Connectivity result = new Connectivity();
                if (this.comHandler != null && this.comHandler.ComHMsgExchange != null )
                    result.Modem = this.comHandler.ComHMsgExchange.ModemStatus;

                return result;
            }
        }
        #endregion


        #region Methods
        public void RestartModem()
        {
            // Does nothing before the module starts or while the handler has no message exchange.
            if (this.comHandler != null && this.comHandler.ComHMsgExchange != null)
                this.comHandler.ComHMsgExchange.UpdateModemPort();
        }


        /// <summary>
        /// <para>Add an event-handler-method to the device delegate list.</para> 
        /// <para>This handler-method will be called IMMEDIATELY after the device opened a connection transparently.</para>
        /// <para>The event-handler will then be removed from callback-list automatically.</para>
        /// </summary>
        public void AddTransparentClientCallback(uint deviceID, TransparentConnectionOpened openConnection)
        {
            if (!transparentCallbackList.ContainsKey(deviceID))
                transparentCallbackList.Add(deviceID, new Queue<TransparentConnectionOpened>());

            // Queue.Contains uses delegate equality, so registering the same method on the same
            // target twice for one device adds it only once.
            if (!transparentCallbackList[deviceID].Contains(openConnection))
                transparentCallbackList[deviceID].Enqueue(openConnection);
        }


        /// <summary>
        /// <para>Returns a list of all the currently connected clients-deviceIDs (TCP).</para>
        /// </summary>                
        public List<uint> GetConnectedDeviceIDs(TransportMedium medium)
        {
            // Only TCP reports live connections here; every other medium yields an empty list.
            if (medium == TransportMedium.TCP)
                return comHandler.GetConnectedTCPDeviceIDs();
            else
                return new List<uint>();
        }


        public void Dispose()
        {
            // Delegates to the base module's Stop.
            this.Stop();
        }


        public TransportMedium[] GetAvailableBearers(uint deviceID)
        {
            // Requires a started module; the handler decides which media can reach the device.
            return comHandler.GetAvailableBearers(deviceID);
        }


        /// <summary>
        /// <para>Converts 'msg' to a 'DeviceMessage' using the device's protocol.</para>
        /// <para>Forwards the message to the communication handler.</para>
        /// </summary>
        public void SendMessage(uint deviceID, object msg)
        {
            if (msg == null)
                throw new ArgumentNullException("msg");

            CommunicationDevice d = this.deviceFinder.GetDevice(deviceID);
           
            // Messages of any type other than VelmefenMessage are ignored without error.
            if (msg is TrackingDevices.Velmefen.VelmefenMessage)
            {
                TrackingDevices.Velmefen.VelmefenMessage telicMsg = (TrackingDevices.Velmefen.VelmefenMessage)msg;
                // The protocol is chosen by device and by the medium set on the message, so the
                // caller selects SMS or TCP through telicMsg.Medium.
                DeviceMessage devmsg = protocolMan.GetProtocol(d, telicMsg.Medium).GenerateMessage(telicMsg, deviceID);
                devmsg.ConnectionID = deviceID;

                #region States
                // Created lazily, just as in the receive path, so whichever runs first sets up the
                // states for the device.
                if (d.TechData.CommunicationStates == null)
                    d.TechData.CommunicationStates = new TrackingDevices.Velmefen.MultiConnectionStates();

                MultiConnectionStatesBase multiState = (MultiConnectionStatesBase)d.TechData.CommunicationStates;
                ProtocolState state = multiState.GetState(telicMsg.Medium);
                // The state is updated before sending. If SendToComH throws, OutboxSent is never
                // reached.
                state.ProcessOutgoing(telicMsg);
                #endregion           
    
                SendToComH(deviceID, devmsg);
                state.OutboxSent();
            }
        }


        public void SendMessage(uint deviceID, string val)
        {
            // Only the object overload sends; this one always throws.
            throw new NotSupportedException("Sending plain text messages is not supported.");
        }


        /// <summary>
        /// Checks if the given request can be handled.
        /// </summary>
        public bool CanHandle(ClientRequestBase request)
        {
            // No client requests are handled by this module, matching HandleClientRequest, which
            // always throws.
            return false;
        }


        /// <summary>
        /// Handles the given request.
        /// </summary>
        public void HandleClientRequest(ref ClientRequestBase request)
        {
            throw new InvalidOperationException();
        }


        /// <summary>
        /// Starts all communication modules.
        /// Must be called before any communication can be established.
        /// </summary>
        protected override void StartModule()
        {
            // A new handler is created on every start, using the settings given to the
            // constructor.
            this.comHandler = new ComHMessageHandler();
            this.comHandler.ComHSettings = this.comHSettings;
            this.comHandler.NewMessageReceived += new EventHandler<NewMessageReceivedEventArgs>(ComHandler_NewMessageReceived);
            this.comHandler.MessageStatusUpdated += new EventHandler<MessageStatusUpdatedEventArgs>(ComHandler_MessageStatusUpdated);
            this.comHandler.Start();
    
            this.protocolMan.DeviceMsgProcessed += new EventHandler<DeviceMsgProcessedEventArgs>(ProtocolManager_DeviceMsgProcessed);

            this.deviceFinder = InterfaceFactory.GetDeviceComHlpInterface(this);
        }


        protected override void StopModule()
        {
            if (this.comHandler != null)
            {
                // Fresh delegate instances still remove the earlier subscriptions, because
                // delegates compare by target and method.
                this.comHandler.NewMessageReceived -= new EventHandler<NewMessageReceivedEventArgs>(ComHandler_NewMessageReceived);                
                this.comHandler.MessageStatusUpdated -= new EventHandler<MessageStatusUpdatedEventArgs>(ComHandler_MessageStatusUpdated);
                this.comHandler.Stop();
            }

            if (this.protocolMan != null)
            {
                this.protocolMan.DeviceMsgProcessed -= new EventHandler<DeviceMsgProcessedEventArgs>(ProtocolManager_DeviceMsgProcessed);
            }
        }


        private void SendToComH(uint deviceID, DeviceMessage devmsg)
        {
            // SMS is addressed by the device's phone number and TCP by the device ID. Any other
            // medium is not sent and raises no error.
            switch (devmsg.Medium)
            {
                case TransportMedium.SMS:
                    string phonenumber = this.deviceFinder.GetDevice(deviceID).Phonenumber;
                    // A null or empty number makes SMS impossible. When this happens while sending
                    // an ACK, ProtocolManager_DeviceMsgProcessed logs the exception and continues.
                    if (phonenumber == string.Empty || phonenumber == null)
                        throw new MediumNotSupportedException("Device cannot be reached over SMS: No phone number was given.", deviceID, devmsg.Medium);

                    this.comHandler.SendMessage(phonenumber, devmsg);
                break;

                case TransportMedium.TCP:
                    this.comHandler.SendMessage(deviceID, devmsg);
                break;

                default: 
                break;
            }
        }


        /// <summary>
        /// Invokes and removes the callbacks queued for the device, in registration order.
        /// </summary>
        private void RunTransparentCallbacks(uint deviceID, TransportMedium medium)
        {
            if (!transparentCallbackList.ContainsKey(deviceID))
                return;

            // The count is fixed first, so callbacks enqueued during the loop wait for the next
            // connection. For example, with two callbacks queued where the first re-registers
            // itself, both run once, one stays queued and the key remains.
            int count = this.transparentCallbackList[deviceID].Count;
            for (int i = 0; i < count; i++)
            {
                TransparentConnectionOpened callback = this.transparentCallbackList[deviceID].Dequeue();
                // An exception from a callback escapes to the caller and leaves the later
                // callbacks queued.
                callback.Invoke(deviceID, medium);
            }

            //remove deviceID-key, if no more delegates are registered                        
            if (transparentCallbackList[deviceID].Count == 0)
                this.transparentCallbackList.Remove(deviceID);
        }


        private void messageBuffer_NewDataAvailable(object sender, TrackingDevices.Messaging.NewDataAvailableEventArgs e)
        {
        }


        private void ComHandler_NewMessageReceived(object sender, NewMessageReceivedEventArgs e)
        {
            // TCP data is collected per connection ID and processed from the buffer. Other media
            // go straight to the protocol handler one message at a time.
            if (e.Message.Medium == TransportMedium.TCP)
            {
                this.tcpMessageBuffer.Add(e.Message);
                // ProcessMessage is passed as the processor so the buffer receives the byte count
                // the protocol handler consumed.
                this.tcpMessageBuffer.TriggerProcessing(e.Message.ConnectionID, new MessageProcessorDelegate(ProcessMessage));
            }
            else
                ProcessMessage(e.Message);
        }


        /// <summary>
        /// Returns the number of bytes the protocol handler consumed. A parse or processing failure
        /// is logged and counts as 0 bytes read.
        /// </summary>
        private int ProcessMessage(WelvoVia.Centaur.Common.DeviceMessage msg)
        {
            if (msg == null)
                throw new ArgumentNullException("msg");

            int bytesRead = 0;
            System.Diagnostics.Stopwatch sw = new Stopwatch();
            sw.Start();

            try
            {
                bytesRead = this.protocolMan.ProcessMessage(msg);
            }
            catch (Exception)
            {
                Trace.TraceError(string.Format("Message '{0}' could not be processed. Parsing or processing failed.", msg.GetMessage()));
            }

            sw.Stop();
            return bytesRead;
        }


        private void ComHandler_MessageStatusUpdated(object sender, MessageStatusUpdatedEventArgs e)
        {
            OnMessageStatusUpdated(e);
        }


        /// <summary>
        /// Order per parsed message: resolve the device, bind a TCP socket, apply the protocol
        /// state, notify listeners, send an ACK, mark the inbox processed, then handle the
        /// transparent case.
        /// </summary>
        private void ProtocolManager_DeviceMsgProcessed(object sender, DeviceMsgProcessedEventArgs e)
        {
            uint deviceID = 0;
            CommunicationDevice device;
            try
            {

                // A protocol-level identifier string, when present, takes precedence over the
                // numeric client ID.
                if (e.Message.ProtocolClientIdentifier != null && e.Message.ProtocolClientIdentifier != string.Empty)
                    deviceID = this.deviceFinder.GetDeviceID(e.Message.ProtocolClientIdentifier);
                else
                    deviceID = e.Message.ClientID;

                device = this.deviceFinder.GetDevice(deviceID);
            }
            catch (DeviceNotFoundException dnf)
            {
                // Messages from unknown senders are only logged; no state changes and no events
                // follow.
                Trace.TraceInformation(string.Format("Received message from unknown device: '{0}' over '{1}'", dnf.RequestedMsgIdentifier, e.Message.RawMessage.Medium));
                return;
            }

            // Written back so DeviceMsgReceived listeners see the resolved ID even when the
            // message only carried an identifier string.
            e.Message.ClientID = deviceID;
            bool newConnectionOpened = false;
            // Only TCP has sockets to bind. RegisterSocket reports whether this connection is new
            // for the device.
            if (e.Message.RawMessage.Medium == TransportMedium.TCP)
                newConnectionOpened = this.comHandler.RegisterSocket(e.Message.RawMessage.ConnectionID, deviceID);

            #region States
            if (device.TechData.CommunicationStates == null)                
                device.TechData.CommunicationStates = new TrackingDevices.Velmefen.MultiConnectionStates();

            TrackingDevices.Velmefen.MultiConnectionStates tcs = (TrackingDevices.Velmefen.MultiConnectionStates)device.TechData.CommunicationStates;
            ProtocolState state = tcs.GetState(e.Message.RawMessage.Medium);
            // A new TCP connection resets the medium's protocol state before the message is
            // applied.
            if (newConnectionOpened)
                state.ConnectionReset();
            try
            {
                state.ProcessIncoming(e.Message);
            }
            catch (DeviceNotReadyException dnre)
            {
                // A message arriving before the previous one was fully handled is dropped and the
                // state reset, so listeners never see it and no ACK is sent.
                Trace.TraceWarning("Ignoring incoming message over '{0}', message processing of last message was not completed: {1}", e.Message.RawMessage.Medium, dnre.Message);
                state.ConnectionReset();
                return;
            }
            #endregion

            OnDeviceMsgReceived(e.Message, newConnectionOpened);

            // An ACK is sent only if the protocol asked for one and the state allows sending. Send
            // failures are swallowed or logged, so they never stop the inbox from being marked
            // processed.
            if (state.IsResponseRequested(e.UsedProtocol) && state.IsReadyToSend()) //send ACK, if requested                                               
            {
                // Casting to VelmefenMessage sends the ACK down SendMessage's protocol path.
                // Copying the medium below returns the ACK over the medium the message arrived on.
                TrackingDevices.Velmefen.VelmefenMessage telicMsg = (TrackingDevices.Velmefen.VelmefenMessage)state.MakeResponseSkeleton(e.UsedProtocol);
                telicMsg.Medium = e.Message.RawMessage.Medium;

                try { this.SendMessage(deviceID, telicMsg); }
                    catch (DeviceNotOnlineException) {}
                    catch (DeviceManagement.DeviceNotFoundException) { }
                    catch (DeviceNotReadyException tndr) { Trace.TraceWarning("Could not send ACK: " + tndr.Message); }
                    catch (MediumNotSupportedException medEx) { Trace.TraceWarning("Could not send ACK: " + medEx.Message); }
            }

            // The ACK is decided above, before the inbox counts as processed (after that no
            // response is requested) and before transparent callbacks switch to the
            // server-initiated exchange.
            state.InboxProcessed();

            // Listeners of TransparentlyConnected are notified before the one-shot callbacks run.
            if (state.IsTransparent())            
            {
                OnTransparentlyConnected(deviceID, e.Message.RawMessage.Medium);
                RunTransparentCallbacks(deviceID, e.Message.RawMessage.Medium);
            }
        }

        /// <summary>
        /// True whenever the device has a key in the callback list, regardless of how many
        /// callbacks its queue still holds.
        /// </summary>
        private bool IsTransparentResponseRequested(uint deviceID)
        {
            bool transparentResp = false;
            if (this.transparentCallbackList.ContainsKey(deviceID))
            {
                string debugText = "DeviceID " + deviceID.ToString() + " is listed in transp.callback list, but count of delegate-list is zero! ";
                debugText += "To keep thins simple the device key should be deleted.";

                transparentResp = true;
            }

            return transparentResp;
        }
        #endregion


        #region Event handling methods
        private void OnMessageStatusUpdated(MessageStatusUpdatedEventArgs args)
        {
            var temp = this.MessageStatusUpdated;
            if (temp != null)
                temp(this, args);
        }


        private void OnDeviceMsgReceived(DeviceMsgContainer msgContainer, bool newConnectionOpened)
        {
            var temp = this.DeviceMsgReceived;
            if (temp != null)
            {
                DeviceMsgReceivedEventArgs e = new DeviceMsgReceivedEventArgs(msgContainer, newConnectionOpened);
                temp(this, e);
            }
        }


        private void OnTransparentlyConnected(uint deviceID, TransportMedium medium)
        {
            var temp = this.TransparentlyConnected;
            if (temp != null)
            {
                TransparentConnectionEventArgs e = new TransparentConnectionEventArgs(deviceID, medium);
                temp(this, e);
            }
        }        
        #endregion
    }


    /// <summary>
    /// Provides connectivity information for the communication manager.
    /// </summary>
    public class Connectivity 
    {
        public Connectivity()
        {
            // Modem is never null after construction unless a caller assigns null.
            this.Modem = new ModemConnectivity();
        }

        public ModemConnectivity Modem
        {
            get;
            set;
        }
    }


    public class DeviceMsgReceivedEventArgs : EventArgs
    {
        public DeviceMsgReceivedEventArgs(DeviceMsgContainer payload, bool newConnectionOpened)
        {
            this.Payload = payload;
            this.NewConnectionOpened = newConnectionOpened;
        }
        
        public DeviceMsgContainer Payload
        {
            get;
            set;
        }

        /// <summary>
        /// True when the message arrived on a TCP connection that RegisterSocket reported as new
        /// for the device.
        /// </summary>
        public bool NewConnectionOpened
        {
            get;
            set;
        }
    }


    internal class DeviceNotOnlineException : WelvoViaException
    {
        #region Members
        /// <summary>
        /// Stored by the constructors but not exposed. RequestedMsgIdentifier is never set by these
        /// constructors.
        /// </summary>
        private uint DeviceID;

        public string RequestedMsgIdentifier
        {
            get;
            set;
        }
        #endregion


        #region Construction

        public DeviceNotOnlineException()
            : base()
        {
        }


        public DeviceNotOnlineException(string message, uint deviceID)
            : base(message)
        {
            this.DeviceID = deviceID;
        }


        public DeviceNotOnlineException(string message, uint deviceID, Exception innerException)
            : base(message, innerException)
        {
            this.DeviceID = deviceID;
        }
        #endregion
    }


    public class MessageStatusUpdatedEventArgs : EventArgs
    {
        public MessageStatusUpdatedEventArgs()
        {
            // Only Message is set here; Device stays null.
            this.Message = new DeviceMessage();
        }


        public MessageStatusUpdatedEventArgs(DeviceMessage msg, string phonenumber, MessageStatus status, uint msgID)
        {
            this.Message = msg;
            // Only the phone number of the identification is filled in.
            this.Device = new DeviceIdentification();
            Device.Phonenumber = phonenumber;
            this.Status = status;
            this.MessageID = msgID;
        }

        public DeviceMessage Message
        { get; set; }

        public DeviceIdentification Device
        { get; set; }

        public MessageStatus Status
        { get; set; }

        public uint MessageID
        { get; set; }
    }


    public class TransparentConnectionEventArgs : EventArgs
    {
        #region Properties
        public uint DeviceID
        {
            get;
            set;
        }


        public TransportMedium Medium
        {
            get;
            set;
        }
        #endregion


        #region Construction
        public TransparentConnectionEventArgs(uint deviceID, TransportMedium medium)
        {
            this.DeviceID = deviceID;
            this.Medium = medium;
        }
        #endregion
    }
}
