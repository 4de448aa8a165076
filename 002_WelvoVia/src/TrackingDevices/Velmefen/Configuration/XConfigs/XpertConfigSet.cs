/*
 * Maps each XConfigID subcommand to the ConfigID keys that belong to it, and wraps one subcommand
 * so callers can ask which keys a configuration set of that kind can send. The constructor fixes
 * the subcommand. SupportedKeys and IsXConfigSupported both read one static dictionary shared by
 * every instance, so they always agree: an id the table knows yields its list, and any other id
 * yields nothing. The first entry of each list is the request key of its group, such as
 * cmdTimerConfigurationReq, and the parameter keys of that group follow it. The CLR fills the
 * table before any instance or static member is used, so no setup call is needed first.
 */
using System.Collections.Generic;

using TrackingDevices.Velmefen.Maintenance;
namespace TrackingDevices.Velmefen.Configuration.XConfigs
{
  /// <summary>
  /// Contains all accessable configuration parameters of a DualLevel Device
  /// </summary>
  public class XpertConfigSet: ConfigurationSetBase
  {
    /**
     * Private members
     */
    private XConfigID subCommand;

    /**
     * Constructor
     */
    public XpertConfigSet(XConfigID xid)
    {
      // The id is stored without checking it against the table. An XConfigID with no entry still
      // builds a valid object, and its SupportedKeys then comes back empty instead of throwing.
      // Only this constructor assigns the private field, so the subcommand stays the same for the
      // lifetime of the object.
      this.subCommand = xid;
    }

    /**
     * Properties
     */
    /// <summary>
    /// The Subcommand of the current configset content, e.g. TimerConfiguration, Systeminfo, ...
    /// </summary>
    public XConfigID SubCommand
    {
      // Read-only access to the subcommand passed to the constructor. Nothing else sets it, so to
      // work with a different subcommand the caller builds a new XpertConfigSet.
      get
      {
        // Returns the stored enum value as it was given, including values the key table does not
        // contain.
        return this.subCommand;
      }
    }

    /// <summary>
    /// Returns all supported configuration keys of the Device.
    /// The corresponding device communication module shall use this property to identify send capable
    /// configuration parameters
    /// </summary>
    /// <example>
    /// SupportedKeys returns all corresponding configurationkeys of the current subcommand that can be used to send
    /// device config messages to the device
    /// </example>
    public override List<ConfigID> SupportedKeys
    {
      // The result depends only on the subcommand, so two sets built with the same id give the
      // same answer. For example, TimerConfiguration yields four keys: cmdTimerConfigurationReq,
      // TmrCnfgOffTimeStationary, TmrCnfgGPSOffTimeAfterFix and
      // TmrCnfgOffTimeAfterChrgerDisconnect.
      get
      {
        // This is the same membership test that IsXConfigSupported makes. A subcommand reported as
        // supported there therefore takes this branch and gets its listed keys.
        if (xconfigCommands.ContainsKey(subCommand))
        {
          // The list handed back is the table's own instance, shared by every XpertConfigSet with
          // this subcommand. Adding or removing keys through it changes the result for all of
          // them, and for later calls too.
          return xconfigCommands[subCommand];
        }
        else
        {
          // Unknown subcommands get a new empty list on each call. Callers can iterate over the
          // result without a null check, and any change they make to this list is not kept between
          // calls.
          return new List<ConfigID>();
        }
      }
    }

    /// <summary>
    /// Lets a caller test an id before building a set from it, using the same static table. DOTA,
    /// for instance, returns true because the table holds six keys for it, from cmdDOTASettingsReq
    /// to DOTAStart.
    /// </summary>
    public static bool IsXConfigSupported(XConfigID xid)
    {
      // Each list in the table has at least two keys. So true here means that a set built with
      // this id returns a non-empty SupportedKeys, and false means it returns an empty list.
      return (xconfigCommands.ContainsKey(xid));
    }

    /**
     * Member Variables
     */

