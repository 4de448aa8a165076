using TrackingDevices.Velmefen;
using PribeRix.TrackingDevices.Velmefen.Configuration;


using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using WelvoVia.Centaur.CommunicationManagement;
using WelvoVia.Centaur.DeviceManagement;

using WelvoVia.Centaur.Modules;
using WelvoVia.Centaur.Devices;

using WelvoVia.Centaur.Common;


namespace WelvoVia.Centaur.CommunicationGateway
{
	public class CommunicationGateway : ModuleBase, ICommunicationGateway
	{
		#region fields
		/// <summary>
		/// conversion Device specific stuff to DeviceIndependentConversion
		/// </summary>
		private IUniPosConverter uniPosConverter;

		/// <summary>
		/// Dictionary of links to hardwar (GPRS/IP, Serial, ...)
		/// </summary>
		private Dictionary<TransportMedium, IHardwareCommunicator> hardwareCommunicators;

		/// <summary>
		/// notifies callers of newly opened transparent connections.
		/// </summary>
		private TransparentConnectionNotifier connectionNotifier;

		/// <summary>
		/// to find device ID by IMEI.
		/// </summary>
		private IDeviceCommunicationHelper deviceFinder;
		#endregion //end fields

		#region constructors
		public CommunicationGateway(IDeviceCommunicationHelper devAdmin, IUniPosConverter uniPosConverterInterface)
		{
			this.hardwareCommunicators = new Dictionary<TransportMedium, IHardwareCommunicator>();
			this.deviceFinder = devAdmin;
			this.uniPosConverter = uniPosConverterInterface;
			this.connectionNotifier = new TransparentConnectionNotifier();
		}
		#endregion	//end constructors

		#region public methods

		/// <summary>
		/// <see cref="ICommunicationGateway.UnifiedPositionReceived"/>
		/// </summary>
		public event EventHandler<UnifiedPositionReceivedEventArgs> UnifiedPositionReceived;

		/// <summary>
		/// <see cref="ICommunicationGateway.DeviceMsgReceived"/>
		/// </summary>
		public event EventHandler<DeviceMsgReceivedEventArgs> DeviceMsgReceived;

		/// <summary>
		/// <see cref="ICommunicationGateway.MessageStatusUpdated"/>
		/// </summary>
		public event EventHandler<MessageStatusUpdatedEventArgs> MessageStatusUpdated;

		/// <summary>
		/// <see cref="ICommunicationGateway.ConnectionNotifier"/>
		/// </summary>
		public TransparentConnectionNotifier ConnectionNotifier
		{
			get { return this.connectionNotifier; }
		}

		/// <summary>
		/// Register a hardware communicator for the given medium.
		/// Only one communicator per medium is allowed.
		/// </summary>
		public void AddCommunicator(TransportMedium medium, IHardwareCommunicator communicator)
		{
			// Only one communicator per medium is kept, but the same communicator object may be
			// registered under several media.
			if (this.hardwareCommunicators.ContainsKey(medium))
				throw new ArgumentException("There's already a communicator registered for medium '" + medium.ToString() + "'.");
			this.hardwareCommunicators.Add(medium, communicator);
		}

		/// <summary>
		/// Put list of bearers that are availlable for the device.
		/// </summary>
		/// <param name="deviceID"></param>
		/// <returns></returns>
		public TransportMedium[] GetAvailableBearers(uint deviceID)
		{
			List<TransportMedium> l = new List<TransportMedium>();
			foreach (KeyValuePair<TransportMedium, IHardwareCommunicator> entry in this.hardwareCommunicators)
			{
				// add bearer if it is availlable and it's not already there
				foreach (TransportMedium medium in entry.Value.GetAvailableBearers(deviceID))
					if (!l.Contains(medium))
						l.Add(medium);
			}
			return (l.ToArray());
		}

		public void SendMessage(uint deviceID, object msg)
		{
			IHardwareCommunicator com;
			TransportMedium medium;
			// Only Message instances can be sent; any other type is rejected before a communicator
			// is chosen.
			if (msg is Message)
				medium = ((Message)msg).Medium;
			else
				throw new ArgumentException("Incorrect type of message");
			if (hardwareCommunicators.ContainsKey(medium))
				com = hardwareCommunicators[medium];
			else
			{
				// The cast below assumes every Message reaching this point is a VelmefenMessage; any
				// other Message subclass throws InvalidCastException here instead of the intended
				// exception.
				string reason = "Message could not be sent, because no hardware communicator for the specified medium 'telicmsg.Medium' is available.";
				VelmefenMessage devmsg = (VelmefenMessage)msg;
				throw new InvalidSendRequestException(deviceID, devmsg, reason);
			}
			// Not-ready, not-found, not-online and unsupported-medium failures are swallowed, so
			// the caller gets no signal that nothing was sent.
			try
			{
				com.SendMessage(deviceID, msg);
			}
			catch (DeviceNotReadyException) { }
			catch (DeviceNotFoundException) { }
			catch (DeviceNotOnlineException) { }
			catch (NotTelicMessageException)
			{	// should not happen
			}
			catch (MediumNotSupportedException)
			{
			}
		}

