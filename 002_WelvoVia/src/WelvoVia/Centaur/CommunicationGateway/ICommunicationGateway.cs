using System;
using System.Linq;

using TrackingDevices.Velmefen;

using WelvoVia.Centaur.CommunicationManagement;
using WelvoVia.Centaur.DeviceManagement;
using WelvoVia.Centaur.Modules;
using WelvoVia.Centaur.Devices;

using WelvoVia.Centaur.Common;


namespace WelvoVia.Centaur.CommunicationGateway
{
	#region CommunicationGateway

	/// <summary>
	/// The communication gateway is the interface between the logic layer and the driver
	/// layer. It provides a set of functions which are common to all Telic devices. Furthermore
	/// methods for device independent message sending and callback are 
	/// provided (<see cref="SendMessage(uint, WelvoVia.Centaur.Common.TransportMedium, object)"/>).
	/// <seealso cref="SendInitSequenceResponse"/>
	/// </summary>
	public interface ICommunicationGateway
	{
		/// <summary>
		/// This event is fired upon reception of a <see cref="UnifiedPositionMessage"/>.
		/// Use <see cref="EventHandler{UnifiedPositionReceivedEventArgs}"/> as event handler.
		/// </summary>
		event EventHandler<UnifiedPositionReceivedEventArgs> UnifiedPositionReceived;

		/// <summary>
		/// <see cref="DeviceMsgReceivedEventArgs"/> event. May be used to receive
		/// <see cref="VelmefenMessage"/>s or a <see cref="InitSequence"/>s.
		/// Use <see cref="EventHandler{DeviceMsgReceivedEventArgs}"/> as event handler.
		/// </summary>
		event EventHandler<DeviceMsgReceivedEventArgs> DeviceMsgReceived;

		/// <summary>
		/// Read-only property providing a reference to the transparent connection notifier.
		/// I.e. the gateway object that is provided to callers, and which in turn notifies
		/// all callers that request new connection notifications from it.
		/// </summary>
		TransparentConnectionNotifier ConnectionNotifier { get; }

		/// <summary>
		/// <see cref="IHardwareCommunicator.MessageStatusUpdated"/>
		/// </summary>
		event EventHandler<MessageStatusUpdatedEventArgs> MessageStatusUpdated;


		/// <summary>
		/// Get available bearers for the given device with the given deviceID.
		/// </summary>
		/// <param name="deviceID">deviceID identifying the device. The deviceID 
		/// can be retrieved using the <see cref="MProperties._deviceIDKey"/> once the device 
		/// has sent an InitSequence.</param>
		/// <returns>array containing all the available bearer types for the given
		/// device.</returns>
		TransportMedium[] GetAvailableBearers(uint deviceID);

		/// <summary>
		/// Send message to device indicated by <see cref="uint DeviceID"/>.
		/// </summary>
		/// <param name="deviceID">identifier of the device the message is to be sent.</param>
		/// <param name="msg">the message object to be sent. The type of the object
		/// must be a valid telic message object. At the moment however, only the <see cref="VelmefenMessage"/>
		/// type is supported.</param>
		void SendMessage(uint deviceID, object msg);


		/// <summary>
		/// Device independent send. Chooses required configuration, ...
		/// </summary>
		/// <param name="deviceID"></param>
		/// <param name="medium"></param>
		/// <param name="payload"></param>
		void SendMessage(uint deviceID, TransportMedium medium, object payload);
	}
	#endregion

	#region Exceptions

	/// <summary>
	/// Exception that is thrown when the user of the <see cref="WelvoVia.Centaur.CommunicationGateway"/>'s user tries 
	/// to send a message to a device, although it's not EXACTLY sure whether this message can actually be sent to the device
	/// i.e. due to following problems:
	/// <list type="bullet">
	/// <item><description>The device is not registered in the device manager</description></item>
	/// </list>
	/// </summary>
	public class InvalidSendRequestException : Exception
	{
		private uint DeviceID { get; set; }
		private VelmefenMessage ErrorneousMessage { get; set; }

		public InvalidSendRequestException() { }

		public InvalidSendRequestException(uint deviceID, VelmefenMessage devmsg, string message)
			: base(message)
		{
			this.ErrorneousMessage = devmsg;
			this.DeviceID = deviceID;
		}

		public InvalidSendRequestException(uint deviceID, VelmefenMessage devmsg, string message, Exception innerException)
			: base(message, innerException)
		{
			this.ErrorneousMessage = devmsg;
			this.DeviceID = deviceID;
		}

		/// <summary>
		/// Used when the payload cannot be made into a message, so ErrorneousMessage stays null.
		/// </summary>
		public InvalidSendRequestException(uint deviceID, string message, Exception innerException)
			: base(message, innerException)
		{
			this.DeviceID = deviceID;
		}

	}


	/// <summary>
	/// <see cref="SendingProcessFailedException"/> instances are thrown when a message has been passed to the 
	/// <see cref="CommunicationGateway"/>, eventhough it actually  <b>CAN BE SENT TO the device</b>, and it is determined
	/// that the device accepted the connection, but the message transmission failed in the end
	/// (e.g due to termination of the connection).
	/// </summary>
	public class SendingProcessFailedException : Exception
	{
		#region Properties
		public uint DeviceID { get; set; }
		public VelmefenMessage ErrorneousMessage { get; set; }
		#endregion

		#region Constructors
		public SendingProcessFailedException()
			: base()
		{
		}

		public SendingProcessFailedException(uint deviceID, VelmefenMessage devmsg, string message)
			: base(message)
		{
			this.ErrorneousMessage = devmsg;
			this.DeviceID = deviceID;
		}

		public SendingProcessFailedException(uint deviceID, VelmefenMessage devmsg, string message, Exception innerException)
			: base(message, innerException)
		{
			this.DeviceID = deviceID;
			this.ErrorneousMessage = devmsg;
		}
		#endregion

	}

	#endregion	//Exceptions
}
