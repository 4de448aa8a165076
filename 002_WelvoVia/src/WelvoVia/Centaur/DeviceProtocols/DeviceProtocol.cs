using System;
using System.Collections.Generic;
using System.IO;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.Devices;

namespace WelvoVia.Centaur.DeviceProtocols
{
    #region EVENT ARGUMENTS
    public class DeviceMsgProcessedEventArgs : EventArgs
    {
        public DeviceMsgContainer Message
        {
            get;
            set;
        }

        public DeviceProtocol UsedProtocol
        {
            get;
            set;
        }

        public DeviceMsgProcessedEventArgs(DeviceMsgContainer payload, DeviceProtocol usedProtocol)
        {
            Message = payload;
            UsedProtocol = usedProtocol;
        }
    }
    #endregion

    #region PROTOCOL

    #region BASE

    /// <summary>
    /// Defines and implements a common interface on communicating with devices using a specific protocol,
    /// e. g. sending and requesting status and configuration or data exchange between device(s).
    /// </summary>
    public abstract class DeviceProtocol
    {
        #region METHODS
        #region Abstract Methods
        /// <summary>
        /// Transforms received byte array content into (DeviceMessage) - object representation of device.
        /// </summary>
        /// <param name="devmsg">a device message containing the message as byte-array and additional information</param>
        /// <returns>the parsed device message</returns>
        public abstract DeviceMessage[] SplitMessages(DeviceMessage devmsg); 



        /// <summary>
        /// Represents a protocol specific message or command using high level language into a transport-ready format, e. g. a byte-array
        /// </summary>
        /// <param name="data">any object to send to a device</param>
        /// <param name="deviceId">the communication device ID to send the message to</param>
        /// <returns></returns>
        public abstract DeviceMessage GenerateMessage(object data, UInt32 deviceId);


        /// <summary>
        /// Transform from byte-representation received through communication medium to message in (ParsedMessage) language.
        /// </summary>
        /// <param name="devmsg">the byte-stream messages to transform</param>
        /// <returns>a DeviceMsgContainer holding the transformed message and additional information (e. g. socket ID)</returns>
        public abstract DeviceMsgContainer ParseMessage(DeviceMessage devmsg);


        /// <summary>
        /// Generate a message skeleton for transmitting the response to the message received. 
        /// Usually the response is constructed by a copy of the message object with certain 
        /// members modified, e. g. the 'SendPositionrecords' field needs to be set to false when
        /// the response should not contain position records again, or the new configuration file is sent,
        /// if the device asked for the latest configuration
        /// </summary>
        /// <param name="msg">the orginally received device message</param>
        /// <returns>an (MessageTypeRepresentation) object or (null) if no response is requested</returns>
        public abstract object GenerateResponseSkeleton(object msg);


        /// <summary>
        /// Check whether the received content requests a response. This may determined by checking 
        /// boolean parameters, e. g. "SendConfiguration" or - in case of operation requests - by checking 
        /// the operation's class hierarchy: all classes inheriting from the operation class 'OperationRequestBase'
        /// need a response at the end of transmission.
        /// </summary>
        /// <param name="data">the data received</param>
        /// <returns>(true) if the message content requests a response to be sent, (false) if not</returns>
        public abstract bool IsResponseRequested(object data);


        /// <summary>
        /// Checks whether the given message is a message of this protocol in its expected format.
        /// </summary>
        /// <param name="devmsg">the message to check</param>
        /// <returns>(true) if the message is a message of this protocol in its expected format, or (false) otherwise</returns>
        public abstract bool IsSupported(DeviceMessage devmsg); 


        /// <summary>
        /// Checks whether the given device type is supported by the protocol.
        /// </summary>
        /// <param name="devType">the device type to check</param>
        /// <returns>(true) if the device type is supported, or (false) otherwise</returns>
        public abstract bool IsSupported(DeviceType devType, TransportMedium medium);

        #endregion // ABSTRACT METHODS
        #endregion // METHODS
    } // class

    #endregion // BASE


    #region PROTOCOL_HANDLER

    public class ProtocolHandler
    {

        #region EVENTS

        /// <summary>
        /// Fires when a device message has been fully received and was successfully processed by a communication protocol.
        /// </summary>
        public event EventHandler<DeviceMsgProcessedEventArgs> DeviceMsgProcessed;

        #endregion // EVENTS

        #region METHODS

        /// <summary>
        /// Returns the first protocol in list order that supports the device type and medium, or
        /// null if none does; device must not be null.
        /// </summary>
        public DeviceProtocol GetProtocol(CommunicationDevice device, TransportMedium medium)
        {
            DeviceProtocol protocol = null;
            foreach (DeviceProtocol prot in SupportedProtocols)
            {
                if (prot.IsSupported(device.Type, medium))
                {
                    protocol = prot;
                    break;
                }
            }

            return protocol;
        }