		public void SendMessage(uint deviceID, TransportMedium medium, object payload)
		{
			// get device (for IMEI)
			Devices.CommunicationDevice dev = this.deviceFinder.GetDevice(deviceID);

			// telic msg header
			MessageHeader msgHeader = new MessageHeader();

			// GetDevice's result is used without a null check, so an unknown deviceID fails here.
			msgHeader.DeviceIdentifier = dev.MsgIdentifier;
			if (payload is MessagePayload)
			{
				MessagePayload l_payload = (MessagePayload)payload;
				// set TELIC default values
				try
				{
					// Telic payloads always request an acknowledgement; a payload the helper does
					// not recognize is wrapped in InvalidSendRequestException with its type name.
					msgHeader.MsgCodeContent = TelicMessaging.GetMsgCodeContentType(l_payload);
					msgHeader.MsgCodeMotivation = TrackingDevices.Velmefen.Messaging.TelicMsgMotivation.AckRequest;
				}
				catch (NotTelicMessageException ex)
				{
					throw new InvalidSendRequestException(deviceID, "Problems creating header for telic payload of type " + payload.GetType().ToString(), ex);
				}

				VelmefenMessage telicMsg = new VelmefenMessage();
				telicMsg.Header = msgHeader;
				telicMsg.Medium = medium;
				telicMsg.Payload = l_payload;
				this.SendMessage(deviceID, telicMsg);
			}
			else if (payload is PribeRix.WelvoVia.Centaur.CommunicationGateway.Std3XMessagePayload)
			{
				PribeRix.WelvoVia.Centaur.CommunicationGateway.Std3XMessagePayload l_payload = (PribeRix.WelvoVia.Centaur.CommunicationGateway.Std3XMessagePayload)payload;
				PribeRix.WelvoVia.Centaur.CommunicationGateway.Std3XMessage CmcMessage =
					new PribeRix.WelvoVia.Centaur.CommunicationGateway.Std3XMessage();
				CmcMessage.Payload = l_payload;
				// The medium argument is not set on this message; it is sent with whatever Medium
				// its constructor gives it.
				this.SendMessage(deviceID, CmcMessage);
			}
		}
		#endregion

		#region protected methods
		/// <summary>
		/// Actively stop user defined module. It unregisters the event handlers
		/// it has registered at the when the module was started.
		/// </summary>
		protected override void StopModule()
		{
			// Unsubscribing from a shared communicator once per medium is harmless; removing a
			// handler that is not attached does nothing.
			foreach (KeyValuePair<TransportMedium, IHardwareCommunicator> entry in this.hardwareCommunicators)
			{
				if (entry.Value != null)
				{
					entry.Value.DeviceMsgReceived -= new EventHandler<DeviceMsgReceivedEventArgs>(Communicator_DeviceMsgReceived);
					entry.Value.TransparentlyConnected -= new EventHandler<TransparentConnectionEventArgs>(this.Communicator_TransparentlyConnected);
					entry.Value.MessageStatusUpdated -= new EventHandler<MessageStatusUpdatedEventArgs>(Communicator_MessageStatusUpdated);
				}
			}
		}

		protected override void StartModule()
		{
			// A communicator registered under several media must be subscribed only once,
			// otherwise each of its events would reach the gateway several times.
			List<IHardwareCommunicator> list = new List<IHardwareCommunicator>();	// register events once for every instance
			foreach (KeyValuePair<TransportMedium, IHardwareCommunicator> entry in this.hardwareCommunicators)
			{
				if (!list.Contains(entry.Value))
				{
					entry.Value.DeviceMsgReceived += new EventHandler<DeviceMsgReceivedEventArgs>(this.Communicator_DeviceMsgReceived);
					entry.Value.TransparentlyConnected += new EventHandler<TransparentConnectionEventArgs>(this.Communicator_TransparentlyConnected);
					entry.Value.MessageStatusUpdated += new EventHandler<MessageStatusUpdatedEventArgs>(this.Communicator_MessageStatusUpdated);
					list.Add(entry.Value);
				}
			}
		}

