using System.Collections.Generic;

using System.Collections;

namespace WelvoVia.TCPServer
{
    internal class ClientConnectionQueue
    {

        /// <summary>
        /// Gets the number of items in the target TCP client queue.
        /// </summary>
        public int Count {  get { return syncdQ.Count; } }



        /// <summary>
        /// Gets an object that can be used to synchronize access to the underlying queue.
        /// </summary>
        public object SyncRoot { get { return syncdQ.SyncRoot; } }

        private Queue syncdQ = Queue.Synchronized(new Queue());


        /// <summary>
        /// Adds the specified TCPClientHandler handler at the end of the target queue.
        /// </summary>
        /// <param name="client">TCPClientHandler handler to add to the target queue</param>
        public void Enqueue(TCPClientHandlerBase client)
        {
            syncdQ.Enqueue(client);
        }


        /// <summary>
        /// Throws on an empty queue. Callers check Count first under SyncRoot.
        /// </summary>
        public TCPClientHandlerBase Dequeue()
        {
            return (TCPClientHandlerBase)syncdQ.Dequeue();
        }

    }
}
