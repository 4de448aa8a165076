using System;
using System.Collections.Generic;
using System.Linq;
using AT_ModemDriver;
using System.Diagnostics;
using ComH.Interface;
using ComH.Settings;

namespace ComH.Interface
{
    /// <summary>
    /// Singleton facade for the library. The private constructor means every caller shares Instance
    /// and its events.
    /// </summary>
    public class Interface
    {
        private Interface()
        {
        }

        #region Implement eventhandlers for communication interface from TCP
        public event EventHandler<ClientDisconnectedEventArgs> ClientDiscEvent;
        public event EventHandler<ClientConnectedEventArgs> ClientConnEvent;
        public event EventHandler<SMSDeliveredEventArgs> SMSDeliveredEvent;
        public event EventHandler<ATModemStateEventArgs> ATModemStateEvent;
        #endregion

        private static Interface interfaceinstance = new Interface();

        public static Interface Instance
        {
            get
            {
                return interfaceinstance;
            }
        }

        private Main _Main;

        static ICallbacks _Callbacks;

        /// <summary>
        /// Returns null until InitialiseComH has completed.
        /// </summary>
        internal static ICallbacks GetCallbRefs()
        {
            return _Callbacks;
        }

        /// <summary>
        /// Dispatches by the runtime type of the args to the matching public event. Any other
        /// EventArgs type is silently ignored.
        /// </summary>
        internal static void ThrowEvent(System.EventArgs eva)
        {
            if (eva is ClientDisconnectedEventArgs)
            {
                EventHandler<ClientDisconnectedEventArgs> ClientDisconnectedHandler = null;
                ClientDisconnectedEventArgs e = (ClientDisconnectedEventArgs)eva;
                //Copy to a temporary variable to be thread-safe.
                ClientDisconnectedHandler = Instance.ClientDiscEvent;
                if (ClientDisconnectedHandler != null)
                    Instance.ClientDiscEvent(Instance, e);
            }
            else if (eva is ClientConnectedEventArgs)
            {
                EventHandler<ClientConnectedEventArgs> ClientConnectedHandler = null;
                ClientConnectedEventArgs e = (ClientConnectedEventArgs)eva;
                //Copy to a temporary variable to be thread-safe.
                ClientConnectedHandler = Instance.ClientConnEvent;
                if (ClientConnectedHandler != null)
                    Instance.ClientConnEvent(Instance, e);
            }
            else if (eva is SMSDeliveredEventArgs)
            {
                EventHandler<SMSDeliveredEventArgs> SMSDeliveredHandler = null;
                SMSDeliveredEventArgs e = (SMSDeliveredEventArgs)eva;
                //Copy to a temporary variable to be thread-safe.
                SMSDeliveredHandler = Instance.SMSDeliveredEvent;
                if (SMSDeliveredHandler != null)
                    Instance.SMSDeliveredEvent(Instance, e);
            }
            else if (eva is ATModemStateEventArgs)
            {
                EventHandler<ATModemStateEventArgs> ATModemStateHandler = null;
                ATModemStateEventArgs e = (ATModemStateEventArgs)eva;
                //Copy to a temporary variable to be thread-safe.
                ATModemStateHandler = Instance.ATModemStateEvent;
                if (ATModemStateHandler != null)
                    Instance.ATModemStateEvent(Instance, e);
            }
            return;
        }

        /// <summary>
        /// Use to start ComH, should be called once when the application starts. Runs until ShutdownComH is called.
        /// </summary>
        /// <param name="Callbacks"></param>
        /// 
        public void InitialiseComH(ICallbacks Callbacks, ComHSettingsBase Settings)
        {
            // Settings must be stored before InitService so the services see them. Callbacks are
            // assigned last, so they are still null during startup.
            _Main = new Main();
            SettingsComIF.SetSettings(Settings);
            _Main.InitService();

            _Callbacks = Callbacks;
        }

        /// <summary>
        /// Use to start ComH with default settings.
        /// </summary>
        /// <param name="Callbacks"></param>
        public void InitialiseComH(ICallbacks Callbacks)
        {
            // Uses the settings defaults from the ComHSettingsBase constructor.
            ComHSettingsBase Settings = new ComHSettingsBase();
            InitialiseComH(Callbacks,Settings);
        }

