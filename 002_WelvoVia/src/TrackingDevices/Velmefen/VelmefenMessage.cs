using System;
using TrackingDevices.Positioning;
using TrackingDevices.Velmefen;
using WelvoVia.Centaur.Common;
using TrackingDevices.Velmefen.Messaging;
using WelvoVia.Centaur.DeviceProtocols;

namespace TrackingDevices.Velmefen
{
    /// <summary>
    /// Base class for velmefen messages to be sent or to be received.
    /// </summary>
    /// <remarks>
    /// <para>For sending use <see cref="WelvoVia.Centaur.Common.DeviceMessage.GetMessage"/>.</para>
    /// </remarks>
	public class VelmefenMessage : PribeRix.TrackingDevices.Velmefen.Configuration.Message
	{

		#region public Properties
        /// <summary>
        /// Returns binary length of message that contains the payload-length of a binary Velmefen Protocol message. <br/>
        /// Use only ONE. 
        /// </summary>
        public UInt32 BinLength { get; set; }
        

		/// <summary>
		/// Returns the message header that contains all additional payload content information.
		/// </summary>
        public MessageHeader Header { get; set; }

		/// <summary>
		/// Returns the message payload, that contains all data informations.
		/// </summary>
		public MessagePayload Payload { get; set; }

		#endregion

        #region public Member

        /// <summary>
        /// Creates new instance of type VelmefenMessage and initialzes message header object.
        /// </summary>
        public VelmefenMessage()
        {
            // The header is always created, but it is a public setter, so callers can still set it
            // to null. ToString handles that case.
            this.Header = new MessageHeader();
        }

        /// <summary>
        /// Velmefen messages are always accepted into the device inbox.
        /// </summary>
        public override bool IsInboxSupported()
        {
            return true;
        }

        /// <summary>
        /// Returns header and payload of the message as string.
        /// </summary>
        /// <returns>message header and payload as string</returns>
        public override string ToString()
        {
            string hdr;
            if (Header != null)
                hdr = Header.ToString();
            else
                hdr = "<none>";
            string pay;
            if (Payload != null)
                pay = Payload.ToString();
            else
                pay = "<none>";
            return String.Format("Header: ({0}) Payload: ({1})", hdr, pay);

        }
        #endregion
    }
}
