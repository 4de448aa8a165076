using System;
using System.Collections.Generic;

namespace ComH.Interface
{
    /// <summary>
    /// ListName
    /// </summary>
    public enum ListName
    {
        /// <summary>
        /// Inbox
        /// </summary>
        Inbox,
        /// <summary>
        /// Outbox
        /// </summary>
        Outbox
    }
    /// <summary>
    /// Flags for a MessageElement in a ListObject
    /// </summary>
    public enum MsgFlags
    {
        /// <summary>
        /// MsgFlag for a message in the Outbox, to be sent.
        /// </summary>
        transmit,
        /// <summary>
        /// transmitted
        /// </summary>
        transmitted,
        /// <summary>
        /// received
        /// </summary>
        received,
        /// <summary>
        /// failed
        /// </summary>
        failed,
        /// <summary>
        /// read
        /// </summary>
        read,
        /// <summary>
        /// delivered (SMS delivery report)
        /// </summary>
        delivered
    }
    /// <summary>
    /// Errors concerning the list functions
    /// </summary>
    public enum Errors
    {
        /// <summary>
        /// for Outbox functions: Message is yet to be transmitted
        /// </summary>
        NotTransmitted,
        /// <summary>
        /// No Error occured
        /// </summary>
        OK,
        /// <summary>
        /// The serial connection is busy
        /// </summary>
        Busy,
        /// <summary>
        /// The list wasn't found in the Server
        /// </summary>
        ListNotFound,
        /// <summary>
        /// Failed to delete a message or a list
        /// </summary>
        FailedToDelete,
        /// <summary>
        /// Failed to manipulate a message
        /// </summary>
        FailedToManipulate,
        /// <summary>
        /// undefined error
        /// </summary>
        UndefinedError,
        /// <summary>
        /// Failed to get a respons from the ComH Server
        /// </summary>
        ServiceNotReacting,
        /// <summary>
        /// Failed to read a message or list corectly from the ComH service
        /// </summary>
        FailedToRead,
        /// <summary>
        /// No message was found with the given MsgID in the given list
        /// </summary>
        MsgNotFound,
        /// <summary>
        /// Client unknown
        /// </summary>
        UnknownClient,
        /// <summary>
        /// Failed to connect to the Server
        /// </summary>
        PipeNotHosted,
        /// <summary>
        /// If callbacks to the object is null
        /// </summary>
        NoCallbEndpoint,
        /// <summary>
        /// Time-out between entities
        /// </summary>
        PipeTimeout
    }
    /// <summary>
    /// A transmit path for a message in the ComH Outbox
    /// </summary>
    public enum ComPath
    {
        /// <summary>
        /// Transmit by SMS
        /// </summary>
        SMS,
        /// <summary>
        /// Transmit by CSD
        /// </summary>
        CSD,
        /// <summary>
        /// Transmit by tcp/ip
        /// </summary>
        TCP,
        /// <summary>
        /// Transmit by ftp-file
        /// </summary>
        FTP
    }
    /// <summary>
    /// ComH system errors
    /// </summary>
    [System.Flags()]
    public enum ModemError
    {
        /// <summary>
        /// No error
        /// </summary>
        NOERROR = 0x00,
        /// <summary>
        /// Data corrupt
        /// </summary>
        DATACORRUPT = 0x01,
        /// <summary>
        /// No response
        /// </summary>
        NORESPONSE = 0x02,
        /// <summary>
        /// PIN lost
        /// </summary>
        PINLOST = 0x04,
        /// <summary>
        /// VIO lost
        /// </summary>
        VIOLOST = 0x08,
        /// <summary>
        /// No SIM
        /// </summary>
        NOSIM = 0x010,
        /// <summary>
        /// CMUX
        /// </summary>
        CMUX = 0x020,
        /// <summary>
        /// PIN error
        /// </summary>
        PINERROR = 0x040,
        /// <summary>
        /// If SIMNetlock is on
        /// </summary>
        NETLOCK = 0x080
    }
    /// <summary>
    /// ComH warnings
    /// </summary>
    public enum OutboxStates
    {
        /// <summary>
        /// Outbox can't contain more messages
        /// </summary>
        OUTBOXmaxlengthReached,
    }
    /// <summary>
    /// ComH message listner errors
    /// </summary>
    public enum ListenerError
    {
        /// <summary>
        /// If ComH Server crashed, should cease all operations
        /// </summary>
        FATALERROR,
        /// <summary>
        /// If too many clients has tried to connect - no more can be attened at this instance
        /// </summary>
        MaxConnectionsReached,
        /// <summary>
        /// If network client is null when trying to get a reference to it
        /// </summary>
        ClientWasNull
    }

    /// <summary>
    /// Internal contract for the client operations. Every method reports its outcome as an Errors
    /// value rather than throwing; data comes back through ref or out parameters.
    /// </summary>
    internal interface IF
    {
        /// <summary>
        /// There are two Send overloads: one takes a numeric destination and one takes an SMS
        /// number string. The caller picks the matching ComPath.
        /// </summary>
        Errors SendMsg(string Msg, MsgFlags Flag, ComPath eComPath, uint Destination);
        Errors SendMsg(string Msg, MsgFlags Flag, ComPath eComPath, string SMSNum);
        /// <summary>
        /// MsgID is written on return and identifies the message for the ReadMsg, ChangeFlag and
        /// DeleteMsg calls.
        /// </summary>
        Errors SendMsg(string Msg, MsgFlags Flag, ComPath eComPath, uint Destination, out int MsgID);
        /// <summary>
        /// msgE is passed by ref so the implementation can fill in or replace the caller's element.
        /// </summary>
        Errors ReadMsg(ListName List, int MsgID, ref MsgElement msgE);
        /// <summary>
        /// Takes no ListName, so the message is looked up by MsgID alone.
        /// </summary>
        Errors ChangeFlag(int MsgID, MsgFlags changedFlag);
        Errors DeleteMsg(int MsgID, ListName List);
        Errors ClearList(ListName List);
        Errors GetLastMsg(ref MsgElement msgE);
        Errors GetComHInfo(ref string Info);
    }

    /// <summary>
    /// ComH interface for interaction with dotNet client application
    /// </summary>
    public interface ICallbacks
    {
        /// <summary>
        /// Status messages
        /// </summary>
        /// <param name="status">string</param>
        void ComHStatus(object status);
        /// <summary>
        /// Modem errors
        /// </summary>
        /// <param name="error">string</param>
        void ComHErrors(object error);
        /// <summary>
        /// Messages from a Modem: e.g. new message
        /// </summary>
        /// <param name="msg">string</param>
        void ComHMsgs(object msg);
    }
}
