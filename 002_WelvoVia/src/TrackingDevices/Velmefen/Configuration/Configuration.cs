/*
 * Gives each device configuration parameter a 32-bit ID made of a category base plus a small
 * offset, so the high byte selects the category and the low bits select the parameter. Basic, area
 * and IP parameters sit under the ConfigType bases. Every XConfig parameter sits under
 * XCONFIGStart, with a group field in the middle bytes. In each group that has parameters, the
 * member at offset zero, named cmd...Req, stands for the whole group, and its parameters count up
 * from one. XConfigID numbers the XConfig groups, and ConfigPairValidity gives the validity codes
 * for a configuration value.
 */
using System.Collections.Generic;

namespace TrackingDevices.Velmefen.Configuration {
    /// <summary>
    /// Configuration ID
    /// </summary>
    public enum ConfigID {
        /// <summary>
        /// The value 0x01000000 equals ConfigType.CONFIG. The basic parameters below are written as
        /// literals in the same 0x01xxxxxx range rather than OR-ed with the base, so a new basic ID
        /// must keep the high byte 0x01.
        /// </summary>
        cmdCONFIGReq = (int)ConfigType.CONFIG,  // Value can be set or get with cmGETREQ/cmdSETREQ

        //BasicConfig
        phoneWelvoVia = 0x01000001, // only TELIC  (keep this name for instructions to cutomer -phoneWelvoVia)
        /// <summary>
        /// Enum.IsDefined still returns true for 0x01000002 because this member keeps that value.
        /// </summary>
        unused1000002 = 0x01000002, // only CGI
        /// <summary>
        /// The three phone number parameters take offsets 1, 3 and 4, and offset 2 is held by the
        /// unused entry above.
        /// </summary>
        phoneEmergency = 0x01000003,
        phonePrivate = 0x01000004,
        trackInterval = 0x01000005, // only TELIC
        trackDistance = 0x01000006,  // only TELIC
        eventLogCtrlMask = 0x01000007,
        sysOpmode = 0x01000008,
        eventMask = 0x01000009,
        /// <summary>
        /// The four ioAnalogIn thresholds form two pairs, with the H value first for each input:
        /// input 1 at 0x0A/0x0B and input 2 at 0x0C/0x0D.
        /// </summary>
        ioAnalogIn1HThsd = 0x0100000A,
        ioAnalogIn1LThsd = 0x0100000B,
        ioAnalogIn2HThsd = 0x0100000C,
        ioAnalogIn2LThsd = 0x0100000D,
        trackMilage = 0x0100000E, // only TELIC
        /// <summary>
        /// The three fixed message times use consecutive offsets, so time n is 0x0100000E + n; for
        /// example, time1 = 0x0E + 1 = 0x0F.
        /// </summary>
        eventFixedMsgTime1 = 0x0100000F,
        eventFixedMsgTime2 = 0x01000010,
        eventFixedMsgTime3 = 0x01000011,
        comMsgBundleSize = 0x01000012,
        eventRoutineInterval = 0x01000013,

        /// <summary>
        /// Offset 0x14. Whether an ID applies to a given device model is recorded only in the
        /// trailing notes, never in the value itself.
        /// </summary>
        homeNetworkBasic = 0x01000014, // only CGI
        trackFrgnInterval = 0x01000015,
        trackFrgnDistance = 0x01000016,

        /// <summary>
        /// Offsets 0x17 and 0x18 follow directly after the foreign interval and distance at 0x15
        /// and 0x16.
        /// </summary>
        sysSensivityLvl = 0x01000017,
        sysStationaryDctTime = 0x01000018,

        /// <summary>
        /// The three unused entries fill 0x19 to 0x1B. With them, every offset from 0x01 to 0x1D in
        /// the basic range is a defined member.
        /// </summary>
        unused1000018 = 0x01000019, // only CGI  - only in Builds <19
        unused1000019 = 0x0100001A, // only CGI
        unused100001A = 0x0100001B, // only CGI - ActiveInputPowerDownConfig IO01 CGI

        /// <summary>
        /// The last two basic IDs are 0x1C and 0x1D. cmdStatusReq below starts a new category with
        /// high byte 0x04.
        /// </summary>
        eventDirChgAngle = 0x0100001C,
        eventMinSpeedDirChg = 0x0100001D,

        //StatusReq
        cmdStatusReq = (int)ConfigType.StatusReq,  // only cmdGETREQ is valid

        //MoniReq
        cmdMoniReq = (int)ConfigType.MoniReq,  // only cmdGETREQ is valid

        // CfgIds for configId.Category = cmdAREAReq
        cmdAREAReq = (int)ConfigType.AREA | 0x000000,  // Value may be only set with cmdSETREQ

