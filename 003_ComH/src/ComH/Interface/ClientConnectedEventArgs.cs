using System;

namespace ComH.Interface
{
    /// <summary>
    /// EventArgs class that will be passed via an OnConnected EventHandler
    /// </summary>
    public class ClientConnectedEventArgs : EventArgs
    {
        /// <summary>
        /// The ID of the client that got connected to the server.
        /// </summary>
        public uint socketID { get; set; }

        /// <summary>
        /// Initiailizes a new instance of this class.
        /// </summary>
        /// <param name="SocketID">The ID of the client that got connected to the server.</param>
        public ClientConnectedEventArgs(uint SocketID)
        {
            // Holds the ID that TCPClient passes in from its own ClientID, the ID the handler was
            // created with.
            this.socketID = SocketID;
        }
    }
}
