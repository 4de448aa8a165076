using System;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Diagnostics;

namespace WelvoVia.TCPServer
{
    /// <summary>
    /// Class which is a base of all other classes responsible for the client connection handling in the server side.
    /// </summary>
    public abstract class TCPClientHandlerBase : IDisposable
    {

        #region Members

        /// <summary>
        /// The ID is fixed at construction and is the key used in the client dictionary.
        /// </summary>
        private UInt32 clientID;

        // Client the handler is attached to.
        protected TcpClient ClientSocket;

        // Client's network communication stream channel.
        protected NetworkStream networkStream;

        // Buffer for reading data from the clients.
        private byte[] rxBytes;

        // Count how many bytes has been read in the buffer.
        private int rxByteCount;

        /// <summary>
        /// All writes and the stream close take this lock, so a close cannot interleave with a
        /// partial write.
        /// </summary>
        protected object syncNetworkStream = new Object();

        /// <summary>
        /// Becomes false only in Close. Alive exposes it so worker threads can drop this handler.
        /// </summary>
        private Boolean ContinueProcess = false;

        private Boolean isClosed;

        #endregion

        #region Properties
        public uint ClientID { get { return clientID; } }
        public bool Alive { get { return this.ContinueProcess; } }
        #endregion

        #region virtual methods (abstract)
        protected abstract Boolean IsClientTimedOut();
        protected abstract Boolean ProcessDataReceived(byte[] rxBytes, int rxByteCount);
        #endregion

        #region Methods
        /// <summary>
        /// Constructor.  
        /// </summary>
        /// <param name="ClientSocket">The client network socket.</param>
        /// <param name="clientID">Unique ID of the client connection</param>
        public TCPClientHandlerBase(TcpClient ClientSocket, UInt32 clientID)
        {
            this.clientID = clientID;
            // The 100 ms timeout bounds each blocking read in Process, so a worker thread is held
            // at most about 100 ms per client.
            ClientSocket.ReceiveTimeout = 100;
            this.ClientSocket = ClientSocket;
            this.networkStream = ClientSocket.GetStream();
            // The buffer matches the socket receive buffer. Reads append at rxByteCount until
            // ProcessBytes resets it.
            this.rxBytes = new byte[ClientSocket.ReceiveBufferSize];
            this.rxByteCount = 0;
            this.ContinueProcess = true;
            isClosed = false;
        }

        /// <summary>
        /// This method is called when a connection has been opened.
        /// Can be overridden by adding extra functionality when
        /// the connection has been opened.
        /// </summary>
        public virtual void ConnectionOpened()
        {
            // Do nothing in base implementation.
        }

