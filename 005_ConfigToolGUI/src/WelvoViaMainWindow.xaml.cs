/*
 * Moves tracker configuration profiles between the device, the GUI and XML files on disk. When
 * config messages arrive, the handler collects the device's IP, basic and area settings, builds
 * local profile copies and matches each against the known profiles. It then selects the matches on
 * the tabs and can create new profiles for the unmatched ones before advancing the communication
 * state machine. Status messages are routed to labels, the map preview, timers and temperature
 * slots. Saving deletes files of removed profiles and writes each user-made profile, plus the
 * shared RS232, CAN and AED lists, to XML. Control updates go through SynchronizeWithGui.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ConfigToolGUI.ProfilesDescriptions;
using WelvoVia.Centaur.CommunicationManagement;
using Devices;
using TrackingDevices.Velmefen;
using TrackingDevices.Velmefen.Configuration;

using MessageBox= System.Windows.MessageBox;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace ConfigToolGUI
{
	/// <summary>
	/// Welvovia - Main window.
	/// </summary>
	public partial class WelvoViaMainWindow : Window
	{
		/// <summary>
		/// Saving profiles whitch are different then predefined profiles.
		/// Profile is identificate by profile type (defines in XMLDescriptionHandler class) and profile name.
		/// All profiles saves into specific files.
		/// </summary>
		private void SaveProfilesToXml()
		{
			// Removed profiles are deleted and their list emptied before any file is written
			// below.
			DeleteRemovedProfilesFromDisk();
            // ToList takes a snapshot of the collection before filtering; predefined profiles are
            // skipped and never written to their own files.
            foreach (APNDescription apnDescription in NetworkTabVM.ApnProfiles.ToList().Where(source => (source.isPredefined == false)))
            {
                if (string.IsNullOrEmpty(apnDescription.FileName))
                {
                    // A file name is given only once, from a type prefix, the profile name and the
                    // current UTC time as text, all passed through MakeValidFileName; later saves
                    // reuse the stored name and overwrite the same file.
                    apnDescription.FileName = MakeValidFileName("conf_apn_" + apnDescription.profileName + "_" + DateTime.UtcNow + ".xml");
                }
			    // The whole profile is written to its own file on each save, whether or not it
			    // changed.
			    XMLDescriptionHandler.SetDataToXml(apnDescription, apnDescription.FileName);
			}

            foreach (IPDescription ipDescription in ServerTabVM.IpProfiles.ToList().Where(source => (source.isPredefined == false)))
            {
                if (string.IsNullOrEmpty(ipDescription.FileName))
                {
                    ipDescription.FileName = MakeValidFileName("conf_ip__" + ipDescription.profileName + "_" + DateTime.UtcNow + ".xml");
                }
                XMLDescriptionHandler.SetDataToXml(ipDescription, ipDescription.FileName);
            }

            foreach (CommonDeviceDescription commonDeviceDescription in CommonTabVM.CommonProfiles.ToList().Where(source => (source.isPredefined == false)))
            {
                if (string.IsNullOrEmpty(commonDeviceDescription.FileName))
                {
                    commonDeviceDescription.FileName = MakeValidFileName("conf_bas_" + commonDeviceDescription.profileName + "_" + DateTime.UtcNow + ".xml");
                }
                XMLDescriptionHandler.SetDataToXml(commonDeviceDescription, commonDeviceDescription.FileName);
            }

			// Area profiles come from _allAreas rather than a tab view model; the same
			// name-once-then-overwrite rule applies.
			foreach (SingleAreaProfile singleAreaProfile in _allAreas.allProfiles.Where(source => source.isPredefined == false))
			{
                if (string.IsNullOrEmpty(singleAreaProfile.FileName))
                {
                    singleAreaProfile.FileName = MakeValidFileName("conf_are_" + singleAreaProfile.profileName + "_" + DateTime.UtcNow + ".xml");
                }
			    XMLDescriptionHandler.SetDataToXml(singleAreaProfile, singleAreaProfile.FileName);
            }

			// Xpert profiles use the "conf_xpe_" prefix and the same per-file scheme as the other
			// user-made profiles.
			foreach (var xprofile in _allXpertSettings.Where(source => (source.isPredefined == false)))
			{
                if (string.IsNullOrEmpty(xprofile.FileName))
                {
                    xprofile.FileName = MakeValidFileName("conf_xpe_" + xprofile.profileName + "_" + DateTime.UtcNow + ".xml");
                }
			    XMLDescriptionHandler.SetDataToXml(xprofile, xprofile.FileName);
			}

            // The RS232, CAN and AED settings are each kept in one shared file that is written whole on
            // every save, with no per-profile files.
            XMLDescriptionHandler.SetDataToXml(_allRS232XpertSettings, XMLDescriptionHandler.Rs232XpertProfilesName);
            XMLDescriptionHandler.SetDataToXml(_allCanDescriptions, XMLDescriptionHandler.CanProfilesFileName);
            // The AED list is snapshotted with ToList before it is written, like the per-profile
            // loops above.
            XMLDescriptionHandler.SetDataToXml(AedTabVM.AedProfiles.ToList(), XMLDescriptionHandler.AedProfilesFileName);
		}

		/// <summary>
		/// Deletes the file behind each profile in _deletedProfiles whose path, from
		/// GetPathToDataFile, exists on disk.
		/// </summary>
		private void DeleteRemovedProfilesFromDisk()
		{
            // A profile whose file is already gone is skipped, so deleting a never-saved profile
            // causes no error.
            foreach (var deletedProfile in _deletedProfiles.Where(deletedProfile => File.Exists(GetPathToDataFile(deletedProfile))))
		    {
		        // An IOException such as a locked file is swallowed so one failed delete does not
		        // stop the save; that file stays on disk.
		        try
		        {
		            File.Delete(GetPathToDataFile(deletedProfile));
		        }
		        catch (IOException)
		        {
		        }
		    }

            // The list is cleared even after failed deletes, so those deletions are not tried
            // again on the next save.
            _deletedProfiles.Clear();
		}

		#region internal event handling
		/// <summary>
		/// Event handling metod for CommunicatorDeviceMsgReceived event
		/// </summary>
		/// <param name="sender">Event source</param>
        /// <param name="e">Event details</param>
        private void ConfigCommunicatorDeviceMsgReceived(object sender, DeviceMsgReceivedEventArgs e)
        {
            // While areas are being downloaded and both IP and basic config are in, each incoming
            // message asks the device for the area at _queringFollowingArea and empties the local
            // area list.
            if(_downloadingAreasFromDeviceInitialized && _ipConfigDownloaded &&
               _commonConfigDownloaded)
            {
                // The request comes before the payload check below, so it is sent for any incoming
                // message, status ones included.
                ProvokeReceiveAreaConfig(_queringFollowingArea);
                _localCopyAreaConfigFromDevice.Clear();
            }

            // The parsed message is either a status or a config message; the two casts pick which
            // branch below handles it.
            var receivedPayload = e.Payload.ParsedMessage as VelmefenMessage;
            var receivedStatus = e.Payload.ParsedMessage as VelmefenStatus;
            if (receivedStatus != null)
            {
                ShowStatusOnGui(e);
            }
            else if (receivedPayload != null)
            {
                var messagePayload = receivedPayload.Payload;
                // Each config type is taken only until its downloaded flag is set; later copies of
                // the same config are ignored.
                if (messagePayload is IPConfig && !_ipConfigDownloaded) HandleIncomingIpConfig(receivedPayload);
                else if (messagePayload is BasicConfig && !_commonConfigDownloaded) HandleIncomingBasicConfig(receivedPayload);
                else if (messagePayload is AreaConfig && !_areaConfigDownloaded)
                {
                    // Clearing this flag stops the top of the handler from requesting areas again
                    // and clearing the list for the following messages.
                    _downloadingAreasFromDeviceInitialized = false; 
                    HandleIncomingAreaConfigs(receivedPayload);
                    // The area index advances after the handler has already sent its next request.
                    _queringFollowingArea++;
                }
            }

            // Profile matching runs only in the two requesting states; in other states messages
            // only update the flags and the status display.
            if (_communicationStateMachine.GetCurrentState() == CommunicationState.ManualRequesting ||
                _communicationStateMachine.GetCurrentState() == CommunicationState.FirstRequesting)
            {
                // All three flags must be set: IP and basic config are stored on arrival, and area
                // download ends when a zero-size area arrives.
                if (_ipConfigDownloaded && _commonConfigDownloaded && _areaConfigDownloaded)
                {
                    var areaConfigRecognized = false;

                    // The common copy is made anew first, so the IP copy's TCP timeout lands in it.
                    CreateLocalCopyCommonConfigFromDevice();
                    CreateLocalCopyIpConfigFromDevice();
                    CreateLocalCopyApnConfigFromDevice();

                    // Each check compares the device copy with the known profiles and, on a match,
                    // takes the known profile's name or instance.
                    bool ipProfileRecognizedOnGui = IsIpProfileKnown();
                    bool apnProfileRecognizedOnGui = IsApnProfileKnown();
                    bool commonDeviceProfilRecognizedOnGui = IsCommonDeviceProfilKnown();
                    // areaConfigRecognized starts false and is set by reference; the returned
                    // profile only carries a name, used when recognized.
                    SingleAreaProfile profileOfDetectedAreas = RecognizeAreaProfile(ref areaConfigRecognized);

                    //Showing profiles which are recognized on config tool and automatically loaded from device
                    var messageBoxInfoBuilder = new StringBuilder();
                    if (commonDeviceProfilRecognizedOnGui)
                    {
                        messageBoxInfoBuilder.Append("Device profile: " + _localCopyConfigFromDevice + "\r\n");
                        // After IsCommonDeviceProfilKnown the local copy is the list's own
                        // instance, so this selects the existing item.
                        CommonTabVM.CurrentProfile = _localCopyConfigFromDevice;
                        // If the serial setup reports no device type, the emulated device converts
                        // the protocol power mode into a list index.
                        var deviceType = _configCommunicator.SerialDeviceSetup.GetDeviceType() ?? _emulatedDevice;
                        CommonTabVM.CurrentDevicePowerModeIndex = deviceType.ProtocolPowerModeToOrder(CommonTabVM.CurrentProfile.powerMode);
                    }

                    if (ipProfileRecognizedOnGui)
                    {
                        messageBoxInfoBuilder.Append("Server profile: " + _localCopyIpcOnfigFromDevice + "\r\n");
                        ServerTabVM.CurrentProfile = _localCopyIpcOnfigFromDevice;
                    }

                    if (apnProfileRecognizedOnGui)
                    {
                        messageBoxInfoBuilder.Append("Network profile: " + _localCopyApnConfigFromDevice + "\r\n");
                        NetworkTabVM.CurrentProfile = _localCopyApnConfigFromDevice;
                    }

                    if (areaConfigRecognized)
                    {
                        messageBoxInfoBuilder.Append("Area profile: " + profileOfDetectedAreas + "\r\n");
                        // The area combo box is set to the profile in allProfiles with the matched
                        // name, not to the name-only profile returned above.
                        SynchronizeWithGui(() => setFitProfileOnGeneralTab(comboBoxGeneralTabAreaProfile, _allAreas.allProfiles.Find(p => p.profileName == profileOfDetectedAreas.profileName)));
                    }

                    // A full match shows an information box; any unmatched part leads to a Yes/No
                    // question instead.
                    if (apnProfileRecognizedOnGui && commonDeviceProfilRecognizedOnGui && ipProfileRecognizedOnGui && areaConfigRecognized)
                    {
                        MessageBox.Show("All profiles describing supported settings by application recognized \r\n\r\n" +
                                        messageBoxInfoBuilder, "Information");
                    }
                    else
                    {
                        // The text lists only the recognized profiles; an empty text changes the
                        // question's wording.
                        var decision = CreateFromUnrecognized(messageBoxInfoBuilder.ToString());

                        if (decision == MessageBoxResult.Yes)
                        {
                            if (!commonDeviceProfilRecognizedOnGui)
                            {
                                CreateNewCommonDeviceProfile();
                            }

                            if (!apnProfileRecognizedOnGui)
                            {
                                CreateNewApnProfile();
                            }

                            if (!ipProfileRecognizedOnGui)
                            {
                                CreateNewIpProfile();
                            }

                            if (!areaConfigRecognized)
                            {
                                CreateNewAreaProfil();
                            }
                        }
                    }

                    // The Connect command is sent once the download is processed, whether or not
                    // new profiles were created.
                    _communicationStateMachine.MoveNext(CommunicationCommand.Connect);
                }
            }
        }
        /// <summary>
        /// Handles one area reply: a zero A half-side length marks the end of the list, otherwise
        /// the area is stored and the next one requested.
        /// </summary>
        private void HandleIncomingAreaConfigs(VelmefenMessage msg)
        {
            // The cast holds because the caller checked that the payload is an AreaConfig.
            var result = (AreaConfig)msg.Payload;

            var areaDescription = new AreaDescription()
            {
                AHalfSideLength = Convert.ToInt32(result.Configurations.Configs[ConfigID.AreaAHalfSideLength]),
                BHalfSideLength = Convert.ToInt32(result.Configurations.Configs[ConfigID.AreaBHalfSideLenght]),
                CenterLatitude = result.Configurations.Configs[ConfigID.AreaCenterLatitude],
                CenterLongitude = result.Configurations.Configs[ConfigID.AreaCenterLongitude],
                AreaIdentifier = Convert.ToInt32(result.Configurations.Configs[ConfigID.AreaIdentifier])
            };
            
            // A zero half-side length means no further areas, so the download is marked complete
            // and no new request is sent.
            if(areaDescription.AHalfSideLength == 0)
            {
               _areaConfigDownloaded = true;
                return;
            }

            // Areas are keyed by AreaIdentifier; a repeated identifier is dropped, so receiving
            // area 3 twice keeps one entry.
            var doesAreaRepeat = _localCopyAreaConfigFromDevice.Any(
                areaDescription1 => areaDescription1.AreaIdentifier == areaDescription.AreaIdentifier);
            if (!doesAreaRepeat)
            {
                _localCopyAreaConfigFromDevice.Add(areaDescription);
            }

            // The request uses the current _queringFollowingArea, which the caller increments only
            // after this returns.
            ProvokeReceiveAreaConfig(_queringFollowingArea);
        }

        /// <summary>
        /// Stores the basic config for CreateLocalCopyCommonConfigFromDevice and marks it
        /// downloaded, which blocks later basic configs.
        /// </summary>
        private void HandleIncomingBasicConfig(VelmefenMessage msg)
        {
            _currentBasicConfigOnDevice = (BasicConfig)msg.Payload;
            _commonConfigDownloaded = true;
        }

        /// <summary>
        /// Stores the IP config and marks it downloaded; later IP config messages are ignored by
        /// the handler.
        /// </summary>
        private void HandleIncomingIpConfig(VelmefenMessage msg)
        {
            _currentIpConfigOnDevice = (IPConfig)msg.Payload;
            _ipConfigDownloaded = true;
        }

        /// <summary>
        /// Seting fit config profile on GUI.
        /// </summary>
        /// <param name="comboBox">ComboBox to be updated</param>
        /// <param name="receivedConfig">Recived config</param>
        private void setFitProfileOnGeneralTab(ComboBox comboBox, object receivedConfig)
        {
            // A null combo box is rejected; a null receivedConfig is assigned as is and clears the
            // selection.
            if (comboBox == null)
            {
                throw new ArgumentNullException("comboBox");
            }

            comboBox.SelectedItem = receivedConfig;
        }
        #endregion

        #region RS232 Xpert Tab
        /// <summary>
        /// Reads the two filter strings and settings from _RS232CidS and shows a warning line for
        /// each filter set to "1" with the pattern "*".
        /// </summary>
        private void SetRs232Analisis1()
        {
            string filter1 = "";
            string filter2 = "";

            string filtersetting1 = "";
            string filtersetting2 = "";

            // Names are matched by substring, so any property whose name contains the text counts,
            // and a later match overwrites an earlier one.
            foreach (CustomProperty cp in _RS232CidS)
            {
                if (cp.Name.Contains("Filter String 1"))
                {
                    filter1 = (string)cp.Value;
                }
                if (cp.Name.Contains("Filter String 2"))
                {
                    filter2 = (string)cp.Value;
                }

                if (cp.Name.Contains("Filter Setting 1"))
                {
                    filtersetting1 = (string)cp.Value;
                }
                if (cp.Name.Contains("Filter Setting 2"))
                {
                    filtersetting2 = (string)cp.Value;
                }
            }

            // Only the label update runs through SynchronizeWithGui; the values are read
            // beforehand.
            SynchronizeWithGui(() =>
                               {
                                   var analisisBuilder = new StringBuilder();

                                   // Both conditions are needed: setting "1" with filter "*"
                                   // yields the line, while setting "1" with filter "AB" yields
                                   // none.
                                   if (filtersetting1 == "1" && filter1 == "*")
                                   {
                                       analisisBuilder.Append("- No 8x Messages Sent for filter 1\r\n");
                                   }
                                   if (filtersetting2 == "1" && filter2 == "*")
                                   {
                                       analisisBuilder.Append("- No 8x Messages Sent for filter 2\r\n");
                                   }

                                   // An empty builder sets an empty string, which clears warnings
                                   // left from an earlier analysis.
                                   labelRs232TabAnalisis1.Content = analisisBuilder.ToString();
                               });

        }
        #endregion


        private void ShowParameterCanSettingOnGui()
        {
            dataGridCanTabParamList.AutoGenerateColumns = true;
            dataGridCanTabParamList.DataContext = _CanParameterList;
            dataGridCanTabParamList.Items.Refresh();
            //Set the Label Id Invisible
            if (dataGridCanTabParamList.Columns.Count > 0)
            {
                // The column at index 1 is hidden from view, not removed.
                dataGridCanTabParamList.Columns[1].Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Copies baud rate, AED user ID and message ID mask from the given CAN description into
        /// the text boxes.
        /// </summary>
        private void ShowGeneralCANSettiongOnGUI(SingleCanDescription sCP)
        {
            textBoxCanTabBaudRate.Text = sCP.CanbusBaudRate;
            textBoxCanTabUserID.Text = sCP.AedUserId;
            textBoxCanTabMessageID.Text = sCP.MessageIdMask;
        }

        /// <summary>
        /// Asks whether to create profiles for the settings that matched nothing; the caller acts
        /// only on Yes.
        /// </summary>
        private static MessageBoxResult CreateFromUnrecognized(string recognizedProfiles)
        {
            MessageBoxResult decision;

            // An empty list of recognized profiles means none matched, which selects the "no
            // profile" wording.
            if (string.IsNullOrEmpty(recognizedProfiles))
            {
                decision = MessageBox.Show(
                    "No one profile has been recognized\r\nDo you want to create new profiles which are supported by Config Tool?",
                    "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);
            }
            else
            {
                decision = MessageBox.Show(
                    "Some part of profiles has been recognized \r\n\r\n" + recognizedProfiles +
                    "\r\nDo you want to create rest of profiles which are supported by Config Tool?",
                    "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);
            }
            return decision;
        }

        /// <summary>
        /// Finds the first area profile whose areas match the device's downloaded areas exactly,
        /// one to one.
        /// </summary>
        private SingleAreaProfile RecognizeAreaProfile(ref bool areaConfigRecognized)
        {
            var recognizedProfile = new SingleAreaProfile();

            foreach (var areaProfile in _allAreas.allProfiles)
            {
                // The counter counts matching pairs of a device area and a profile area across the
                // whole nested loop.
                var counter = 0;
                foreach (AreaDescription areaOp in _localCopyAreaConfigFromDevice)
                {
                    foreach (AreaDescription area in areaProfile.areas)
                    {
                        // Any single match sets the flag and name, even if the profile later fails
                        // the count check below.
                        if (areaOp.Equals(area))
                        {
                            recognizedProfile.profileName = areaProfile.profileName;
                            areaConfigRecognized = true;
                            counter++;
                        }
                    }
                }

                // Example: device areas A and B against profile A, B give 2 pairs and equal
                // counts, so it matches; profile A alone gives 1 pair but 1 is not 2, so the flag
                // is reset.
                if (counter != areaProfile.areas.Count || areaProfile.areas.Count != _localCopyAreaConfigFromDevice.Count)
                {
                    areaConfigRecognized = false;
                }

                // A device with no areas matches a profile that also has none.
                if (_localCopyAreaConfigFromDevice.Count == 0 && areaProfile.areas.Count == 0)
                {
                    areaConfigRecognized = true;
                    recognizedProfile.profileName = areaProfile.profileName;
                }

                // The first matching profile wins; otherwise the loop goes on, and with no match
                // the returned name may be left over from a partial match.
                if (areaConfigRecognized)
                {
                    break;
                }
            }
            // Returns a new profile holding only profileName; its area list is not filled in.
            return recognizedProfile;
        }

        /// <summary>
        /// Returns true on the first IP profile equal to the device copy, giving the copy that
        /// profile's name.
        /// </summary>
        private bool IsIpProfileKnown()
        {
            bool ipProfileRecognizedOnGui = false;
            foreach (IPDescription ipProfile in ServerTabVM.IpProfiles)
            {
                if (ipProfile.Equals(_localCopyIpcOnfigFromDevice))
                {
                    // Only the name is taken over; the device copy itself, not the list item, is
                    // later set as the current server profile.
                    _localCopyIpcOnfigFromDevice.profileName = ipProfile.profileName;
                    ipProfileRecognizedOnGui = true;
                    break;
                }
            }
            return ipProfileRecognizedOnGui;
        }

        private bool IsApnProfileKnown()
        {
            bool apnProfileRecognizedOnGui = false;
            foreach (APNDescription apnProfile in NetworkTabVM.ApnProfiles)
            {
                if (apnProfile.Equals(_localCopyApnConfigFromDevice))
                {
                    _localCopyApnConfigFromDevice.profileName = apnProfile.profileName;
                    apnProfileRecognizedOnGui = true;
                    break;
                }
            }
            return apnProfileRecognizedOnGui;
        }

        /// <summary>
        /// Uses IsEqualWithDevicesProfile rather than Equals, comparing the known profiles against
        /// the device copy.
        /// </summary>
        private bool IsCommonDeviceProfilKnown()
        {
            bool commonDeviceProfilRecognizedOnGui = false;
            foreach (var commonDeviceProfil in CommonTabVM.CommonProfiles)
            {
                if (commonDeviceProfil.IsEqualWithDevicesProfile(_localCopyConfigFromDevice))
                {
                    // Unlike the IP and APN checks, the device copy is replaced by the matching
                    // list instance itself.
                    _localCopyConfigFromDevice = commonDeviceProfil;
                    commonDeviceProfilRecognizedOnGui = true;
                    break;
                }
            }
            return commonDeviceProfilRecognizedOnGui;
        }

        /// <summary>
        /// Adds a profile named after the device IMEI holding the downloaded areas and selects it
        /// on the general tab.
        /// </summary>
        private void CreateNewAreaProfil()
        {
            // The new profile holds its own copy of the device areas.
            var singleAreaProfile = new SingleAreaProfile
                                        {
                                            profileName = "NewAreaConf_" + _localImei,
                                            areas = _localCopyAreaConfigFromDevice.ToList()
                                        };
            // The profile is added to allProfiles outside SynchronizeWithGui; the refreshes below
            // make both controls show it.
            _allAreas.allProfiles.Add(singleAreaProfile);
            // Both controls show allProfiles, so both are refreshed before the new profile is
            // selected.
            SynchronizeWithGui(() =>
                               {
                                   comboBoxGeneralTabAreaProfile.Items.Refresh();
                                   listBoxGeofencingTabAreaProfiles.Items.Refresh();
                                   comboBoxGeneralTabAreaProfile.SelectedItem = singleAreaProfile;
                               });
        }

        /// <summary>
        /// Asks the device for one area by putting its number, as a decimal string, under
        /// AreaIdentifier and handing it to RegisterConfig.
        /// </summary>
        private void ProvokeReceiveAreaConfig(int numberOfArea)
        {
            // Example: area 2 gives a one-entry dictionary mapping AreaIdentifier to "2".
            var extendeConfigs = new Dictionary<ConfigID, string>
                {
                    {ConfigID.AreaIdentifier, Convert.ToString(numberOfArea)}
                };
            RegisterConfig(extendeConfigs);
        }

        /// <summary>
        /// Sends one status value to its place on the GUI according to the status type.
        /// </summary>
        private void ShowStatusOnGui(DeviceMsgReceivedEventArgs e)
		{
            var receviedStatus = (VelmefenStatus) e.Payload.ParsedMessage;

            var message = receviedStatus.ToString();

            // Types not listed fall to the default case and are ignored.
            switch (receviedStatus.statusType)
            {
                case StatusType.RealTimeClock:
                    SetLabelContentOnGui(labelGeneralTabSystemTime, message);
                    break;
                case StatusType.SoftwareVersion:
                    SetLabelContentOnGui(labelGeneralTabSWVersion, message);
                    break;
                case StatusType.Latitude:
                    SynchronizeWithGui(() => MapOperations.setPreviewMapCoordinates(previewMap, false, message));
                    break;
                case StatusType.Longitude:
                    SynchronizeWithGui(() => MapOperations.setPreviewMapCoordinates(previewMap, true, message));
                    break;
                case StatusType.BatteryVoltage:
                    // The value is shown with "mV" added, as it arrives in millivolts.
                    SetLabelContentOnGui(labelGeneralTabBatteryVoltage, (message + "mV"));
                    break;
                case StatusType.CustomerIMEI:
                    SetLabelContentOnGui(labelGeneralTabCustomerIMEI, message);
                    break;
                case StatusType.IMEI:
                    SetLabelContentOnGui(labelGeneralTabIMEI, message);
                    // The IMEI is kept to name profiles made from unrecognized device settings,
                    // such as "NewDeviConf_" plus the IMEI.
                    _localImei = receviedStatus.ToString();
                    break;
                case StatusType.IMSI:
                    SetLabelContentOnGui(labelGeneralTabIMSI, message);
                    break;
                case StatusType.GSMFirmware:
                    SetLabelContentOnGui(labelGeneralTabGSMFirmware, message);
                    break;
                case StatusType.Mileage:
                    SetLabelContentOnGui(labelGeneralTabMileage, (message + "m"));
                    break;
                case StatusType.GSMSignalStrength:
                    SetLabelContentOnGui(labelGeneralTabSignalStrength, message);
                    break;
                case StatusType.timerTS:
                    // Each timer is stored in a field first, so SetTimers can show all three
                    // values together.
                    _timerTs = message;
                    SynchronizeWithGui(SetTimers);
                    break;
                case StatusType.timerMS:
                    _timerMs = message;
                    SynchronizeWithGui(SetTimers);
                    break;
                case StatusType.timerNM:
                    _timerNm = message;
                    SynchronizeWithGui(SetTimers);
                    break;
                case StatusType.GPSfix:
                    SetLabelContentOnGui(labelGeneralTabGPSFix, message);
                    break;
                case StatusType.FTCertyficate:
                    SynchronizeWithGui(() => SetFtCertificate(message));
                    break;
                case StatusType.Temp0:
                case StatusType.Temp1:
                case StatusType.Temp2:
                case StatusType.Temp3:
                case StatusType.Temp4:
                case StatusType.Temp5:
                case StatusType.Temp6:
                case StatusType.Temp7:
                    // Each Temp status is turned into a slot index by subtracting a fixed offset
                    // from its enum value, and the text is stored in that slot.
                    OneWireTabVM.CurrentOneWireTemperatureSensorConfiguration.AvailableTemperatureSlots[(int)receviedStatus.statusType - 18].Temperature = message;
                    break;
                default:
                    break;
            }
		}

        /// <summary>
        /// Shows the certificate text, or a placeholder when it is null or empty.
        /// </summary>
        private void SetFtCertificate(string certificate)
        {
            labelGeneralTabFTCertyficate.Content = string.IsNullOrEmpty(certificate)
                                                       ? "Unknown or not set on device"
                                                       : certificate;
        }

	    /// <summary>
	    /// Names the device copy after the IMEI, adds it to the common profiles and makes it
	    /// current.
	    /// </summary>
	    private void CreateNewCommonDeviceProfile()
        {
            _localCopyConfigFromDevice.profileName = "NewDeviConf_" + _localImei;
            // Adding, selecting and converting the power mode all happen within one
            // SynchronizeWithGui call.
            SynchronizeWithGui(()=>
                                {
                                    CommonTabVM.CommonProfiles.Add(_localCopyConfigFromDevice);
                                    CommonTabVM.CurrentProfile = _localCopyConfigFromDevice;
                                    // When the serial setup reports no device type, the emulated
                                    // device converts the power mode, as in the event handler.
                                    var deviceType = _configCommunicator.SerialDeviceSetup.GetDeviceType() ?? _emulatedDevice;
                                    CommonTabVM.CurrentDevicePowerModeIndex = deviceType.ProtocolPowerModeToOrder(CommonTabVM.CurrentProfile.powerMode);
                                });
        
        }

        /// <summary>
        /// Unlike the APN and common variants, the device copy is renamed inside the GUI call.
        /// </summary>
        private void CreateNewIpProfile()
        {
            SynchronizeWithGui(() =>
            {
                _localCopyIpcOnfigFromDevice.profileName = "NewServConf_" + _localImei;
                ServerTabVM.IpProfiles.Add(_localCopyIpcOnfigFromDevice);
                ServerTabVM.CurrentProfile = _localCopyIpcOnfigFromDevice;
            });
        }

        /// <summary>
        /// Names the APN copy after the IMEI, then adds it to the network profiles and selects it.
        /// </summary>
        private void CreateNewApnProfile()
        {
            _localCopyApnConfigFromDevice.profileName = "NewNetwConf_" + _localImei;
            SynchronizeWithGui(() =>
                                {
                                    NetworkTabVM.ApnProfiles.Add(_localCopyApnConfigFromDevice);
                                    NetworkTabVM.CurrentProfile = _localCopyApnConfigFromDevice;
                                });
        }

        /// <summary>
        /// Builds a new common profile from the stored basic config; each block reads one config ID
        /// into one or more fields.
        /// </summary>
        private void CreateLocalCopyCommonConfigFromDevice()
        {
            {
                // The event log mask must have at least seven characters; the seventh, at index 6,
                // becomes DataLogingConfig6.
                string configString = _currentBasicConfigOnDevice.Configurations.Configs[ConfigID.eventLogCtrlMask];
                _localCopyConfigFromDevice = new CommonDeviceDescription
                {
                    DataLogingConfig6 = configString[6].ToString(CultureInfo.InvariantCulture)
                };
            }
            {
                string configString = _currentBasicConfigOnDevice.Configurations.Configs[ConfigID.sysOpmode];
                // The first sysOpmode character is read as one hex digit, so "A" gives 10.
                _localCopyConfigFromDevice.powerMode = int.Parse(configString[0].ToString(CultureInfo.InvariantCulture), NumberStyles.HexNumber);
                // The eighth character is compared with "1"; the string must have at least eight
                // characters or the indexer throws.
                _localCopyConfigFromDevice.EnableAcknowlage = configString[7].ToString()=="1"?true:false;
            }
            {
                var configString = _currentBasicConfigOnDevice.Configurations.Configs[ConfigID.eventMask];
                _localCopyConfigFromDevice.EventMask = configString;
            }
            {
                var configString = _currentBasicConfigOnDevice.Configurations.Configs[ConfigID.trackInterval];
                _localCopyConfigFromDevice.Interval = ConfigStringToInt(configString);
            }
            {
                var configString = _currentBasicConfigOnDevice.Configurations.Configs[ConfigID.trackDistance];
                _localCopyConfigFromDevice.Distance = ConfigStringToInt(configString);
            }
            {
                var configString = _currentBasicConfigOnDevice.Configurations.Configs[ConfigID.sysOpmode];
                // The whole sysOpmode string is kept as OperatingMode, on top of the parts taken
                // from it above.
                _localCopyConfigFromDevice.OperatingMode = configString;
            }
            {
                var configString = _currentBasicConfigOnDevice.Configurations.Configs[ConfigID.eventRoutineInterval];
                _localCopyConfigFromDevice.routineMessageHoursInterval = ConfigStringToInt(configString);
            }
            {
                // An empty daily time leaves the field at its default rather than converting it to
                // 0.
                var configString = _currentBasicConfigOnDevice.Configurations.Configs[ConfigID.eventFixedMsgTime1];
                if (!string.IsNullOrEmpty(configString)) 
                {
                    _localCopyConfigFromDevice.DailyMessageTime1 = ConfigStringToInt(configString);
                }
            }
            {
                var configString = _currentBasicConfigOnDevice.Configurations.Configs[ConfigID.eventFixedMsgTime2];
                if (!string.IsNullOrEmpty(configString))
                {
                    _localCopyConfigFromDevice.DailyMessageTime2 = ConfigStringToInt(configString);
                }
            }
            {
                var configString = _currentBasicConfigOnDevice.Configurations.Configs[ConfigID.eventFixedMsgTime3];
                if (!string.IsNullOrEmpty(configString))
                {
                    _localCopyConfigFromDevice.DailyMessageTime3 = ConfigStringToInt(configString);
                }
            }
            {
                var configString = _currentBasicConfigOnDevice.Configurations.Configs[ConfigID.comMsgBundleSize];
                _localCopyConfigFromDevice.MessageBundleSize = ConfigStringToInt(configString);
            }
            {
                var configString = _currentBasicConfigOnDevice.Configurations.Configs[ConfigID.sysSensivityLvl];
                _localCopyConfigFromDevice.MotionSensitivity = ConfigStringToInt(configString);
            }
            {
                var configString = _currentBasicConfigOnDevice.Configurations.Configs[ConfigID.sysStationaryDctTime];
                _localCopyConfigFromDevice.StationaryDetectionTime = ConfigStringToInt(configString);
            }
            {
                // Minimum speed is read only when a direction angle exists, since both are set
                // together.
                var configString = _currentBasicConfigOnDevice.Configurations.Configs[ConfigID.eventDirChgAngle];
                if (!string.IsNullOrEmpty(configString))
                {
                    _localCopyConfigFromDevice.Direction = ConfigStringToInt(configString);

                    configString = _currentBasicConfigOnDevice.Configurations.Configs[ConfigID.eventMinSpeedDirChg];
                    _localCopyConfigFromDevice.MinimumSpeed = ConfigStringToInt(configString);
                }
            }
        }

        /// <summary>
        /// Turns a device config string into an int, giving 0 when the text cannot be converted.
        /// </summary>
        private int ConfigStringToInt(string value)
        {
            var configInt = 0;
            try
            {
                // Convert.ToInt32 returns 0 for a null string, so a null value gives 0 with no
                // error shown.
                configInt = Convert.ToInt32(value);
            }
            catch(FormatException exception)
            {
                // Non-numeric text such as "abc" shows an error box naming the value and returns
                // 0.
                MessageBox.Show("Incorect value \"" + value + "\" comes from device and can not be converted!\r\nMessage error: " + exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch(OverflowException)
            {
                // ignored
            }

            // An overflowing value such as "99999999999" also returns 0, but with no message.
            return configInt;
        }
    }
}
