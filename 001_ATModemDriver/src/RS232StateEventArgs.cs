/*
 * Event data carrying one ATDriverState, set by the constructor and settable later.
 */
using System;

namespace AT_ModemDriver
{
  public class RS232StateEventArgs : EventArgs //System.EventArgs
  {
    public ATDriverState state { get; set; }

    public RS232StateEventArgs(ATDriverState st) { state = st; }
  }
}
