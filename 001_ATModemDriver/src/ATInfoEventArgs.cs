/*
 * Event data pairing an ATDriverInfo value with an optional string and an SMSId.
 */
using System;


namespace AT_ModemDriver
{

  public class ATInfoEventArgs : EventArgs
  {
    public ATDriverInfo Info;
    /// <summary>
    /// The parameterless and one-argument constructors leave clip as an empty string and SMSId at
    /// zero.
    /// </summary>
    public string clip = "";
    public uint SMSId;

    public ATInfoEventArgs() { }

    public ATInfoEventArgs(ATDriverInfo info){
      Info = info;
    }
    public ATInfoEventArgs(ATDriverInfo info, string _clip, uint id)
    {
      Info = info;
      clip = _clip;
      SMSId = id;
    }

  }
}