        /// <summary>
        /// The first match in SupportedProtocols wins, so list order decides between protocols that
        /// both accept a message.
        /// </summary>
        public DeviceProtocol GetProtocol(DeviceMessage devmsg)
        {
            DeviceProtocol protocol = null;
            foreach (DeviceProtocol prot in SupportedProtocols)
            {
                if (prot.IsSupported(devmsg))
                {
                    protocol = prot;
                    break;
                }
            }

            if (protocol == null)
            {
                throw new DeviceProtocolException(devmsg, string.Format(
                    "No apropriate protocol found in {0} supported protocols for message '{1}' from (Socket/DeviceID: '{2}').",
                    SupportedProtocols.Count, devmsg.GetMessage(), devmsg.ConnectionID));
            }

            return protocol;

        }

        /// <summary>
        /// Process and log exceptions.
        /// see http://blogs.msdn.com/msbuild/archive/2006/10/12/TraceAndLogHints.aspx
        /// </summary>
        /// <param name="logMessage"></param>
        /// <param name="w"></param>
        public static void Log(String logMessage, TextWriter w)
        {
            // Flushing after each entry keeps the entry in the writer even if the process stops
            // soon after.
            w.Write("\r\nLog Entry : ");
            w.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(),
                DateTime.Now.ToLongDateString());
            w.WriteLine("  :");
            w.WriteLine("  :{0}", logMessage);
            w.WriteLine("-------------------------------");
            w.Flush();
        }

        /// <summary>
        /// Transforms a device message string received through any medium into a representation object in the form of its content.
        /// </summary>
        /// <param name="devmsg">the device message containing the message string as byte array</param>
        /// <returns>the size of the array containing the message data, may differ from the original
        /// message length, may be modified through decoration by prefixes or postfixes.</returns>
        public int ProcessMessage(DeviceMessage devmsg)
        {
            DeviceProtocol prot;
            try
            {
                // determine protocol to be used
                prot = GetProtocol(devmsg);
            }
            catch (DeviceProtocolException e)
            {
                // no protocol found to handle the message, discard silently by returning the size of the
                // processed byte array ()
				System.Diagnostics.Trace.TraceWarning (e.Message);
                // Returning 0 reports no bytes consumed for a message no protocol accepts.
                return 0; //message has been processed
            }
            // split messages, because multiple message may be received at once.
            DeviceMessage[] deviceMessages = prot.SplitMessages(devmsg);
            int processedBytes = 0;
            for (int i = 0; i < deviceMessages.Length; i++)
            {
                DeviceMessage msg = deviceMessages[i];
                DeviceMsgContainer devMsgContainer;
                try
                {
                    // now parse every message and send it to the listener
                    devMsgContainer = prot.ParseMessage(msg);
                    // Bytes are counted only after a successful parse, so a later failure in the
                    // listener does not change the count.
                    processedBytes += msg.MessageBytes.Length;
                }
                catch (IncompleteMessageException)
                {
                    // check if its the last message to parse, because this gets handed back partially
                    //  complete all of the time.
                    if (i == deviceMessages.Length - 1)
                    {
                        break;
                    }
                    // this should not happen because only the last message may be incomplete and will thus be returned to the message handler
                    System.Diagnostics.Trace.TraceWarning("Message is too short to be processed, but is not one of the last messages. Probably a transmission error occured. Discarding message '" + msg.GetMessage() + "'.");
                    // An incomplete chunk in the middle is counted as consumed so it is not fed
                    // back again.
                    processedBytes += msg.MessageBytes.Length;
                    continue;
                }
                catch (TrackingDevices.Velmefen.NotTelicMessageException e)
                {
                    processedBytes += msg.MessageBytes.Length;
                    string innerMessage = "";
                    if (e.InnerException != null && e.InnerException.Message != null)
                        innerMessage = e.InnerException.Message;

                    // Serial input arrives one character per message, so logging every failure
                    // there would flood the trace.
                    if (msg.Medium != TransportMedium.Serial) // write debug, volume would be too big (every Char received via serial port is one message)
                        System.Diagnostics.Trace.TraceWarning("Message could not be parsed (Protocol={4}, SocketID={0}, Medium={1}, Msg='{2}'): '{3}' (inner: {5})"
                        , msg.ConnectionID, msg.Medium, msg.GetMessage(), e.Message, prot.GetType().ToString(), innerMessage);
                    continue;
                }
                catch (DeviceProtocolException e)
                {
                    // a protocol-specific exception, e. g. the message wasnt complete, so indicate to the 
                    // receiving implementation that the message wasnt processed so it may be prefixed with
                    // the next incoming transmission (so the whole "not completed" message may be sent again)
                    processedBytes += msg.MessageBytes.Length;
                    string innerMessage = "";
                    if (e.InnerException != null && e.InnerException.Message != null)
                        innerMessage = e.InnerException.Message;

                    if (msg.Medium != TransportMedium.Serial) // write debug, volume would be too big (every Char received via serial port is one message)
                        System.Diagnostics.Trace.TraceWarning("Message could not be parsed (SocketID={0}, Medium={1}, Msg='{2}'): '{3}' (inner: {4})"
                        , msg.ConnectionID, msg.Medium, msg.GetMessage(), e.Message, innerMessage);
                    // Unparseable chunks count as consumed so the caller does not keep resending
                    // them.
                    continue;
                }
                catch (Exception)
                {
                    // should never happen, parse protocol should catch and wrap every exception.
                    continue;
                }

                // A protocol may return null for a message with nothing to report; no event is
                // raised then.
                if (devMsgContainer != null)
                {
					OnDeviceMsgProcessed(devMsgContainer, prot);
                }
            } // for each message container
            return processedBytes;
        }


