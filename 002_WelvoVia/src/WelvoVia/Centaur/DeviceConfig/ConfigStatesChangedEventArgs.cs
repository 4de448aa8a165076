/*
 * Event data carrying the ConfigJob whose item states changed; the parameterless constructor
 * leaves UpdatedJob null.
 */
using System;

using WelvoVia.Centaur.DeviceConfig;

namespace WelvoVia.Centaur.DeviceConfig
{
    public class ConfigStatesChangedEventArgs:EventArgs
    {
        public ConfigJob UpdatedJob { get; set; }

        public ConfigStatesChangedEventArgs()
        {
        }

        public ConfigStatesChangedEventArgs(ConfigJob updatedJob)
        {
            UpdatedJob = updatedJob;
        }
    }
}
