using System;
using System.Linq;
using System.Net.Sockets;

namespace WelvoVia.TCPServer
{
    /// <summary>
    /// Provides data for the <see cref="ClientDisconnectedEvent">ClientDisconnected</see> event.
    /// That event occurs when a client disconnects from the <see cref="TCPListener"/>.
    /// </summary>
    public class ClientDisconnectedEventArgs : EventArgs
    {

        private uint clientid;

        /// <summary>
        /// Specifies the ID of the disconnected TCP client (<see cref="TCPClientHandlerBase"/>).
        /// </summary>
        public uint ClientID { get { return clientid; } set { clientid = value; } }



     
        /// <summary>
        /// Carries only the numeric ID of the disconnected client.
        /// </summary>
        public ClientDisconnectedEventArgs(uint clientID)
        {
            ClientID = clientID;
        }

    }
}