        /// <summary>
        /// Area IDs are ConfigType.AREA OR-ed with offsets 1 to 6; for example, AreaIdentifier =
        /// 0x0A000000 | 0x1 = 0x0A000001. OR equals addition here because the base's low 24 bits
        /// are zero.
        /// </summary>
        AreaIdentifier = (int)ConfigType.AREA | 0x000001, // number that identifies this configured area - possibility if having 30 different areas configured
        AreaFlags = (int)ConfigType.AREA | 0x000002, // bit0: EntryReportEnable; bit 2: LeaveReportEnable; others reserved
        /// <summary>
        /// Offset 3 is longitude and offset 4 is latitude, in that order. The two half side lengths
        /// likewise run B at 5 before A at 6.
        /// </summary>
        AreaCenterLongitude = (int)ConfigType.AREA | 0x000003, // float value defines the center of the rectangular area
        AreaCenterLatitude = (int)ConfigType.AREA | 0x000004,
        AreaBHalfSideLenght = (int)ConfigType.AREA | 0x000005,
        AreaAHalfSideLength = (int)ConfigType.AREA | 0x000006,

        //IPConfigBasic - available for protocol version 2.4
        cmdIPCONFIGReq = (int)ConfigType.IPCONFIG | 0x000000,
        /// <summary>
        /// IP configuration IDs run without gaps from 0x0B000001 to 0x0B00000D under
        /// ConfigType.IPCONFIG.
        /// </summary>
        comServerAdress = (int)ConfigType.IPCONFIG | 0x000001, // ServerIP or URL
        comServerPort = (int)ConfigType.IPCONFIG | 0x000002,
        comAPNIP = (int)ConfigType.IPCONFIG | 0x000003,
        comAPNUsername = (int)ConfigType.IPCONFIG | 0x000004,
        comAPNPassword = (int)ConfigType.IPCONFIG | 0x000005,
        /// <summary>
        /// The two timeouts sit at 0x06 and 0x07, and eventHeartBeatInterval sits at 0x08. The enum
        /// records no unit for any of them.
        /// </summary>
        comGPRSReconnTimeout = (int)ConfigType.IPCONFIG | 0x000006,
        comTCPConnTimeout = (int)ConfigType.IPCONFIG | 0x000007,
        eventHeartBeatInterval = (int)ConfigType.IPCONFIG | 0x000008,
        /// <summary>
        /// Offsets 0x09 to 0x0C remain defined. The XConfig DOTA group has IDs with the same
        /// suffixes, User, Password, Server and File, at 0x0C003201 to 0x0C003204.
        /// </summary>
        deprecatedOldDOTAUser = (int)ConfigType.IPCONFIG | 0x000009,
        deprecatedOldDOTAPassword = (int)ConfigType.IPCONFIG | 0x00000A,
        deprecatedOldDOTAServer = (int)ConfigType.IPCONFIG | 0x00000B,
        deprecatedOldDOTAFile = (int)ConfigType.IPCONFIG | 0x00000C,
        /// <summary>
        /// comIPMode takes 0x0D directly after the deprecated block, so the IP range has no gap.
        /// </summary>
        comIPMode = (int)ConfigType.IPCONFIG | 0x00000D,

        //XConfig
        XCONFIGStart = 0x0C000000, // Start address for XConfig parameters

        // XConfig ProductConfiguration
        cmdProductConfigurationReq = XCONFIGStart | 0x001000,
        /// <summary>
        /// Every XConfig ID is XCONFIGStart | group | parameter; for example, ProdConfID =
        /// 0x0C000000 | 0x001001 = 0x0C001001. XCONFIGStart is itself a member, so this enum's own
        /// initializers can refer to it.
        /// </summary>
        ProdConfID = XCONFIGStart | 0x001001,
        ProdConfUserLed = XCONFIGStart | 0x001002,
        /// <summary>
        /// The Reserverd entries hold offsets 3, 4, 8 to 0x0A and 0x0C to 0x0F. This keeps the
        /// group gap-free up to ProdConfEnabVirtualInput at 0x10.
        /// </summary>
        ProdConfReserverd1 = XCONFIGStart | 0x001003,
        ProdConfReserverd2 = XCONFIGStart | 0x001004,
        ProdConfSMSPrefix = XCONFIGStart | 0x001005,
        ProdConfGPSProfile = XCONFIGStart | 0x001006,
        ProdConfAddMotiWakeInput = XCONFIGStart | 0x001007,
        ProdConfReserverd3 = XCONFIGStart | 0x001008,
        ProdConfReserverd4 = XCONFIGStart | 0x001009,
        ProdConfReserverd5 = XCONFIGStart | 0x00100A,
        ProdConfTraceBaudRate = XCONFIGStart | 0x00100B,
        ProdConfReserverd6 = XCONFIGStart | 0x00100C,
        ProdConfReserverd7 = XCONFIGStart | 0x00100D,
        ProdConfReserverd8 = XCONFIGStart | 0x00100E,
        ProdConfReserverd9 = XCONFIGStart | 0x00100F,
        ProdConfEnabVirtualInput = XCONFIGStart | 0x001010,

