using System.Linq;
using WelvoVia.Centaur.Common;

namespace TrackingDevices.Velmefen {
    /// <summary>
    /// Defines TELIC message type.
    /// </summary>
    public enum MessageType {
        /// <summary>
        /// The message is an init sequence message - from device or to device.
        /// </summary>
        InitSequence,
        /// <summary>
        /// Protocol specific message.
        /// </summary>
        ProtocolMessage,
        /// <summary>
        /// Device or WelvoVia should ignore the message.
        /// </summary>
        Ignore,
        /// <summary>
        /// Unknown message type.
        /// </summary>
        Unknown
    }

    /// <summary>
    /// Defines the type of a message received over a serial connection.
    /// </summary>
    public enum SerialMsgType {
        /// <summary>
        /// Configuration message.
        /// </summary>
        Config = 0,
        /// <summary>
        /// Position message.
        /// </summary>
        PositionMessage = 1,
        /// <summary>
        /// The message should be ignored.
        /// </summary>
        Ignore = 2
    }

    /// <summary>
    /// Defines float format in telic communication
    /// </summary>
    public enum FloatPrecision {
        /// <summary>
        /// The value is the number of decimal places used for floats in the message.
        /// </summary>
        FourDigits = 4,
        SixDigits = 6
    };

    internal enum TCPStateType {
        TCPDeviceInitiated = 0,
        TCPServerInitiated = 1
    }

    /// <summary>
    /// High byte selects the terminal message group and low byte the subtype; for example, 0x1101
    /// is group 0x11, subtype 0x01.
    /// </summary>
    public enum TerminalMsgType : ushort {
        // TERMINAL message definition
        CANTransparentMode = 0x0100, // T=1 -> 2Bytes Terminal Header and N ... Terminal Message
        BlockDataTransfer = 0x1000, // only transparent message
        MaintenanceMinimumData = 0x1101, // only transparent message
        BrilevanTrafficData = 0x1201, //only transparent message
    }
}
