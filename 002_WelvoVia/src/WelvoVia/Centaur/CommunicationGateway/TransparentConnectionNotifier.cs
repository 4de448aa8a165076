/*
 * Tracks which devices should raise a match when they open a transparent connection.
 * NotifyOnTransparent records device/medium pairs. NewTranspartentConnectionDetected first
 * announces every connection, then consumes all pending entries for that device. The pending list
 * is guarded by one lock, and both events are raised outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.CommunicationManagement;

namespace WelvoVia.Centaur.CommunicationGateway
{
    public class TransparentConnectionNotifier
    {
        #region members
        private object syncNotificationFilter = new object();

        /// <summary>
        /// Pending registrations. Duplicates are kept, and every entry for a device is removed when
        /// that device connects.
        /// </summary>
        private List<KeyValuePair<uint, TransportMedium>> notificationFilter = new List<KeyValuePair<uint, TransportMedium>>();

        public event EventHandler<TransparentConnectionEventArgs> TransparentConnectionMatch;

        public event EventHandler<TransparentConnectionEventArgs> NewTransparentConnection;
        #endregion


        #region Methods

        /// <summary>
        /// Handles 'TransparentlyConnected' events triggered by the <see cref="CommunicationManager"/>.
        /// </summary>
        public void NewTranspartentConnectionDetected(uint deviceID, TransportMedium medium)
        {
            bool cachednotificationFilter = false;
            OnNewTransparentConnection(new TransparentConnectionEventArgs(deviceID, medium));

            lock (this.syncNotificationFilter)
            {
                // Because of the OR, any entry with this device ID matches whatever its medium, so
                // an entry registered for SMS is also consumed by a TCP connection.
                IEnumerable<KeyValuePair<uint, TransportMedium>> matches = this.notificationFilter.Where(kvp => (kvp.Key == deviceID && kvp.Value == medium || (kvp.Key == deviceID)));
                if (matches != null && matches.Count() > 0)
                    cachednotificationFilter = true;

                // Copied first because Where is lazy, and removing from the list while enumerating
                // it would throw. Duplicates each appear in the snapshot, so all of them are
                // removed.
                KeyValuePair<uint, TransportMedium>[] filterSnapshot = matches.ToArray();

                foreach(KeyValuePair<uint, TransportMedium> kvp in filterSnapshot)
                    this.notificationFilter.Remove(kvp);
            }

            // One match event per connection, however many entries were consumed.
            if(cachednotificationFilter)
                OnTransparentConnectionMatch(new TransparentConnectionEventArgs(deviceID, medium));
        }


        public void NotifyOnTransparent(uint deviceID, TransportMedium medium)
        {
            lock (this.syncNotificationFilter)
                this.notificationFilter.Add(new KeyValuePair<uint, TransportMedium>(deviceID, medium));
        }


        public void NotifyOnTransparent(uint deviceID, TransportMedium[] mediums)
        {
            foreach (var m in mediums)
                this.NotifyOnTransparent(deviceID, m);
        }


        private void OnTransparentConnectionMatch(TransparentConnectionEventArgs e)
        {
            // The local copy means an unsubscribe on another thread between the check and the call
            // cannot leave a null delegate to invoke.
            var temp = this.TransparentConnectionMatch;
            if (temp != null)
                temp(this, e);
        }


        private void OnNewTransparentConnection(TransparentConnectionEventArgs e)
        {
            var temp = this.NewTransparentConnection;
            if (temp != null)
                temp(this, e);
        }
        #endregion
    }
}
