using System;

namespace AT_ModemDriver
{
    /// <summary>
    /// Argumente für den Eventhandler, der ausgeleöst wird, wenn neue SMS empfangen wird
    /// </summary>
    public class NewSMSEvArgs : EventArgs
    {
        /// <summary>
        /// Telefonnummer, von welcher die SMS geschickt wurde
        /// </summary>
        public string No;
        /// <summary>
        /// eigentliche SMS
        /// </summary>
        public char[] SMS;
        /// <summary>
        /// Sendezeit
        /// </summary>
        public string time;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public NewSMSEvArgs() { }
    }
}