        /// <summary>
        /// Use when ComH is no longer needed.
        /// </summary>
        public void ShutdownComH()
        {
            // Fails with a null reference if called before InitialiseComH.
            _Main.ShutdownService();
        }

        /// <summary>
        /// SendMsg
        /// 
        /// Sends a message to the specified TCP destination. The message is 
        /// queued in the TCP outbox and sent from there to the specified destination.
        /// </summary>
        /// <param name="Message"></param>
        /// <param name="Destination"></param>
        public void SendMsg(byte[] Message, UInt32 Destination)
        {
            // Only queues the message. No result or error is returned to the caller.
            MsgListH.MsgLHandlerComIF.AddMsg(Message, Destination);
        }

        /// <summary>
        /// SendMsg
        /// 
        /// Sends a SMS to the provided SMS number
        /// </summary>
        /// <param name="Message"></param>
        /// <param name="SMSNo"></param>
        public void SendMsg(byte[] Message, string SMSNo)
        {
            MsgListH.MsgLHandlerComIF.AddMsg(Message, SMSNo);
        }

        /// <summary>
        /// Stops the ATModemdriver
        /// </summary>
        public void StopATModem()
        {
            SMSH.SMSHComIF.Deinitialise();
        }

        /// <summary>
        /// Restarts the ATModemdriver to communicate over SMS
        /// </summary>
        public void StartATModem()
        {
            SMSH.SMSHComIF.Initialise();
        }

        /// <summary>
        /// Used for updating modemsettings
        /// </summary>
        public void UpdateModemSettings(ModemDriverConfig modemsettings)
        {
            // Modem settings are read when the driver starts, so changes are allowed only while it
            // is stopped.
            if (!SMSH.SMSHComIF.Running)   // ATModem may not be running while changing the settings
            {
                SettingsComIF.SetModemSettings(modemsettings);
            }
            else
            {
                throw new InvalidOperationException("Don't try to update the settings while modem is running!");
            }
        }

        /// <summary>
        /// Used for fetching current TCP connections
        /// </summary>
        /// <returns></returns>
        public List<uint> GetCurrentConnections()
        {
            return SocketH.SocketHComIF.GetConnectionList();
        }

        /// <summary>
        /// Use it for fetching current server load in percent '[0-100]'
        /// </summary>
        /// <returns></returns>
        public int GetCurrentServerLoad()
        {
            return SocketH.SocketHComIF.GetServerLoad();
        }

        /// <summary>
        /// Set tracing level
        /// </summary>
        public void SetTracingLevel(TraceLevel level)
        {
            // Instance returns the stored copy, so this edits it in place. SetSettings then copies
            // it again.
            ComHSettingsBase newSettings = SettingsComIF.Instance;
            newSettings.TracingLevel = level;
            SettingsComIF.SetSettings(newSettings);
        }

        /// <summary>
        /// ComH function available outside the DLL, corresponding to an available callback within the dll
        /// </summary>
        /// <returns>Information about ComH version</returns>
        public Errors GetComHInfo(ref string Info)
        {
            // The version string is fixed in code.
            Info = "Version: 2.1.13.44"; 

            return Errors.OK;
        }

        // Conversion methods
        private Errors MsgListErrT(ComH.Enums.ErrMsgL errMsgL)
        {
            // Maps internal list errors to public codes. FailedToWrite is reported as
            // NotTransmitted.
            switch(errMsgL)
            {
            case ComH.Enums.ErrMsgL.OK: return Errors.OK;
            case ComH.Enums.ErrMsgL.FailedToWrite: return Errors.NotTransmitted;
            case ComH.Enums.ErrMsgL.ListNotFound: return Errors.ListNotFound;
            case ComH.Enums.ErrMsgL.FailedToDelete: return Errors.FailedToDelete;
            case ComH.Enums.ErrMsgL.FailedToManipulate: return Errors.FailedToManipulate;
            case ComH.Enums.ErrMsgL.FailedToRead: return Errors.FailedToRead;
            case ComH.Enums.ErrMsgL.MsgNotFound: return Errors.MsgNotFound;
            default: return Errors.UndefinedError;
            }
        }
    }
}