        // XConfig Timer Configuration
        cmdTimerConfigurationReq = XCONFIGStart | 0x001100,
        /// <summary>
        /// The timer group at 0x001100 holds three parameters at offsets 1 to 3.
        /// </summary>
        TmrCnfgOffTimeStationary = XCONFIGStart | 0x001101,
        TmrCnfgGPSOffTimeAfterFix = XCONFIGStart | 0x001102,
        TmrCnfgOffTimeAfterChrgerDisconnect = XCONFIGStart | 0x001103,

        // XConfig System Setup
        cmdSystemSetupReq = XCONFIGStart | 0x001200,
        /// <summary>
        /// System setup IDs run from 0x0C001201 to 0x0C001206.
        /// </summary>
        SystemHWreset = XCONFIGStart | 0x001201,
        SystemResetSetting = XCONFIGStart | 0x001202,
        SystemIMEI = XCONFIGStart | 0x001203,
        SystemHardwareRev = XCONFIGStart | 0x001204,
        SystemTraceLvl = XCONFIGStart | 0x001205,
        SystemTraceModule = XCONFIGStart | 0x001206,

        // XConfig AlarmTracking (AlarmMode)
        cmdAlarmConfigReq = XCONFIGStart | 0x001400,
        /// <summary>
        /// The alarm group base 0x001400 goes with XConfigID.AlarmTracking = 14, and its four
        /// parameters take offsets 1 to 4.
        /// </summary>
        OffAlarmKeyHandling = XCONFIGStart | 0x001401,
        AlarmTrackingSource = XCONFIGStart | 0x001402,
        AlarmTrackingInterval = XCONFIGStart | 0x001403,
        AlarmTrackingCounter = XCONFIGStart | 0x001404,

        // XConfig InputLogic (InputLogic)
        cmdInputLogicReq = XCONFIGStart | 0x001900,
        /// <summary>
        /// Inputs alternate with reserved slots: Input1 at offset 2, Input2 at 4 and Input3 at 6,
        /// so input n sits at offset 2n.
        /// </summary>
        InptLogLogicalOperator = XCONFIGStart | 0x001901,
        InptLogInput1 = XCONFIGStart | 0x001902,
        InptLogRsvd1 = XCONFIGStart | 0x001903,
        InptLogInput2 = XCONFIGStart | 0x001904,
        InptLogRsvd2 = XCONFIGStart | 0x001905,
        InptLogInput3 = XCONFIGStart | 0x001906,

        // XConfig ForeignConfig
        cmdForeignConfigReq = XCONFIGStart | 0x003000,  // Universal configuration in case to operate the modem outside its own home network
        /// <summary>
        /// The ForeignConfig group at 0x003000 goes with XConfigID.ForeignConfig = 30, and its five
        /// parameters use offsets 1 to 5.
        /// </summary>
        ForeConfHomeNetwork = XCONFIGStart | 0x003001,
        ForeConfForeNetwInvetval = XCONFIGStart | 0x003002,
        ForeConfForeNetwDistance = XCONFIGStart | 0x003003,
        ForeConfForeEventMask = XCONFIGStart | 0x003004,
        ForeConfForeControlMask = XCONFIGStart | 0x003005,

        // XConfig AlternativeConfig
        cmdAltConfigReq = XCONFIGStart | 0x003100,  // Universal configuration for specific same purpose in case to operate the modem outside its own home network 
        /// <summary>
        /// AlternativeConfig at 0x003100, XConfigID 31, has four named parameters and one reserved
        /// slot at offset 5.
        /// </summary>
        AltConfigInput = XCONFIGStart | 0x003101,
        AltConfigInterval = XCONFIGStart | 0x003102,
        AltConfigDistance = XCONFIGStart | 0x003103,
        AltConfigEvenMask = XCONFIGStart | 0x003104,
        AltConfigReserverd1 = XCONFIGStart | 0x003105,

        // XConfig DOTASettings
        cmdDOTASettingsReq = XCONFIGStart | 0x003200,  // define all required parameters for DOTA FW Upload
        DOTAServerUser = XCONFIGStart | 0x003201, //FTP User
        DOTAServerPassword = XCONFIGStart | 0x003202, //FTP PW
        DOTAServer = XCONFIGStart | 0x003203, //FTP Server
        DOTAFile = XCONFIGStart | 0x003204, //FTP directry + file
        DOTAStart = XCONFIGStart | 0x003205, //0: off; 1: Start via SMS               

