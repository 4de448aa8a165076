using System;

namespace ComH.Interface
{
    /// <summary>
    /// Raised when the network confirms delivery of an SMS, identified by number and ID.
    /// </summary>
    public class SMSDeliveredEventArgs : EventArgs
    {
        /// <summary>
        /// The CLIP to which the SMS was sent
        /// </summary>
        public string Clip { get; set; }
        /// <summary>
        /// The internal ID code of the SMS, should 
        /// correspond to the ID returned by SendMsg
        /// </summary>
        public UInt32 NetworkID { get; set; }

        /// <summary>
        /// Both values are stored as given, with no validation.
        /// </summary>
        public SMSDeliveredEventArgs(string clip, UInt32 networkid)
        {
            Clip = clip;
            NetworkID = networkid;
        }
    }
}
