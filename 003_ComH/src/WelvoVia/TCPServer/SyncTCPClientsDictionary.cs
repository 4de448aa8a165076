using System;
using System.Collections.Generic;

namespace WelvoVia.TCPServer
{
    /// <summary>
    /// A thread safe generic Dictionary 
    /// </summary>
    public class SyncTCPClientsDictionary
    {
        /// <summary>
        /// Keyed by ClientID. An ID is present at most once.
        /// </summary>
        Dictionary<uint, TCPClientHandlerBase> allClients = new Dictionary<uint, TCPClientHandlerBase>();

        public object SyncRoot = new Object();

        internal void AddClient(TCPClientHandlerBase tcpclient)
        {
            lock (SyncRoot)
            {
                // A duplicate ID is rejected rather than overwriting the handler that is already
                // live.
                if (allClients.ContainsKey(tcpclient.ClientID))
                    throw new ArgumentException("Connection with ID " + tcpclient.ClientID + " exists already.");

                allClients.Add(tcpclient.ClientID, tcpclient);
            }
        }

        internal void RemoveClient(UInt32 id)
        {
            lock (SyncRoot)
            {
                if (allClients.ContainsKey(id))
                    allClients.Remove(id);
            }
        }


        /// <summary>
        /// Reads the count without taking SyncRoot.
        /// </summary>
        internal Int32 Count
        {
            get
            {
                return allClients.Count;
            }
        }
        /// <summary>
        /// Gets the client handler with the given id.
        /// </summary>
        /// <param name="id">Unqiue ID of the Socket</param>
        /// <returns>Returns the client handler with the unique id</returns>
        public TCPClientHandlerBase GetClient(UInt32 id)
        {
            // Throws on an unknown ID instead of returning null, so callers must be ready for
            // ArgumentException.
            TCPClientHandlerBase c = null;

            if (allClients.ContainsKey(id))
            {
                c = allClients[id];
            }
            else
            {
                throw new ArgumentException("ID not found");
            }
            return c;
        }

        /// <summary>
        /// Provides current connections
        /// </summary>
        /// <returns></returns>
        public List<uint> GetCurrentConnections()
        {
            // Returns a snapshot copy of the keys, but the copy is taken without taking SyncRoot.
            List<uint> connList = new List<uint>(allClients.Keys);
            return connList;
        }

        /// <summary>
        /// Provides current connections
        /// </summary>
        /// <returns></returns>
        internal List<TCPClientHandlerBase> GetCurrentClients()
        {
            List<TCPClientHandlerBase> connList = new List<TCPClientHandlerBase>(allClients.Values);
            return connList;
        }

    }
}
