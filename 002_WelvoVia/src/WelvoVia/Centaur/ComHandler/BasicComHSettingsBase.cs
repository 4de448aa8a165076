namespace WelvoVia.Centaur.ComHandler
{
  /// <summary>
  /// Basic communication handler settings.
  /// </summary>
  public class BasicComHSettingsBase : SettingsBase
  {

    /// <summary>
    /// Client is accepted for communication also, when no heartbeat
    /// comes up in this period, so does not consume config.
    /// </summary>
    public int ClientKickTimeSeconds { get; set; }
    /// <summary>
    /// MSG header length contains also app id, if app === "get-app-id". 
    /// Header contains 4 items: app/size/get-app-id/head-end
    /// Header length depends on length of app-id-string
    /// </summary>
    public virtual int HeaderLengthForGetAppID { get; set; }
    /// <summary>
    /// Communication will be administrated on this port.
    /// </summary>
    public int ListenerPort { get; set; }
    /// <summary>
    /// Modem should start comm with this baudrate.
    /// </summary>
    public int ModemBaudrate { get; set; }
    /// <summary>
    /// Modem is connected to this port.
    /// </summary>
    public string ModemCOMPort { get; set; }
    /// <summary>
    /// Turn on / off modem communication logging.
    /// </summary>
    public virtual bool ModemLogging { get; set; }
    /// <summary>
    /// AT command to Init BAND of modem. Needed for PC/CE only
    /// </summary>
    public string ModemInitATBANDParam { get; set; }
    /// <summary>
    /// A modem free AT command
    /// </summary>
    public string ModemInitFreeATCmd { get; set; }

    /// <summary>
    /// Returns a shallow copy of the settings.
    /// </summary>
    public BasicComHSettingsBase Copy()
    {
      // MemberwiseClone keeps the runtime type, so copies of subclasses cast back. All current
      // properties are ints, bools or immutable strings, so the copy is independent of the
      // original.
      return (BasicComHSettingsBase)MemberwiseClone();
    }

    public override void ResetSettings()
    {
      // These run from the SettingsBase constructor and are the starting values of every instance.
      ClientKickTimeSeconds = 60;
      HeaderLengthForGetAppID = 20;
      ListenerPort = 2301;
      ModemBaudrate = 9600;
      ModemCOMPort = "COM1";
      ModemLogging = false;
      ModemInitFreeATCmd = string.Empty;
      ModemInitATBANDParam = string.Empty;
    }
  }
}
