/*
 * Turns a parsed Velmefen device message into a protocol-neutral UnifiedPositionMessage. The
 * result carries the device ID, a receive time, the GPS position from an event or status payload,
 * and the whole message converted into an ExtTelicEventInfo. CanConvert decides which messages
 * qualify, and Convert calls it again, throwing for anything it rejects.
 */
using System;
using TrackingDevices.Positioning;
using WelvoVia.Centaur.Common;

namespace WelvoVia.Centaur.CommunicationGateway
{
    /// <summary>
    /// Protocol-neutral position record. DevicePosition stays null when the payload is neither an
    /// event nor a status message.
    /// </summary>
    public sealed class UnifiedPositionMessage
    {
        /// <summary>
        /// ID of the device that has sent this frame.
        /// </summary>
        public uint DeviceID { get; set; }

        /// <summary>
        /// Time of reception.
        /// </summary>
        public DateTime ReceiveTime { get; set; }

        /// <summary>
        /// One of many Position objects.
        /// </summary>
        public PositionBase DevicePosition { get; set; }

        /// <summary>
        /// Protocol-specific information.
        /// </summary>
        public object UserPayload { get; set; }
    }

    public class UnifiedPositionReceivedEventArgs : EventArgs
    {
        public UnifiedPositionMessage Frame { get; set; }

        public UnifiedPositionReceivedEventArgs(UnifiedPositionMessage frame) 
        {
            this.Frame = frame;
        }
    }

    public class UniPosConverter : IUniPosConverter
    {
        #region Constructor
        public UniPosConverter()
        {
        }
        #endregion


        #region IUniPosConverter Members

        /// <summary>
        /// True only for a Velmefen message whose header marks it as event data, logging data or an
        /// IO config status response. A container without a parsed message gives false, but the
        /// container itself must not be null, since it is dereferenced without a check.
        /// </summary>
        public bool CanConvert(DeviceMsgContainer msgContainer)
        {
            if (msgContainer.ParsedMessage == null)
                return false;

            if (msgContainer.ParsedMessage is TrackingDevices.Velmefen.VelmefenMessage)
            {
                TrackingDevices.Velmefen.VelmefenMessage telicMsg = (TrackingDevices.Velmefen.VelmefenMessage)msgContainer.ParsedMessage;

                if (telicMsg.Header.MsgCodeContent == TrackingDevices.Velmefen.Messaging.TelicMsgContentType.EventData ||
                    telicMsg.Header.MsgCodeContent == TrackingDevices.Velmefen.Messaging.TelicMsgContentType.LoggingData ||
                    telicMsg.Header.MsgCodeContent == TrackingDevices.Velmefen.Messaging.TelicMsgContentType.IOConfigStatusResp )
                    return true;
            }


            return false;
        }


        /// <summary>
        /// Throws ArgumentNullException for a null container and ArgumentException for any message
        /// CanConvert rejects, so callers need not call CanConvert first.
        /// </summary>
        public UnifiedPositionMessage Convert(DeviceMsgContainer msgContainer)
        {
            if (msgContainer == null)
                throw new ArgumentNullException("msgContainer");

            UnifiedPositionMessage unifiedFrame = new UnifiedPositionMessage();

            if (this.CanConvert(msgContainer))
            {
                if (msgContainer.ParsedMessage is TrackingDevices.Velmefen.VelmefenMessage)
                {
                    TrackingDevices.Velmefen.VelmefenMessage telicMsg = (TrackingDevices.Velmefen.VelmefenMessage)msgContainer.ParsedMessage;
                    // The client ID comes from the container, not from the message header.
                    unifiedFrame.DeviceID = msgContainer.ClientID;
                    // Local time of conversion, whereas the extended payload below is stamped with
                    // UTC.
                    unifiedFrame.ReceiveTime = DateTime.Now;

                    // A payload of any other type passes through with DevicePosition left null,
                    // while UserPayload is still filled below.
                    if (telicMsg.Payload is TrackingDevices.Velmefen.EventMessage)
                    {
                        TrackingDevices.Velmefen.EventMessage payload = (TrackingDevices.Velmefen.EventMessage)telicMsg.Payload;
                        unifiedFrame.DevicePosition = payload.GPSData;
                    }
                    else if (telicMsg.Payload is TrackingDevices.Velmefen.StatusMessage)
                    {
                        TrackingDevices.Velmefen.StatusMessage payload = (TrackingDevices.Velmefen.StatusMessage)telicMsg.Payload;

                        unifiedFrame.DevicePosition = payload.GPSData;
                    }

                    // Converts the whole message independently of the position extracted above, so
                    // the GPS data may appear in both places.
                    ExtTelicEventInfo extPayload = new ExtTelicEventInfo();
                    extPayload.ConvertFrom((TrackingDevices.Velmefen.VelmefenMessage)msgContainer.ParsedMessage, DateTime.UtcNow);
                    unifiedFrame.UserPayload = extPayload;
                }
            }
            else
                throw new ArgumentException("Given payload type cannot be converted to UnifiedPositionMessage.");

            return unifiedFrame;
        }
        #endregion
    }
}
