using System;

namespace WelvoVia.Centaur.ComHandler
{
  using ComH.Interface;
  using AT_ModemDriver;

  /// <summary>
  /// Holds valid and current data about modem connectivity. Read this before issuing new calls, because the modem may not be there anymore, or busy.
  /// </summary>
  public class ModemConnectivity : ICloneable
  {
    /// <summary>
    /// Used as the start value before the modem first reports a signal level.
    /// </summary>
    public const int NoSignal = -110;
    public const string NoBand = "None";

    public ModemConnectivity()
    {
      this.SignalStrengthdBm = NoSignal;
      this.Band = NoBand;
      // Unknown at start means SMS sending is refused until the modem reports registration.
      this.ReadyState = ComHModemStatus.Unknown;
    }

    public Int32 SignalStrengthdBm { get; set; }
    public ComHModemStatus ReadyState { get; set; }
    public string Band { get; set; }

    public override string ToString()
    {
      return string.Format("Modem: {0}; {1} dBm; Band: {2}", this.ReadyState, this.SignalStrengthdBm, Band);
    }

    #region ICloneable Members

    public object Clone()
    {
      // All members are value types or immutable strings, so this copy shares no mutable state.
      return new ModemConnectivity()
      {
        Band = this.Band,
        ReadyState = this.ReadyState,
        SignalStrengthdBm = this.SignalStrengthdBm,
      };
      
    }

    #endregion
  }
}