        // XConfig Active Inputs
        cmdActiveInputsPowerDownConfigReq = XCONFIGStart | 0x003300,
        /// <summary>
        /// The ActiveInputs group, XConfigID 33, has a single parameter at offset 1.
        /// </summary>
        ActiveInputsPowerDownConfig = XCONFIGStart | 0x003301,

        // XConfig Generic RS232 Transmission
        cmdRS232TransmisionConfigReq = XCONFIGStart | 0x004500,  // only option 3rd next generation
        /// <summary>
        /// Transmission parameters run from 0x0C004501 to 0x0C004507. The serial settings come
        /// first, in the order baud rate, data bits, parity, stop bits.
        /// </summary>
        RS232TransConfigBaudRate = XCONFIGStart | 0x004501,
        RS232TransConfigDataBits = XCONFIGStart | 0x004502,
        RS232TransConfigParity = XCONFIGStart | 0x004503,
        RS232TransConfigStopBits = XCONFIGStart | 0x004504,
        RS232TransConfigResponseFormat = XCONFIGStart | 0x004505,
        RS232TransConfigAEDFlags = XCONFIGStart | 0x004506,
        RS232TransConfigAEDUserID = XCONFIGStart | 0x004507,

        /// <summary>
        /// The control group at 0x004600 goes with XConfigID.RS232ControllConfig = 46, one above
        /// the transmission group.
        /// </summary>
        cmdRS232ControllConfigReq = XCONFIGStart | 0x004600, // parametes previously: cmdRS232RemCtrlReq CFG_CAT_RS232REMCTRL =199
        RS232ContConfigTimeout = XCONFIGStart | 0x004601,
        RS232ContConfigMaxReceiveLnth = XCONFIGStart | 0x004602,
        RS232ContConfigEndString = XCONFIGStart | 0x004603,
        /// <summary>
        /// Filter entries repeat in threes of string, setting and timeout: filter 1 at offsets 4 to
        /// 6 and filter 2 at 7 to 9, so filter n starts at offset 3n + 1.
        /// </summary>
        RS232ContConfigFilterString1 = XCONFIGStart | 0x004604,
        RS232ContConfigFilterSetting1 = XCONFIGStart | 0x004605,
        RS232ContConfigFilterTimeout1 = XCONFIGStart | 0x004606,
        RS232ContConfigFilterString2 = XCONFIGStart | 0x004607,
        RS232ContConfigFilterSetting2 = XCONFIGStart | 0x004608,
        RS232ContConfigFilterTimeout2 = XCONFIGStart | 0x004609,

        // XConfig RS232 Generator
        cmdRS232GeneratorConfigReq = XCONFIGStart | 0x004700,  // only option 3rd next generation 
        /// <summary>
        /// The generator group at 0x004700, XConfigID 47, has two parameters.
        /// </summary>
        RS232GeneratorConfigRepeatPeriod = XCONFIGStart | 0x004701,
        RS232GeneratorConfigCyclicString = XCONFIGStart | 0x004702,

        // XConfig AED Customer Configuration
        cmdAEDCustomerConfigReq = XCONFIGStart | 0x005100,
        /// <summary>
        /// The AED customer group at 0x005100 goes with XConfigID 51. The three additional event
        /// data entries take consecutive offsets 3 to 5.
        /// </summary>
        AEDCustConfigSWVariants = XCONFIGStart | 0x005101,
        AEDCustConfigIdentSeqExt = XCONFIGStart | 0x005102,
        AEDCustConfigAddEvntData1 = XCONFIGStart | 0x005103,
        AEDCustConfigAddEvntData2 = XCONFIGStart | 0x005104,
        AEDCustConfigAddEvntData3 = XCONFIGStart | 0x005105,
        AEDCustConfigAEDOut1Pattern = XCONFIGStart | 0x005106,
        AEDCustConfigRsrvd = XCONFIGStart | 0x005107,

        // XConfig OneWire
        cmdOneWireConfigReq = XCONFIGStart | 0x005500,  // only option 3rd next generation 
        /// <summary>
        /// Device addresses Dev1 to Dev8 take offsets 2 to 9, so device n is 0x0C005501 + n; for
        /// example, Dev8 = 0x0C005509.
        /// </summary>
        OneWireConfTrigBusScan = XCONFIGStart | 0x005501,
        OneWireConfAdrsDev1 = XCONFIGStart | 0x005502,
        OneWireConfAdrsDev2 = XCONFIGStart | 0x005503,
        OneWireConfAdrsDev3 = XCONFIGStart | 0x005504,
        OneWireConfAdrsDev4 = XCONFIGStart | 0x005505,
        OneWireConfAdrsDev5 = XCONFIGStart | 0x005506,
        OneWireConfAdrsDev6 = XCONFIGStart | 0x005507,
        OneWireConfAdrsDev7 = XCONFIGStart | 0x005508,
        OneWireConfAdrsDev8 = XCONFIGStart | 0x005509,
        /// <summary>
        /// The four timing and scan settings follow the addresses at offsets 0x0A to 0x0D.
        /// </summary>
        OneWireConfStartImplsLgth = XCONFIGStart | 0x00550A,
        OneWireConfReadBackDelay = XCONFIGStart | 0x00550B,
        OneWireConfAutoScanMode = XCONFIGStart | 0x00550C,
        OneWireConfAutoScanTmr = XCONFIGStart | 0x00550D,

