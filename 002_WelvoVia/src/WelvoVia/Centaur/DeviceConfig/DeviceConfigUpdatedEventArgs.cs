/*
 * Carries a ConfigRequest to event handlers read-only: the constructor stores the reference and
 * only a getter exposes it.
 */
using System;

namespace WelvoVia.Centaur.DeviceConfig
{
    internal class DeviceConfigUpdatedEventArgs : EventArgs
    {
        #region fields
        private ConfigRequest devconf;
        #endregion fields
        #region properties
        public ConfigRequest DeviceConfig { get { return devconf; } }
        #endregion properties
        #region ctor
        public DeviceConfigUpdatedEventArgs(ConfigRequest config)
        {
            devconf = config;
        }
        #endregion ctor
    }
}
