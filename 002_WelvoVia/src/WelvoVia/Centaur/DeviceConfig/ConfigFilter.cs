/*
 * Holds criteria for selecting device configuration entries and turns the criteria that are set
 * into a short text. GetFilterDescription leaves out DeviceID 0 and any criterion that is null.
 */
using System;
using System.Collections.Generic;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.ModuleRequests;
using TrackingDevices.Velmefen.Configuration;
using PribeRix.TrackingDevices.Velmefen.Configuration;

namespace WelvoVia.Centaur.DeviceConfig
{
    public class ConfigFilter
    {
        public uint DeviceID { get; set; }
        public List<ConfigID> ConfigIDs { get; set; }
        public List<Std3xCommandsId> ConfigSTD32IDs { get; set; }
        public List<WelvoVia.Centaur.Common.TransportMedium> Mediums { get; set; }
        public ConfigStatus? State { get; set; }
        public ConfigFilter()
        {
            DeviceID = 0;
            ConfigIDs = new List<ConfigID>();
            ConfigSTD32IDs = new List<Std3xCommandsId>();
            Mediums = new List<TransportMedium>();
            State = null;
        }

        /// <summary>
        /// ConfigSTD32IDs is not assigned here, so it stays null, and ConfigIDs is set to null. The
        /// mediums array is copied into a new list, so a null array throws ArgumentNullException.
        /// </summary>
        public ConfigFilter(uint deviceID, TransportMedium[] mediums, ConfigStatus state)
        {
            this.DeviceID = deviceID;
            this.ConfigIDs = null;
            this.Mediums = new List<TransportMedium>(mediums);
            this.State = state;
        }

        /// <summary>
        /// The default constructor runs first, and then Mediums is set to null so the description
        /// leaves them out. The given list is stored as is, not copied.
        /// </summary>
        public ConfigFilter(List<ConfigID> filterCIDs)
            : this()
        {
            this.Mediums = null;
            this.ConfigIDs = filterCIDs;
        }

        /// <summary>
        /// Each criterion adds a segment ending in "; ". For example, DeviceID 7, two mediums
        /// printing as A and B, a null State and 3 CIDs give "DeviceID: 7; Mediums: A, B; 3 CIDs;
        /// ".
        /// </summary>
        public string GetFilterDescription()
        {
            string fd = string.Empty;

            if (this.DeviceID != 0)
            {
                fd += "DeviceID: " + this.DeviceID.ToString() + "; ";
            }
            if (this.Mediums != null)
            {
                fd += "Mediums: ";
                foreach (TransportMedium m in Mediums)
                {
                    fd += m.ToString() + ", ";
                }
                // Strips the ", " that the loop leaves after the last medium.
                fd = fd.TrimEnd(new char[] { ',', ' ' });
                fd += "; ";
            }
            if (this.State != null)
            {
                fd += State.ToString() + "; ";
            }
            if (this.ConfigIDs != null)
            {
                fd += ConfigIDs.Count + " CIDs; ";
            }

            return fd;
        }
    }
}
