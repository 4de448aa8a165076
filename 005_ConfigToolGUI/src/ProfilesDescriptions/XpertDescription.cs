using System.Collections.Generic;
using TrackingDevices.Velmefen.Configuration;

namespace ConfigToolGUI.ProfilesDescriptions
{
    /// <summary>
    /// One Xpert (XCONFIG) setting: its configuration ID and value.
    /// </summary>
    public class XpertDescription
    {
        public ConfigID key { get; set; }
        public string value { get; set; }
    }

    /// <summary>
    /// A named set of Xpert settings (also used for the RS232 profiles).
    /// </summary>
    public class SingleXpertProfile
    {
        public SingleXpertProfile()
        {
            xpertSettings = new List<XpertDescription>();
        }

        public string profileName { get; set; }
        public bool isPredefined { get; set; }
        public string FileName { get; set; }
        public List<XpertDescription> xpertSettings { get; set; }

        public override string ToString()
        {
            return profileName;
        }
    }
}
