/*
 * Abstract MessagePayload subtype adding a TerminalMsgType interface id and a byte channel id.
 */
namespace TrackingDevices.Velmefen
{
	public abstract class TerminalMessage : MessagePayload
	{

		public TerminalMsgType InterfaceID { get; set; }
		public byte ChannelID { get; set; }

	}
}
