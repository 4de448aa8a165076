/*
 * Wraps each outgoing byte message as a time-stamped element and queues it on one of two outbox
 * queues, one for TCP and one for SMS. Both queues share one transmission layer and are sized by
 * the configured message list length. Initialise must run after the settings are set and before
 * AddMsg, since the queues stay null until then. DeInitialise skips any queue that was never
 * created.
 */
using System;
using System.Diagnostics;
using ComH.Enums;
using ComH.Settings;
using ComH.Interface;

namespace ComH.MsgListH
{
    internal static class MsgLHandlerComIF
    {
        static TransmissionAbstractionLayer TAL;

        static OutBoxQueue TCPOutbox;
        static OutBoxQueue SMSOutbox;

        internal static ComH.Enums.GenError Initialise()
        {
            try
            {
                TAL = new TransmissionAbstractionLayer();
                
                TCPOutbox = new OutBoxQueue(SettingsComIF.Instance.MessageListLength, TAL, "TCP");
                TCPOutbox.Start();
                
                SMSOutbox = new OutBoxQueue(SettingsComIF.Instance.MessageListLength, TAL, "SMS");
                SMSOutbox.Start();
            }
            catch (Exception e)
            {
                Trace.WriteLine("E: MsgLHandlerComIF - failed to create instance " + e.Message);
                return ComH.Enums.GenError.FailedToInitialise;
            }

            return ComH.Enums.GenError.OK;
        }

        internal static void DeInitialise()
        {
            if(TCPOutbox!=null) TCPOutbox.DeInitialise();
            if(SMSOutbox!=null) SMSOutbox.DeInitialise();
        }

        /// <summary>
        /// TCP messages are addressed by the numeric client ID in Dest_Source, and PhoneNum is left
        /// unset.
        /// </summary>
        internal static void AddMsg(byte[] _Msg, UInt32 Dest_Source)
        {
            MsgElement msg = new MsgElement()
            {
                ComPath = ComPath.TCP,
                Dest_Source = Dest_Source,
                Msg = _Msg,
                Timestamp = DateTime.Now
            };

            TCPOutbox.EnqueueMsg(msg);
        }
        /// <summary>
        /// SMS messages are addressed by the phone number instead, and Dest_Source keeps its
        /// default.
        /// </summary>
        internal static void AddMsg(byte[] _Msg, string SMSNum)
        {
            MsgElement msg = new MsgElement()
            {
                ComPath = ComPath.SMS,
                PhoneNum = SMSNum,
                Msg = _Msg,
                Timestamp = DateTime.Now
            };

            SMSOutbox.EnqueueMsg(msg);
        }
    }

}
