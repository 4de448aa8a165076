namespace AT_ModemDriver
{
    /// <summary>
    /// TreiberZustände.
    /// </summary>
    public enum ATDriverState
    {
        /// <summary>
        /// Treiber inaktiv, 
        /// Schnittstelle ist im Fehlerzustand (Hardwarefehler)
        /// </summary>
        HW_ComOpenError,
        /// <summary>
        /// Schnittstelle ist im Fehlerzustand (Kommunikationsfehler zwischen PC und Modul, 
        /// Treiber inaktiv
        /// </summary>
        HW_CommunicationError,
        /// <summary>
        /// SIM-Fehler des Moduls
        /// Treiber inaktiv
        /// </summary>
        HW_SIMError,
        /// <summary>
        /// SIM-PIN ungültig
        /// Treiber inaktiv
        /// </summary>
        HW_SIMPinError,
        /// <summary>
        /// Treiber aktiv. 
        /// keine Verbindung mit Modul, 
        /// Schnittstelle ist im Normalzustand
        /// </summary>
        HW_ComOpenOK,        
        /// <summary>
        /// Treiber aktiv. 
        /// Verbindung mit Netzwerk wird selbstständig aufgebaut. 
        /// Warten bis OK von GSM-Netzwerk kommt.
        /// </summary>
        SW_InitInProgress,        
        /// <summary>
        /// Modul ist noch nicht beim Netzwerk angemeldet.
        /// Treiber ist aktiv.
        /// Übergang ins NextState.
        /// </summary>
        SW_NotRegistered,
        /// <summary>
        /// Treiber aktiv. Modul ist beim Netzwerk angemeldet. Verbindung ist aber noch nicht aktiv, 
        /// es kann aber schon gesendet werden, falls dann zufällig mal eine Verbingung da ist
        /// </summary>
        SW_Registered,
        /// <summary>
        /// aktiv. Kommunikation läuft. 
        /// </summary>
        SW_CommunicationOK,
        /// <summary>
        /// Treiber noch nicht initialisiert.
        /// </summary>
        HW_NotInitialized
    }

    /// <summary>
    /// Driver-Infomeldung
    /// </summary>
    public enum ATDriverInfo      
    {
        /// <summary>
        /// OK
        /// </summary>
        OK,                         
        /// <summary>
        /// SMS erfolgreich versendet
        /// </summary>
        MsgSent,                    
        /// <summary>
        /// SMS konnte nicht versendet werden
        /// </summary>
        MsgNotSent,                 
        /// <summary>
        /// SMS kann nicht versendet werden: Keine Telefonnummer 
        /// </summary>
        SMSwithoutPhoneNo,
        /// <summary>
        /// eingehende SMS wurde empfangen
        /// </summary>
        NewMsg,  
        /// <summary>
        /// Empfangsbestätigung der SMS wurde vom Netzwerk empfangen
        /// </summary>
        MsgDelivered,
        /// <summary>
        /// Driver wird terminiert. (Falls z.B. noch Eventhandler ausgeführt werden kann, darf nicht mehr auf Schnittstelle zugegriffen werden.
        /// </summary>
        Terminated,
    }

    /// <summary>
    /// Fehler im AT-Treiber / RS232-Treiber
    /// </summary>
    public enum ATDriverError
    {
        /// <summary>
        /// Kein Fehler. Alles ok.
        /// </summary>
        Ok = 0,
        /// <summary>
        /// Fehler (Schnittstelle, Modul, SMS ...)
        /// </summary>
        Error,
        /// <summary>
        /// GSM-Netzwerkverbindung ist noch nicht allesbereit
        /// </summary>
        GSMNotReady,
        /// <summary>
        /// SMS kann nicht versendet werden, weil schon eine SMS zum Versenden im Puffer ist
        /// </summary>
        StillUnsentMsg,
        /// <summary>
        /// Treiber kann aus irgendeinem Grund nicht gestartet werden.
        /// </summary>
        UnableToStart,
    }

    struct Consts
    {
        /// <summary>
        /// Receive buffer length in bytes.
        /// </summary>
        internal const uint ATRECBUFLEN = 512;
    }          
}
