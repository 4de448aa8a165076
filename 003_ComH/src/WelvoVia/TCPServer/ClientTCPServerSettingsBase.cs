using System.Net.Sockets;

using WelvoVia.Centaur;

namespace WelvoVia.TCPServer
{
    public abstract class ClientTCPServerSettingsBase : SettingsBase
    {
        /// <summary>
        /// Defines the TCP port on which the TCP service is listening.
        /// </summary>
        public int  Port { get; set; }
        /// <summary>
        /// Defines the number of client service worker threads.
        /// </summary>
         public int WorkerThreads { get;  set; }

        #region SettingsBase Overrides

        /// <summary>
        /// Restores the defaults of port 2304 and two client service worker threads. MaxClients is
        /// not reset here, so it keeps whatever value it already had.
        /// </summary>
        public override void ResetSettings()
        {
            Port= 2304;
            WorkerThreads=2; 
        }
         #endregion




 
    }


}