		/// <summary>
		/// New UnifiedPositionReceived message available.
		/// </summary>
		protected void OnNewPositionReceived(UnifiedPositionReceivedEventArgs e)
		{
			EventHandler<UnifiedPositionReceivedEventArgs> handler = UnifiedPositionReceived;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// notify the occurrence of new <see cref="MessageStatusUpdatedEventArgs"/> 
		/// </summary>
		/// <param name="e"></param>
		protected void OnMessageStatusUpdated(MessageStatusUpdatedEventArgs e)
		{
			EventHandler<MessageStatusUpdatedEventArgs> handler = MessageStatusUpdated;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// New device message received that does not already contain unified position.
		/// </summary>
		/// <param name="e"></param>
		protected void OnNewDeviceSpecificMsgReceived(DeviceMsgReceivedEventArgs e)
		{
			// Exceptions thrown by subscribers are swallowed here, so one failing handler also
			// stops the handlers after it from running for this message.
			try
			{
				EventHandler<DeviceMsgReceivedEventArgs> handler = DeviceMsgReceived;
				if (handler != null)
				{
					handler(this, e);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Update status of selected message (if still known)
		/// </summary>
		/// <param name="sender">object that called this routine</param>
		/// <param name="e"></param>
		private void Communicator_MessageStatusUpdated(Object sender, MessageStatusUpdatedEventArgs e)
		{
			try
			{
				// determine deviceID again, as it is possible that it is overwritten with 0xffff
				// like done for some devices that do not support device identification (e.g STD31)
				e.Device.DeviceID = this.deviceFinder.GetDeviceID(e.Device);

				this.OnMessageStatusUpdated(e);
			}
			catch (DeviceNotFoundException)
			{	// in some cases the device id it is not found (e.g when IMEI is there, but none front end matches (db inconsistent))
				Trace.TraceWarning("Message status update for " + e.Device.ToString() + ": " + e.Status.ToString() + "; msg " + e.Message.ToString() + "; Device not found in device manager or no unique identification possible.");
			}
		}

		/// <summary>
		/// A transparent connection was opened. 
		/// Needed to register hardware communicators dynamically.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Communicator_TransparentlyConnected(object sender, TransparentConnectionEventArgs e)
		{
			this.ConnectionNotifier.NewTranspartentConnectionDetected(e.DeviceID, e.Medium);
		}

		/// <summary>
		/// <see cref="IHardwareCommunicator.DeviceMsgReceived"/>.
		/// Extracts UnifiedPosition for all callers.
		/// </summary>
		private void Communicator_DeviceMsgReceived(object sender, DeviceMsgReceivedEventArgs e)
		{
			if ((e.Payload.ParsedMessage is VelmefenMessage))
			{
				// check if message contains position
				if (uniPosConverter.CanConvert(e.Payload))
				{
					UnifiedPositionMessage msg = uniPosConverter.Convert(e.Payload);
					// Receive time is set to local server time when the message arrives, not taken
					// from the device.
					msg.ReceiveTime = DateTime.Now; // use current time set for reception
					// notify every logic user of new uniPos message
					this.OnNewPositionReceived(new UnifiedPositionReceivedEventArgs(msg));
				}

				// notify device specific logic users of new Telic msg received
				this.OnNewDeviceSpecificMsgReceived(new DeviceMsgReceivedEventArgs(e.Payload, e.NewConnectionOpened));
			}
			else if (e.Payload.ParsedMessage is InitSequence)
			{   // if device sends an initial sequence, all users might update their status of connection with that device
				this.OnNewDeviceSpecificMsgReceived(new DeviceMsgReceivedEventArgs(e.Payload, e.NewConnectionOpened));
			}
			// else ignore message
		}

		public void SendMessage(uint p, TransportMedium medium, TrackingDevices.Velmefen.Configuration.ConfigurationSetBaseSTD32 unprocessedConfigsSTD32)
		{
			SendMessage(p, unprocessedConfigsSTD32);
		}
		private void SendMessage(uint p, TrackingDevices.Velmefen.Configuration.ConfigurationSetBaseSTD32 unprocessedConfigsSTD32)
		{
			// Throws KeyNotFoundException if no Serial communicator is registered; the
			// configuration set and medium are not forwarded.
			IHardwareCommunicator com = hardwareCommunicators[TransportMedium.Serial];
			com.SendMessage(p, "");
		}
		#endregion //end protected methods
	}
}
