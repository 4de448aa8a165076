/*
 * Builds the tool's list of configuration containers from the profile descriptions that
 * WelvoViaMainWindow exposes, with one converter method per profile kind. LoadConfiguration runs
 * the converters in a fixed order, and each one appends to the same list. Every converter creates
 * a container through ContainerConfigurationFactory, fills its SupportedConfigurationFields with
 * ConfigID-to-string dictionaries and copies the profile name. No state is kept between calls.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ConfigToolGUI.ProfilesDescriptions;
using ConfigToolGUI.Tabs;
using TrackingDevices.Velmefen.Configuration;

namespace ConfigToolGUI
{
    /// <summary>
    /// Implements IConfigurationLoader and has no fields, so each LoadConfiguration call builds a
    /// fresh list.
    /// </summary>
    class LoadConfigurationFromOldSolution : IConfigurationLoader
    {
        /// <summary>
        /// The call order below fixes the order of groups in the returned list: network, server,
        /// common, area, CAN, RS232, XConfig. Within a group, containers follow the order in which
        /// the description source returns profiles.
        /// </summary>
        public List<ContainerConfigurationBase> LoadConfiguration()
        {
            var configuration = new List<ContainerConfigurationBase>();

            LoadNetworkConfigurations(configuration);
            LoadServerConfigurations(configuration);
            LoadCommonConfigurations(configuration);
            LoadAreaConfigurations(configuration);
            LoadCanConfigurations(configuration);
            LoadRs232Configuration(configuration);
            LoadXconfigConfiguration(configuration);

            return configuration;
        }

        /// <summary>
        /// Each XConfig profile becomes one container holding a single dictionary copied from its
        /// xpertSettings pairs. If two pairs share a key, the indexer assignment lets the later
        /// value replace the earlier one.
        /// </summary>
        private void LoadXconfigConfiguration(List<ContainerConfigurationBase> configuration)
        {
            var profilesSettings = WelvoViaMainWindow.GetXConfigDescriptions();

            foreach (var profileSettings in profilesSettings)
            {
                var container = ContainerConfigurationFactory.CreateConfigurationContainer(ContainerConfigurationTypes.XConfigConfiguration);
                // CAN and area containers set IsIndexed to true and number their dictionaries,
                // while XConfig and RS232 containers hold one unnumbered dictionary.
                container.IsIndexed = false;

                var descriptions = new SerializableDictionary<ConfigID, string>();

                foreach (var xpertDescription in profileSettings.xpertSettings)
                {
                    descriptions[xpertDescription.key] = xpertDescription.value;
                }
                container.SupportedConfigurationFields.Add(descriptions);
                container.ProfileName = profileSettings.profileName;
                container.IsPredefined = profileSettings.isPredefined;
                container.IsUsed = false;
                configuration.Add(container);
            }
        }
        /// <summary>
        /// Does the same conversion as the XConfig loader and differs only in the description
        /// source and the container type requested from the factory.
        /// </summary>
        private void LoadRs232Configuration(List<ContainerConfigurationBase> configuration)
        {
            var profilesSettings = WelvoViaMainWindow.GetRs232Descriptions();

            foreach (var profileSettings in profilesSettings)
            {
                var container = ContainerConfigurationFactory.CreateConfigurationContainer(ContainerConfigurationTypes.Rs232Configuration);
                container.IsIndexed = false;  
                
                var descriptions = new SerializableDictionary<ConfigID, string>();

                foreach (var xpertDescription in profileSettings.xpertSettings)
                { 
                    descriptions[xpertDescription.key] = xpertDescription.value;
                }
                container.SupportedConfigurationFields.Add(descriptions);
                container.ProfileName = profileSettings.profileName;
                container.IsPredefined = profileSettings.isPredefined;
                container.IsUsed = false;
                configuration.Add(container);
            }
        }
        /// <summary>
        /// Each CAN device type becomes one indexed container with one dictionary per entry in
        /// CanParametersList, so a type with no entries still yields a container with no field
        /// sets.
        /// </summary>
        private void LoadCanConfigurations(List<ContainerConfigurationBase> configuration)
        {
            var profilesSettings = WelvoViaMainWindow.GetCanDescriptions();
            // Numbers the dictionaries within one container. Because it is reset after each
            // container, a first type with three entries gets list indices "1", "2", "3" and the
            // next type starts again at "1".
            var matchParameterUniquenessCounter = 1;

            foreach (var cDeviceType in profilesSettings)
            {
                var container = ContainerConfigurationFactory.CreateConfigurationContainer(ContainerConfigurationTypes.CanConfiguration);
                container.IsIndexed = true;

                foreach (var canParameterList in cDeviceType.CanParametersList)
                {
                    var descriptions = new SerializableDictionary<ConfigID, string>();

                    // The post-increment stores the current value and then advances the counter.
                    // The remaining fields are copied unchanged as strings from the parameter
                    // entry.
                    descriptions[ConfigID.cmdParamListCANListIdx] = matchParameterUniquenessCounter++.ToString(CultureInfo.InvariantCulture);
                    descriptions[ConfigID.cmdParamListCANLngtInBts] = canParameterList.LenInBts;
                    descriptions[ConfigID.cmdParamListCANMatchLnthInBts] = canParameterList.MatchLenInBts;
                    descriptions[ConfigID.cmdParamListCANMatchPosInBts] = canParameterList.MatchPosInBts;
                    descriptions[ConfigID.cmdParamListCANMsgID] = canParameterList.CanMessageId;
                    descriptions[ConfigID.cmdParamListCANPosInBts] = canParameterList.PosInBts;
                    descriptions[ConfigID.cmdParamListCANValidTH] = canParameterList.ValidTh;
                    descriptions[ConfigID.cmdParamListCANValidityType] = canParameterList.ValidityType;
                    descriptions[ConfigID.cmdParamListCANMatchVal] = canParameterList.MatchVal;

                    container.SupportedConfigurationFields.Add(descriptions);
                }
                container.ProfileName = cDeviceType.ProfilName;
                container.IsPredefined = cDeviceType.IsPredefined;
                container.IsUsed = false;
                configuration.Add(container);
                // The reset happens after the container is added, so the next device type's
                // numbering begins at 1.
                matchParameterUniquenessCounter = 1;
            }
        }
        /// <summary>
        /// Builds indexed area containers the same way as the CAN loader: one container per profile
        /// in allProfiles and one dictionary per area, with AreaIdentifier numbered from 1 within
        /// each profile.
        /// </summary>
        private void LoadAreaConfigurations(List<ContainerConfigurationBase> configuration)
        {
            var areaProfiles = WelvoViaMainWindow.GetAreaDescriptions();
            var areaUniquenessCounter = 1;

            foreach (var aProfiles in areaProfiles.allProfiles)
            {
                var container = ContainerConfigurationFactory.CreateConfigurationContainer(ContainerConfigurationTypes.AreaConfiguration);
                container.IsIndexed = true;

                foreach (var areas in aProfiles.areas)
                {
                    var descriptions = new SerializableDictionary<ConfigID, string>();

                    descriptions[ConfigID.AreaIdentifier] = areaUniquenessCounter++.ToString(CultureInfo.InvariantCulture);
                    // Numeric area values are formatted with the invariant culture, so the text
                    // does not depend on the machine's locale.
                    descriptions[ConfigID.AreaAHalfSideLength] = areas.AHalfSideLength.ToString(CultureInfo.InvariantCulture);
                    descriptions[ConfigID.AreaBHalfSideLenght] = areas.BHalfSideLength.ToString(CultureInfo.InvariantCulture);
                    descriptions[ConfigID.AreaCenterLatitude] = areas.CenterLatitude.ToString(CultureInfo.InvariantCulture);
                    descriptions[ConfigID.AreaCenterLongitude] = areas.CenterLongitude.ToString(CultureInfo.InvariantCulture);

                    container.SupportedConfigurationFields.Add(descriptions);
                }
                container.ProfileName = aProfiles.profileName;
                container.IsPredefined = aProfiles.isPredefined;
                container.IsUsed = false;
                configuration.Add(container);
                areaUniquenessCounter = 1;
            }
        }
        /// <summary>
        /// Returns a twelve-character digit mask with one character per position listed below.
        /// Without UseExtendedConfig the default string comes back unchanged. With it, positions 0,
        /// 1, 6 and 7 are overwritten and every other position keeps its default digit.
        /// </summary>
        private System.Text.StringBuilder BuildDataLogingControlMaskField(CommonDeviceDescription cDDe)
        {
            //0: time interval           x=1..8 (0..7)
            //1: Distance interval       x=1..8 (0..7)
            //2: Cornering               x=2           (0..2)
            //3: Air Quality             x=0          ( 0..2)
            //4: Temperature             x=0          ( 0..2)
            //5: motion detection        x=0                   (0..2)
            //6: CAN Messages            x=0          ( 0..2)
            //7: SMS Communicationmask   x=0          ( 0..3)
            //8: State of Charge for battery ( 0..7     FW 1.1 )
            //9: state change mask       (0..15    FW 2.0 )
            //10: Ouput Mask             (0..7     FW 3.0 )

            var mask = new System.Text.StringBuilder("220000000000");

            if (cDDe.UseExtendedConfig)
            {
                // Interval and distance are stored as value plus one, so 0 becomes '1' and 7
                // becomes '8'. Only the first character of the formatted number is kept, so a sum
                // of 10 or more is written as its leading digit.
                mask[0] = (cDDe.DataLogingControlInterval + 1).ToString(CultureInfo.InvariantCulture)[0];
                mask[1] = (cDDe.DataLogingControlDistance + 1).ToString(CultureInfo.InvariantCulture)[0];
                // Position 6 takes the first character of the DataLogingConfig6 string as it is,
                // with no range conversion.
                mask[6] = cDDe.DataLogingConfig6[0];

                // Bit 0 marks SMS fallback for distance and interval and bit 1 marks it for
                // events, giving 0 to 3. With both flags set, 1 + 2 = 3 is written as '3'.
                int sBitMask = 0;
                if (cDDe.IsSMSAsFallbackDistAndInt) sBitMask++;
                if (cDDe.IsSMSAsFallbackEvnts) sBitMask += 2;

                mask[7] = sBitMask.ToString(CultureInfo.InvariantCulture)[0];
            }

            return mask;
        }

        /// <summary>
        /// Each common profile becomes one container with a single dictionary. IsIndexed is not
        /// assigned here.
        /// </summary>
        private void LoadCommonConfigurations(List<ContainerConfigurationBase> configuration)
        {
            var profilesSettings = WelvoViaMainWindow.GetCommonDescriptions();

            foreach (var profileSettings in profilesSettings)
            {

                var container = ContainerConfigurationFactory.CreateConfigurationContainer(ContainerConfigurationTypes.BasicConfiguration);
                var descriptions = new SerializableDictionary<ConfigID, string>();

                descriptions[ConfigID.trackInterval] = profileSettings.Interval.ToString(CultureInfo.InvariantCulture);
                descriptions[ConfigID.trackDistance] = profileSettings.Distance.ToString(CultureInfo.InvariantCulture);

                // The event log mask is derived by BuildDataLogingControlMaskField from several
                // profile flags rather than copied from one property.
                descriptions[ConfigID.eventLogCtrlMask] = BuildDataLogingControlMaskField(profileSettings).ToString();

                descriptions[ConfigID.sysOpmode] = profileSettings.OperatingMode;
                descriptions[ConfigID.eventMask] = profileSettings.EventMask;

                // Mileage is written only when OverWriteMileage is set. Otherwise the trackMilage
                // key is absent from the dictionary rather than present with an empty value.
                if (profileSettings.OverWriteMileage)
                {
                    descriptions[ConfigID.trackMilage] = profileSettings.Mileage.ToString(); ;
                }

                descriptions[ConfigID.eventFixedMsgTime1] = profileSettings.DailyMessageTime1.ToString();
                descriptions[ConfigID.eventFixedMsgTime2] = profileSettings.DailyMessageTime2.ToString();
                descriptions[ConfigID.eventFixedMsgTime3] = profileSettings.DailyMessageTime3.ToString();
                descriptions[ConfigID.eventRoutineInterval] = profileSettings.routineMessageHoursInterval.ToString();
                descriptions[ConfigID.sysSensivityLvl] = profileSettings.MotionSensitivity.ToString();
                descriptions[ConfigID.sysStationaryDctTime] = profileSettings.StationaryDetectionTime.ToString();

                descriptions[ConfigID.eventDirChgAngle] = profileSettings.Direction.ToString();
                descriptions[ConfigID.eventMinSpeedDirChg] = profileSettings.MinimumSpeed.ToString();

                container.SupportedConfigurationFields.Add(descriptions);

                container.ProfileName = profileSettings.profileName;
                container.IsPredefined = profileSettings.isPredefined;
                container.IsUsed = false;
                configuration.Add(container);
            }
        }
        /// <summary>
        /// Each IP profile becomes one server container, and after the loop only the last container
        /// created is marked active. With three profiles, only the third gets IsActive set here,
        /// and the others keep whatever the factory gave them. IsPredefined is not assigned.
        /// </summary>
        static void LoadServerConfigurations(ICollection<ContainerConfigurationBase> configuration)
        {
            var profilesSettings = WelvoViaMainWindow.GetIpDescriptions();

            // Tracks the most recently added container so that the active flag is set once after
            // the loop.
            ContainerConfigurationBase lastServerContainer = null;

            foreach (var ipDescription in profilesSettings)
            {
                var container = ContainerConfigurationFactory.CreateConfigurationContainer(ContainerConfigurationTypes.ServerConfiguration);
                var descriptions = new SerializableDictionary<ConfigID, string>();

                descriptions[ConfigID.comServerAdress] = ipDescription.IPAddress;
                descriptions[ConfigID.comServerPort] = ipDescription.port.ToString(CultureInfo.InvariantCulture);
                descriptions[ConfigID.comIPMode] = ipDescription.mode.ToString(CultureInfo.InvariantCulture);
                descriptions[ConfigID.phoneWelvoVia] = ipDescription.WelvoVia;

                container.SupportedConfigurationFields.Add(descriptions);

                container.ProfileName = ipDescription.profileName;
                container.IsUsed = false;

                configuration.Add(container);
                lastServerContainer = container;
            }

            // When there are no server profiles, no container is marked active.
            if (lastServerContainer != null)
            {
                lastServerContainer.IsActive = true;
            }
        }

        /// <summary>
        /// Each APN profile becomes one network container with the user, APN and password copied as
        /// strings. Unlike most loaders here, it assigns neither IsUsed nor IsPredefined.
        /// </summary>
        static void LoadNetworkConfigurations(ICollection<ContainerConfigurationBase> configuration)
        {
            var profilesSettings = WelvoViaMainWindow.GetApnDescriptions();

            foreach (var apnDescription in profilesSettings)
            {
                var container = ContainerConfigurationFactory.CreateConfigurationContainer(ContainerConfigurationTypes.NetworkConfiguration);
                var descriptions = new SerializableDictionary<ConfigID, string>();

                descriptions[ConfigID.comAPNUsername] = apnDescription.APNUser;
                descriptions[ConfigID.comAPNIP] = apnDescription.APN;
                descriptions[ConfigID.comAPNPassword] = apnDescription.APNPassword;

                container.SupportedConfigurationFields.Add(descriptions);

                container.ProfileName = apnDescription.profileName;
                configuration.Add(container);
            }
        }
    }
}
