/*
 * Holds a message's ID, code byte and device identifier. It also exposes the code byte as two
 * decoded views, motivation and content type, which TelicMessaging reads from and writes back into
 * the same byte. ExpandableObjectConverter lets property grids expand it.
 */
using System;

using TrackingDevices.Velmefen.Messaging;

namespace TrackingDevices.Velmefen
{
  [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
  public class MessageHeader : ICloneable
  {
    /// <summary>
    /// Kept as a field rather than an auto-property because the motivation and content setters pass
    /// it by ref to TelicMessaging.UpdateMsgCode, and a property cannot be passed by ref.
    /// </summary>
    private byte msgCode;

    #region Properties

    public byte MsgID { get; set; }

    public byte MsgCode
    {
      get
      {
        return msgCode;
      }
      set
      {
        msgCode = value;
      }
    }

    public string DeviceIdentifier { get; set; }

    #endregion

    #region Additional Properties

    public TelicMsgMotivation MsgCodeMotivation
    {
      get
      {
        return TelicMessaging.GetMsgCodeMotiviation(msgCode);
      }
      set
      {
        TelicMessaging.UpdateMsgCode(ref msgCode, value);
      }
    }

    public TelicMsgContentType MsgCodeContent
    {
      get
      {
        return TelicMessaging.GetMsgCodeContentType(msgCode);
      }
      set
      {
        TelicMessaging.UpdateMsgCode(ref msgCode, value);
      }
    }
    #endregion

    #region Methods

    #region Constructors
    public MessageHeader()
    {
    }

    public MessageHeader(byte messageID, byte messageCode, string deviceIdentifier)
    {
      this.MsgID = messageID;
      this.MsgCode = messageCode;
      this.DeviceIdentifier = deviceIdentifier;
    }
    #endregion

    #region Global Methods
    public override string ToString()
    {
      string devId = (DeviceIdentifier == null) ? "<none>" : DeviceIdentifier;
      return string.Format("[ID:{0}][Type: {1}|{2}][devID: {3}]", MsgID, MsgCodeContent.ToString(), MsgCodeMotivation.ToString(), devId);
    }
    #endregion

    #region ICloneable Members

    /// <summary>
    /// Copies the three values into a new header. The identifier string reference is shared, and
    /// strings cannot be changed in place.
    /// </summary>
    public object Clone()
    {
      MessageHeader mh = new MessageHeader(MsgID, msgCode, DeviceIdentifier);
      return mh;
    }

    #endregion

    #endregion
  }
}