        // XConfig SIM List Config
        cmdSIMListReq = XCONFIGStart | 0x006700,
        /// <summary>
        /// The SIM list group is at 0x006700, XConfigID 67. SIMListGeneralProviderSelection at
        /// 0x0C006707 is a different ID from ProviderListConfGeneralProviderSelection at
        /// 0x0C006801.
        /// </summary>
        SIMListListIndex = XCONFIGStart | 0x006701,
        SIMListMCCMNC = XCONFIGStart | 0x006702,
        SIMListAPN = XCONFIGStart | 0x006703,
        SIMListAPNUserName = XCONFIGStart | 0x006704,
        SIMListAPNPass = XCONFIGStart | 0x006705,
        SIMListRoamingDisabled = XCONFIGStart | 0x006706,
        SIMListGeneralProviderSelection = XCONFIGStart | 0x006707,

        // XConfig SIM List Configuration
        cmdProviderListConfReq = XCONFIGStart | 0x006800,
        /// <summary>
        /// This group at 0x006800 sits between the SIM list at 0x006700 and the provider list at
        /// 0x006900, matching XConfigID 67, 68 and 69.
        /// </summary>
        ProviderListConfGeneralProviderSelection = XCONFIGStart | 0x006801,
        ProviderListConfGeneralRsvd = XCONFIGStart | 0x006802,
        ProviderListConfGeneralProviderListType = XCONFIGStart | 0x006803,
        ProviderListConfGeneralListErase = XCONFIGStart | 0x006804,

