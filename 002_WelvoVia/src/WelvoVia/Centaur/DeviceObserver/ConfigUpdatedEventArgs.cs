/*
 * Event data holding a DeviceConfig in UpdatedConfigObservation.
 */
using System;
using WelvoVia.Centaur.DeviceConfig;

namespace WelvoVia.Centaur.DeviceObserver
{
    public class ConfigUpdatedEventArgs : EventArgs
    {
        public DeviceConfig UpdatedConfigObservation { get; set; }
    }
}
