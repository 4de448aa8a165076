/*
 * Holds outgoing MsgElements in a synchronized FIFO and owns a single-thread MsgTransmitter that
 * consumes it. Producers call EnqueueMsg and the transmitter calls DequeueMsg. Start and
 * DeInitialise only start and stop that transmitter.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;

using ComH.Interface;
using ComH.NotificationH;
using ComH.Enums;

namespace ComH.MsgListH
{
    /// <summary>
    /// provides all outboxes for COMHandler (message lists and transmitters)
    /// takes care of flow of messages
    /// </summary>
    internal class OutBoxQueue
    {
        const int TRANSMITTERTHREADS = 1;

        Queue SyncedOutboxQ;
        MsgTransmitter transmitter;
        int OutBoxLen;


        public OutBoxQueue(int maxMsgInOutbox, TransmissionAbstractionLayer TAL, string name)
        {
            OutBoxLen = maxMsgInOutbox;
            // maxMsgInOutbox is only the initial capacity, so the queue still grows past it;
            // OutBoxLen serves as a warning threshold.
            SyncedOutboxQ = Queue.Synchronized(new Queue(maxMsgInOutbox));

            transmitter = new MsgTransmitter(this, TAL, TRANSMITTERTHREADS, name);
        }
        public OutBoxQueue(int maxMsgInOutbox, TransmissionAbstractionLayer TAL)
        {
            OutBoxLen = maxMsgInOutbox;
            SyncedOutboxQ = Queue.Synchronized(new Queue(maxMsgInOutbox));

            transmitter = new MsgTransmitter(this, TAL, TRANSMITTERTHREADS,"");
        }


        /// <summary>
        /// Shuts down main routine
        /// </summary>
        internal void DeInitialise()
        {
            transmitter.Stop();
        }

        /// <summary>
        /// Starts main routine
        /// </summary>
        internal void Start()
        {
            transmitter.Start();
        }

        internal void EnqueueMsg(MsgElement msg)
        {
            SyncedOutboxQ.Enqueue(msg);

            Debug.WriteLine("Message in Outbox | Destination: " + msg.Dest_Source +" | "+msg.PhoneNum+ " Msg: " + msg.GetMsgAsString());
            // The message is already queued when this check runs. With OutBoxLen 10, the tenth
            // enqueue raises OUTBOXmaxlengthReached, and so does every later one while ten or more
            // remain.
            if (SyncedOutboxQ.Count >= OutBoxLen)
            {
                OutboxError error = new OutboxError();
                error.error = OutboxStates.OUTBOXmaxlengthReached;
                NotifyHComIF.ErrorNotify(error);
            }
        }



        /// <summary>
        /// Gets next message for transmitters from queue
        /// </summary>
        /// <returns>next message</returns>
        internal MsgElement DequeueMsg()
        {

            // Returns null on an empty queue, so the transmitter loop can sleep and retry instead
            // of getting an exception from Dequeue.
            if (SyncedOutboxQ.Count > 0)
                return (MsgElement)SyncedOutboxQ.Dequeue();
            else
                return null;
        }



    }
}
