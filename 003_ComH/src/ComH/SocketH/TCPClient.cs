/*
 * Specialises the generic server client handler for ComH: received bytes become time-stamped TCP
 * message elements handed to the notification handler. A client idle for at least the configured
 * kick time is reported as timed out, so the base closes it. A static counter guarded by one lock
 * counts open connections across all instances, and the gap between successive timeout checks is
 * kept as a load indicator.
 */
using System;
using System.Net.Sockets;
using System.Diagnostics;
using WelvoVia.TCPServer;
using ComH.Interface;
using ComH.Settings;

namespace ComH.SocketH
{
    class TCPClient : TCPClientHandlerBase
    {
        private static UInt32 ConnectionCnt = 0;
        private DateTime lastActivityTime = DateTime.MinValue;
        private static object lock_ConnectionCnt = new Object();

        private DateTime ProcessCallTime;
        private TimeSpan ProcessCallTimeSpan;

        public TCPClient(TcpClient ClientSocket, UInt32 ClientID)
            : base(ClientSocket, ClientID)
        {
            lastActivityTime = System.DateTime.Now; // Mark creation time as last activity.
        }

        protected override bool ProcessDataReceived(byte[] rxBytes, int rxByteCount)
        {
            // Track time of last activity
            lastActivityTime = DateTime.Now;

            char[] tmp_rxBytes = new char[rxByteCount];

            // Bytes are widened to chars one to one for the trace line only, so values above 127
            // show as Latin-1 characters.
            for (int i = 0; i < rxByteCount; i++)
                tmp_rxBytes[i] = (char)rxBytes[i];

            String msgrx = new String(tmp_rxBytes);
            Trace.WriteLine("ID: " + ClientID + " Message received: " + msgrx + " --> notify"); 

            MsgElement RXmsg = new MsgElement();

            RXmsg.Msg = new byte[rxByteCount];  // Required to ensure the complete message is kept for later reference.
            // The base handler reuses rxBytes for its next read, so the bytes are copied out
            // rather than referenced.
            for(int i = 0; i < rxByteCount; i++)
                RXmsg.Msg[i] = (byte)rxBytes[i];
            
            RXmsg.ComPath = ComPath.TCP;
            RXmsg.Dest_Source = (UInt32)ClientID;
            RXmsg.Timestamp = DateTime.UtcNow;
            RXmsg.Flag = MsgFlags.received;

            NotificationH.NotifyHComIF.MsgNotify(RXmsg);
            return true;
        }

        protected override bool IsClientTimedOut()
        {
            // Timespan measurement
            if (ProcessCallTime != DateTime.MinValue)
            {
                // The first call only records a time, and later calls store the gap since the
                // previous one; for example, calls at 0 ms and 150 ms give 150 ms.
                ProcessCallTimeSpan = DateTime.Now - ProcessCallTime;
            }
            ProcessCallTime = DateTime.Now;

            // Check if we should kick this connection
            if (((System.DateTime.Now) - lastActivityTime).TotalMilliseconds >= SettingsComIF.Instance.ClientKickTime)
            {
                // Returning true makes the base close the connection. For example, with a kick
                // time of 60000 ms, a client that sends no data for 60 s is closed, and each
                // receive resets the clock.
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Not in use
        /// </summary>
        public override void SendBroadCastData()
        {
        }

        // Send data to the client
        internal void SendToClient(byte[] data)
        {
            WriteToClient(data);
        }

        // Send data to the client
        internal void SendToClient(string data)
        {
            WriteLineToClient(data);
        }

        internal TimeSpan GetLoadIndicator { get { return ProcessCallTimeSpan; } }

        protected override void ConnectionClosed()
        {
            lock (lock_ConnectionCnt)
            {
                ConnectionCnt--;
                Debug.WriteLine("Disc: ClientID: " + ClientID + " InstanceCounter: " + ConnectionCnt);
            }
        }

        public override void ConnectionOpened()
        {
            lock (lock_ConnectionCnt)
            {
                ConnectionCnt++;
                Debug.WriteLine("Conn: ClientID: " + ClientID + " InstanceCounter: " + ConnectionCnt);
            }
            ComH.Interface.Interface.ThrowEvent(new ComH.Interface.ClientConnectedEventArgs(ClientID));
        }
    }
}
