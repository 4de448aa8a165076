/*
 * Container of modem and network settings as public fields, where byte arrays are fixed-size
 * buffers and strings start with placeholder defaults.
 */
namespace AT_ModemDriver
{
  public class GSM_Settings
  {
    public int at_CSQ_val;
    public int at_CREG_val;
    /// <summary>
    /// apn, usr, pwd and ipaddress are each allocated as 35-byte arrays, and cport as 8 bytes.
    /// </summary>
    public byte[] apn = new byte[35];
    public byte[] usr = new byte[35];
    public byte[] pwd = new byte[35];
    public byte[] ipaddress = new byte[35];
    public byte[] cport = new byte[8];
    public string imei = "123456789012345";
    public string imsi = "000000000000000000";
    public string firmware = "0";
    public string modemtyp = "0";
    public byte[] networkname = new byte[20];
    public string mcc = "000";
    public string mnc = "000";
    public string ownipaddress = "0.0.0.0";
    public byte[] free_atcmd = new byte[20];
    public string band = "unknown";

  }
}
