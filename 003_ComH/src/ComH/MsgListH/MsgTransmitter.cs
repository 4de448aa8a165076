/*
 * Runs a pool of named worker threads that drain one OutBoxQueue and hand each message to a
 * TransmissionAbstractionLayer. Each outcome is reported as a MessageStatus through NotifyHComIF.
 * Start creates fresh threads. Stop clears the shared Continuetransmit flag and joins them, so
 * Start must come before Stop, and a thread ends only after finishing its current loop pass.
 */
using System.Linq;
using System.Threading;

using System.Diagnostics;

using ComH.Interface;
using ComH.NotificationH;

namespace ComH.MsgListH
{
    /// <summary>
    /// transmitter object for each device
    /// </summary>
    internal class MsgTransmitter
    {
        Thread[] TransmitterThreads;

        OutBoxQueue outbox;

        TransmissionAbstractionLayer TAL;

        string transmittername;

        bool Continuetransmit = true;


        internal MsgTransmitter(OutBoxQueue queue, TransmissionAbstractionLayer _TAL, int NrThreads, string name)
        {


            TransmitterThreads = new Thread[NrThreads];

            outbox = queue;


            TAL = _TAL;
            
            transmittername = name;

            
            
        }
      
        internal void Start()
        {

            Continuetransmit = true;

            for (int i = 0; i < TransmitterThreads.Length; i++)
            {
                TransmitterThreads[i] = new Thread(this.Transmit);
                TransmitterThreads[i].Name = transmittername+" TransmitPoolWorker " + i.ToString();
                TransmitterThreads[i].Start();
            }

            Debug.WriteLine(transmittername + " Transmitter started");
        }


        internal void Stop()
        {
            // Request that the transmitter task to stop transmitting then wait for it to join.
            Continuetransmit = false;

            for (int i = 0; i < TransmitterThreads.Length; i++)
            {
                // Join can last as long as a transmission in progress, which for SMS is up to the
                // 30 s result wait in SMSHandler.
                if (TransmitterThreads[i] != null && TransmitterThreads[i].IsAlive)
                    TransmitterThreads[i].Join();
                Debug.WriteLine("Stopped Transmit-worker thread '" + TransmitterThreads[i].Name + "'.");
            }

            Debug.WriteLine("Stopped all Transmit-worker threads.");
        }
     
        /// <summary>
        /// Polls rather than blocks: an empty queue yields null and every pass sleeps 40 ms, so one
        /// thread sends at most about 25 messages per second, and fewer when a transmission itself
        /// waits.
        /// </summary>
        private void Transmit()
        {
            while (Continuetransmit)
            {
                MsgElement msg = outbox.DequeueMsg();

                if (msg != null)
                {
                    MessageStatus msgstat = new MessageStatus();
                    
                    msgstat.MsgSent = TAL.TransmitMessage(msg);
                    msgstat.MessageElement = msg;
                    NotifyHComIF.StatusNotify(msgstat);
                }

                Thread.Sleep(40);
            }


        }

    
    }
}
