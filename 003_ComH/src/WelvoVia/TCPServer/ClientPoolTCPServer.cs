using System;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.CompilerServices;

namespace WelvoVia.TCPServer
{
    /// <summary>
    /// Listener entity that accepts incoming connections
    /// </summary>
    public abstract class ClientPoolTCPServer
    {
        #region Members

        // Keep the server thread alive or not
        private bool keepAlive = false;

        // Listener thread
        private Thread listenerThread;

        // Settings for TCP listener
        private ClientTCPServerSettingsBase settings;

        // Events
        private EventHandler<ClientDisconnectedEventArgs> m_ClientDisconnected;
        /// <summary>
        /// The backing delegates are changed only inside synchronized add and remove, so concurrent
        /// subscribers don't lose each other.
        /// </summary>
        private EventHandler<ClientConnectedEventArgs> m_ClientConnected;
        #endregion

        #region Protected members
        /// <summary>
        /// Subclasses supply the concrete handler for each accepted socket. The number passed in is
        /// the listener's running counter, starting at 0.
        /// </summary>
        protected abstract TCPClientHandlerBase CreateTCPClientHandler(TcpClient handler, uint clientNbr);

        private string m_ThreadName;
        private string m_ClientNamePrefix;
        private bool isStarted = false;
        private SyncTCPClientsDictionary allClients;
        private ClientService clientTask;

        #endregion

        /// <summary>
        /// Creates the server with the given listener settings.
        /// </summary>
        /// <param name="tcpsettings">Settings for the TCP listener.</param>
        public ClientPoolTCPServer(ClientTCPServerSettingsBase tcpsettings)
        {
            // The settings reference is kept, not copied, so the port and worker count are read
            // when Start runs.
            settings = tcpsettings;
            ThreadName = "ClientPoolTCPServer";
            ClientNamePrefix = "Client";
            AllClients = new SyncTCPClientsDictionary();
        }

        #region Properties
        protected string ThreadName { get { return m_ThreadName; } set { m_ThreadName = value; } }
        protected string ClientNamePrefix { get { return m_ClientNamePrefix; } set { m_ClientNamePrefix = value; } }
        protected bool IsStarted { get { return isStarted; } set { isStarted = value; } }
        protected SyncTCPClientsDictionary AllClients { get { return allClients; } set { allClients = value; } }
        protected ClientService ClientTask { get { return clientTask; } set { clientTask = value; } }
        #endregion

        #region Events

