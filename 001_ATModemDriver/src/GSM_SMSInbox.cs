/*
 * Holds one received text message: sender number, time string and a 161-character buffer.
 */
namespace AT_ModemDriver
{
  class GSM_SMSInbox
  {
    internal string number = "";
    internal string time;
    internal char[] data = new char[161];

  }
}
