/*
 * Event data holding one ATErrorCode in a public, settable field.
 */
using System;

namespace AT_ModemDriver
{
  public class ATErrorEventArgs : EventArgs
  {
    public ATErrorCode ErrorCode;
  }
}
