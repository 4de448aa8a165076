/*
 * Routes one MsgElement to the channel named by its ComPath and turns that channel's result code
 * into a bool for MsgTransmitter.
 */
using System.Diagnostics;

using ComH.Enums;
using ComH.Interface;

namespace ComH.MsgListH
{
    class TransmissionAbstractionLayer
    {
        public TransmissionAbstractionLayer()
        {

        }

        /// <summary>
        /// deals with the com-method and stores messages accprdingly for transmission
        /// </summary>
        internal bool TransmitMessage(MsgElement msgE)
        {
            bool succeeded = false;
            switch (msgE.ComPath)
            {
                case Interface.ComPath.SMS:
                    {
                        // SMS sends the bytes as ASCII text to PhoneNum and blocks until the modem
                        // reports a result or the 30 s wait in SMSHandler expires.
                        if (SMSH.SMSHComIF.SendSMS(msgE.PhoneNum, msgE.GetMsgAsString()) == ErrSMSH.OK)
                        {
                            succeeded = true;
                            Debug.WriteLine("ID: " + msgE.PhoneNum + " Message transmitted " + msgE.GetMsgAsString());
                        }
                        else
                            Debug.WriteLine("ID: " + msgE.PhoneNum + " Message NOT transmitted " + msgE.GetMsgAsString());
                    }
                    break;
                case Interface.ComPath.TCP:
                    {
                        // TCP sends the raw bytes to the client whose ID is in Dest_Source. Any
                        // code other than OK, such as UnknownClient, counts as failure.
                        if (SocketH.SocketHComIF.TransmitMessage(msgE.Msg, msgE.Dest_Source) == Enums.ErrSocket.OK)
                        {
                            succeeded = true;
                            Debug.WriteLine("ID: " + msgE.Dest_Source + " Message transmitted " + msgE.GetMsgAsString());
                        }
                        else
                            Debug.WriteLine("ID: " + msgE.Dest_Source + " Message NOT transmitted " + msgE.GetMsgAsString());
                    }
                    break;
            }
            // A ComPath other than SMS or TCP matches no case and yields false.
            return succeeded;
        }
    }
}