    /// <summary>
    /// Constant collection of all command keys supported per supported configuration subcommand.
    /// Use this collection to get a subset of the supported keys of a configuration set 
    /// like the AlarmTracking configuration.
    /// 
    /// To get the supported keys of a configuration set please use the 'SupportedKeys' property.
    /// 
    /// </summary>
    static Dictionary<XConfigID, List<ConfigID>> xconfigCommands = new Dictionary<XConfigID, List<ConfigID>>()
    {       
        { XConfigID.ProductConfiguration, new List<ConfigID>() 
        {
            ConfigID.cmdProductConfigurationReq, ConfigID.ProdConfID, ConfigID.ProdConfUserLed,
            ConfigID.ProdConfReserverd1, ConfigID.ProdConfReserverd2, ConfigID.ProdConfSMSPrefix,
            ConfigID.ProdConfGPSProfile, ConfigID.ProdConfAddMotiWakeInput, ConfigID.ProdConfReserverd3,
            ConfigID.ProdConfReserverd4, ConfigID.ProdConfReserverd5, ConfigID.ProdConfTraceBaudRate,
            ConfigID.ProdConfReserverd6, ConfigID.ProdConfReserverd7, ConfigID.ProdConfReserverd8,
            ConfigID.ProdConfReserverd9, ConfigID.ProdConfEnabVirtualInput
        }},
        { XConfigID.TimerConfiguration, new List<ConfigID>() 
        {
            ConfigID.cmdTimerConfigurationReq, ConfigID.TmrCnfgOffTimeStationary, ConfigID.TmrCnfgGPSOffTimeAfterFix,
            ConfigID.TmrCnfgOffTimeAfterChrgerDisconnect
        }},
        { XConfigID.SystemSetup, new List<ConfigID>() 
        {
            ConfigID.cmdSystemSetupReq, ConfigID.SystemHardwareRev, ConfigID.SystemHWreset, 
            ConfigID.SystemIMEI, ConfigID.SystemResetSetting, ConfigID.SystemTraceLvl, 
            ConfigID.SystemTraceModule 
        }},
        { XConfigID.AlarmTracking, new List<ConfigID>() 
        {
            ConfigID.cmdAlarmConfigReq, ConfigID.OffAlarmKeyHandling, ConfigID.AlarmTrackingSource, 
            ConfigID.AlarmTrackingInterval, ConfigID.AlarmTrackingCounter
        }},
        { XConfigID.InputLogic, new List<ConfigID>() 
        {
            ConfigID.cmdInputLogicReq, ConfigID.InptLogLogicalOperator, ConfigID.InptLogInput1, 
            ConfigID.InptLogRsvd1, ConfigID.InptLogInput2, ConfigID.InptLogRsvd2, ConfigID.InptLogInput3,
        }},
        { XConfigID.ForeignConfig, new List<ConfigID>() 
        {
            ConfigID.cmdForeignConfigReq, ConfigID.ForeConfHomeNetwork, ConfigID.ForeConfForeNetwInvetval,
            ConfigID.ForeConfForeNetwDistance, ConfigID.ForeConfForeEventMask, 
            ConfigID.ForeConfForeControlMask
        }},
        { XConfigID.AlternativeConfig, new List<ConfigID>() 
        {
            ConfigID.cmdAltConfigReq, ConfigID.AltConfigInput, ConfigID.AltConfigInterval, 
            ConfigID.AltConfigDistance, ConfigID.AltConfigEvenMask, ConfigID.AltConfigReserverd1
        }},
        { XConfigID.RS232TransmisionConfig, new List<ConfigID>() 
        {
            ConfigID.cmdRS232TransmisionConfigReq, ConfigID.RS232TransConfigBaudRate, 
            ConfigID.RS232TransConfigDataBits, ConfigID.RS232TransConfigParity,
            ConfigID.RS232TransConfigStopBits, ConfigID.RS232TransConfigResponseFormat, 
            ConfigID.RS232TransConfigAEDFlags, ConfigID.RS232TransConfigAEDUserID
        }},
        { XConfigID.RS232ControllConfig, new List<ConfigID>() 
        {
            ConfigID.cmdRS232ControllConfigReq, ConfigID.RS232ContConfigTimeout, ConfigID.RS232ContConfigMaxReceiveLnth,
            ConfigID.RS232ContConfigEndString, ConfigID.RS232ContConfigFilterString1,
            ConfigID.RS232ContConfigFilterSetting1, ConfigID.RS232ContConfigFilterTimeout1, 
            ConfigID.RS232ContConfigFilterString2, ConfigID.RS232ContConfigFilterSetting2, 
            ConfigID.RS232ContConfigFilterTimeout2
        }},
        { XConfigID.RS232GeneratorConfig, new List<ConfigID>() 
        {
            ConfigID.cmdRS232GeneratorConfigReq, ConfigID.RS232GeneratorConfigRepeatPeriod, 
            ConfigID.RS232GeneratorConfigCyclicString
        }},
        { XConfigID.AEDCustomerConfiguration, new List<ConfigID>() 
        {
            ConfigID.cmdAEDCustomerConfigReq, ConfigID.AEDCustConfigSWVariants, ConfigID.AEDCustConfigIdentSeqExt, 
            ConfigID.AEDCustConfigAddEvntData1, ConfigID.AEDCustConfigAddEvntData2, ConfigID.AEDCustConfigAddEvntData3,
            ConfigID.AEDCustConfigAEDOut1Pattern, ConfigID.AEDCustConfigRsrvd
        }},
        { XConfigID.OneWireConfig, new List<ConfigID>() 
        {
            ConfigID.cmdOneWireConfigReq, ConfigID.OneWireConfTrigBusScan, ConfigID.OneWireConfAdrsDev1, 
            ConfigID.OneWireConfAdrsDev2, ConfigID.OneWireConfAdrsDev3, ConfigID.OneWireConfAdrsDev4,
            ConfigID.OneWireConfAdrsDev5, ConfigID.OneWireConfAdrsDev6, ConfigID.OneWireConfAdrsDev7,
            ConfigID.OneWireConfAdrsDev8, ConfigID.OneWireConfStartImplsLgth, ConfigID.OneWireConfReadBackDelay, 
            ConfigID.OneWireConfAutoScanMode, ConfigID.OneWireConfAutoScanTmr
        }},
        { XConfigID.SIMList, new List<ConfigID>() 
        {
            ConfigID.cmdSIMListReq, ConfigID.SIMListListIndex, ConfigID.SIMListMCCMNC, ConfigID.SIMListAPN, ConfigID.SIMListAPNUserName,
            ConfigID.SIMListAPNPass, ConfigID.SIMListRoamingDisabled, ConfigID.SIMListGeneralProviderSelection  
        }},
        { XConfigID.ProviderListConf, new List<ConfigID>() 
        {
            ConfigID.cmdProviderListConfReq, ConfigID.ProviderListConfGeneralProviderSelection, ConfigID.ProviderListConfGeneralRsvd, 
            ConfigID.ProviderListConfGeneralProviderListType, ConfigID.ProviderListConfGeneralListErase
        }},
        { XConfigID.ProviderList, new List<ConfigID>()
        {
            ConfigID.cmdProviderListReq, ConfigID.ProviderListPrvdr1, ConfigID.ProviderListPrvdr2, ConfigID.ProviderListPrvdr3, 
            ConfigID.ProviderListPrvdr4, ConfigID.ProviderListPrvdr5, ConfigID.ProviderListPrvdr6, ConfigID.ProviderListPrvdr7, 
            ConfigID.ProviderListPrvdr8, ConfigID.ProviderListPrvdr9, ConfigID.ProviderListPrvdr10, ConfigID.ProviderListPrvdr11, 
            ConfigID.ProviderListPrvdr12, ConfigID.ProviderListPrvdr13, ConfigID.ProviderListPrvdr14, ConfigID.ProviderListPrvdr15, 
            ConfigID.ProviderListPrvdr16, ConfigID.ProviderListPrvdr17, ConfigID.ProviderListPrvdr18, ConfigID.ProviderListPrvdr19, 
            ConfigID.ProviderListPrvdr20, ConfigID.ProviderListPrvdr21, ConfigID.ProviderListPrvdr22, ConfigID.ProviderListPrvdr23, 
            ConfigID.ProviderListPrvdr24, ConfigID.ProviderListPrvdr25, ConfigID.ProviderListPrvdr26, ConfigID.ProviderListPrvdr27, 
            ConfigID.ProviderListPrvdr28, ConfigID.ProviderListPrvdr29, ConfigID.ProviderListPrvdr30, ConfigID.ProviderListPrvdr31, 
            ConfigID.ProviderListPrvdr32, ConfigID.ProviderListPrvdr33, ConfigID.ProviderListPrvdr34, ConfigID.ProviderListPrvdr35, 
            ConfigID.ProviderListPrvdr36, ConfigID.ProviderListPrvdr37, ConfigID.ProviderListPrvdr38, ConfigID.ProviderListPrvdr39, 
            ConfigID.ProviderListPrvdr40, ConfigID.ProviderListPrvdr41, ConfigID.ProviderListPrvdr42, ConfigID.ProviderListPrvdr43, 
            ConfigID.ProviderListPrvdr44, ConfigID.ProviderListPrvdr45, ConfigID.ProviderListPrvdr46, ConfigID.ProviderListPrvdr47, 
            ConfigID.ProviderListPrvdr48, ConfigID.ProviderListPrvdr49, ConfigID.ProviderListPrvdr50, ConfigID.ProviderListPrvdr51, 
            ConfigID.ProviderListPrvdr52, ConfigID.ProviderListPrvdr53, ConfigID.ProviderListPrvdr54, ConfigID.ProviderListPrvdr55, 
            ConfigID.ProviderListPrvdr56, ConfigID.ProviderListPrvdr57, ConfigID.ProviderListPrvdr58, ConfigID.ProviderListPrvdr59, 
            ConfigID.ProviderListPrvdr60, ConfigID.ProviderListPrvdr61, ConfigID.ProviderListPrvdr62, ConfigID.ProviderListPrvdr63, 
            ConfigID.ProviderListPrvdr64, ConfigID.ProviderListPrvdr65, ConfigID.ProviderListPrvdr66, ConfigID.ProviderListPrvdr67, 
            ConfigID.ProviderListPrvdr68, ConfigID.ProviderListPrvdr69, ConfigID.ProviderListPrvdr70, ConfigID.ProviderListPrvdr71, 
            ConfigID.ProviderListPrvdr72, ConfigID.ProviderListPrvdr73, ConfigID.ProviderListPrvdr74, ConfigID.ProviderListPrvdr75, 
            ConfigID.ProviderListPrvdr76, ConfigID.ProviderListPrvdr77, ConfigID.ProviderListPrvdr78, ConfigID.ProviderListPrvdr79, 
            ConfigID.ProviderListPrvdr80, ConfigID.ProviderListPrvdr81, ConfigID.ProviderListPrvdr82, ConfigID.ProviderListPrvdr83, 
            ConfigID.ProviderListPrvdr84, ConfigID.ProviderListPrvdr85, ConfigID.ProviderListPrvdr86, ConfigID.ProviderListPrvdr87, 
            ConfigID.ProviderListPrvdr88, ConfigID.ProviderListPrvdr89, ConfigID.ProviderListPrvdr90, ConfigID.ProviderListPrvdr91, 
            ConfigID.ProviderListPrvdr92, ConfigID.ProviderListPrvdr93, ConfigID.ProviderListPrvdr94, ConfigID.ProviderListPrvdr95, 
            ConfigID.ProviderListPrvdr96, ConfigID.ProviderListPrvdr97, ConfigID.ProviderListPrvdr98, ConfigID.ProviderListPrvdr99, 
            ConfigID.ProviderListPrvdr100, ConfigID.ProviderListPrvdr101, ConfigID.ProviderListPrvdr102, ConfigID.ProviderListPrvdr103, 
            ConfigID.ProviderListPrvdr104, ConfigID.ProviderListPrvdr105, ConfigID.ProviderListPrvdr106, ConfigID.ProviderListPrvdr107, 
            ConfigID.ProviderListPrvdr108, ConfigID.ProviderListPrvdr109, ConfigID.ProviderListPrvdr110, ConfigID.ProviderListPrvdr111, 
            ConfigID.ProviderListPrvdr112, ConfigID.ProviderListPrvdr113, ConfigID.ProviderListPrvdr114, ConfigID.ProviderListPrvdr115, 
            ConfigID.ProviderListPrvdr116, ConfigID.ProviderListPrvdr117, ConfigID.ProviderListPrvdr118, ConfigID.ProviderListPrvdr119, 
            ConfigID.ProviderListPrvdr120, ConfigID.ProviderListPrvdr121, ConfigID.ProviderListPrvdr122, ConfigID.ProviderListPrvdr123, 
            ConfigID.ProviderListPrvdr124, ConfigID.ProviderListPrvdr125, ConfigID.ProviderListPrvdr126, ConfigID.ProviderListPrvdr127, 
            ConfigID.ProviderListPrvdr128
        }},
        { XConfigID.GSMMonitorMessageConfig, new List<ConfigID>() 
        {
            ConfigID.cmdGSMMonitorMessageReq, ConfigID.GSMMonitorMessageSendFlags, ConfigID.GSMMonitorMessageMask, ConfigID.GSMMonitorMessageInterval
        }},
        { XConfigID.OneWireExtConfig, new List<ConfigID>()
        {
            ConfigID.cmdOneWireExtConfReq, ConfigID.OneWireExtConfSensMapping, ConfigID.OneWireExtConfAEDEvntsFlgs,
            ConfigID.OneWireExtConfOffsetSens1, ConfigID.OneWireExtConfOffsetSens2, ConfigID.OneWireExtConfOffsetSens3,
            ConfigID.OneWireExtConfOffsetSens4, ConfigID.OneWireExtConfOffsetSens5, ConfigID.OneWireExtConfOffsetSens6,
            ConfigID.OneWireExtConfOffsetSens7, ConfigID.OneWireExtConfOffsetSens8, ConfigID.OneWireExtConfOffsetFlags
        }},
        { XConfigID.IPXPasswordSetup, new List<ConfigID>() 
        {
            ConfigID.cmdIPXPasswordReq, ConfigID.IPXPassword
        }},
        { XConfigID.DOTA, new List<ConfigID>() 
        {
            ConfigID.cmdDOTASettingsReq, ConfigID.DOTAFile, ConfigID.DOTAServer, ConfigID.DOTAServerPassword,
            ConfigID.DOTAServerUser, ConfigID.DOTAStart
        }},
        {XConfigID.ActiveInputs, new List<ConfigID>()
        {
             ConfigID.cmdActiveInputsPowerDownConfigReq, ConfigID.ActiveInputsPowerDownConfig
        }},
        {XConfigID.GeneralConfCAN, new List<ConfigID>()
        {
            ConfigID.cmdGeneralConfCANReq, ConfigID.cmdGeneralConfCANBaudeRate, ConfigID.cmdGeneralConfCANEndian, ConfigID.cmdGeneralConfCANAEDUserID,
            ConfigID.cmdGeneralConfCANMsgIDMask, ConfigID.cmdGeneralConfCANreserved, ConfigID.cmdGeneralConfCANListErase
        }},
        {XConfigID.ParamListCAN, new List<ConfigID>()
        {
            ConfigID.cmdParamListCANReq, ConfigID.cmdParamListCANListIdx, ConfigID.cmdParamListCANReserved, ConfigID.cmdParamListCANMsgID,
            ConfigID.cmdParamListCANPosInBts, ConfigID.cmdParamListCANLngtInBts, ConfigID.cmdParamListCANValidTH,
            ConfigID.cmdParamListCANValidityType, ConfigID.cmdParamListCANMatchVal, ConfigID.cmdParamListCANMatchPosInBts,
            ConfigID.cmdParamListCANMatchLnthInBts
        }}
    };

  }
}
