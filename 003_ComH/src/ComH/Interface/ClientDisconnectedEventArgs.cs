using System;
using System.Linq;

namespace ComH.Interface
{
    /// <summary>
    /// EventArgs class that will be passed via an OnDisconnect EventHandler
    /// </summary>
    public class ClientDisconnectedEventArgs : EventArgs
    {
        /// <summary>
        /// The ID of the client that got disconnected from the server.
        /// </summary>
        public uint socketID { get; set; }

        /// <summary>
        /// Initiailizes a new instance of this class.
        /// </summary>
        /// <param name="SocketID">The ID of the client that got disconnected from the server.</param>
        public ClientDisconnectedEventArgs(uint SocketID)
        {
            // The disconnected client's ID as given by the server, exposed as a public settable
            // property.
            this.socketID = SocketID;
        }
    }
}
