/*
 * Holds one outgoing message: number, GSMOutbox flag, retry count, 161-byte buffer and db_index,
 * which starts at -1.
 */
namespace AT_ModemDriver
{
  class GSM_SMSOutbox
  {
    internal string number;
    internal GSMOutbox flag;
    internal int retrycounter;
    internal byte[] data = new byte[161];
    internal int db_index = -1;
  }
}
