using WelvoVia.TCPServer;
using ComH.Interface;
using ComH.Enums;
using ComH.NotificationH;

namespace ComH.SocketH
{
    /// <summary>
    /// overridden version of the client service provider, allows to raise the error event
    /// to inform other APIs of the SAME application about the
    /// client disconnection without client just calling disconnect
    /// </summary>
    internal class ComHClientService: WelvoVia.TCPServer.ClientService
    {
        public ComHClientService(SyncTCPClientsDictionary TCPClientHandlers, int Threads, string clientName)
            : base(TCPClientHandlers, Threads, clientName)
        {

        }

        /// <summary>
        /// Replaces the base event. ClientDisconnected subscribers are not raised, and the
        /// disconnect goes to the application interface instead.
        /// </summary>
        protected override void OnDisconnect(uint ClientID)
        {
            Interface.Interface.ThrowEvent(new Interface.ClientDisconnectedEventArgs(ClientID));
        }
      
    }
}
