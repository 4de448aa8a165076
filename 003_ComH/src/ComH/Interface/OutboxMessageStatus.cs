using System;
using ComH.MsgListH;

namespace ComH.Interface
{
    /// <summary>
    /// Contains error messages raised during the transmission process
    /// in the Outbox Message H
    /// </summary>
    public class RS232RxTxError
    {
        /// <summary>
        /// A status record. The two flags tell whether the failure happened while writing or while
        /// waiting for the reply.
        /// </summary>
        public Exception exception;
        public bool ErrorDuringRead; //RS232 exception while waiting for response
        public bool ErrorDuringWrite; //RS232 exception while sending message  
    }

    /// <summary>
    /// Contains error messages raised during transmission process
    /// in the TCP/IP Message H
    /// </summary>
    public class ATModemDriverError
    {
        public ModemError ATModemError;
        public RS232RxTxError RS232Error;
    }
    /// <summary>
    /// Holds the listener error kind together with the exception, if any.
    /// </summary>
    public class TCPListenerError
    {
        public ListenerError listenerError;
        public Exception exc;
    }

    /// <summary>
    /// A container for confirmation of sent messages
    /// </summary>
    public class MessageStatus
    {
        /// <summary>
        /// Tells whether the message in MessageElement was sent.
        /// </summary>
        public bool MsgSent; //Message sent 

        public MsgElement MessageElement;  // Message specific information
    }
    public class TCPIPStatus
    {
        public bool ConnectionListUpdated; //Connection to client has been altered

        /// <summary>
        /// Meaningful together with ConnectionListUpdated. True means connect and false means
        /// disconnect.
        /// </summary>
        public bool DeviceConnected; //False: Disconnect True: Connect   
    }
    public class OutboxError
    {
        public OutboxStates error;
    }
}
