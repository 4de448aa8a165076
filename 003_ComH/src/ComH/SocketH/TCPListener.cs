using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;

using WelvoVia.TCPServer;
using ComH.Interface;

namespace ComH.SocketH
{
    /// <summary>
    /// Adds and handles new client connections
    /// </summary>
    internal class TCPListener : ClientPoolTCPServer
    {
        uint ServerLoad = 0;

        public TCPListener(WelvoVia.TCPServer.ClientTCPServerSettingsBase settings)
            : base(settings)
        {        }


        /// <summary>
        /// Gets a copy of the identifier uint (based on IP WORKER number) of all currently connected clients.
        /// </summary>
        /// <returns>List containing copies of currently connected TCP client identifiers (ClientIDs)</returns>
        internal List<uint> GetCurrentConnections()
        {
            return AllClients.GetCurrentConnections();
        }

        /// <summary>
        /// Sends a message to a client
        /// </summary>
        /// <param name="ClientID">uint identifier (based on IP WORKER number) of the client to send the message to</param>
        /// <param name="data">message</param>
        /// <exception cref="System.IO.IOException">Writing data to network stream failed.</exception>
        /// <exception cref="System.ArgumentException">Unknown ClientID</exception>
        /// <exception cref="System.Net.Sockets.SocketException">An error occurred accessing the socket.</exception>
        /// <exception cref="ObjectDisposedException">The underlying <see cref="System.Net.Sockets.NetworkStream">
        /// NetworkStream</see> is closed.</exception>
        internal void WriteToClient(uint ClientID, byte[] data)
        {
            TCPClient dest = null;
            dest = (TCPClient)AllClients.GetClient(ClientID);

            if (dest != null)
            {
                dest.SendToClient(data);
            }
        }

        /// <summary>
        /// A fresh load calculation is queued on every new connection, not periodically.
        /// </summary>
        protected override WelvoVia.TCPServer.TCPClientHandlerBase CreateTCPClientHandler(TcpClient handler, uint ClientNbr)
        {
            Start_LoadCalculation();
            return new TCPClient(handler, ClientNbr);
        }


        protected override WelvoVia.TCPServer.ClientService CreateClientService(SyncTCPClientsDictionary clients, int ClientThreads, string clientName)
        {
            return new ComHClientService(clients, ClientThreads, clientName);
        }







        private void Start_LoadCalculation()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(ServerLoadCalculation));
           
        }

        /// <summary>
        /// Clients reporting zero RTT are skipped in the sum but still counted in the divisor.
        /// Example: RTTs of 30 ms and 0 ms with 2 clients give 15 ms. Count is read again after
        /// enumeration, so it can differ from the number of clients summed.
        /// </summary>
        private void ServerLoadCalculation(object data)
        {
            TimeSpan AverageRTT = TimeSpan.Zero;

            try
            {
                if (AllClients.Count > 0)
                {
                    foreach (TCPClient targetclient in AllClients.GetCurrentClients())
                    {
                        if (targetclient.GetLoadIndicator != TimeSpan.Zero)
                        {
                            AverageRTT = AverageRTT.Add(targetclient.GetLoadIndicator); 
                        }
                    }

                    // An exception during enumeration resets the load to 0 instead of keeping the
                    // last value.
                    AverageRTT = TimeSpan.FromMilliseconds(AverageRTT.TotalMilliseconds / AllClients.Count);
                    ServerLoad = (uint)AverageRTT.TotalMilliseconds;

                    Trace.WriteLine("LOAD INDEX MS: " + AverageRTT.TotalMilliseconds.ToString());
                }
            }
            catch (Exception)
            {
                ServerLoad = 0;
            }



        }


        internal uint GetServerLoad 
        {
            get { return ServerLoad; }
        }
    }
}
