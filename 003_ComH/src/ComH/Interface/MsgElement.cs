using System;
using System.Linq;
using System.Text;

namespace ComH.Interface
{
    /// <summary>
    /// The struct used to store messages
    /// </summary>
    public class MsgElement
    {
        /// <summary>
        /// The id of the message. Assigned from Framework
        /// </summary>
        public int MsgID;
        /// <summary>
        /// information as to whether it is sending/recieving/
        /// recieving processed/sending processed/message pending
        /// </summary>
        public MsgFlags Flag;
        /// <summary>
        /// message in byte format
        /// </summary>
        public byte[] Msg;
        /// <summary>
        /// for TCP: the ID of the destination or source client
        /// </summary>
        public uint Dest_Source;//Client ThreadID
        /// <summary>
        /// the number to send the SMS to, or recieved it from
        /// </summary>
        public string PhoneNum;

        /// <summary>
        /// the communication path to determine whihc channel to use
        /// </summary>
        public ComPath ComPath;

        public DateTime Timestamp;

        #region EXTINTERFACE

        /// <summary>
        /// Clone a MsgElement (used in COM_IF.send and COM_IF.read)
        /// </summary>
        /// <returns>the MsgElement Clone</returns>
        public MsgElement Copy()
        {
            return ((MsgElement)MemberwiseClone());
        }

        /// <summary>
        /// returns the message part of a msgelemnt as string
        /// </summary>
        /// <returns>string of msgelem</returns>
        public string GetMsgAsString()
        {
            // Decodes as ASCII, so bytes above 127 come out as '?'. A null Msg gives an empty
            // string.
            if (Msg != null)
            {
                System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
                return encoding.GetString(Msg);
            }
            else
                return "";
        }
        #endregion
    }
}
