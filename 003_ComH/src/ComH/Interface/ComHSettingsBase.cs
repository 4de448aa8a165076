/*
 * Holds the service's configuration values, covering message lists, the network listener, tracing
 * and logging, client limits and modem use. The constructor fills in defaults, and Copy produces a
 * duplicate whose modem configuration is a separate object from the original's. Every property
 * except ModemConfig is virtual, so a derived settings class can intercept reads and writes.
 */
using AT_ModemDriver;
using System.Diagnostics;

namespace ComH.Interface
{
    public class ComHSettingsBase
    {
        private int mi_MessageListLength;
        private int mi_ServerPort;
        private string ms_TraceFilePath;
        private int mi_ClientKickTime;
        private int maxLogFileSize;
        private System.Diagnostics.TraceLevel mTracingLevel;
        private bool mbUseModem;
        private ModemDriverConfig mModemConfig;
        private int miMaxClientsAllowed;
        private int miMaxClientThreads;

        /// <summary>
        /// Defaults go through the virtual property setters, so an override in a derived class
        /// already runs here, before that class's own constructor body executes.
        /// </summary>
        public ComHSettingsBase()
        {
            MessageListLength = 512;
            ClientKickTime = 15000;
            ListenerPort = 1700;
            MaxLogFileSize = 2000;
            TraceFilePath = @"C:\CoComHLog.log";
            TracingLevel = System.Diagnostics.TraceLevel.Off;
            UseModem = true;
            // Copy calls ModemConfig.Copy, so setting this property to null makes Copy throw a
            // NullReferenceException.
            ModemConfig = new ModemDriverConfig();
            MaxClientThreads = 10;
            MaxClientsAllowed = 100;
        }

        /// <summary>
        /// MemberwiseClone duplicates every field at once and keeps the runtime type of a derived
        /// instance. ModemConfig is the only field replaced afterwards, so the clone does not share
        /// the original's modem configuration object.
        /// </summary>
        public ComHSettingsBase Copy()
        {
            ComHSettingsBase setns = (ComHSettingsBase)this.MemberwiseClone();
            setns.ModemConfig = this.ModemConfig.Copy();
            return setns;
        }

        #region Properties

        public virtual int MessageListLength
        {
            get
            {
                return mi_MessageListLength;
            }
            set
            {
                mi_MessageListLength = value;
            }
        }
        public virtual int ListenerPort
        {
            get
            {
                return mi_ServerPort;
            }
            set
            {
                mi_ServerPort = value;
            }
        }

        public virtual string TraceFilePath
        {
            get
            {
                return ms_TraceFilePath;
            }
            set
            {
                ms_TraceFilePath = value;
            }
        }
        public virtual int ClientKickTime
        {
            get
            {
                return mi_ClientKickTime;
            }
            set
            {
                mi_ClientKickTime = value;
            }
        }
        public virtual int MaxLogFileSize
        {
            get
            {
                return maxLogFileSize;
            }
            set
            {
                maxLogFileSize = value;
            }
        }
        public virtual TraceLevel TracingLevel
        {
            get
            {
                return mTracingLevel;
            }
            set
            {
                mTracingLevel = value;
            }
        }
        public virtual bool UseModem
        {
            get
            {
                return mbUseModem;
            }
            set
            {
                mbUseModem = value;
            }
        }
        /// <summary>
        /// Unlike the other properties, this one is not virtual. The setter stores the given
        /// reference as is, so the caller and these settings share that object until Copy is used.
        /// </summary>
        public ModemDriverConfig ModemConfig
        {
            get
            {
                return mModemConfig;
            }
            set
            {
                mModemConfig = value;
            }
        }
        public virtual int MaxClientsAllowed
        {
            get
            {
                return miMaxClientsAllowed;
            }
            set
            {
                miMaxClientsAllowed = value;
            }
        }
        public virtual int MaxClientThreads
        {
            get
            {
                return miMaxClientThreads;
            }
            set
            {
                miMaxClientThreads = value;
            }
        }

        #endregion
    }
}
