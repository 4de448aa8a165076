/*
 * Builds the key-value configuration sets that are uploaded to a tracking device and handles the
 * main window's button, list and grid events for profile editing. Builder methods turn the
 * selected profile objects into dictionaries keyed by ConfigID, and RegisterConfig takes them. The
 * send routines call RegisterConfig in timed steps, and the worker-based ones report percentage
 * progress through a BackgroundWorker. X-Pert editing shares _CurrentProcesedXpertCiDs:
 * GetCiDsSupportedByProfile fills it, the property grid edits it, and the send and save routines
 * read it. The profile handlers create, copy or delete entries in view-model collections, and they
 * refuse to delete or save predefined profiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ConfigToolGUI.DialogWindows;
using ConfigToolGUI.ProfilesDescriptions;
using GMap.NET;
using Microsoft.Win32;
using TrackingDevices.Velmefen.Configuration;

namespace ConfigToolGUI
{
    public partial class WelvoViaMainWindow : Window
    {
        #region PrivateMethods

        /// <summary>
        /// Returns the general device settings for one upload. If either profile is missing, it
        /// warns and returns an empty dictionary, so callers get nothing to send rather than an
        /// exception. Otherwise it adds entries only for the groups enabled on the general tab.
        /// Each key is added at most once, so Dictionary.Add does not throw here.
        /// </summary>
        Dictionary<ConfigID, string> CreateListOfBasicConfigs(CommonDeviceDescription cDDe, IPDescription ipde)
        {
            var basicConfigDictionary = new Dictionary<ConfigID, string>();
            if (cDDe == null || ipde == null)
            {
                MessageBox.Show("Something went wrong. Profile is not selected as it should be. " +
                                "Please check if profiles are propely selected on general tab. Uploading or previewing will be stoped."
                    , "Warning!", MessageBoxButton.OK, MessageBoxImage.Warning);
                return basicConfigDictionary;
            }
            // The phone entry comes from the IP profile, so it follows the IP flag and not the
            // common-settings flag.
            if (GeneralTabVM.UseIpConfig)
            {
                basicConfigDictionary.Add(ConfigID.phoneWelvoVia, ipde.WelvoVia);
            }
            if (GeneralTabVM.UseCommonConfig)
            {
                var interval = Convert.ToString(cDDe.Interval);
                basicConfigDictionary.Add(ConfigID.trackInterval, interval);
                var distance = Convert.ToString(cDDe.Distance);
                basicConfigDictionary.Add(ConfigID.trackDistance, distance);
                // The logging control field is a fixed-width character string built separately,
                // not a single number.
                StringBuilder verificationMask = BuildDataLogingControlMaskField(cDDe);
                basicConfigDictionary.Add(ConfigID.eventLogCtrlMask, verificationMask.ToString());
                basicConfigDictionary.Add(ConfigID.sysOpmode, cDDe.OperatingMode);
                basicConfigDictionary.Add(ConfigID.eventMask, cDDe.EventMask);

                // Mileage is written only when the extended configuration is active and
                // overwriting is requested. Otherwise the device's own counter is left alone.
                if (cDDe.UseExtendedConfig && cDDe.OverWriteMileage)
                    basicConfigDictionary.Add(ConfigID.trackMilage, Convert.ToString(cDDe.Mileage));

                basicConfigDictionary.Add(ConfigID.eventFixedMsgTime1, Convert.ToString(cDDe.DailyMessageTime1));
                basicConfigDictionary.Add(ConfigID.eventFixedMsgTime2, Convert.ToString(cDDe.DailyMessageTime2));
                basicConfigDictionary.Add(ConfigID.eventFixedMsgTime3, Convert.ToString(cDDe.DailyMessageTime3));
                basicConfigDictionary.Add(ConfigID.eventRoutineInterval, Convert.ToString(cDDe.routineMessageHoursInterval));
                var motionSensitivity = Convert.ToString(cDDe.MotionSensitivity);
                basicConfigDictionary.Add(ConfigID.sysSensivityLvl, motionSensitivity);
                var stationaryDetectionTime = Convert.ToString(cDDe.StationaryDetectionTime);
                basicConfigDictionary.Add(ConfigID.sysStationaryDctTime, stationaryDetectionTime);
                basicConfigDictionary.Add(ConfigID.eventDirChgAngle, Convert.ToString(cDDe.Direction));
                basicConfigDictionary.Add(ConfigID.eventMinSpeedDirChg, Convert.ToString(cDDe.MinimumSpeed));
            }


            return basicConfigDictionary;
        }

        /// <summary>
        /// Starts from a 12-character default and overwrites single positions only when extended
        /// configuration is on. Without it, the default string is sent unchanged. Positions 0 and 1
        /// take the first digit of the selected index plus one. For example, an interval index of 0
        /// gives '1' and 1 gives '2'. Only the first character is kept, so a value of 10 would also
        /// give '1'.
        /// </summary>
        private StringBuilder BuildDataLogingControlMaskField(CommonDeviceDescription cDDe)
        {
            var verificationMask = new StringBuilder("220000000000");
            if (cDDe.UseExtendedConfig)
            {
                verificationMask[0] = (cDDe.DataLogingControlInterval + 1)
                    .ToString(CultureInfo.InvariantCulture)[0];
                verificationMask[1] = (cDDe.DataLogingControlDistance + 1)
                    .ToString(CultureInfo.InvariantCulture)[0];
                // Position 6 copies the first character of the stored setting. The device-profile
                // defaults set this setting to "0".
                verificationMask[6] = cDDe.DataLogingConfig6[0];
                // Position 7 combines two SMS fallback flags into one digit: 1 for
                // distance/interval, 2 for events. With both flags set, tmp is 3 and the character
                // is '3'.
                int tmp = 0;
                if (cDDe.IsSMSAsFallbackDistAndInt)
                {
                    tmp += 1;
                }
                if (cDDe.IsSMSAsFallbackEvnts)
                {
                    tmp += 2;
                }
                verificationMask[7] = tmp.ToString(CultureInfo.InvariantCulture)[0];
            }
            return verificationMask;
        }

        /// <summary>
        /// Uploads CAN parameter entries one at a time on a background worker, pausing between
        /// them. The progress scale has one step more than the item count, for the initial report.
        /// For example, 3 entries give reports of 25, 50, 75 and 100. If sender is not a
        /// BackgroundWorker, nothing is reported but the entries are still sent.
        /// </summary>
        private void SendCanParamsConfig(object sender, ICollection<CanParameterList> list)
        {
            var worker = sender as BackgroundWorker;
            var itemsCounter = list.Count + 1;
            Thread.Sleep(2000);
            var counter = 1;
            worker?.ReportProgress(100 * (counter++) / itemsCounter);
            foreach (var canParameter in list)
            {
                // Each entry waits 3 seconds before it is registered, so the device gets its
                // commands spaced apart.
                Thread.Sleep(3000);
                Dictionary<ConfigID, string> configToSend = createSingleCanParamConfigList(canParameter);

                RegisterConfig(configToSend);

                worker?.ReportProgress(100 * (counter++) / itemsCounter);
            }
            Thread.Sleep(2000);
        }

        /// <summary>
        /// Maps one CAN parameter row onto the nine list-command keys. The row's string fields are
        /// passed through as they are, without conversion.
        /// </summary>
        private static Dictionary<ConfigID, string> createSingleCanParamConfigList(CanParameterList canParameter)
        {
            Dictionary<ConfigID, string> configToSend = new Dictionary<ConfigID, string>
            {
                {ConfigID.cmdParamListCANListIdx, canParameter.ListIndex},
                {ConfigID.cmdParamListCANMsgID, canParameter.CanMessageId},
                {ConfigID.cmdParamListCANPosInBts, canParameter.PosInBts},
                {ConfigID.cmdParamListCANLngtInBts, canParameter.LenInBts},
                {ConfigID.cmdParamListCANValidTH, canParameter.ValidTh},
                {ConfigID.cmdParamListCANValidityType, canParameter.ValidityType},
                {ConfigID.cmdParamListCANMatchVal, canParameter.MatchVal},
                {ConfigID.cmdParamListCANMatchPosInBts, canParameter.MatchPosInBts},
                {ConfigID.cmdParamListCANMatchLnthInBts, canParameter.MatchLenInBts}
            };
            return configToSend;
        }

        /// <summary>
        /// Produces one five-entry dictionary per area, in input order. ToList runs the lazy Select
        /// at once, so the result can be enumerated more than once.
        /// </summary>
        private List<Dictionary<ConfigID, string>> createListOfAreasConfigs(
            IEnumerable<AreaDescription> list)
        {
            return list.Select(aDe => new Dictionary<ConfigID, string>
            {
                {ConfigID.AreaIdentifier, Convert.ToString(aDe.AreaIdentifier)},
                {ConfigID.AreaCenterLongitude, Convert.ToString(aDe.CenterLongitude)},
                {ConfigID.AreaCenterLatitude, Convert.ToString(aDe.CenterLatitude)},
                {ConfigID.AreaBHalfSideLenght, Convert.ToString(aDe.BHalfSideLength)},
                {ConfigID.AreaAHalfSideLength, Convert.ToString(aDe.AHalfSideLength)}
            }).ToList();
        }

        /// <summary>
        /// Returns the network settings for the groups enabled on the general tab. Unlike
        /// CreateListOfBasicConfigs, it has no null guard for the profiles it reads.
        /// </summary>
        Dictionary<ConfigID, string> CreateListOfIpConfigs(IPDescription iPDe, APNDescription aPnDe, CommonDeviceDescription cDDe)
        {
            var ipConfigDictionary = new Dictionary<ConfigID, string>();
            if (GeneralTabVM.UseApnConfig)
            {
                ipConfigDictionary.Add(ConfigID.comAPNIP, aPnDe.APN);
                ipConfigDictionary.Add(ConfigID.comAPNPassword, aPnDe.APNPassword);
                ipConfigDictionary.Add(ConfigID.comAPNUsername, aPnDe.APNUser);
            }
            if (GeneralTabVM.UseIpConfig)
            {
                ipConfigDictionary.Add(ConfigID.comServerAdress, iPDe.IPAddress);
                ipConfigDictionary.Add(ConfigID.comServerPort, Convert.ToString(iPDe.port));
                ipConfigDictionary.Add(ConfigID.comIPMode, Convert.ToString(iPDe.mode));
            }
            if (GeneralTabVM.UseCommonConfig)
            {
                var timeout = string.Empty;
                // The profile stores a selection index, not seconds. Indices 0 to 3 map to "10",
                // "14", "80" and "300". Any other index leaves the value as an empty string, and
                // that string is still added.
                switch (cDDe.TCPConnectionTimeout)
                {
                    case 0:
                        timeout = "10";
                        break;
                    case 1:
                        timeout = "14";
                        break;
                    case 2:
                        timeout = "80";
                        break;
                    case 3:
                        timeout = "300";
                        break;

                }
                ipConfigDictionary.Add(ConfigID.comTCPConnTimeout, timeout);
            }


            return ipConfigDictionary;
        }

        #endregion
        #region General Tab

        private void ButtonGeneralTabSaveClick(object sender, RoutedEventArgs e)
        {
            // If the dialog is cancelled, FileName stays empty and nothing is written.
            var log = new SaveFileDialog { Filter = @"Log|*.log", Title = @"Save a Log" };
            log.ShowDialog();

            if (log.FileName != "")
            {
                File.WriteAllText(log.FileName, textBoxGeneralTabLog.Text);
            }

        }

        #endregion

        #region Network Tab

        /// <summary>
        /// Adds a new APN profile. When profiles already exist, Yes copies the current one, No uses
        /// defaults and Cancel adds nothing. When the list is empty there is no prompt: answer
        /// stays Cancel, but the count check still lets the default profile be added.
        /// </summary>
        private void ButtonApnTabNewClick(object sender, RoutedEventArgs e)
        {
            APNDescription newProfile = new APNDescription();
            MessageBoxResult answer = MessageBoxResult.Cancel;

            if (NetworkTabVM.ApnProfiles.Count > 0)
            {
                APNDescription profile = NetworkTabVM.CurrentProfile;

                answer = ConfirmCreateBasedOnProfile(profile.profileName);

                if (answer == MessageBoxResult.Yes)
                {
                    // GetCopy is used so that edits to the new profile are kept apart from the one
                    // it was based on.
                    newProfile = profile.GetCopy();
                    newProfile.profileName = @"Based on " + profile.profileName;
                }
                else if (answer == MessageBoxResult.No)
                {
                    FillApnProfileWithDefaultData(newProfile);
                }
            }
            else
            {
                FillApnProfileWithDefaultData(newProfile);
            }
            if (answer != MessageBoxResult.Cancel || NetworkTabVM.ApnProfiles.Count == 0)
            {
                NetworkTabVM.ApnProfiles.Add(newProfile);
                NetworkTabVM.CurrentProfile = newProfile;
            }
        }

        private static void FillApnProfileWithDefaultData(APNDescription newProfile)
        {
            newProfile.profileName = @"New APN Profile";
            newProfile.APN = @"New APN name";
            newProfile.APNPassword = @"New password";
            newProfile.APNUser = @"New user";
        }

        /// <summary>
        /// Returns Yes, No or Cancel. Both "new profile" handlers use this three-way answer.
        /// </summary>
        private MessageBoxResult ConfirmCreateBasedOnProfile(string p)
        {
            return MessageBox.Show(this,
                "Press Yes to create new profile based on " + p + " or \r\nNo to create profile based on default settings",
                "Question",
                MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        }


        #endregion

        #region Geofence Tab

        /// <summary>
        /// Removes the selected areas from the current area profile and from the marker map, after
        /// confirmation. Areas in predefined profiles cannot be deleted. The map is redrawn even
        /// when the user answers No.
        /// </summary>
        private void ButtonGeofenceTabDeleteClick(object sender, RoutedEventArgs e)
        {
            if (!_selectedArea.isPredefined)
            {
                IList selectedArea = dataGridGeofenceTabAreasDetails.SelectedItems;
                if (selectedArea.Count != 0)
                {
                    MessageBoxResult result = MessageBox.Show(this, "Are you sure you want to remove selected areas?", @"Warning", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        // Each area is removed from both _markerAreaRelation and the profile, so
                        // the two stay consistent.
                        foreach (AreaDescription id in selectedArea)
                        {
                            _markerAreaRelation.Remove(id);
                            _selectedArea.areas.Remove(id);
                        }
                    }
                    ShowLoadedAreaProfilesOnMap();
                }
                else
                {
                    MessageBox.Show(this, "You should choose areas to delete first", "Warning", MessageBoxButton.OK,
                               MessageBoxImage.Asterisk);
                }
            }
            else
                WarningAgainstDeletingPredefined();
        }

        #endregion

        #region Device Tab

        /// <summary>
        /// Same Yes/No/Cancel flow as the APN handler, for device profiles. After adding, it also
        /// sets the power-mode selector from the new profile.
        /// </summary>
        private void ButtonDeviceTabNewProfileClick(object sender, RoutedEventArgs e)
        {
            CommonDeviceDescription newProfile = new CommonDeviceDescription();
            MessageBoxResult answer = MessageBoxResult.Cancel;

            if (CommonTabVM.CommonProfiles.Count > 0)
            {
                CommonDeviceDescription profile = CommonTabVM.CurrentProfile;

                answer = ConfirmCreateBasedOnProfile(profile.profileName);

                if (answer == MessageBoxResult.Yes)
                {
                    newProfile = profile.GetCopy();
                    newProfile.profileName = @"Based on " + profile.profileName;
                }
                else if (answer == MessageBoxResult.No)
                {
                    FillDeviceProfileWithDefaultData(newProfile);
                }
            }
            else
            {
                FillDeviceProfileWithDefaultData(newProfile);
            }
            if (answer != MessageBoxResult.Cancel || CommonTabVM.CommonProfiles.Count == 0)
            {
                CommonTabVM.CommonProfiles.Add(newProfile);
                CommonTabVM.CurrentProfile = newProfile;
                // Uses the device type from the serial setup when one is known, and falls back to
                // the emulated device when GetDeviceType returns null.
                var selectedCommuncationDevice = _configCommunicator.SerialDeviceSetup.GetDeviceType() ?? _emulatedDevice;
                CommonTabVM.CurrentDevicePowerModeIndex = selectedCommuncationDevice.ProtocolPowerModeToOrder(CommonTabVM.CurrentProfile.powerMode);
            }
        }

        /// <summary>
        /// Defaults are chosen to be valid input for the builders. They include zero-filled mode
        /// and event-mask strings of 8 and 32 characters, and DataLogingConfig6 = "0", which
        /// supplies position 6 of the logging mask.
        /// </summary>
        private static void FillDeviceProfileWithDefaultData(CommonDeviceDescription newProfile)
        {
            newProfile.profileName = @"New device profile";
            newProfile.OperatingMode = "00000000";
            newProfile.EventMask = "00000000000000000000000000000000";
            newProfile.DataLogingConfig6 = "0";
            newProfile.Direction = 1;
            newProfile.MinimumSpeed = 6;
            newProfile.routineMessageHoursInterval = 24;
            newProfile.StationaryDetectionTime = 30;
            newProfile.MotionSensitivity = 3;
        }

        /// <summary>
        /// Deletes the current device profile after confirmation, unless it is predefined.
        /// </summary>
        private void ButtonDeviceTabDeleteClick(object sender, RoutedEventArgs e)
        {
            CommonDeviceDescription profile = CommonTabVM.CurrentProfile;
            if (!profile.isPredefined)
            {
                if (ConfirmDelete(profile.profileName) == MessageBoxResult.Yes)
                {
                    // The selection moves to the first profile before the removal, so the view
                    // model's current profile is changed first.
                    CommonTabVM.CurrentProfile = CommonTabVM.CommonProfiles[0];
                    if (!string.IsNullOrEmpty(profile.FileName))
                    {
                        // Only profiles with a stored file name are recorded in _deletedProfiles.
                        // A profile without one is only removed from the list.
                        _deletedProfiles.Add(profile.FileName);
                    }
                    CommonTabVM.CommonProfiles.Remove(profile);
                }
            }
            else
                WarningAgainstDeletingPredefined();
        }

        private void WindowsFormsHostChildChanged(object sender,
        System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {

        }

        #endregion

        #region Geofencing Tab

        /// <summary>
        /// Centres the map on the double-clicked area. The stored centre coordinates are integers
        /// scaled by one million, so 52123456 becomes 52.123456 degrees for PointLatLng.
        /// </summary>
        private void dataGrid2_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dataGridGeofenceTabAreasDetails.SelectedIndex != -1)
            {
                DataGridCellInfo currentCell = dataGridGeofenceTabAreasDetails.CurrentCell;
                var details = (AreaDescription)currentCell.Item;
                var position = new PointLatLng(Convert.ToInt32(details.CenterLatitude) / 1000000.0, Convert.ToInt32(details.CenterLongitude) / 1000000.0);
                MainMap.Position = position;
            }
        }

        /// <summary>
        /// Opens the edit dialog for exactly one selected area. Any other number of selected rows
        /// only shows a warning.
        /// </summary>
        private void ButtonGeofenceTabDetailsClick(object sender, RoutedEventArgs e)
        {
            IList selectedAreas = dataGridGeofenceTabAreasDetails.SelectedItems;
            if (dataGridGeofenceTabAreasDetails.SelectedItems.Count == 1)
            {
                var area = (AreaDescription)selectedAreas[0];
                // The dialog edits a copy of the area. The copy replaces the original only when
                // confirmed.
                AreaDescription aDe = area.GetCopy();

                var nad = new NewAreaDetails(aDe, "Edit Area Details")
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Topmost = true
                };
                nad.ShowDialog();
                // The predefined check runs after the dialog closes. For a predefined profile, the
                // edited copy is thrown away and a warning is shown even if the user confirmed.
                if (!_selectedArea.isPredefined)
                {
                    if (nad.Proceed)
                        _selectedArea.areas[_selectedArea.areas.IndexOf(area)] = aDe;
                }
                else
                {
                    WarningAgainstSavingPredefined();
                }

                ShowLoadedAreaProfilesOnMap();
            }
            else
                MessageBox.Show(this, "To edit details, please choose one from list", "Warning", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);

        }

        #endregion

        /// <summary>
        /// Opens the modal extended-configuration dialog on the same CommonTabVM, so its changes
        /// act on the current device profile directly.
        /// </summary>
        private void ButtonDeviceTabExConfigClick(object sender, RoutedEventArgs e)
        {
            var extendedConfiguration = new ExtendedConfiguration(CommonTabVM)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true
            };
            extendedConfiguration.ShowDialog();
        }

        /// <summary>
        /// Keeps the geofencing tab's profile list selection in step with the general tab's combo
        /// box.
        /// </summary>
        private void ComboBoxGeneralTabAreaProfileSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            listBoxGeofencingTabAreaProfiles.SelectedItem = comboBoxGeneralTabAreaProfile.SelectedItem;
        }

        #region XPert Tab

        /// <summary>
        /// While online reading is on, every control that could change or reload the local X-Pert
        /// profile is disabled, and the _readOnLineXpertConfig flag is set.
        /// </summary>
        private void CheckBoxXpertTabReadOnLineChecked(object sender, RoutedEventArgs e)
        {
            propertyGridExpertTabXpertConfig.Enabled = false;
            listBoxXpertTabXpertSettings.IsEnabled = false;
            buttonXpertTabLoad.IsEnabled = false;
            buttonXpertTabSave.IsEnabled = false;
            buttonXpertTabDelete.IsEnabled = false;
            _readOnLineXpertConfig = true;
        }

        /// <summary>
        /// Reverses every change made by the Checked handler.
        /// </summary>
        private void CheckBoxXpertTabReadOnLineUnchecked(object sender, RoutedEventArgs e)
        {
            propertyGridExpertTabXpertConfig.Enabled = true;
            listBoxXpertTabXpertSettings.IsEnabled = true;
            buttonXpertTabLoad.IsEnabled = true;
            buttonXpertTabDelete.IsEnabled = true;
            buttonXpertTabSave.IsEnabled = true;
            _readOnLineXpertConfig = false;
        }

        #endregion

        #region Send Tasks

        /// <summary>
        /// Sends an area profile on a background worker. A command with identifier "0" and flags
        /// "8" goes first, followed by a 10-second pause, and then each area 3 seconds apart.
        /// Progress uses areas + 1 steps, and the first step is reported after the initial command.
        /// </summary>
        private void SendAreaConfig(object sender, SingleAreaProfile areaToSend)
        {
            var worker = sender as BackgroundWorker;
            var itemsCounter = areaToSend.areas.Count + 1;
            Thread.Sleep(2000);
            var fenceConfig = new Dictionary<ConfigID, string> { { ConfigID.AreaIdentifier, "0" }, { ConfigID.AreaFlags, "8" } };

            RegisterConfig(fenceConfig);

            var coutner = 1;
            worker?.ReportProgress(100 * (coutner++) / itemsCounter);
            Thread.Sleep(10000);
            List<Dictionary<ConfigID, string>> fenceConfigOneListElement = createListOfAreasConfigs(areaToSend.areas);
            foreach (Dictionary<ConfigID, string> configuration in fenceConfigOneListElement)
            {
                Thread.Sleep(3000);
                RegisterConfig(configuration);
                worker?.ReportProgress(100 * (coutner++) / itemsCounter);
            }
            Thread.Sleep(3000);
        }

        /// <summary>
        /// Sends the X-Pert values in batches while _sendingConfigToDevice is set, reporting one
        /// progress step per item. A batch closes when an item's category differs from the batch's
        /// first category, or on every 10th item whose CID lies in the fixed range checked below.
        /// The item that closes a batch is added before the batch is sent, so it ends the old
        /// batch. firstCat then becomes that item's category. For example, categories A, A, B, B
        /// are sent as {A, A, B} and then {B}.
        /// </summary>
        private void SendXpertConfigToDevice(object sender)
        {
            var worker = sender as BackgroundWorker;
            var itemsCounter = _CurrentProcesedXpertCiDs.Count + 1;
            var counter = 1;
            worker?.ReportProgress(100 * (counter++) / itemsCounter);
            _sendingConfigToDevice = true;

            string firstCat = string.Empty;
            int multiplayer = 0;

            var isOverLoaded = false;
            var xPertConfig = new Dictionary<ConfigID, string>();

            foreach (CustomProperty item in _CurrentProcesedXpertCiDs)
            {
                if (string.IsNullOrWhiteSpace(firstCat))
                    firstCat = item.Category;
                // Items in this CID range skip the category check. The counter is not reset when a
                // batch closes for another reason, so it counts every range item since the
                // previous 10-item split.
                if (item.Cid >= 201353473 && item.Cid <= 201353600)
                {
                    multiplayer++;
                    if (multiplayer == 10)
                    {
                        isOverLoaded = true;
                        multiplayer = 0;
                    }
                }
                else
                if (firstCat != item.Category)
                    isOverLoaded = true;

                worker?.ReportProgress(100 * (counter++) / itemsCounter);

                xPertConfig.Add((ConfigID)item.Cid, (string)item.Value);
                if (isOverLoaded)
                {
                    RegisterConfig(xPertConfig);
                    firstCat = item.Category;
                    xPertConfig.Clear();
                    isOverLoaded = false;
                    Thread.Sleep(500);
                }
            }
            // Sends whatever is left in the last batch after the loop.
            RegisterConfig(xPertConfig);

            Thread.Sleep(500);
            _sendingConfigToDevice = false;
        }

        /// <summary>
        /// Same batching as the worker overload, but with no progress reporting. It first resets
        /// items marked as incorrect and ends by showing the sent status. The 500 ms pauses block
        /// whichever thread calls it.
        /// </summary>
        private void SendXpertConfigToDevice()
        {
            ResetIncorrectConfigurationItems();
            _sendingConfigToDevice = true;

            string firstCat = string.Empty;
            int multiplayer = 0;

            var isOverLoaded = false;
            var xPertConfig = new Dictionary<ConfigID, string>();

            foreach (CustomProperty item in _CurrentProcesedXpertCiDs)
            {
                if (string.IsNullOrWhiteSpace(firstCat))
                    firstCat = item.Category;
                if (item.Cid >= 201353473 && item.Cid <= 201353600)
                {
                    multiplayer++;
                    if (multiplayer == 10)
                    {
                        isOverLoaded = true;
                        multiplayer = 0;
                    }
                }
                else
                if (firstCat != item.Category)
                    isOverLoaded = true;

                xPertConfig.Add((ConfigID)item.Cid, (string)item.Value);
                if (isOverLoaded)
                {
                    RegisterConfig(xPertConfig);
                    firstCat = item.Category;
                    xPertConfig.Clear();
                    isOverLoaded = false;
                    Thread.Sleep(500);
                }
            }
            RegisterConfig(xPertConfig);

            Thread.Sleep(500);
            _sendingConfigToDevice = false;
            ShowSentStatus();
        }



        #endregion


        #region Load X-Pert profile

        /// <summary>
        /// Checks an edited grid value against the property's regular expression. On a match, the
        /// value is written into the matching settings of the selected X-Pert profile and the
        /// method returns. On no match, or a null value, it warns and puts the old value back.
        /// </summary>
        private void PropertyGridExpertTabXpertConfigPropertyValueChanged(object s, System.Windows.Forms.PropertyValueChangedEventArgs e)
        {
            var prop = (CustomPropertyDescriptor)e.ChangedItem.PropertyDescriptor;
            _selectedCommonXpert = (SingleXpertProfile)listBoxXpertTabXpertSettings.SelectedItem;
            if (prop != null)
            {

                string pattern = prop.GetRegExpValidator;
                var s1 = (string)prop.GetValue(null);
                if (s1 != null && Regex.IsMatch(s1, pattern))
                {
                    foreach (CustomProperty item in _CurrentProcesedXpertCiDs)
                    {
                        // Only items whose CID matches the edited property are changed, and the
                        // match is against the profile's key cast to int.
                        if (item.Cid == prop.GetCID)
                        {
                            foreach (XpertDescription xPertDescription in _selectedCommonXpert.xpertSettings)
                                if ((int)xPertDescription.key == item.Cid)
                                    xPertDescription.value = s1;
                        }
                    }
                    return;
                }

                MessageBox.Show(this, "You have entered invalid value" +
                                      " to the field: \r\n\r\n" + prop.Name + "\r\n\r\nEntered value should fit to following pattern: " +
                                      "\r\n\r\n" + pattern + "\r\n\r\nProperty will be set on old value.", "Warning!", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
            prop.SetValue(null, e.OldValue);
        }

        private void ButtonXpertTabLoadClick(object sender, RoutedEventArgs e)
        {
            LoadXpertProfileToGui();
        }

        /// <summary>
        /// Builds the working CID set for a profile. It starts from a copy of every known CID,
        /// gives each one in the profile its stored value and removes the rest. The loop runs over
        /// a second copy, so removing from _CurrentProcesedXpertCiDs does not change the collection
        /// being enumerated.
        /// </summary>
        private void GetCiDsSupportedByProfile(SingleXpertProfile xpertPrfile)
        {
            _selectedCommonXpert = xpertPrfile;
            bool isIncluded = false;
            _CurrentProcesedXpertCiDs = _AllKnownXpertCiDs.getCopy();
            singleCIDDescription currentCiDs = _CurrentProcesedXpertCiDs.getCopy();
            foreach (CustomProperty cid in currentCiDs)
            {
                foreach (XpertDescription xPertDescription in _selectedCommonXpert.xpertSettings)
                {
                    if (cid.Cid == (int)xPertDescription.key)
                    {
                        cid.Value = xPertDescription.value;
                        isIncluded = true;
                        break;
                    }

                }
                if (!isIncluded)
                    _CurrentProcesedXpertCiDs.Remove(cid);
                // Reset for the next CID.
                isIncluded = false;
            }
        }

        /// <summary>
        /// Loads the selected list entry into the working set and binds it to the property grid.
        /// Refresh then redraws the grid with the new values.
        /// </summary>
        private void LoadXpertProfileToGui()
        {
            GetCiDsSupportedByProfile((SingleXpertProfile)listBoxXpertTabXpertSettings.SelectedItem);
            propertyGridExpertTabXpertConfig.SelectedObject = _CurrentProcesedXpertCiDs;
            propertyGridExpertTabXpertConfig.Refresh();
        }

        private void listBoxXpertTabXpertSettings_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            LoadXpertProfileToGui();
        }

        #endregion

        /// <summary>
        /// Saves the current grid values as a new named X-Pert profile. Nothing is added unless the
        /// name dialog is confirmed.
        /// </summary>
        private void ButtonXpertTabSaveClick(object sender, RoutedEventArgs e)
        {
            var newProfile = new NewProfileWindow(NewProfileWindow.TypeWindow.newProfileType)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true
            };
            newProfile.ShowDialog();
            if (newProfile.IsProcessingConfirmed)
            {
                var newXpertProfile = new SingleXpertProfile { profileName = newProfile.ProfileName };
                foreach (CustomProperty cidItem in _CurrentProcesedXpertCiDs)
                {
                    var newXPertProperty = new XpertDescription
                    {
                        key = (ConfigID)cidItem.Cid,
                        value = (string)cidItem.Value
                    };
                    newXpertProfile.xpertSettings.Add(newXPertProperty);
                }

                // Both the X-Pert list box and the general tab combo box are refreshed so that
                // each shows the new entry.
                _allXpertSettings.Add(newXpertProfile);
                listBoxXpertTabXpertSettings.Items.Refresh();
                comboBoxGeneralTabXpertSettings.Items.Refresh();

            }
        }

        /// <summary>
        /// Deletes the selected X-Pert profile after confirmation. With no selection it returns at
        /// once.
        /// </summary>
        private void ButtonXpertTabDeleteClick(object sender, RoutedEventArgs e)
        {
            _selectedCommonXpert = (SingleXpertProfile)listBoxXpertTabXpertSettings.SelectedItem;
            if (_selectedCommonXpert == null)
                return;
            string deletedProfileTitle = _selectedCommonXpert.profileName;
            if (ConfirmDelete(deletedProfileTitle) == MessageBoxResult.Yes)
            {
                if (!string.IsNullOrEmpty(_selectedCommonXpert.FileName))
                {
                    _deletedProfiles.Add(_selectedCommonXpert.FileName);
                }
                _allXpertSettings.Remove(_selectedCommonXpert);
                listBoxXpertTabXpertSettings.Items.Refresh();
            }
        }

        /// <summary>
        /// Runs the numeric check first. An interval of exactly "1" then triggers an information
        /// message about live tracking.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            CheckIfNumericValue(sender, e);
            var text = sender as TextBox;
            if (text != null && text.Text == "1")
            {
                MessageBox.Show("You are going to use Live-Tracking feature by setting 1s as interval.", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }


        /// <summary>
        /// Starts reading CAN parameters from the device. It clears the local list and requests the
        /// list index in _currentCaNrequest; the post-increment sends the current value and
        /// advances it for the next request. The grid and both CAN buttons are disabled, and
        /// _readCaNsetting marks that a read is in progress.
        /// </summary>
        private void Button2Click1(object sender, RoutedEventArgs e)
        {
            _CanParameterList = new List<CanParameterList>();
            var readconfig = new Dictionary<ConfigID, string>
            {
                { ConfigID.cmdParamListCANReq, "" },
                { ConfigID.cmdParamListCANListIdx, (_currentCaNrequest++).ToString(CultureInfo.InvariantCulture) }
            };
            RegisterConfig(readconfig);
            dataGridCanTabParamList.IsEnabled = false;
            _readCaNsetting = true;
            progressBarCANParamOperations.IsEnabled = true;
            progressBarCANParamOperations.Value = progressBarCANParamOperations.Value + 1;
            buttonCanTABRead.IsEnabled = false;
            buttonCanTabSend.IsEnabled = false;
        }

        /// <summary>
        /// Sends the selected CAN profile. The three general CAN settings are registered right
        /// away, and the parameter list is then handed to the background sender. The buttons are
        /// disabled first, so that RunWorkerAsync is not started again while the worker is busy.
        /// </summary>
        private void ButtonCanTabSendClick(object sender, RoutedEventArgs e)
        {
            _selectedCanProfile = (SingleCanDescription)listBoxCanTabCanProfiles.SelectedItem;
            if (_selectedCanProfile == null)
                return;
            dataGridCanTabParamList.IsEnabled = false;
            progressBarCANParamOperations.IsEnabled = true;
            progressBarCANParamOperations.Value = progressBarCANParamOperations.Value + 1;
            buttonCanTABRead.IsEnabled = false;
            buttonCanTabSend.IsEnabled = false;
            var fenceConfig = new Dictionary<ConfigID, string>
            {
                { ConfigID.cmdGeneralConfCANAEDUserID, _selectedCanProfile.AedUserId },
                { ConfigID.cmdGeneralConfCANBaudeRate, _selectedCanProfile.CanbusBaudRate },
                { ConfigID.cmdGeneralConfCANMsgIDMask, _selectedCanProfile.MessageIdMask }
            };
            RegisterConfig(fenceConfig);
            _backgroundWorkerCanParametersSender.RunWorkerAsync(_selectedCanProfile.CanParametersList);
        }

    }

}
