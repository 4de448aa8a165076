/*
 * Declares a callback that takes a DeviceMessage and returns an int.
 */
using WelvoVia.Centaur.Common;

namespace TrackingDevices.Messaging.Buffers {
    public delegate int MessageProcessorDelegate(DeviceMessage msg);
}
