/*
 * Event data carrying a single ATDriverState, set by the constructor and writable afterwards.
 */
using System;

namespace AT_ModemDriver
{

  public class ATDriverStatusEventArgs : EventArgs
  {

    public ATDriverState DriverState { get; set; }

    public ATDriverStatusEventArgs(ATDriverState state) {
      DriverState = state;
    }

  }
}
