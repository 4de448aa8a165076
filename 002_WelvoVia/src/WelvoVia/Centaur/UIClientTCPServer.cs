namespace WelvoVia.Centaur
{
    using System;
    using System.Net.Sockets;
    using WelvoVia.TCPServer;

    /// <summary>
    /// TCP server for the UI clients; each client gets a <see cref="UIClientHandler"/>.
    /// </summary>
    public class UIClientTCPServer : ClientPoolTCPServer
    {
        private readonly ClientTCPServerSettings settings;

        public UIClientTCPServer(ClientTCPServerSettingsBase settings)
            : base(settings)
        {
            this.settings = (ClientTCPServerSettings)settings;
            this.ThreadName = "UIClientTCPServer";
            this.ClientNamePrefix = "UIClient";
        }

        /// <summary>
        /// Queues the data for every connected client that is not on its black list; the data is
        /// written out now, as it is at the time of the event.
        /// </summary>
        public void Broadcast(BroadCastData data)
        {
            string line = UIClientHandler.Format(data.OccuredEvent, data.Data);
            foreach (TCPClientHandlerBase client in this.AllClients.GetCurrentClients())
            {
                if (!data.ClientBlackList.Contains(client.ClientID))
                {
                    ((UIClientHandler)client).QueueBroadCast(line);
                }
            }
        }

        protected override TCPClientHandlerBase CreateTCPClientHandler(TcpClient handler, uint clientNbr)
        {
            return new UIClientHandler(handler, clientNbr, TimeSpan.FromSeconds(this.settings.ClientTimeoutSeconds));
        }
    }
}