        /// <summary>
        /// Provider entries are the group base plus their index, so ProviderListPrvdrN = 0x0C006900
        /// + N. The last one, N = 128, is 0x0C006980, still below the next group base 0x0C007000.
        /// </summary>
        cmdProviderListReq = XCONFIGStart | 0x006900,
        /// <summary>
        /// Adding to cmdProviderListReq gives the same value as OR-ing would, because the base's
        /// low byte is zero and every index up to 128 (0x80) fits in that byte.
        /// </summary>
        ProviderListPrvdr1 = cmdProviderListReq + 1,
        ProviderListPrvdr2 = cmdProviderListReq + 2,
        ProviderListPrvdr3 = cmdProviderListReq + 3,
        ProviderListPrvdr4 = cmdProviderListReq + 4,
        ProviderListPrvdr5 = cmdProviderListReq + 5,
        ProviderListPrvdr6 = cmdProviderListReq + 6,
        ProviderListPrvdr7 = cmdProviderListReq + 7,
        ProviderListPrvdr8 = cmdProviderListReq + 8,
        ProviderListPrvdr9 = cmdProviderListReq + 9,
        ProviderListPrvdr10 = cmdProviderListReq + 10,
        ProviderListPrvdr11 = cmdProviderListReq + 11,
        ProviderListPrvdr12 = cmdProviderListReq + 12,
        ProviderListPrvdr13 = cmdProviderListReq + 13,
        ProviderListPrvdr14 = cmdProviderListReq + 14,
        ProviderListPrvdr15 = cmdProviderListReq + 15,
        ProviderListPrvdr16 = cmdProviderListReq + 16,
        ProviderListPrvdr17 = cmdProviderListReq + 17,
        ProviderListPrvdr18 = cmdProviderListReq + 18,
        ProviderListPrvdr19 = cmdProviderListReq + 19,
        ProviderListPrvdr20 = cmdProviderListReq + 20,
        ProviderListPrvdr21 = cmdProviderListReq + 21,
        ProviderListPrvdr22 = cmdProviderListReq + 22,
        ProviderListPrvdr23 = cmdProviderListReq + 23,
        ProviderListPrvdr24 = cmdProviderListReq + 24,
        ProviderListPrvdr25 = cmdProviderListReq + 25,
        ProviderListPrvdr26 = cmdProviderListReq + 26,
        ProviderListPrvdr27 = cmdProviderListReq + 27,
        ProviderListPrvdr28 = cmdProviderListReq + 28,
        ProviderListPrvdr29 = cmdProviderListReq + 29,
        ProviderListPrvdr30 = cmdProviderListReq + 30,
        ProviderListPrvdr31 = cmdProviderListReq + 31,
        ProviderListPrvdr32 = cmdProviderListReq + 32,
        ProviderListPrvdr33 = cmdProviderListReq + 33,
        ProviderListPrvdr34 = cmdProviderListReq + 34,
        ProviderListPrvdr35 = cmdProviderListReq + 35,
        ProviderListPrvdr36 = cmdProviderListReq + 36,
        ProviderListPrvdr37 = cmdProviderListReq + 37,
        ProviderListPrvdr38 = cmdProviderListReq + 38,
        ProviderListPrvdr39 = cmdProviderListReq + 39,
        ProviderListPrvdr40 = cmdProviderListReq + 40,
        ProviderListPrvdr41 = cmdProviderListReq + 41,
        ProviderListPrvdr42 = cmdProviderListReq + 42,
        ProviderListPrvdr43 = cmdProviderListReq + 43,
        ProviderListPrvdr44 = cmdProviderListReq + 44,
        ProviderListPrvdr45 = cmdProviderListReq + 45,
        ProviderListPrvdr46 = cmdProviderListReq + 46,
        ProviderListPrvdr47 = cmdProviderListReq + 47,
        ProviderListPrvdr48 = cmdProviderListReq + 48,
        ProviderListPrvdr49 = cmdProviderListReq + 49,
        ProviderListPrvdr50 = cmdProviderListReq + 50,
        ProviderListPrvdr51 = cmdProviderListReq + 51,
        ProviderListPrvdr52 = cmdProviderListReq + 52,
        ProviderListPrvdr53 = cmdProviderListReq + 53,
        ProviderListPrvdr54 = cmdProviderListReq + 54,
        ProviderListPrvdr55 = cmdProviderListReq + 55,
        ProviderListPrvdr56 = cmdProviderListReq + 56,
        ProviderListPrvdr57 = cmdProviderListReq + 57,
        ProviderListPrvdr58 = cmdProviderListReq + 58,
        ProviderListPrvdr59 = cmdProviderListReq + 59,
        ProviderListPrvdr60 = cmdProviderListReq + 60,
        ProviderListPrvdr61 = cmdProviderListReq + 61,
        ProviderListPrvdr62 = cmdProviderListReq + 62,
        ProviderListPrvdr63 = cmdProviderListReq + 63,
        ProviderListPrvdr64 = cmdProviderListReq + 64,
        /// <summary>
        /// Entries continue one per index with no gaps. An index above 128 needs a new member,
        /// because no value past 0x0C006980 is defined.
        /// </summary>
        ProviderListPrvdr65 = cmdProviderListReq + 65,
        ProviderListPrvdr66 = cmdProviderListReq + 66,
        ProviderListPrvdr67 = cmdProviderListReq + 67,
        ProviderListPrvdr68 = cmdProviderListReq + 68,
        ProviderListPrvdr69 = cmdProviderListReq + 69,
        ProviderListPrvdr70 = cmdProviderListReq + 70,
        ProviderListPrvdr71 = cmdProviderListReq + 71,
        ProviderListPrvdr72 = cmdProviderListReq + 72,
        ProviderListPrvdr73 = cmdProviderListReq + 73,
        ProviderListPrvdr74 = cmdProviderListReq + 74,
        ProviderListPrvdr75 = cmdProviderListReq + 75,
        ProviderListPrvdr76 = cmdProviderListReq + 76,
        ProviderListPrvdr77 = cmdProviderListReq + 77,
        ProviderListPrvdr78 = cmdProviderListReq + 78,
        ProviderListPrvdr79 = cmdProviderListReq + 79,
        ProviderListPrvdr80 = cmdProviderListReq + 80,
        ProviderListPrvdr81 = cmdProviderListReq + 81,
        ProviderListPrvdr82 = cmdProviderListReq + 82,
        ProviderListPrvdr83 = cmdProviderListReq + 83,
        ProviderListPrvdr84 = cmdProviderListReq + 84,
        ProviderListPrvdr85 = cmdProviderListReq + 85,
        ProviderListPrvdr86 = cmdProviderListReq + 86,
        ProviderListPrvdr87 = cmdProviderListReq + 87,
        ProviderListPrvdr88 = cmdProviderListReq + 88,
        ProviderListPrvdr89 = cmdProviderListReq + 89,
        ProviderListPrvdr90 = cmdProviderListReq + 90,
        ProviderListPrvdr91 = cmdProviderListReq + 91,
        ProviderListPrvdr92 = cmdProviderListReq + 92,
        ProviderListPrvdr93 = cmdProviderListReq + 93,
        ProviderListPrvdr94 = cmdProviderListReq + 94,
        ProviderListPrvdr95 = cmdProviderListReq + 95,
        ProviderListPrvdr96 = cmdProviderListReq + 96,
        ProviderListPrvdr97 = cmdProviderListReq + 97,
        ProviderListPrvdr98 = cmdProviderListReq + 98,
        ProviderListPrvdr99 = cmdProviderListReq + 99,
        ProviderListPrvdr100 = cmdProviderListReq + 100,
        ProviderListPrvdr101 = cmdProviderListReq + 101,
        ProviderListPrvdr102 = cmdProviderListReq + 102,
        ProviderListPrvdr103 = cmdProviderListReq + 103,
        ProviderListPrvdr104 = cmdProviderListReq + 104,
        ProviderListPrvdr105 = cmdProviderListReq + 105,
        ProviderListPrvdr106 = cmdProviderListReq + 106,
        ProviderListPrvdr107 = cmdProviderListReq + 107,
        ProviderListPrvdr108 = cmdProviderListReq + 108,
        ProviderListPrvdr109 = cmdProviderListReq + 109,
        ProviderListPrvdr110 = cmdProviderListReq + 110,
        ProviderListPrvdr111 = cmdProviderListReq + 111,
        ProviderListPrvdr112 = cmdProviderListReq + 112,
        ProviderListPrvdr113 = cmdProviderListReq + 113,
        ProviderListPrvdr114 = cmdProviderListReq + 114,
        ProviderListPrvdr115 = cmdProviderListReq + 115,
        ProviderListPrvdr116 = cmdProviderListReq + 116,
        ProviderListPrvdr117 = cmdProviderListReq + 117,
        ProviderListPrvdr118 = cmdProviderListReq + 118,
        ProviderListPrvdr119 = cmdProviderListReq + 119,
        ProviderListPrvdr120 = cmdProviderListReq + 120,
        ProviderListPrvdr121 = cmdProviderListReq + 121,
        ProviderListPrvdr122 = cmdProviderListReq + 122,
        ProviderListPrvdr123 = cmdProviderListReq + 123,
        ProviderListPrvdr124 = cmdProviderListReq + 124,
        ProviderListPrvdr125 = cmdProviderListReq + 125,
        ProviderListPrvdr126 = cmdProviderListReq + 126,
        ProviderListPrvdr127 = cmdProviderListReq + 127,
        /// <summary>
        /// This is the last provider slot; Enum.IsDefined is false for 0x0C006981.
        /// </summary>
        ProviderListPrvdr128 = cmdProviderListReq + 128,

