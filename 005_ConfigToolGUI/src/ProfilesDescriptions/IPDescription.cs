namespace ConfigToolGUI.ProfilesDescriptions
{
    /// <summary>
    /// Server profile: address, port and connection mode of the server, and the control centre
    /// (WelvoVia) phone number.
    /// </summary>
    public class IPDescription : TemplateProfileDescription
    {
        public string IPAddress { get; set; }
        public int port { get; set; }
        public int mode { get; set; }
        public string WelvoVia { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// FileName and profileName are not carried into the copy.
        /// </summary>
        public IPDescription GetCopy()
        {
            return new IPDescription
            {
                IPAddress = IPAddress,
                port = port,
                mode = mode,
                WelvoVia = WelvoVia
            };
        }

        public override bool Equals(object obj)
        {
            var p = obj as IPDescription;
            if (p == null)
                return false;

            return Equals(p);
        }

        /// <summary>
        /// Like APNDescription: a null profileName on the argument matches any name.
        /// </summary>
        public bool Equals(IPDescription p)
        {
            return IPAddress == p.IPAddress &&
                   port == p.port &&
                   mode == p.mode &&
                   WelvoVia == p.WelvoVia &&
                   (p.profileName == null || p.profileName == profileName);
        }
    }
}
