/*
 * Abstract base for messages: pairs a transport medium with an inbox-support check that each
 * subclass defines.
 */
using WelvoVia.Centaur.Common;

namespace PribeRix.TrackingDevices.Velmefen.Configuration
{
    public abstract class Message
    {
        public abstract bool IsInboxSupported();

        public TransportMedium Medium { get; set; }
    }
}
