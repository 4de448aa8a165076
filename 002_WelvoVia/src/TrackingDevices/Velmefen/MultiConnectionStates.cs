/*
 * Hands out one protocol state per transport medium, creating it on first request and returning
 * the same cached instance afterwards.
 */
using System;
using System.Collections.Generic;

using System.Xml.Serialization;

using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.DeviceProtocols;

namespace TrackingDevices.Velmefen
{
  public class MultiConnectionStates : MultiConnectionStatesBase
  {
    private Dictionary<TransportMedium, ProtocolState> states = new Dictionary<TransportMedium, ProtocolState>();

    public MultiConnectionStates()
      : base()
    {
    }


    /// <summary>
    /// Any other medium throws ArgumentException before anything is stored, so every later request
    /// for it throws again. State held in a returned instance persists across calls for the same
    /// medium.
    /// </summary>
    public override WelvoVia.Centaur.DeviceProtocols.ProtocolState GetState(TransportMedium medium)
    {
      if (!states.ContainsKey(medium))
      {
        switch (medium)
        {
          case TransportMedium.SMS:
            {
              states.Add(medium, new SMSProtocolState());
              break;
            }
          case TransportMedium.TCP:
            {
              states.Add(medium, new DualLevelProtocolState());
              break;
            }
          case TransportMedium.Serial:
            {
              states.Add(medium, new SerialProtocolState());
              break;
            }
          default:
            throw new ArgumentException("The medium type " + medium.ToString() + " is not supported.");
        }
      }
      return (states[medium]);
    }
  }
}
