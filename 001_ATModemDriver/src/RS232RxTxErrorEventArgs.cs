/*
 * Event data describing an exception caught during a serial read or write, and whether it was
 * rethrown.
 */
using System;

namespace AT_ModemDriver
{
  public class RS232RxTxErrorEventArgs : EventArgs
  {
    public Exception CaughtException { get; set; }
    public bool ExceptionRethrown { get; set; }
    public bool ErrorDuringRead { get; set; }

    /// <summary>
    /// Read and write share one flag, since this property is only the negation of ErrorDuringRead,
    /// so setting either one changes both.
    /// </summary>
    public bool ErrorDuringWrite {
      get { return (!ErrorDuringRead); }
      set { ErrorDuringRead = (!value); }
    }

    /// <summary>
    /// This two-argument form always sets ExceptionRethrown to false.
    /// </summary>
    public RS232RxTxErrorEventArgs(Exception exc, bool ErrorDuringReadOP) {
      ErrorDuringRead = ErrorDuringReadOP;
      CaughtException = exc;
      ExceptionRethrown = false;
    }

    public RS232RxTxErrorEventArgs(Exception exc, bool ExRethrown, bool ErrorDuringReadOP) {
      ErrorDuringRead = ErrorDuringReadOP;
      CaughtException = exc;
      ExceptionRethrown = ExRethrown;
    }
  }
}