        // XConfig GSMMonitorMessageConfig
        cmdGSMMonitorMessageReq = XCONFIGStart | 0x007000,  // FMT+VAA
        /// <summary>
        /// The GSM monitor group at 0x007000, XConfigID 70, has three parameters at offsets 1 to 3.
        /// </summary>
        GSMMonitorMessageSendFlags = XCONFIGStart | 0x007001,
        GSMMonitorMessageMask = XCONFIGStart | 0x007002,
        GSMMonitorMessageInterval = XCONFIGStart | 0x007003,

        // XConfig OneWireExtConfig
        cmdOneWireExtConfReq = XCONFIGStart | 0x025500,  // only option 3rd next generation 
        /// <summary>
        /// The OneWireExt base 0x025500 is the OneWire base 0x005500 plus 0x020000. Its XConfigID,
        /// 255, is the OneWire value 55 with a leading 2.
        /// </summary>
        OneWireExtConfSensMapping = XCONFIGStart | 0x025501,
        OneWireExtConfAEDEvntsFlgs = XCONFIGStart | 0x025502,
        /// <summary>
        /// Sens1 to Sens8 take offsets 3 to 0x0A, so sensor n is 0x0C025502 + n. The flags entry
        /// follows at 0x0B.
        /// </summary>
        OneWireExtConfOffsetSens1 = XCONFIGStart | 0x025503,
        OneWireExtConfOffsetSens2 = XCONFIGStart | 0x025504,
        OneWireExtConfOffsetSens3 = XCONFIGStart | 0x025505,
        OneWireExtConfOffsetSens4 = XCONFIGStart | 0x025506,
        OneWireExtConfOffsetSens5 = XCONFIGStart | 0x025507,
        OneWireExtConfOffsetSens6 = XCONFIGStart | 0x025508,
        OneWireExtConfOffsetSens7 = XCONFIGStart | 0x025509,
        OneWireExtConfOffsetSens8 = XCONFIGStart | 0x02550A,
        OneWireExtConfOffsetFlags = XCONFIGStart | 0x02550B,

        // XConfig GeneralConfCAN
        cmdGeneralConfCANReq = XCONFIGStart | 0x047000,
        /// <summary>
        /// In this group every parameter carries the cmd prefix, not only the group request at
        /// 0x047000, so the prefix alone does not mark a group base here.
        /// </summary>
        cmdGeneralConfCANBaudeRate = XCONFIGStart | 0x047001,
        cmdGeneralConfCANEndian = XCONFIGStart | 0x047002,
        cmdGeneralConfCANAEDUserID = XCONFIGStart | 0x047003,
        cmdGeneralConfCANMsgIDMask = XCONFIGStart | 0x047004,
        cmdGeneralConfCANreserved = XCONFIGStart | 0x047005,
        cmdGeneralConfCANListErase = XCONFIGStart | 0x047006,

