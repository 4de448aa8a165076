namespace AT_ModemDriver
{
    /// <summary>
    /// Konfiguration des Treibers
    /// </summary>
    public class ModemDriverConfig
    {
        /// <summary>
        /// Standardkonfiguration
        /// </summary>
        public ModemDriverConfig()
        {
            // These defaults apply whenever the caller sets nothing; logpath stays null.
            portName = "COM1";
            Baudrate = 115200;
            logging = false;
            // The default band parameter is the string "0", not an empty string.
            InitATBANDParam = "0";
            InitFreeATCmd = "";
        }

        /// <summary>
        /// RS232-Port-Name (z.B. COM1)
        /// </summary>
        public string portName
        {
            get;
            set;
        }

        /// <summary>
        /// Baudrate
        /// </summary>		
        public int Baudrate
        {
            get;
            set;
        }

        /// <summary>
        /// Log-Datei
        /// </summary>
        public string logpath
        {
            get;
            set;
        }

        /// <summary>
        /// log aktiviert? (ohne/minimales logging)
        /// </summary>
        public bool logging
        {
            get;
            set;
        }

        /// <summary>
        /// freier, optionaler Initialisierungs-AT-Kommandostring
        /// </summary>
        public string InitFreeATCmd
        {
            get;
            set;
        }

        /// <summary>
        /// Parameter für !BAND-Kommando
        /// </summary>
        public string InitATBANDParam
        {
            get;
            set;
        }

        /// <summary>
        /// Copy
        /// </summary>
        /// <returns></returns>
        public ModemDriverConfig Copy()
        {
            // MemberwiseClone gives a shallow copy, but every member is a string, int or bool, and
            // strings are immutable, so the copy and the original never share mutable state.
            return (ModemDriverConfig)this.MemberwiseClone();
        }
    }
}
