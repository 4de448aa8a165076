/*
 * Configuration set that publishes a fixed list of supported configuration keys. It can also
 * report whether a status-request command is present in its inherited configs.
 */
using System;
using System.Collections.Generic;

using TrackingDevices.Velmefen.Configuration;

namespace TrackingDevices.Velmefen.Picotrack
{
  internal class ConfigurationSetPicotrack2 : ConfigurationSetBase
  {
    #region Properties
    /// <summary>
    /// Returns the one static list shared by every instance, not a copy, so a caller that adds or
    /// removes keys changes the list for all instances.
    /// </summary>
    public override List<TrackingDevices.Velmefen.Configuration.ConfigID> SupportedKeys
    {
      get
      {
        return supportedKeys;
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Only ConfigType.StatusReq is handled, and it is true exactly when the inherited configs
    /// contain cmdStatusReq. Every other type throws NotImplementedException, so callers must not
    /// pass other types.
    /// </summary>
    public bool ContainsConfigSubset(ConfigType type)
    {
      // currently for StatusReq only
      if (type == ConfigType.StatusReq)
      {
        if (configs.ContainsKey(ConfigID.cmdStatusReq))
          return true;

        return false;
      }

      throw new NotImplementedException("Config subset check not completly implemented");
    }
    #endregion

    #region Constructors
    public ConfigurationSetPicotrack2()
    {
    }
    #endregion

    #region Fields
    /// <summary>
    /// Initialized once when the type is first used, before any instance exists, so SupportedKeys
    /// never returns null. cmdStatusReq in this list is the key ContainsConfigSubset looks for.
    /// </summary>
    private static List<ConfigID> supportedKeys = new List<ConfigID>() 
    {
      ConfigID.cmdCONFIGReq, 
      ConfigID.phoneWelvoVia, 
      ConfigID.phoneEmergency, 
      ConfigID.phonePrivate, 
      ConfigID.trackInterval, 
      ConfigID.trackDistance, 
      ConfigID.eventLogCtrlMask, 
      ConfigID.sysOpmode, 
      ConfigID.eventMask,
      ConfigID.ioAnalogIn1HThsd, 
      ConfigID.ioAnalogIn1LThsd, 
      ConfigID.ioAnalogIn2HThsd,
      ConfigID.ioAnalogIn2LThsd,
      ConfigID.trackMilage,
      ConfigID.eventFixedMsgTime1,
      ConfigID.eventFixedMsgTime2,
      ConfigID.eventFixedMsgTime3,
      ConfigID.comMsgBundleSize,
      ConfigID.eventRoutineInterval,
      ConfigID.homeNetworkBasic,
      ConfigID.trackFrgnInterval,
      ConfigID.trackFrgnDistance,
      ConfigID.sysSensivityLvl,
      ConfigID.sysStationaryDctTime,
      ConfigID.eventDirChgAngle,
      ConfigID.eventMinSpeedDirChg,
      ConfigID.cmdStatusReq,
      ConfigID.cmdMoniReq,
      ConfigID.cmdIPCONFIGReq,
      ConfigID.comServerAdress,
      ConfigID.comServerPort,
      ConfigID.comAPNIP,
      ConfigID.comAPNUsername,
      ConfigID.comAPNPassword,
      ConfigID.comGPRSReconnTimeout,
      ConfigID.comTCPConnTimeout,
      ConfigID.eventHeartBeatInterval,
      ConfigID.comIPMode };
    #endregion
  }
}
