using System;
using System.Linq;
using System.Threading;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;

namespace WelvoVia.TCPServer
{
    /// <summary>
    /// Handles new connections: Incoming Data will be processed whilst ClientConnection is waiting within 
    /// the ClientService pool.
    /// Client specific application (e.g. client answer) processing is handled by the IClientProcess-Handler
    ///  
    /// On Request, data is transmitted to connected client.
    /// </summary>
    public abstract partial class TCPClientHandlerBase : IDisposable
    {

        protected TcpClient client;
        /// <summary>
        /// Indicator of whether the TCP client connection is alive.
        /// </summary>
        public bool Alive { get { return client.Connected; } }
        /// <summary>
        /// Gets the address of the TCP client this ClientConnection represents.
        /// </summary>
        public string RemoteEndPoint { get { return client.Client.RemoteEndPoint.ToString(); } }

        /// <summary>
        /// Gets the uint representation of the IP address of the TCP client this ClientConnection represents.
        /// </summary>
        public uint ClientID { get; internal set;}
        protected NetworkStream TCPmyNetworkStream;
       



        /// <summary>
        /// Initializes an instance of ClientConnection.
        /// Initializes the TcpClient and its NetworkStream.
        /// </summary>
        /// <param name="tcpclient">Accepted connection initializes this handler</param>
        /// <exception cref="ArgumentNullException">tcpclient is a null reference (Nothing in Visual Basic).</exception>
        public TCPClientHandlerBase(TcpClient tcpclient, UInt32 ID)
        {
            if (tcpclient == null) throw new ArgumentNullException("tcpclient", "parameter can't be null");
            client = tcpclient;
            ClientID = ID;

            TCPmyNetworkStream = client.GetStream();
       
        }




        /// <summary>
        /// Reads data from the client, parse the message depending on the derived class
        /// used to manage keep-alive connections and to establish a conversation
        /// </summary>
        /// <exception cref="EndOfStreamException">Socket was closed by the client.</exception>
        /// <exception cref="SocketException">An error occurred when accessing the underlying socket.</exception>
        /// <exception cref="ObjectDisposedException">The underlying socket is closed.</exception>
        public abstract void Process();


        public abstract TimeSpan GetLoadIndicator { get; }


        /// <summary>
        /// Closes the connection if there was no communication for more than three minutes.
        /// </summary>
        public void TimeoutCheck()
        {
            DateTime currTime = DateTime.Now;
            TimeSpan diffTime = currTime - lastcommtime;

            if (diffTime.TotalMinutes > 3)
            { /* Timeout -> cleanup */
                client.Close();
            }
       
        }
        /// <summary>
        /// triggers the sending of whatever data is in the sending queue to the opposite end
        /// </summary>
        /// <exception cref="IOException">Writing data to network stream failed.</exception>
        /// <exception cref="SocketException">An error occurred when accessing the underlying socket.</exception>
        /// <exception cref="ObjectDisposedException">The underlying socket is closed.</exception>
        public abstract void SendBroadCastData();





        #region IDisposable Members

        bool Disposed = false;

        /// <summary>
        /// Determines whether to release both managed and unmanaged resources by calling overloaded dispose method.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Releases both managed and unmanaged resources.
        /// </summary>
        /// <param name="Dispose">Indicates whether to release both managed and unmanaged resources.</param>
        protected virtual void Dispose(bool Dispose)
        {
            if (!Disposed)
            {
              
                TCPmyNetworkStream.Dispose();
                client.Close();
            }

            Disposed = true;
        }



        #endregion
        
    }
}
