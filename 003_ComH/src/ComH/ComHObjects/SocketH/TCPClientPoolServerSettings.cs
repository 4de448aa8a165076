/*
 * Fills the TCP server settings with the listener port and worker thread count read from the
 * shared settings instance.
 */
using ComH.Settings;

using WelvoVia.TCPServer;


namespace ComH.ComHObjects.SocketH
{
    internal class TCPClientPoolServerSettings : ClientTCPServerSettingsBase
    {




        public void LoadSettings()
        {
          
            this.Port = SettingsComIF.Instance.ListenerPort;
            this.WorkerThreads = SettingsComIF.Instance.MaxClientThreads;

        }

    }

}
