using System;

namespace TrackingDevices.Velmefen.Messaging
{
    /// <summary>
    /// Describes content of the TELIC message.
    /// </summary>
    public enum TelicMsgContentType : byte
    {
        /// <summary>
        /// Content is an acknowledge message.
        /// </summary>
        Acknowledge = 0,
        /// <summary>
        /// Content is an basic configuration message.
        /// </summary>
        BasicConfiguration = 1,
        /// <summary>
        /// Content is an logging data message.
        /// </summary>
        LoggingData = 2,
        /// <summary>
        /// Content is an event data message.
        /// </summary>
        EventData = 3,
        /// <summary>
        /// Content is an IO configuration status response message.
        /// </summary>
        IOConfigStatusResp = 4,
        /// <summary>
        /// Content is terminal message.
        /// </summary>
        TerminalMessage = 5,
        /// <summary>
        /// Reserved, do not use.
        /// </summary>
        Reserved6 = 6,
        /// <summary>
        /// Content is a GSM network info message.
        /// </summary>
        GSMNetworkInfo = 7,
        /// <summary>
        /// Reserved, do not use.
        /// </summary>
        Reserved8 = 8,
        /// <summary>
        /// Reserved, do not use.
        /// </summary>
        Reserved9 = 9,
        /// <summary>
        /// Content is a geofencing message.
        /// </summary>
        Geofencing = 10,
        /// <summary>
        /// Content is an IP configurationr elated message.
        /// </summary>
        IPConfig = 11,
        /// <summary>
        /// Content is an expert configuration message.
        /// </summary>
        ExpertConifg = 12,
        /// <summary>
        /// Content is a debug configuration message.
        /// </summary>
        DebugConfig = 13,
        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedE = 14,
        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedF = 15
    }

    /// <summary>
    /// Defines content of the <see cref="TrackingDevices.Telic.PositionData.MsgCnt.MotivationContentByte"/>,
    /// specifies whether the message is related to an Acknowledge request/response, 
    /// data polling or if it is unsolicited data message.
    /// </summary>
    [Flags()]
    public enum TelicMsgMotivation : byte
    {
        /// <summary>
        /// Message is an unsolicited data message.
        /// </summary>
        UnsolicitedDataMsg = 0,
        /// <summary>
        /// Message contains an Acknowledge request.
        /// </summary>
        AckRequest = 0x01,
        /// <summary>
        /// Message contains a data request.
        /// </summary>
        DataRequest = 0x02,
        /// <summary>
        /// Message is an Acknowledge response.
        /// </summary>
        AckResponse = 0x04,
        /// <summary>
        /// Message payload is encrypted.
        /// </summary>
        Encrypted = 0x08,
        /// <summary>
        /// A command (or request) from the server that the device is to acknowledge; the same
        /// bit as <see cref="AckRequest"/>, which the acknowledge clears again.
        /// </summary>
        Comand = AckRequest,
        /// <summary>
        /// See <see cref="Comand"/>.
        /// </summary>
        Request = AckRequest
    }
}
