using System;

namespace WelvoVia.TCPServer
{
    /// <summary>
    /// EventArgs class that will be passed via an OnConnected EventHandler
    /// </summary>
    public class ClientConnectedEventArgs : EventArgs
    {
        /// <summary>
        /// The ID of the client that got connected to the server.
        /// </summary>
        public uint ClientID { get; set; }

        /// <summary>
        /// The server-side ID of the connected client, in the WelvoVia.TCPServer namespace.
        /// </summary>
        public ClientConnectedEventArgs(uint clientID)
        {
            this.ClientID = clientID;
        }
    }
}
