using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;

namespace WelvoVia.TCPServer
{
    /// <summary>
    /// Listens for new connections from clients. Adds new connections to the TCPClientHandler ClientConnection pool.
    /// </summary>
    public partial class ClientPoolTCPServer
    {
        private ClientTCPServerSettingsBase settings;

        private ClientService Worker;
        
        
        private TcpListener server;
         /// <summary>
        /// Thread signal
        /// </summary>
        ManualResetEvent tcpClientConnected = new ManualResetEvent(false);
        string prefixName;

        /// <summary>
        /// Callback for Server.BeginAcceptTcpClient
        /// </summary>
        /// <param name="ar">AsyncState</param>
        private void AcceptTcpClientCallback(IAsyncResult ar)
        {
            // Get the listener that handles the client request.
            TcpListener listener = (TcpListener)ar.AsyncState;

            // End the operation.
            TcpClient client;
            try
            {
                client = listener.EndAcceptTcpClient(ar);
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (SocketException)
            {
                return;
            }
            // IDs come from an increasing counter. The cast to UInt32 wraps once the counter
            // overflows.
            UInt32 clientID = (UInt32)WorkerThreadCount++;
            TCPClientHandlerBase newClient = CreateTCPClientHandler(client, clientID);

            // Signal the calling thread to continue.
            tcpClientConnected.Set();


   
                Worker.AddClient(newClient);

            // Continue listening.
            listener.BeginAcceptTcpClient(this.AcceptTcpClientCallback, listener);

        }

  
        public List<uint> GetCurrentClientList()
        {
            return Worker.GetConnectedClientIDs();
        }







        /// <summary>
        /// Initializes the Instance and starts the client pool management thread.
        /// Accepted Clients will be handled within a ClientConnection pool
        /// </summary>
        /// <param name="settings">TCP Server application settings object</param>
        public ClientPoolTCPServer(ClientTCPServerSettingsBase settings)
        {


            // MaxClients must be within 1–9998. Any other value throws before any socket is
            // created.
            if (settings == null) throw new ArgumentNullException("TCPService Initialisation settings must not be null");
            this.settings = settings;
        
            if (settings.MaxClients > 0 && settings.MaxClients < 9999)
               AllClients = new SyncTCPClientsDictionary(settings.MaxClients);
            else
              throw new ArgumentOutOfRangeException("TCPService.Settings.MaxClients", "MaxClients must not be higher than 9999, is " + settings.MaxClients);

            Worker = CreateClientService(AllClients, settings.WorkerThreads,"ClientService-Server Port Nr " + settings.Port);
            
           
            // Binds to all local interfaces on the configured port.
            server = new TcpListener(new IPEndPoint(IPAddress.Any, settings.Port));
        }
        
        /// <summary>
        /// Starts listening for new connections and starts worker threads for client management.
        /// </summary>
        /// <exception cref="SocketException">An error occured when attempting to access the underlying socket.</exception>
        public void Start()
        {
            // Start listening for TCP connections.
            server.Start();
            Trace.WriteLine("Listening for TCP clients on port: " + ((IPEndPoint)server.LocalEndpoint).Port + ".");
            
            server.BeginAcceptTcpClient(new AsyncCallback(this.AcceptTcpClientCallback), server);
            do
            {
                //when Listening for TCP connections connection accepted, event singleton released 
                tcpClientConnected.WaitOne();
                tcpClientConnected.Reset();

            } while (!ShutdownListener);
        }

        /// <summary>
        /// ShutdownListener is set before the event so the Start loop sees it when it wakes.
        /// Stopping the listener ends any pending accept callback with an exception.
        /// </summary>
        public void Stop()
        {
            ShutdownListener = true;
            tcpClientConnected.Set();

            server.Stop();
            Worker.Stop();


            Trace.WriteLine("Stopped listening for TCP clients on port " + ((IPEndPoint)server.LocalEndpoint).Port + ".");
            // Request that the thread receiving connections stop listening for new connections and end.
            // Close the TCPListener and shut down the worker thread handler.
        }
    }

}
