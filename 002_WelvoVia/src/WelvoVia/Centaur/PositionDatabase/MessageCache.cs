namespace WelvoVia.Centaur.PositionDatabase
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Cache that holds the last message for every ID.
    /// </summary>
    /// <typeparam name="T">Type of the cached messages.</typeparam>
    public class MessageCache<T>
    {
        /// <summary>
        /// Holds the message cache.
        /// </summary>
        private Dictionary<uint, T> MsgCache = new Dictionary<uint, T>();

        /// <summary>
        /// Updates the cache.
        /// </summary>
        /// <param name="ID">The ID.</param>
        /// <param name="newMsg">The new MSG.</param>
        public void UpdateCache(uint ID, T newMsg)
        {
            // A newer message for the same ID replaces the older one, so only the last message per
            // ID is kept.
            if (this.MsgCache.ContainsKey(ID))
            {
                this.MsgCache[ID] = newMsg;
            }
            else
            {
                this.MsgCache.Add(ID, newMsg);
            }
        }

        /// <summary>
        /// Gets the last message.
        /// </summary>
        /// <param name="ID">The ID.</param>
        /// <returns>The last cached message for the ID.</returns>
        public T GetLastMessage(uint ID)
        {
            // An ID that was never cached throws KeyNotFoundException instead of returning a
            // default value.
            T retVal = this.MsgCache[ID];
            return retVal;
        }
    }
}
