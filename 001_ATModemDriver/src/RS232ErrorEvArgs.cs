using System;

namespace AT_ModemDriver
{
    /// <summary>
    /// Argumente für den Eventhandler, der ausgeleöst wird, wenn ein Fehler auf der Schnittstelle entdeckt wurde
    /// </summary>
    public class RS232ErrorEvArgs : EventArgs
    {
        /// <summary>
        /// Fehlervariable
        /// </summary>
        public RS232Error Error;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public RS232ErrorEvArgs() {}
    }
}