        public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_ClientDisconnected += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_ClientDisconnected -= value; }
        }

        public event EventHandler<ClientConnectedEventArgs> ClientConnected
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_ClientConnected += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_ClientConnected -= value; }
        }
        #endregion

        /// <summary>
        /// Stops the listening for new connections.
        /// Any currently active connections will receive a notification on their Alive==false
        /// and should perform a cleanup shortly.
        /// </summary>
        public void Stop()
        {
            // Stop does nothing unless Start completed, so it is safe to call twice.
            if (!IsStarted) return;

            // The listener loop checks this flag about every 30 ms, so the 2000 ms join normally
            // succeeds.
            keepAlive = false;
            if (ClientTask != null)
            {
                ClientTask.Stop();
                // Unhooking here means a later Start, which creates a new ClientService, doesn't
                // raise disconnects twice.
                ClientTask.ClientDisconnected -= ClientTask_ClientDisconnected;
            }
            if (listenerThread != null)
            {
                bool joined = listenerThread.Join(2000);
                System.Diagnostics.Debug.Assert(joined, "Thread '" + ThreadName + "' did not join before timeout!");
            }
            IsStarted = false;
        }


        /// <summary>
        /// Starts the server listening on the specified port.
        /// </summary>
        /// <exception cref="SocketException"/>
        public void Start()
        {
            // A second Start while running is ignored, which avoids a second bind on the same
            // port.
            if (IsStarted) return;

            // The listener is started here on the caller's thread, so a busy port throws
            // SocketException to the caller before any thread exists.
            TcpListener listener = new TcpListener(settings.Port);
            try
            {
                listener.Start();
            }
            catch (SocketException)
            {
                throw;
            }

            // The client service must exist before the listener thread starts, because that thread
            // adds accepted clients to it.
            ClientTask = CreateClientService(AllClients, settings.WorkerThreads, ClientNamePrefix);
            ClientTask.ClientDisconnected += ClientTask_ClientDisconnected;
            ClientTask.Start();

            // Set before the thread runs, so a Stop right after Start is not overwritten.
            keepAlive = true;
            listenerThread = new Thread(new ParameterizedThreadStart(StartListening));
            listenerThread.Name = ThreadName;
            listenerThread.Start(listener);

            // IsStarted is set only after everything is running. If anything above throws, Stop
            // remains a no-op.
            IsStarted = true;
        }

        /// <summary>
        /// Start a thread which will listen for the connections. 
        /// Use "data" to specify the listener (TcpListener)
        /// </summary>
        /// <param name="data">Must be of type: TcpListener</param>
        public void StartListening(Object data)
        {
            System.Diagnostics.Debug.Assert( !(data == null), "Start the listener outside this function.");
            System.Diagnostics.Debug.Assert( data is TcpListener, "Argument has to be of type TcpListener.");

            // The exact type is checked, so a subclass of TcpListener is rejected.
            if (data == null)
                throw new ArgumentNullException("data");

            if (data.GetType() != typeof(TcpListener))
                throw new ArgumentException("data has to be of type TcpListener.");

            TcpListener listener = (TcpListener)data;

            try
            {
                // IDs are unique only for the life of this listener thread. They restart at 0 on
                // each Start and wrap after uint.MaxValue.
                uint uniqueClientID = 0;

                System.Diagnostics.Trace.WriteLine("'" + ThreadName + "' is waiting for clients on port " + settings.Port + ".");
                while (keepAlive)
                {
                    // Pending is polled so the blocking accept is called only when a connection is
                    // waiting, and the loop can still see keepAlive turn false.
                    if (listener.Pending())
                    {
                        // A new client tries to connect...
                        TcpClient rClient = listener.AcceptTcpClient();
                        if (rClient != null)
                        {
                            // Create the TCP client handler
                            TCPClientHandlerBase tcpClientHandler = CreateTCPClientHandler(rClient, uniqueClientID);

                            // add the client to the worker threads
                            ClientTask.AddClient(tcpClientHandler);
                            // The handler is registered with the service before ConnectionOpened
                            // runs, so it is already tracked when its connect work happens.
                            tcpClientHandler.ConnectionOpened();

                            uniqueClientID++;

                            // The event carries the handler's own ID, the one its disconnect
                            // reports.
                            OnClientConnected(new ClientConnectedEventArgs(tcpClientHandler.ClientID));
                        }
                    }

                    // The 30 ms sleep bounds both CPU use and how fast Stop is noticed.
                    Thread.Sleep(30);
                }
            }
            catch (ThreadAbortException)
            {
                System.Diagnostics.Trace.Assert(false, "ListenerThread '" + ThreadName + "' aborted (ThreadAbortException)!");
            }
            catch (Exception e)
            {
                // Reported, not rethrown: this thread has no outer handler, so an exception (or a
                // failed assertion) here would end the whole process.
                System.Diagnostics.Trace.TraceError("Caught exception in listener '" + ThreadName + "': " + e.ToString());
            }
            finally
            {
                // Stop the TcpListener from listening for connections.
                if (listener != null) listener.Stop();
                // The service is stopped on every exit path, including aborts and errors.
                ClientTask.Stop();
            }
        }

        /// <summary>
        /// Factory for creating suitable ClientService task.
        /// This method should be overridden by subclasses that need to
        /// spesialize ClientService processing.
        /// </summary>
        /// <returns>Returns a suitable ClientService object.</returns>
        protected virtual ClientService CreateClientService(SyncTCPClientsDictionary clients, int clientThreads, string clientName)
        {
            // The default service gets the shared client dictionary, the worker thread count and
            // the name prefix.
            return new ClientService(clients, clientThreads, clientName);
        }

        /// <summary>
        /// Notification method for raising event on client disconnect.
        /// This method can be overridden by subclasses that need to control client disconnect handling.
        /// Note! Overriding this method will take control of the event and therefore disables the hosting application's
        /// possibility to register a handler for the event.
        /// Note! Default implementation raises the ClientDisconnected event.
        /// </summary>
        /// <param name="e">Event arguments describing the client connection ID.</param>
        protected virtual void OnClientDisconnected(ClientDisconnectedEventArgs e)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null invocation.
            EventHandler<ClientDisconnectedEventArgs> handler = this.m_ClientDisconnected;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Notification method for raising event on client connect.
        /// This method can be overridden by subclasses that need to control client connect handling.
        /// Note! Overriding this method will take control of the event and therefore disables the hosting application's
        /// possibility to register a handler for the event.
        /// Note! Default implementation raises the ClientConnected event.
        /// </summary>
        /// <param name="e">Event arguments describing the client connection ID.</param>
        protected virtual void OnClientConnected(ClientConnectedEventArgs e)
        {
            EventHandler<ClientConnectedEventArgs> handler = this.m_ClientConnected;
            if (handler != null)
            {
                handler(this, e);
            }
        }


        /// <summary>
        /// Forwards disconnects from the client service through the overridable notification
        /// method.
        /// </summary>
        private void ClientTask_ClientDisconnected(object sender, ClientDisconnectedEventArgs e)
        {
            this.OnClientDisconnected(e);
        }
    }
}