        // XConfig ParamListCAN
        cmdParamListCANReq = XCONFIGStart | 0x047100,
        /// <summary>
        /// The ParamListCAN group at 0x047100 (XConfigID 471) holds ten parameters at offsets 1 to
        /// 0x0A.
        /// </summary>
        cmdParamListCANListIdx = XCONFIGStart | 0x047101,
        cmdParamListCANReserved = XCONFIGStart | 0x047102,
        cmdParamListCANMsgID = XCONFIGStart | 0x047103,
        cmdParamListCANPosInBts = XCONFIGStart | 0x047104,
        cmdParamListCANLngtInBts = XCONFIGStart | 0x047105,
        cmdParamListCANValidTH = XCONFIGStart | 0x047106,
        cmdParamListCANValidityType = XCONFIGStart | 0x047107,
        cmdParamListCANMatchVal = XCONFIGStart | 0x047108,
        cmdParamListCANMatchPosInBts = XCONFIGStart | 0x047109,
        cmdParamListCANMatchLnthInBts = XCONFIGStart | 0x04710A,

        // XConfig IPX Password -- Don't use as the value from GET request is random! Use by setting only
        cmdIPXPasswordReq = XCONFIGStart | 0x090100,
        /// <summary>
        /// 0x0C090101 is the highest ConfigID value. Its group 0x090100 goes with
        /// XConfigID.IPXPasswordSetup = 901.
        /// </summary>
        IPXPassword = XCONFIGStart | 0x090101,

    }

    /// <summary>
    /// Defines the type of the <see cref="TrackingDevices.Telic.Configuration.ConfigID"/>.
    /// </summary>
    internal enum ConfigType {
        /// <summary>
        /// CONFIG, AREA and IPCONFIG have zero low 24 bits, so ConfigID can OR in an offset without
        /// changing the base. StatusReq and MoniReq are complete IDs that ConfigID uses unchanged.
        /// The public ConfigID can use this internal enum because each cast in its initializers is
        /// a compile-time constant.
        /// </summary>
        CONFIG = 0x01000000,
        StatusReq = 0x04200001,
        MoniReq = 0x07200001,
        AREA = 0x0A000000,
        IPCONFIG = 0x0B000000
    }

    /// <summary>
    /// Validity of the configuration parameter.
    /// </summary>
    public enum ConfigPairValidity {
        /// <summary>
        /// Value is valid.
        /// </summary>
        Valid = 0,
        /// <summary>
        /// Parameter is invalid (value is out of bounds).
        /// </summary>
        InvalidParam = -1,
        /// <summary>
        /// ID is not supported.
        /// </summary>
        ConfigIDNotSupported = -2
    }
}

namespace TrackingDevices.Velmefen.Configuration.XConfigs {
    /// <summary>
    /// Possible sub commands for ConfigID.cmdAreq/ConfigID.cmdSet
    /// </summary>
    public enum XConfigID {
        /// <summary>
        /// Each value matches its ConfigID group when the group's hex digits above the low byte are
        /// read as decimal; for example, ProductConfiguration = 10 goes with base 0x001000, and
        /// SIMList = 67 goes with 0x006700.
        /// </summary>
        ProductConfiguration = 10,
        TimerConfiguration = 11,
        SystemSetup = 12,
        AlarmTracking = 14,
        InputLogic = 19,
        ForeignConfig = 30,
        AlternativeConfig = 31,
        RS232TransmisionConfig = 45,
        RS232ControllConfig = 46,
        RS232GeneratorConfig = 47,
        AEDCustomerConfiguration = 51,
        OneWireConfig = 55,
        SIMList = 67,
        ProviderListConf = 68,
        ProviderList = 69,
        GSMMonitorMessageConfig = 70,
        /// <summary>
        /// Under the same reading, 255 matches the OneWireExt base 0x025500.
        /// </summary>
        OneWireExtConfig = 255,
        /// <summary>
        /// 901 matches the IPX password base 0x090100.
        /// </summary>
        IPXPasswordSetup = 901,
        /// <summary>
        /// The CAN entries are listed out of numeric order. Each value is explicit, so declaration
        /// order affects no value.
        /// </summary>
        ParamListCAN = 471,
        GeneralConfCAN = 470,
        /// <summary>
        /// DOTA = 32 and ActiveInputs = 33 match the ConfigID bases 0x003200 and 0x003300.
        /// </summary>
        DOTA = 32,
        ActiveInputs = 33
    }
}
