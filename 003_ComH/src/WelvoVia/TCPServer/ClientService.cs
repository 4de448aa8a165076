using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;



using System.Net.Sockets;
using System.Diagnostics;

namespace WelvoVia.TCPServer
{
    /// <summary>
    /// Client threads service the TCP ClientConnectionQueue.
    /// After each iteration the TCPClientHandlers are checked for new data and written out.
    /// The experienced load is determined and depends on the active connections.
    /// </summary>
    public class ClientService
    {

        private ClientConnectionQueue ConnectionPool; //stores new incoming connections
        private Thread[] ThreadTask; //worker Threads
        private SyncTCPClientsDictionary ConnectedClients;
        public string threadNamePrefix;

        /// <summary>
        /// Represents the method that will handle the ClientDisconnected event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">ClientDisconnectedEvent object containing event data.</param>
        public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;
        private bool ContinueProcess = false; // Indicator of whether to continue processing its client connections.



        /// <summary>
        /// Initializes an instance of ClientService.
        /// </summary>
        /// <param name="TCPClientHandlers">Reference to the client connection dictionary</param>
        /// <param name="Threads">The number of worker thread which process incoming clients</param>
        public ClientService(SyncTCPClientsDictionary TCPClientHandlers, int Threads, string threadNamingPrefix)
        {
            ConnectionPool = new ClientConnectionQueue();
            ConnectedClients = TCPClientHandlers;

            ThreadTask = new Thread[Threads];
            this.threadNamePrefix = threadNamingPrefix;

        }

        /// <summary>
        /// Adds a new connection to the pool
        /// </summary>
        /// <param name="tcpclient">TCP client to add</param>
        /// <exception cref="ArgumentNullException">TCPCLientHandlers is a null reference (Nothing in Visual Basic).</exception>
        public void AddClient(TCPClientHandlerBase tcpclient)
        {
            if (tcpclient == null) throw new ArgumentNullException("tcpclient");

            ConnectedClients.AddClient(tcpclient);
            ConnectionPool.Enqueue(tcpclient);

            string aa = string.Format("{2}#{0} accepted (clients: {1})!", tcpclient.ClientID, ConnectedClients.Count, threadNamePrefix);

            Debug.WriteLine(aa);
        }

        public List<uint> GetConnectedClientIDs()
        {
            return ConnectedClients.GetCurrentConnections();
        }


        private void RemoveClient(uint id)
        {
            ConnectedClients.RemoveClient(id);
        }



        public void Start()
        {
            ContinueProcess = true;
            for (int i = 0; i < ThreadTask.Length; i++)
            {
                ThreadTask[i] = new Thread(this.Process);
                ThreadTask[i].Name = threadNamePrefix + "Worker" + i.ToString();
                ThreadTask[i].Start();
            }
        }



        /// <summary>
        /// Each worker takes one client, services it once and re-queues it while it is alive.
        /// Clients are served round-robin across all workers, with a 50 ms pause per iteration.
        /// </summary>
        private void Process()
        {


            while (ContinueProcess)
            {
                TCPClientHandlerBase client = null;
                //--  get next connection from ClientPool

                lock (ConnectionPool.SyncRoot)
                {
                    if (ConnectionPool.Count > 0)
                        client = ConnectionPool.Dequeue() as TCPClientHandlerBase;
                }

                //--  Process data
                if (client != null)
                {
                    //-- the client class contains the service functionality (RTT/update indicator)
                    client.Process();
                    client.SendBroadCastData();
                    client.TimeoutCheck();

                    // A client not yet re-queued cannot be closed by Stop. Only clients still in
                    // the pool are closed.
                    if (client.Alive)
                    {
                        ConnectionPool.Enqueue(client);
                    }
                    else
                    {
                        RemoveClient(client.ClientID);

                        string msg2 = string.Format("{2}#{0} closed (clients: {1})!",
                                                    client.ClientID, ConnectedClients.Count, threadNamePrefix);
                        Debug.WriteLine(msg2);
                        OnDisconnect(client.ClientID);
                    }
                }
                Thread.Sleep(50);

            }
        }




        #region IDisposable

        /// <summary>
        /// Raises the ClientDisconnected event.
        /// </summary>
        /// <param name="ClientID">The identifier of the client that has _been_diconnected.</param>
        protected virtual void OnDisconnect(uint ClientID)
        {

            EventHandler<ClientDisconnectedEventArgs> handler = ClientDisconnected;
            if (handler != null)
            {
                handler(this, new ClientDisconnectedEventArgs(ClientID));
            }


        }

        /// <summary>
        /// Workers must be joined before the pool is drained, otherwise they could re-queue clients
        /// after draining.
        /// </summary>
        public void Stop()
        {
            // Request that the client thread task to stop processing then wait for it to join.
            ContinueProcess = false;
            for (int i = 0; i < ThreadTask.Length; i++)
            {
                if (ThreadTask[i] != null && ThreadTask[i].IsAlive)
                    ThreadTask[i].Join();
                Debug.WriteLine("Stopped worker thread '" + ThreadTask[i].Name + "'.");
            }

            Debug.WriteLine("Stopped all " + threadNamePrefix + " worker threads.");

            // The listener thread's finally stops the service too, so the pool is drained under its lock.
            lock (ConnectionPool.SyncRoot)
            {
                while (ConnectionPool.Count > 0)
                {
                    TCPClientHandlerBase client = ConnectionPool.Dequeue();
                    client.Close();
                }
            }
            Trace.WriteLine("Closed all threads of " + threadNamePrefix + ".");
        }

        #endregion



    }
}