        /// <summary>
        /// Provides a notification to the server listening since some protocols are 
        /// request/response based (hence the server need to know that it needs to check 
        /// whether a response is needed using the parsed message received).
        /// The notification is made by firing the message processed event issued by the protocol interface's
        /// OnMessageProcessed event/method.
        /// </summary>
        /// <param name="container">a messageContainer containing rawMessage, a clientID (for socket distinction) and the parsed message object</param>
        protected void OnDeviceMsgProcessed(DeviceMsgContainer container, DeviceProtocol usedProtocol)
        {
            if (container == null)
                throw new ArgumentNullException("container");
            if (usedProtocol == null)
                throw new ArgumentNullException("usedProtocol");
            if (container.ParsedMessage == null)
                throw new ArgumentException("container.ParsedMessage is null!");
            if (container.RawMessage == null)
                throw new ArgumentException("container.RawMessage is null!");

            // copy to temporary variable to be thread safe.
            EventHandler<DeviceMsgProcessedEventArgs> messageProcessed = this.DeviceMsgProcessed;
            if (messageProcessed != null)
            {
                DeviceMsgProcessedEventArgs args = new DeviceMsgProcessedEventArgs(container, usedProtocol);
                try
                {
                    // Exceptions from listeners are swallowed, so one failing listener cannot stop
                    // message processing.
                    messageProcessed(this, args);
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion // METHODS

        #region MEMBERS
        /// <summary>
        /// Order matters: GetProtocol picks the first protocol that matches.
        /// </summary>
        public List<DeviceProtocol> SupportedProtocols = new List<DeviceProtocol>();
        #endregion // MEMBERS
    } // class

    #endregion // PROTOCOL_HANDLER

    #region PROTOCOL_STATE

    public abstract class ProtocolState
    {
        #region properties
        protected InboxState Inbox { get; set; }
        protected OutboxState Outbox { get; set; } 
        #endregion // PROPERTIES

        #region methods
        public virtual bool IsResponseRequested(DeviceProtocol prot)
        {
            // A response is asked for only while the last incoming message exists and is not yet
            // processed.
            return (Inbox.LastMessage != null && Inbox.State != IncomingMsgState.Processed)
                ? prot.IsResponseRequested(Inbox.LastMessage) : false;
        }

        public virtual object MakeResponseSkeleton(DeviceProtocol prot)
        {
            return prot.GenerateResponseSkeleton(Inbox.LastMessage);
        }

        public virtual void OutboxSent()
        {
            Outbox.State = OutgoingMsgState.Sent;
        }

        public virtual void InboxProcessed()
        {
            if (Inbox.State != IncomingMsgState.Processed)
                Inbox.State = IncomingMsgState.Processed;
        }

        public virtual bool IsReadyToSend()
        {
            return Outbox.IsReady();
        }

        #endregion // METHODS

        public ProtocolState()
        {  }
   
        public abstract bool IsSupported(TransportMedium medium);
        
        public abstract bool IsTransparent();

        /// <summary>
        /// Inbox or Outbox may be null, so each is reset only if present.
        /// </summary>
        public virtual void ConnectionReset()
        {
            if (Inbox != null)
                Inbox.Reset();
            if (Outbox != null)
                Outbox.Reset();
        }

        #region abstract methods
        public abstract void ProcessIncoming(DeviceMsgContainer deviceMsgContainer);

        public abstract void ProcessOutgoing(object outgoingMsg);

        #endregion // ABSTRACT METHODS

    }

    #endregion PROTOCOL_STATE

    #endregion PROTOCOL

}
