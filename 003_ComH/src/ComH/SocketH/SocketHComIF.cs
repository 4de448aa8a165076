/*
 * Static front for the single TCPListener used by ComH. Initialise builds it from settings loaded
 * by TCPClientPoolServerSettings and starts it, and Deinitialise stops it. The other methods
 * forward sends, connection lists and the load index. Every method except Deinitialise
 * dereferences tcpServer, so each needs a prior Initialise.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Net.Sockets;
using System.Diagnostics;

using ComH.Settings;
using ComH.Enums;
using ComH.ComHObjects.SocketH;
using WelvoVia.TCPServer;


namespace ComH.SocketH
{
    /// <summary>
    /// Initializes the Sockethandler and provies an uniform access to the framework.
    /// </summary>
    internal static class SocketHComIF
    {

        static TCPListener tcpServer;

        /// <returns>OK- if initizlization was sucessfull</returns>
        internal static GenError Initialise(int maxClients, int maxProcessThreads, int minProcessThreads)
        {

            TCPClientPoolServerSettings set = new TCPClientPoolServerSettings();
            set.LoadSettings();

            tcpServer = new TCPListener(set);

            // Any start failure, socket or otherwise, is traced and rethrown as
            // TCPListenerException, so this method never returns FailedToInitialise.
            try
            {
                tcpServer.Start();
            }
            catch (SocketException e)
            {
                Trace.WriteLine("E: Failed to start TCP-Listener","SocketHComIF - Initialise");
                throw new TCPListenerException("Failed to start the tcp-listener" + e.Message, e);
            }
            catch (Exception e)
            {
                Trace.WriteLine("E: Failed to start TCP-Listener", "SocketHComIF - Initialise");
                throw new TCPListenerException("Failed to start the tcp-listener" + e.Message, e);
            }

            return GenError.OK;
        }
        /// <summary>Deinitializes socket com. Frees/Removes ressources.</summary>
        internal static void Deinitialise()
        {
            if(tcpServer != null)
                tcpServer.Stop();
        }
        internal static ErrSocket TransmitMessage(byte[] msg, uint Destination)
        {
            ErrSocket ret = ErrSocket.Failed;

            try
            {
                tcpServer.WriteToClient(Destination, msg);

                ret = ErrSocket.OK;
            }
            catch (ArgumentException)
            {
                // The listener raises ArgumentException for an unknown ClientID, and it is
                // reported as UnknownClient.
                ret = ErrSocket.UnknownClient;
            }
            catch (IOException)
            {
                // IOException means the write to the client's stream failed. Other exceptions,
                // such as SocketException or ObjectDisposedException, propagate to the caller.
                ret = ErrSocket.Failed;
            }
           

            return ret;
        }

        /// <returns>A list containing all current TCP client connections.</returns>
        internal static List<uint> GetConnectionList()
        {
           return tcpServer.GetCurrentConnections();
        }

        /// <summary>
        /// The listener's load index (ms), calculated anew on each new connection.
        /// </summary>
        internal static int GetServerLoad()
        {
            // The load is the average round-trip time in ms over all clients, recomputed on a pool
            // thread at each new connection. Clients reporting zero add nothing to the sum but
            // still count in the divisor. Example: 20 ms, 0 and 40 ms give 60 / 3 = 20.
            return (int)tcpServer.GetServerLoad;
        }
    }
}