        /// <summary>
        /// Writes the string to client.
        /// Note: no linebreak is added at the end.
        /// </summary>
        /// <param name="str">String to write.</param>
        /// <exception cref="IOException"/>
        protected void WriteToClient(string str)
        {
            // Encode string to bytes
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
            
            lock (syncNetworkStream)
            {
                if (this.networkStream.CanWrite)
                    this.networkStream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Writes the data to client.
        /// </summary>
        /// <param name="data">Data to write.</param>
        /// <exception cref="IOException"/>
        protected void WriteToClient(byte[] data)
        {
            lock (syncNetworkStream)
            {
                if (this.networkStream.CanWrite)
                    this.networkStream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Writes a string to client with linebreak.
        /// </summary>
        /// <param name="str">String to write.</param>
        /// <exception cref="IOException"/>
        protected void WriteLineToClient(string str)
        {
            // Encode string to bytes
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes( str + "\n");

            lock (syncNetworkStream)
            {
                if (this.networkStream.CanWrite)
                    this.networkStream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Handles the communication between the client and server.
        /// </summary>
        public void Process()
        {
            // Do things on server side before we start to process data from the client.
            this.PreProcess();

            //
            // First - read data (block max. for 100 ms)
            //
            int bytesReceived = 0;
            try
            {
                 if (this.networkStream != null && this.networkStream.CanRead)
                    {
                        // Reads only into the free tail of the buffer. If the buffer is ever full,
                        // the requested count is 0.
                        bytesReceived = networkStream.Read(rxBytes, rxByteCount, rxBytes.Length - rxByteCount);
                        // A read returning 0 is a normal close by the peer.
                        if (bytesReceived > 0)
                            rxByteCount += bytesReceived;
                        else
                            {
                                // Client has exited normally
                                System.Diagnostics.Debug.WriteLine("ID: " + clientID + " Clean disconnect from client (read==0)");
                                Close();
                            }
                    }

                 // Verify that the clients connection is alive, so that we close the connection properly
                 else if (!networkStream.CanRead)
                            {
                                // Client has killed their own connection
                                System.Diagnostics.Debug.WriteLine("ID: " + clientID + " Disconnect from client (!CanRead)");
                                Close();
                            }

            }
            catch (IOException ioExc)
            {
                // Only a wrapped socket error other than a timeout closes the connection. Other
                // IOExceptions, such as a read timeout, leave it open for the next call.
                SocketException sockExc = ioExc.InnerException as SocketException;
                if (sockExc != null && sockExc.SocketErrorCode != SocketError.TimedOut && sockExc.SocketErrorCode != SocketError.WouldBlock)
                {
                    // Even the connection was closed abruptly handle this as a clean exit (the SystemException part)
                    System.Diagnostics.Debug.WriteLine("ID: " + clientID + " IOException.Innerexception was a SystemException --> Close()");
                    Close();
                }
            }
            catch (SocketException)
            {
                // Socket errors always end the connection.
                System.Diagnostics.Debug.WriteLine("ID: " + clientID + " SocketException in client... close connection");
                Close();
            }

            

            //
            // Then - process data
            //
            if( rxByteCount > 0 || rxByteCount >= rxBytes.Length )
            {
                // Any buffered bytes are handed on after every call, even after a Close in this
                // same call.
                ProcessBytes();
            }
        }

        public virtual void SendBroadCastData()
        {
           // do nothing in base
        }

        /// <summary>
        /// Supports timing out the client connection when processor is not
        /// able to reply.
        /// </summary>
        public void TimeoutCheck()
        {
            // Called from outside the read path, so an idle client is closed even if no data
            // arrives.
            if (IsClientTimedOut())
            {
                Close();
            }
        }

        protected virtual void PreProcess()
        {
            // To be overridden by subclasses
        }

        private void ProcessBytes()
        {
            try
            {
                this.ProcessDataReceived(this.rxBytes, this.rxByteCount);
            }

            finally
            {
            }

            // The buffer is emptied after each hand-off, so a message split across reads is
            // delivered in pieces.
            this.rxByteCount = 0;
        }

        /// <summary>
        /// Closes network streams and sockets connected to the client
        /// </summary>
        public void Close()
        {
            // Don't cleanup twice
            if (isClosed)
                return;

            // Close errors are only logged. The finally block always marks the handler closed and
            // calls ConnectionClosed exactly once.
            try
            {

                try
                {
                    if (networkStream != null) 
                    { 
                        lock (syncNetworkStream)
                        {
                            networkStream.Close();           
                        }
                    }
                    if (ClientSocket != null) ClientSocket.Close();
                }
                catch (IOException e)
                {
                    Debug.WriteLine(String.Format("IOEx-Error while closing TCPClientID {0}: '{1}'", ClientID, e.Message));
                }
                catch (ObjectDisposedException ode)
                {
                    Debug.WriteLine(String.Format("DisposedEX-Error while closing TCPClientID {0}: '{1}'", ClientID, ode.Message));
                }

            }
            finally
            {
                // Stop the processing of data...
                ContinueProcess = false;
                isClosed = true;
                // Runs after the socket is closed, and only on the first Close.
                ConnectionClosed();
            }

        }

        /// <summary>
        /// Called when networkstream and socket are closed and we are about
        /// to exit from processing loop. Overridable.
        /// </summary>
        protected virtual void ConnectionClosed()
        {
           // do nothing in base.
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the object and closes the network resources it held (network streams and clients).
        /// </summary>
        public void Dispose()
        {
            // Dispose is the same as Close, so repeated calls are harmless.
            this.Close();
        }
        #endregion

        #endregion
    }
}
