/*
 * Connects a single serial-port device to the hardware communicator interface. It wraps a
 * SerialTelicCommunicator and, while the module is started, listens to its connect, disconnect,
 * connection-ready and line-received events. Connection changes are re-raised as this class's own
 * events. Each received line becomes a DeviceMessage tagged with the device ID resolved from its
 * identifier and is passed to the protocol handler. Outgoing messages are rendered by the device's
 * protocol, or sent raw, and written to the port. The handlers share a connected flag and the ID
 * of the one connected device, where 0 means the device is not yet resolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SerialDeviceDetection;
using System.Diagnostics;
using WelvoVia.Centaur.Devices;
using WelvoVia.Centaur.DeviceManagement;
using WelvoVia.Centaur.CommunicationManagement;
using WelvoVia.Centaur.DeviceProtocols;
using WelvoVia.Centaur.Modules;
using ConfigToolGUI;
using WelvoVia.Centaur.Common;
using PribeRix.WelvoVia.Centaur.CommunicationGateway;

namespace WelvoVia.Centaur.SerialDeviceCommunication
{
    public class SerialComManager : ModuleBase, IHardwareCommunicator
    {
        /// <summary>
        /// Port-level communicator, either built from setup logic or injected; it is not opened
        /// until StartModule calls Start.
        /// </summary>
        private SerialTelicCommunicator serialComMan;
        /// <summary>
        /// Manages all messages in all protocols
        /// </summary>
        private ProtocolHandler protocolMan;
        /// <summary>
        /// Resolves device identifiers to IDs (throwing DeviceNotFoundException for unknown ones)
        /// and IDs to device records.
        /// </summary>
        private IDeviceCommunicationHelper deviceFinder;

        /// <summary>
        /// Set true by the port-level connect event, before the device's ID is known.
        /// </summary>
        private bool isDeviceConnected;
        /// <summary>
        /// ID of the device on the port, filled in by the connection-ready event or by the first
        /// recognized line; 0 means unknown even while isDeviceConnected is true.
        /// </summary>
        private uint connectedDeviceID;

        #region IHardwareCommunicator Members

        /// <summary>
        /// Creates its own communicator from the setup logic; the assert reports a null protocol
        /// handler but does not itself stop construction.
        /// </summary>
        public SerialComManager(SerialDeviceSetupBase setupLogic, IDeviceCommunicationHelper devfinder, ProtocolHandler protocolManager)
        {
            Trace.Assert(!(protocolManager == null), "No ProtocolManager given. CommunicationManager will crash!");
            this.protocolMan = protocolManager;
            this.deviceFinder = devfinder;
            this.serialComMan = new SerialTelicCommunicator(setupLogic);
        }

        /// <summary>
        /// Takes an existing communicator instead of creating one, with the same protocol-handler
        /// check.
        /// </summary>
        public SerialComManager(SerialTelicCommunicator sTC, IDeviceCommunicationHelper devfinder, ProtocolHandler protocolManager)
        {
            Trace.Assert(!(protocolManager == null), "No ProtocolManager given. CommunicationManager will crash!");
            this.protocolMan = protocolManager;
            this.deviceFinder = devfinder;
            this.serialComMan = sTC;
        }

        public event EventHandler DeviceConnected;
        public event EventHandler<TransparentConnectionEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceMsgReceivedEventArgs> DeviceMsgReceived;
        public event EventHandler<TransparentConnectionEventArgs> TransparentlyConnected;
        public event EventHandler<MessageStatusUpdatedEventArgs> MessageStatusUpdated;

        /// <summary>
        /// Gives an array of available Bearers a device supports at the moment based on
        /// the configuration.
        /// </summary>
        /// <param name="deviceID">Device ID of device in concern</param>
        /// <returns>TransportMediums supported by the device and not disabled per config, empty array if no bearers are supported or configured</returns>
        public TransportMedium[] GetAvailableBearers(uint deviceID)
        {
            if (serialComMan.DeviceIMEI == string.Empty)
            {
                // no device connected, say sorry no bearers.
                return new TransportMedium[] { };
            }
            
            // Example: with device 42 resolved, asking for 42 yields [Serial] and asking for 7
            // yields an empty array; ID 0 never matches because 0 means unresolved.
            if ((this.connectedDeviceID == deviceID) && (this.connectedDeviceID != 0))
            {
                return new TransportMedium[] { TransportMedium.Serial };
            }
            return new TransportMedium[] { };
        }

        /// <summary>
        /// Runs the connection check and the device and protocol lookups, so their exceptions
        /// surface first, then ends with NotSupportedException; text is only sent through the
        /// object overload.
        /// </summary>
        public void SendMessage(uint deviceID, string val)
        {
            if (!this.isDeviceConnected)
                throw new DeviceNotOnlineException("No device is connected to serial port.", deviceID);

            CommunicationDevice dev;
            dev = this.deviceFinder.GetDevice(deviceID);
            DeviceProtocol proto;
            // this will take the protocol of the device or std is no protocol is specified.
            proto = this.protocolMan.GetProtocol(dev, TransportMedium.Serial);
            throw new NotSupportedException("Sending plain text messages over the serial port is not supported.");

        }

        /// <summary>
        /// Dispatches on the runtime type of msg: Velmefen messages go through protocol and session
        /// state, Std3X messages through the protocol only, RawMessage is written verbatim, and
        /// anything else raises ArgumentException.
        /// </summary>
        public void SendMessage(uint deviceID, object msg)
        {
            if (!this.isDeviceConnected)
                throw new DeviceNotOnlineException("No device is connected to serial port.", deviceID);

            CommunicationDevice dev;
            // Device and protocol are looked up for every message type, so a raw send also fails
            // if either lookup fails.
            dev = this.deviceFinder.GetDevice(deviceID);
            DeviceProtocol proto;
            // this will take the protocol of the device or Telic if no protocol is specified.
            proto = this.protocolMan.GetProtocol(dev, TransportMedium.Serial);
            WelvoVia.Centaur.Common.DeviceMessage devmsg;

            if (msg is TrackingDevices.Velmefen.VelmefenMessage)
            {
                //----------------------------------------------
                // send telic message
                //----------------------------------------------
                TrackingDevices.Velmefen.VelmefenMessage telmsg = msg as TrackingDevices.Velmefen.VelmefenMessage;
                // The protocol renders the message to wire text; ConnectionID is stamped with the
                // target device ID.
                devmsg = proto.GenerateMessage(telmsg, deviceID);
                devmsg.ConnectionID = deviceID;
                //----------------------------------------------
                // handle outgoing message (dispatch, increase counter etc)
                //----------------------------------------------
                if (dev.TechData.CommunicationStates == null)
                {
                    // The state container is created on the first send, so GetState below always
                    // has an object to work on.
                    dev.TechData.CommunicationStates = new TrackingDevices.Velmefen.MultiConnectionStates();
                }
                MultiConnectionStatesBase ses = (MultiConnectionStatesBase)dev.TechData.CommunicationStates;
                // The state is chosen by the message's own Medium, not by the Serial medium used
                // for the write.
                ProtocolState sesDT = ses.GetState(telmsg.Medium);
                // Outgoing bookkeeping runs before the write; if the write then throws, OutboxSent
                // below is skipped.
                sesDT.ProcessOutgoing(telmsg);
                //----------------------------------------------
                // write the the com port
                //----------------------------------------------
                this.SendReadyMessageToSpecifiedDevice(deviceID, devmsg.GetMessage());
                //----------------------------------------------
                // notify the protocol that the outbox was sent  (esp. important for Telic)
                //----------------------------------------------
                sesDT.OutboxSent();

            }
            else if (msg is Std3XMessage)
            {
                //----------------------------------------------
                // send std message
                //----------------------------------------------
                Std3XMessage stdmsg = msg as Std3XMessage;                
                // Std3X messages skip per-device state tracking entirely.
                devmsg = proto.GenerateMessage(stdmsg, deviceID);
                devmsg.ConnectionID = deviceID;                
                //----------------------------------------------
                // write the the com port
                //----------------------------------------------                
                this.SendReadyMessageToSpecifiedDevice(deviceID, devmsg.GetMessage());
            }
            else if (msg is RawMessage)
            {
                // The Command string reaches the port unchanged, with no protocol framing.
                this.SendReadyMessageToSpecifiedDevice(deviceID, (msg as RawMessage).Command);
            }
            else
            {
                throw new ArgumentException("Unknown Message type");
            }
        }

        /// <summary>
        /// Turns the detection layer's DeviceHandlingException into DeviceNotOnlineException,
        /// keeping the original as inner exception; other exception types pass through unchanged.
        /// </summary>
        private void SendReadyMessageToSpecifiedDevice(uint deviceID, string message)
        {
            try
            {
                this.serialComMan.Send(message);
            }
            catch (SerialDeviceDetection.DeviceHandlingException ex)
            {
                throw new DeviceNotOnlineException("Device " + deviceID + " is not connected to serial port any more or problems with serial port.", deviceID, ex);
            }
        }

        public List<uint> GetConnectedDeviceIDs(TransportMedium medium)
        {
            List<uint> devs = new List<uint>();

            // Returns at most one ID, and only when the Serial medium is asked for and the device
            // is both connected and resolved.
            if ((medium == TransportMedium.Serial) && (this.isDeviceConnected) && (this.connectedDeviceID != 0))
            {
                devs.Add(this.connectedDeviceID);
            }

            return devs;
        }
        #endregion

        #region modulebase methods
        /// <summary>
        /// Starts this module and manager. Means: connect to the serial port.
        /// </summary>
        protected override void StartModule()
        {
            // Handlers are attached after Start, so anything the communicator raises synchronously
            // inside Start is not seen here.
            this.serialComMan.Start();
            this.isDeviceConnected = false;
            this.connectedDeviceID = 0;

            this.serialComMan.NewLineReceived += new EventHandler<NewLineReceivedEventArgs>(SerialComMan_NewLineReceived);
            this.serialComMan.DeviceConnected += new EventHandler<SerialDeviceDetection.DeviceChangeEventArgs>(SerialComMan_DeviceConnected);
            this.serialComMan.DeviceDisconnected += new EventHandler<SerialDeviceDetection.DeviceChangeEventArgs>(SerialComMan_DeviceDisconnected);
            this.serialComMan.DeviceConnectionReady += new EventHandler<DeviceConnectionReadyEventArgs>(serialComMan_DeviceConnectionReady);
        }

        /// <summary>
        /// Closes the serial port and unregisters from events.
        /// </summary>
        protected override void StopModule()
        {
            // Removing with new delegate instances works because delegates compare equal by target
            // and method.
            this.serialComMan.NewLineReceived -= new EventHandler<NewLineReceivedEventArgs>(SerialComMan_NewLineReceived);
            this.serialComMan.DeviceConnected -= new EventHandler<SerialDeviceDetection.DeviceChangeEventArgs>(SerialComMan_DeviceConnected);
            this.serialComMan.DeviceDisconnected -= new EventHandler<SerialDeviceDetection.DeviceChangeEventArgs>(SerialComMan_DeviceDisconnected);
            this.serialComMan.DeviceConnectionReady -= new EventHandler<DeviceConnectionReadyEventArgs>(serialComMan_DeviceConnectionReady);
            this.isDeviceConnected = false;
            this.connectedDeviceID = 0;
            // The port is stopped only after the handlers are detached, so its shutdown does not
            // feed events back into this object.
            this.serialComMan.Stop();
        }
        #endregion

        private void SerialComMan_DeviceDisconnected(object sender, SerialDeviceDetection.DeviceChangeEventArgs e)
        {
            // The old ID is captured before the reset so the event says which device left; it is 0
            // if none had been resolved.
            uint oldDev = this.connectedDeviceID;
            this.isDeviceConnected = false;
            this.connectedDeviceID = 0;
            this.OnDeviceDisconnected(oldDev, TransportMedium.Serial);
        }

        private void SerialComMan_DeviceConnected(object sender, SerialDeviceDetection.DeviceChangeEventArgs e)
        {
            // Only the port knows a device appeared; the ID is cleared until a ready event or a
            // recognized line supplies it.
            this.isDeviceConnected = true;
            this.connectedDeviceID = 0;
            // The detection layer's event args are forwarded as-is as plain EventArgs.
            this.OnDeviceConnected(e);
        }

        private void serialComMan_DeviceConnectionReady(object sender, DeviceConnectionReadyEventArgs e)
        {
            try
            {
                // An unknown identifier leaves the ID at 0, and TransparentlyConnected is still
                // raised with 0.
                this.connectedDeviceID = this.deviceFinder.GetDeviceID(e.DeviceIdent);
            }
            catch (DeviceNotFoundException)
            {
                this.connectedDeviceID = 0;
            }
            this.OnTransparentlyConnected(this.connectedDeviceID, e.Medium);
        }

        private void Process(WelvoVia.Centaur.Common.DeviceMessage devmsg)
        {
            try
            {
                // Any exception from parsing or processing is traced and dropped, so one bad line
                // does not escape into the communicator's receive event.
                this.protocolMan.ProcessMessage(devmsg);
            }
            catch (Exception)
            {
                // ignore parsing failed tracemail
                Trace.TraceError("Message '" + devmsg.GetMessage() + "' could not be processed. Parsing or processing failed.");
            }
        }

        /// <summary>
        /// Each received line is wrapped as a Serial-medium message, attributed to a device by its
        /// identifier, and processed only if that device is registered.
        /// </summary>
        private void SerialComMan_NewLineReceived(object sender, NewLineReceivedEventArgs e)
        {
            WelvoVia.Centaur.Common.DeviceMessage devmsg = new WelvoVia.Centaur.Common.DeviceMessage();
            devmsg.MessageBytes = devmsg.Encode(e.TraceLine); // as trace lines are UTF-8 with BOM, sending it to WSD would create a faulty entry in CentaurHW db, that is later not readable in WSD
            devmsg.Medium = TransportMedium.Serial;
            devmsg.ConnectionID = 0;

            // get device
            try
            {
                // we got all needed information to process the message or handle the situation
                uint id = this.deviceFinder.GetDeviceID(e.DeviceIdentifier);
                // Every recognized line also refreshes connectedDeviceID, so the ID becomes known
                // even if no connection-ready event arrived.
                devmsg.ConnectionID = id;
                // store device id as device is connected
                this.connectedDeviceID = id;

            }
            catch (DeviceNotFoundException)
            {
                // ignore messages from devices that got no entry in database.
                Trace.TraceInformation("Device connected to serial port (msgID: '" + e.DeviceIdentifier + "') is not registered device database. Message '" + e.TraceLine + "' won't be processed.");
                // Unregistered devices leave connectedDeviceID as it was, and their line is
                // discarded.
                return;
            }
            // An ID of 0 returned by the lookup is treated the same as unknown and the line is not
            // processed.
            if (devmsg.ConnectionID != 0) // Process messages only from known devices
            {
                this.Process(devmsg);
            }
        }

        #region event raiser
        private void OnDeviceMsgReceived(DeviceMsgContainer msgContainer, bool newConnectionOpened)
        {
            // The handler is copied to a local first, so a subscriber removed on another thread
            // between the check and the call cannot cause a null invocation.
            EventHandler<DeviceMsgReceivedEventArgs> h = DeviceMsgReceived;
            if (h != null)
            {
                DeviceMsgReceivedEventArgs args = new DeviceMsgReceivedEventArgs(msgContainer, newConnectionOpened);
                h(this, args);
            }
        }

        private void OnTransparentlyConnected(uint deviceID, TransportMedium medium)
        {
            EventHandler<TransparentConnectionEventArgs> h = TransparentlyConnected;
            if (h != null)
            {
                TransparentConnectionEventArgs args = new TransparentConnectionEventArgs(deviceID, medium);
                h(this, args);
            }
        }

        private void OnDeviceDisconnected(uint deviceID, TransportMedium medium)
        {
            EventHandler<TransparentConnectionEventArgs> h = DeviceDisconnected;
            if (h != null)
            {
                TransparentConnectionEventArgs args = new TransparentConnectionEventArgs(deviceID, medium);
                h(this, args);
            }
        }

        private void OnDeviceConnected(SerialDeviceDetection.DeviceChangeEventArgs e)
        {
            EventHandler h = DeviceConnected;
            if (h != null)
            {
                h(this, e);
            }
        }
        #endregion
    }
}
