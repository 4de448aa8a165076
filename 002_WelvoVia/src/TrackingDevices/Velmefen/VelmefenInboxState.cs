using System;
using WelvoVia.Centaur.Common;

namespace TrackingDevices.Velmefen
{
    /// <summary>
    /// Adds the context "VelmefenMessage" to the InboxState.
    /// </summary>
    class VelmefenInboxState : InboxState
    {
        #region Public Properties

		/// <summary>
		/// Returns the last received Message.
		/// The inner values are set according to the last received VelmefenMessage. <para>If not set before, null is returned.</para>
		/// </summary>
        public VelmefenMessage LastMessage { get { return (VelmefenMessage)lastMessage; } }

        #endregion
        
        /// <summary>
        /// Receives Messages that arrived at device. incomingMsg has to be a VelmefenMessage! 
        /// </summary>
        /// throws ArgumentNullException and ArgumentException
        public override void ReceiveMessage(Object incomingMsg)
        {
            
            // The message is checked for null, for its type and for a header before it is passed
            // to the base class. Nothing reaches the stored state unless all three checks pass.
            if (incomingMsg == null)
                throw new ArgumentNullException("incomingMsg");

            // only Velmefen messages supported
            if (!(incomingMsg is VelmefenMessage))
                throw new ArgumentException("Only VelmefenMessage supported as type.");

            VelmefenMessage msg = (VelmefenMessage)incomingMsg;

            // whats the use of a parsed message without a header!
            if (msg.Header == null)
                throw new ArgumentException("Header of incomingMsg is null!");

            // execute baseclass implementation
            base.ReceiveMessage(incomingMsg);
        }

		/// <summary>
        /// Returns state representation as string.
        /// </summary>
        public override string ToString()
        {

            string msg;
            if (this.LastMessage == null)
                msg = "<no message>";
            else
                msg = LastMessage.ToString();
            
            // The format puts the date first and the state second, with the last message at the
            // end.
            return String.Format("{1}: {0} (last Msg: {2})", this.State.ToString(),
                LastMsgStateChange.ToShortDateString(), msg);
        }
    }
}
