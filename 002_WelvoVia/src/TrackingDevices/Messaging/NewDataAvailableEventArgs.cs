using System;

namespace TrackingDevices.Messaging {
    /// <summary>
    /// Tells that new data arrived in a message buffer.
    /// </summary>
    public class NewDataAvailableEventArgs : EventArgs {
    }
}
