/*
 * Drives the CAN, RS232 and 1-Wire tabs of the main window. Button handlers turn clicks into
 * config requests for the single device through RegisterConfig. Other handlers copy named RS232
 * expert profiles and CAN profiles between the GUI and in-memory lists, and export a CAN profile
 * as HTML. The CAN analyzer reads eight two-hex-digit frame boxes, whose enabled count follows the
 * DLC box, and checks them and the selected parameter row. It then lets that row compute the
 * example frame, masks and values, which are painted back onto text boxes by colour.
 * _listOfCanFrameFields maps each frame box to its remembered text and must be built by
 * CreateListOfCanFrameFields before the DLC box or the analyzer is used.
 */
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.DeviceConfig;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ConfigToolGUI.DialogWindows;
using ConfigToolGUI.ProfilesDescriptions;
using ConfigToolGUI.Tools;
using Devices;
using Microsoft.Win32;
using TrackingDevices.Velmefen.Configuration;

namespace ConfigToolGUI
{
    public partial class WelvoViaMainWindow : Window, IComponentConnector
    {
        /// <summary>
        /// Double-clicking a parameter row runs the same analyzer as the Check button, on whatever
        /// row is selected at that moment.
        /// </summary>
        private void DataGrid1PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            CheckUsersCanFrameAgainstAedData();
        }

        /// <summary>
        /// Returns true only when every frame box in _listOfCanFrameFields holds exactly two hex
        /// digits, and stops at the first box that does not. Disabled boxes are checked too; they
        /// pass because they are reset to "00". An empty dictionary yields true.
        /// </summary>
        private bool IsValidUsersCanFrame()
        {
            bool validity = true;
            foreach (var frameItem in _listOfCanFrameFields)
            {
                if (!IsCanFrameProper(frameItem.Key))
                {
                    validity = false;
                    break;
                }
            }
            return validity;
        }

        private void DataGridCanTabParamListSelectionChanged(object sender,
                                                             System.Windows.Controls.SelectionChangedEventArgs
                                                                 e)
        {
            // The sender check only filters out senders that are not DataGrids; the row itself is
            // always read from dataGridCanTabParamList.
            var dataGrid = sender as DataGrid;
            if (dataGrid == null)
                return;
            // When nothing is selected, or the selection is not a CanParameterList, the
            // description box is cleared instead of keeping the previous row's text.
            var row = dataGridCanTabParamList.SelectedItem as CanParameterList;
            textBoxCanTabUsersDescription.Text = row != null ? row.UsersDescription : "";
        }

        /// <summary>
        /// This section described the properties in a easier way.
        /// </summary>
        /// <param name="columnHeader">Name of the column</param>
        private void SetCanPropertyDesription(string columnHeader)
        {
            // Every check is a substring test and they all run, so the last match wins. For the
            // header "MatchPosInBts" the PosInBts text is set first and then replaced by the
            // MatchPosInBts text further down, and "MatchLenInBts" likewise overrides "LenInBts".
            // The Match checks must therefore stay after the plain PosInBts and LenInBts checks.
            try
            {
                var hName = columnHeader;
                if (hName.Contains("UsersName"))
                    textBoxCanTabPropertyDescription.Text =
                        "Name of the CAN BUS parameter to describe the CAN BUS Protocol inside the profile. This name is not stored inside the device, but is used in the config tool only. The name will be used as name inside the code example of the AED-Data Structure (see Export AED Struct).";
                if (hName.Contains("ListIndex"))
                    textBoxCanTabPropertyDescription.Text =
                        "This is the index which allows identifying the single parameter inside the list. From 1 until 40 different parameters can be inserted on the list, anyway the maximum number of parameters is also related to the total amount of Bytes which can be around 80.";
                if (hName.Contains("CanMessageId"))
                    textBoxCanTabPropertyDescription.Text =
                        "Specifies the message ID of the CAN BUS message that contains the desired CAN parameter which has to be extrapolated. If the Message ID is 00000000 the parameter is disabled. The range of possible values is included between 00000000 and 1FFFFFFF.";
                if (hName.Contains("PosInBts"))
                    textBoxCanTabPropertyDescription.Text =
                        "PosInBts and LenInBts are the parameters necessary to define which data has to be considered from the Can Message. PosInBts represents the position of the parameter inside the CAN BUS message, specifying the first bit valid for the specific considered parameter. Counting for position starts from right. The range of possible values is included between 0 and 63.";
                if (hName.Contains("LenInBts"))
                    textBoxCanTabPropertyDescription.Text =
                        "PosInBts and LenInBts are the parameters necessary to define which data has to be considered from the Can Message.  LenInBts represents the number of bits which is necessary to include the whole parameter in the CAN BUS message ID. Counting for Length starts from right. The range of possible values is included between 0 and 32.";
                if (hName.Contains("ValidTh"))
                    textBoxCanTabPropertyDescription.Text =
                        "ValidTh and ValidityType specify how the data from the Can Message is validated. The validity threshold defines how the value is compared to the threshold to determine if the received value is valid and how the system proceeds when an invalid value was received. The valid threshold is given as hexadecimal value. When a received raw value does not fulfill the validity requirement the value is invalid. The range of possible values is described here below:\r\n0: disabled\r\n1: raw value >= threshold\r\n2: raw value <= threshold\r\n3: raw value != threshold";
                if (hName.Contains("ValidityType"))
                    textBoxCanTabPropertyDescription.Text =
                        "ValidTh and ValidityType specify how the data from the Can Message is validated. The validity Type defines how the value is compared to the Type to determine if the received value is valid and how the system proceeds when an invalid value was received. The valid type is given as hexadecimal value. When a received raw value does not fulfill the validity requirement the value is invalid. The range of possible values is described here below:\r\n0: not passed forward \r\n1: passed forward with value 0 \r\n2: passed forward with value -1 (0xFFFFFFFF) \r\n3: passed forward with previously received value ";
                if (hName.Contains("MatchVal"))
                    textBoxCanTabPropertyDescription.Text =
                        "The MatchVal, MatchPosInBts and MatchLenInBts define the data which has to be considered from the CAN BUS Message to form the Match value. The match value is a value that must be available in the CAN BUS data to determine if the parameter was received. It acts as an address-extension or identifier within the CAN BUS data. When no match value shall be used, the length of the match value has to be set to 0. The match value is always compared to a little endian interpretation of the received data at the specified position. The match value is given as hexadecimal value and is included between 00000000 and FFFFFFF.";
                if (hName.Contains("MatchPosInBts"))
                    textBoxCanTabPropertyDescription.Text =
                        "The MatchVal, MatchPosInBts and MatchLenInBts define the data which has to be considered from the CAN BUS Message to form the Match value. The match position is a value that must be available in the CAN BUS data to determine if the parameter was received. It acts as an address-extension or identifier within the CAN BUS data. When no match position shall be used, the length of the match value has to be set to 0. The match position is always compared to a little endian interpretation of the received data at the specified position. The match position is given as decimal value and is included between 0 and 63.";
                if (hName.Contains("MatchLenInBts"))
                    textBoxCanTabPropertyDescription.Text =
                        "The MatchVal, MatchPosInBts and MatchLenInBts define the data which has to be considered from the CAN BUS Message to form the Match value. The match length is a value that must be available in the CAN BUS data to determine if the parameter was received. It acts as an address-extension or identifier within the CAN BUS data. The match length is always compared to a little endian interpretation of the received data at the specified position. The match length is given as decimal value and is included between 0 and 32";
            }
            catch (NullReferenceException)
            {
                // A null header lands here because Contains is called on it, and the description
                // is simply cleared.
                textBoxCanTabPropertyDescription.Text = "";
            }
        }

        /// <summary>
        /// This button has the scope to call the config to download the whole protocol to the device
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void Button6Click1(object sender, RoutedEventArgs e)
        {
            // Three config IDs with empty values go out together in one request rather than as
            // three separate requests.
            var restoConfigList = new Dictionary<ConfigID, string>
                                      {
                                          {ConfigID.cmdRS232TransmisionConfigReq, ""},
                                          {ConfigID.cmdRS232ControllConfigReq, ""},
                                          {ConfigID.cmdGeneralConfCANReq, ""}
                                      };
            RegisterConfig(restoConfigList);
        }

        private void Button1WireTabReadClick(object sender, RoutedEventArgs e)
        {
            // The two 1-Wire config IDs are queued with empty values in a single request.
            var readConfigList = new Dictionary<ConfigID, string>
                                     {
                                         {ConfigID.cmdOneWireConfigReq, ""},
                                         {ConfigID.cmdOneWireExtConfReq, ""}
                                     };
            RegisterConfig(readConfigList);

            //Prevent users from scan again before the one started before is finish
            button1WireTabRead.IsEnabled = false;
        }

        /// <summary>
        /// Builds one ConfigRequest addressed to the single managed device and restricted to the
        /// serial bearer. It copies every ID/value pair from the dictionary, whose keys guarantee
        /// each config ID appears only once, and hands the request to the communicator. Every read,
        /// send and scan button in this file goes through here.
        /// </summary>
        private void RegisterConfig(Dictionary<ConfigID, string> requests)
        {
            var configRequest = new ConfigRequest {DeviceID = WelvoVia.SingleDeviceManager.IDOfSingleDevice};

            configRequest.AllowedBearers.Add(TransportMedium.Serial);
            foreach (var cidPar in requests)
            {
                configRequest.ConfigList.Add(cidPar.Key, cidPar.Value);
            }
        
            _configCommunicator.DeviceConfig.RegisterConfig(configRequest);
        }

        /// <summary>
        /// The colour reflects only whether Wildcard accepts the filter text as a pattern:
        /// green-yellow when valid, orange-red otherwise.
        /// </summary>
        private void textBox2_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Check if proper Wild Card is applied
            textBoxRS232TabFilter.Background = Wildcard.IsFilterValid(textBoxRS232TabFilter.Text)
                                                   ? Brushes.GreenYellow
                                                   : Brushes.OrangeRed;
        }

        /// <summary>
        /// The test-data box is coloured by whether its text matches the filter. While the filter
        /// is invalid the method returns early, so the box keeps its last colour.
        /// </summary>
        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!Wildcard.IsFilterValid(textBoxRS232TabFilter.Text))
                return;
            var wildCard = new Wildcard(textBoxRS232TabFilter.Text);
            textBoxRS232TabDataToValid.Background = wildCard.IsMatch(textBoxRS232TabDataToValid.Text)
                                                        ? Brushes.GreenYellow
                                                        : Brushes.OrangeRed;
        }

        private void ButtonRS232TabSendClick(object sender, RoutedEventArgs e)
        {
            // The lambda is passed to ConfirmSentConfig, which decides whether and when it runs.
            ConfirmSentConfig(
                () =>
                {
                    //Prepare the list of CIDs and values to be sent at once to the device
                    var requests = _RS232CidS.Cast<CustomProperty>().ToDictionary(cP => (ConfigID) cP.Cid,
                                                                                  cP => (string) cP.Value);
                    RegisterConfig(requests);
                });
        }

        /// <summary>
        /// _notSet holds the configs that were not acknowledged. An empty set gives the success
        /// message, and otherwise the rejected configs are listed in a warning.
        /// </summary>
        private void ShowSentStatus()
        {
            if (_notSet.Count == 0)
            {
                MessageBox.Show("All configs has been sent and acknowledged", "Information", MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);
                return;
            }
            StringBuilder sb = BuildMessageRejectedConfigs();
            MessageBox.Show(sb.ToString(),
                            "Warning",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Saves the current RS232 property values as a new, non-predefined profile under the name
        /// typed in the dialog, with one XpertDescription per property keyed by its Cid. Cancelling
        /// the dialog leaves the profile list untouched.
        /// </summary>
        private void button8_Click_1(object sender, RoutedEventArgs e)
        {
            var newProfileName = new NewProfileWindow(NewProfileWindow.TypeWindow.newProfileType)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true
            };
            newProfileName.ShowDialog();

            if (newProfileName.IsProcessingConfirmed)
            {
                var xpertSetting = new SingleXpertProfile {profileName = newProfileName.ProfileName};

                foreach (CustomProperty cP in _RS232CidS)
                {
                    var xD = new XpertDescription {key = (ConfigID) cP.Cid, value = (string) cP.Value};
                    xpertSetting.xpertSettings.Add(xD);
                }
                //Add the new settings to all profiles
                _allRS232XpertSettings.Add(xpertSetting);
                // Items.Refresh makes the list box re-read its items after the underlying
                // collection was changed directly.
                listBoxRS232XpertSettings.Items.Refresh();
            }
        }

        /// <summary>
        /// Writes the current property values back into the selected profile. For each property
        /// only the first setting with the same key is updated, because of the break. Properties
        /// with no matching setting are not added to the profile.
        /// </summary>
        private void button9_Click(object sender, RoutedEventArgs e)
        {
            _selectedRS232Xpert = (SingleXpertProfile) listBoxRS232XpertSettings.SelectedItem;
            foreach (CustomProperty cP in _RS232CidS)
            {
                foreach (XpertDescription xD in _selectedRS232Xpert.xpertSettings.Where(xD => cP.Cid == (int) xD.key))
                {
                    xD.value = cP.Value.ToString();
                    break;
                }
            }
            propertyGridRS232XpertConfig.Refresh();
        }

        /// <summary>
        /// Loads Rs232 settings to gui.
        /// </summary>
        private void LoadRS232SettingsToGui()
        {
            // Reverse of the save handler: the selected profile's values are copied into the
            // property grid. A property with no matching setting keeps the value it already
            // showed, so values from the previously loaded profile can remain.
            _selectedRS232Xpert = (SingleXpertProfile) listBoxRS232XpertSettings.SelectedItem;
            //Predefined profiles can't be edited or deleted
            if (_selectedRS232Xpert.isPredefined)
            {
                button4.IsEnabled = false;
                button9.IsEnabled = false;
                menuItemRs232List.IsEnabled = false;
            }
            else
            {
                button4.IsEnabled = true;
                button9.IsEnabled = true;
                menuItemRs232List.IsEnabled = true;
            }
            foreach (CustomProperty cP in _RS232CidS)
            {
                foreach (XpertDescription xD in _selectedRS232Xpert.xpertSettings.Where(xD => cP.Cid == (int) xD.key))
                {
                    cP.Value = xD.value;
                    break;
                }
            }
            propertyGridRS232XpertConfig.Refresh();
        }

        private void Button1WireTabScanClick(object sender, RoutedEventArgs e)
        {
            // The value "1" under OneWireConfTrigBusScan is what asks the device to scan the
            // 1-Wire bus.
            var oneWireConfigList = new Dictionary<ConfigID, string>
                                        {
                                            {ConfigID.OneWireConfTrigBusScan, "1"}
                                        };
            RegisterConfig(oneWireConfigList);
        }

        private void ButtonCanTabNewProfileClick(object sender, RoutedEventArgs e)
        {
            CreateNewCanProfile();
        }

        private void CreateNewCanProfile()
        {
            // Cancelling the dialog returns before anything is read, so no empty-named profile is
            // added.
            var newCanProfile = new NewProfileWindow(NewProfileWindow.TypeWindow.newProfileType)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true
            };
            newCanProfile.ShowDialog();

            if (!newCanProfile.IsProcessingConfirmed)
                //Don't create new profile and close the window.
                return; //because otherwise it will query the data from an empty windows

            // The new profile takes the general settings currently shown in the text boxes, and
            // its endian is always set to "l".
            var singleCanDescription = new SingleCanDescription
                                           {
                                               ProfilName = newCanProfile.ProfileName,
                                               CanbusBaudRate = textBoxCanTabBaudRate.Text,
                                               Endian = "l",
                                               AedUserId = textBoxCanTabUserID.Text,
                                               MessageIdMask = textBoxCanTabMessageID.Text,
                                               CanParametersList = new List<CanParameterList>()
                                           };
            // Requires the grid's DataContext to be a List<CanParameterList>. Each parameter is
            // added as the result of Clone(), not as the grid's own object.
            foreach (CanParameterList parameter in dataGridCanTabParamList.DataContext as List<CanParameterList>)
            {
                singleCanDescription.CanParametersList.Add(parameter.Clone());
            }

            //For exporting can profile to config file we save the profiles
            //within a public _allCanDescriptions variable
            _allCanDescriptions.Add(singleCanDescription);

            listBoxCanTabCanProfiles.Items.Refresh();
        }

        private void ButtonCanTabSaveProfileClick(object sender, RoutedEventArgs e)
        {
            // The selected profile is overwritten with the text box contents, including its name.
            // Nothing is saved to a file here; the change lives only in _allCanDescriptions.
            _selectedCanProfile = (SingleCanDescription) listBoxCanTabCanProfiles.SelectedItem;
            //Update profile settings
            _selectedCanProfile.AedUserId = textBoxCanTabUserID.Text;
            _selectedCanProfile.CanbusBaudRate = textBoxCanTabBaudRate.Text;
            _selectedCanProfile.MessageIdMask = textBoxCanTabMessageID.Text;
            _selectedCanProfile.ProfilName = textBoxCanTabProfileName.Text;

            if (dataGridCanTabParamList != null && dataGridCanTabParamList.DataContext != null)
            {
                // The new List holds the same CanParameterList objects as the grid, so the profile
                // and the grid keep sharing those parameter objects.
                _selectedCanProfile.CanParametersList =
                    new List<CanParameterList>(dataGridCanTabParamList.DataContext as List<CanParameterList>);
                //Pay attention to use new or the old one.
            }
            listBoxCanTabCanProfiles.Items.Refresh();
        }

        private void LoadCanDescriptionToGui()
        {
            // With no profile selected, for example after the list is emptied, the method returns
            // without touching the GUI.
            _selectedCanProfile = (SingleCanDescription) listBoxCanTabCanProfiles.SelectedItem;
            if (_selectedCanProfile == null)
                return;
            //Load profile settings
            SynchronizeWithGui(() =>
                                    ShowGeneralCANSettiongOnGUI(_selectedCanProfile));
            SynchronizeWithGui(() =>
            {
                textBoxCanTabProfileName.Text = _selectedCanProfile.ProfilName;
            });

            // _CanParameterList now refers to the profile's own list object, not a copy of it.
            _CanParameterList = _selectedCanProfile.CanParametersList;

            //Create Example Structure
            var aedExampleStruct = new StringBuilder();
            // Builds a C struct as example text: a header of aed_nr, version and length, then one
            // bitfield per parameter, then a checksum.
            aedExampleStruct.Append("struct _");
            aedExampleStruct.Append(_selectedCanProfile.ProfilName.ToUpper());
            aedExampleStruct.Append(" {\r\n\r\n// header\r\nchar     aed_nr; // 163\r\nchar     version; // 0");
            aedExampleStruct.Append("\r\nchar     length;\r\n\r\n// payload\r\nstruct mybitfields\r\n{\r\n");
            // Fields are written in reverse list order. A reversed copy is used so the profile's
            // stored order stays unchanged.
            var reversedParameters = new List<CanParameterList>(_CanParameterList);
            reversedParameters.Reverse();
            foreach (CanParameterList cpl in reversedParameters)
            {
                aedExampleStruct.Append("unsigned long ");
                // A parameter without UsersName is named from its index. For example, unnamed
                // parameters 1 (length 8) and 2 (length 16) produce "unsigned long PARAMETER_2 :
                // 16;" followed by "unsigned long PARAMETER_1 : 8;".
                aedExampleStruct.Append(cpl.UsersName != null ? cpl.UsersName.ToUpper() : "PARAMETER_" + cpl.ListIndex);
                aedExampleStruct.Append(" : ");
                aedExampleStruct.Append(cpl.LenInBts);
                aedExampleStruct.Append(";\r\n");
            }
            aedExampleStruct.Append("} test;\r\n\r\n// checksum\r\nunsigned short     checksum;\r\n}");

            // The GUI updates go through SynchronizeWithGui, as the other control writes in this
            // method do.
            SynchronizeWithGui(() => {
                textBoxAEDSataStruct.Text = aedExampleStruct.ToString();
            });
            SynchronizeWithGui(ShowParameterCanSettingOnGui);
        }

        private void ButtonCanTabDeleteProfileClick(object sender, RoutedEventArgs e)
        {
            // Predefined profiles are refused with a warning. A user profile is removed only after
            // the user answers Yes, and then the first profile is selected and loaded.
            var selectedCanDescription = (SingleCanDescription) listBoxCanTabCanProfiles.SelectedItem;
            string profileName = selectedCanDescription.ProfilName;
            if (!selectedCanDescription.IsPredefined)
            {
                if (ConfirmDelete(profileName) == MessageBoxResult.Yes)
                {
                    _allCanDescriptions.Remove(selectedCanDescription);
                    listBoxCanTabCanProfiles.Items.Refresh();
                    // Changing SelectedIndex also raises SelectionChanged, which loads the profile
                    // as well. The explicit call that follows still covers the case where the
                    // index stays 0.
                    listBoxCanTabCanProfiles.SelectedIndex = 0;
                    LoadCanDescriptionToGui();
                }
            }
            else
            {
                WarningAgainstDeletingPredefined();
            }
        }

        private void ListBoxCanTabCanProfilesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadCanDescriptionToGui();
        }

        /// <summary>
        /// it checks if the value is between 1-8 
        /// </summary>
        private bool IsDLCProper(TextBox textBox)
        {
            // Accepts exactly one digit from 1 to 8. Inputs such as "0", "9", "08" or " 8" are
            // rejected.
            var exp = new Regex(@"^[1-8]$");
            return exp.IsMatch(textBox.Text);
        }

        /// <summary>
        /// A valid DLC turns the box green and enables that many frame boxes. Any other text turns
        /// it red and disables all eight, remembering their contents.
        /// </summary>
        private void TextBoxCanTabTextDLCChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (IsDLCProper(textBox))
            {
                textBox.Background = Brushes.YellowGreen;
                SetActiveCanFrameFields(textBox);
            }
            else
            {
                textBox.Background = Brushes.OrangeRed;
                DisableCanFrames();
            }
        }

        /// <summary>
        /// Enables the first N frame boxes, where N is the DLC, and relies on the dictionary
        /// enumerating the boxes in the order they were added. Enabled boxes get their remembered
        /// text back when it is non-empty; the rest are disabled and reset to "00". For example,
        /// DLC "3" enables boxes 1 to 3 and sets boxes 4 to 8 to "00".
        /// </summary>
        private void SetActiveCanFrameFields(TextBox textBox)
        {
            short nOfFields = Convert.ToInt16(textBox.Text);
            int i = 1;
            // A new dictionary is filled because values cannot be written into the dictionary that
            // is being enumerated. Here the remembered values are carried over unchanged.
            Dictionary<TextBox, string> resultList = new Dictionary<TextBox, string>();
            if (_listOfCanFrameFields != null)
            {
                foreach (var frameField in _listOfCanFrameFields)
                {
                    resultList.Add(frameField.Key, frameField.Value);
                    if (nOfFields >= i)
                    {
                        frameField.Key.IsEnabled = true;
                        if (frameField.Value != "")
                        {
                            frameField.Key.Text = frameField.Value;
                        }
                    }
                    else
                    {
                        frameField.Key.IsEnabled = false;
                        frameField.Key.Text = "00";
                    }
                    i++;
                }
            }
            // If the field map was never built, this stores an empty dictionary, and later DLC
            // changes then have no boxes to act on.
            _listOfCanFrameFields = resultList;
        }


        /// <summary>
        /// Stores each box's current text as its remembered value before resetting it, so a later
        /// valid DLC can restore it. For example, a box showing "A5" while the DLC becomes "9"
        /// turns into "00" and disabled, and returns to "A5" when the DLC goes back to "8".
        /// </summary>
        private void DisableCanFrames()
        {
            Dictionary<TextBox, string> resultList = new Dictionary<TextBox, string>();
            foreach (var frameField in _listOfCanFrameFields)
            {
                var tb = frameField.Key;
                resultList.Add(tb, tb.Text);
                frameField.Key.Text = @"00";
                frameField.Key.IsEnabled = false;
            }
            _listOfCanFrameFields = resultList;
        }

        private Dictionary<TextBox, string> CreateListOfCanFrameFields()
        {
            // The eight boxes are listed in frame order, each with no remembered text. That order
            // is what SetActiveCanFrameFields uses to decide which boxes the DLC enables.
            var dict = new Dictionary<TextBox, string>
                           {
                               {textBoxCanTabCanFrame1, ""},
                               {textBoxCanTabCanFrame2, ""},
                               {textBoxCanTabCanFrame3, ""},
                               {textBoxCanTabCanFrame4, ""},
                               {textBoxCanTabCanFrame5, ""},
                               {textBoxCanTabCanFrame6, ""},
                               {textBoxCanTabCanFrame7, ""},
                               {textBoxCanTabCanFrame8, ""}
                           };
            // Every frame box gets the validating TextChanged handler, so each edit, including the
            // programmatic "00" resets, recolours the box.
            JoinFrameFieldsEvents(dict);
            return dict;
        }

        private void JoinFrameFieldsEvents(Dictionary<TextBox, string> list)
        {
            foreach (var frameField in list.Keys)
            {
                frameField.TextChanged += TextBoxCanTabTextFrameFieldChanged;
            }
        }

        private void TextBoxCanTabTextFrameFieldChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (IsCanFrameProper(textBox))
            {
                textBox.Background = Brushes.YellowGreen;
            }
            else
            {
                textBox.Background = Brushes.OrangeRed;
            }
        }

        /// <summary>
        /// Accepts exactly two hex digits in either case, so "0a" and "FF" pass while "A", "0x0A"
        /// and "100" fail.
        /// </summary>
        private bool IsCanFrameProper(TextBox textBox)
        {
            var exp = new Regex(@"^[0-9a-fA-F]{2}$");
            return exp.IsMatch(textBox.Text);
        }

        private void ButtonCanTabCreateDocumentClick(object sender, RoutedEventArgs e)
        {
            // Exports the selected profile as stored in _allCanDescriptions, not the text boxes.
            // Edits that were not saved first are therefore not in the document.
            var saveFileDialog = new SaveFileDialog
                                     {
                                         Filter =
                                             @"HTML file (*.html)|*.html|Show All Files (*.*)|*.*",
                                         FileName = @"Untitled",
                                         Title = @"Save As"
                                     };
            // ShowDialog returns a nullable bool, and comparing it with true treats both null and
            // false as cancel.
            var confirmed = saveFileDialog.ShowDialog() == true;
            if (confirmed && saveFileDialog.FileName != "")
            {
                _selectedCanProfile = (SingleCanDescription) listBoxCanTabCanProfiles.SelectedItem;
                // FileMode.Create overwrites an existing file of the same name. The file is
                // written as UTF-8.
                using (var stream = new FileStream(saveFileDialog.FileName,
                                                   FileMode.Create))
                using (var storage = new StreamWriter(stream, Encoding.UTF8))
                {
                    storage.WriteLine("<html><head><title>HandledProtocol for profile: " +
                                      _selectedCanProfile.ProfilName +
                                      "</title></head><body>");
                    storage.WriteLine("<H1>Profile name: " + _selectedCanProfile.ProfilName + "</H1><HR>");
                    storage.WriteLine("<H2>General settings</h2>");
                    storage.WriteLine("<strong>Baudrate</strong> " + _selectedCanProfile.CanbusBaudRate + "<br>");
                    storage.WriteLine("<strong>Message ID Mask</strong> " + _selectedCanProfile.MessageIdMask + "<br>");
                    storage.WriteLine("<strong>User ID</strong> " + _selectedCanProfile.AedUserId + "<br>");

                    storage.WriteLine("<HR><H2>CAN parameter settings</h2>");
                    // One block of ten labelled fields is written per parameter, in the list's
                    // stored order.
                    foreach (var profile in _selectedCanProfile.CanParametersList)
                    {
                        storage.WriteLine("<strong>Name</strong> " + profile.UsersName + "<br>");
                        storage.WriteLine("<strong>HandledProtocol</strong> " + profile.UsersDescription + "<br>");
                        storage.WriteLine("<strong>Message ID</strong> " + profile.CanMessageId + "<br>");
                        storage.WriteLine("<strong>Position</strong> " + profile.PosInBts + "<br>");
                        storage.WriteLine("<strong>Length</strong> " + profile.LenInBts + "<br>");
                        storage.WriteLine("<strong>Match value</strong> " + profile.MatchVal + "<br>");
                        storage.WriteLine("<strong>Match position</strong> " + profile.MatchPosInBts + "<br>");
                        storage.WriteLine("<strong>Match length</strong> " + profile.MatchLenInBts + "<br>");
                        storage.WriteLine("<strong>Validity value</strong> " + profile.ValidTh + "<br>");
                        storage.WriteLine("<strong>Validity type</strong> " + profile.ValidityType + "<br>");
                        storage.WriteLine("<br>");
                    }
                    storage.WriteLine("<HR>File created by Velmefen Configuration Tool " + GetApplicationVersion());
                    storage.WriteLine("</body></html>");
                }
            }
        }

        private void ButtonCanTabCheckClick(object sender, RoutedEventArgs e)
        {
            CheckUsersCanFrameAgainstAedData();
        }

        /// <summary>
        /// This function checks the data of the CAN Frame against the AED structure.
        /// We done by SetExampleCanFrame
        /// </summary>
        private void CheckUsersCanFrameAgainstAedData()
        {
            // Does nothing when no row is selected. A selected row that is not fully filled is
            // also skipped without any message.
            if (dataGridCanTabParamList.SelectedIndex == -1)
                return;
            var tableCell = dataGridCanTabParamList.CurrentCell;
            try
            {
                var dataGridRow = (CanParameterList) dataGridCanTabParamList.SelectedItem;
                if (dataGridRow.IsCanParameterFilled())
                {
                    // Both the frame boxes and the parameter row must be valid before any analysis
                    // runs; otherwise only a prompt is shown.
                    if (IsValidUsersCanFrame() && dataGridRow.IsValidCanParam())
                    {
                        // The example frame is set on the row first, because the masks, AED data
                        // and values read afterwards come from that row.
                        dataGridRow.SetExampleCanFrame(_listOfCanFrameFields);
                        //Mark CAN data usage according to Lenght and position
                        HighlightCanFrameFields(dataGridRow.GetAedMatchMask(), _listOfCanMatchFields);
                        try
                        {
                            // Position plus length beyond 64 bits surfaces as
                            // IndexOutOfRangeException here. After the warning, the AED data and
                            // values are still shown.
                            HighlightCanFrameFields(dataGridRow.GetAedPositionData(), _listOfCanAedPositionFields);
                        }
                        catch (IndexOutOfRangeException)
                        {
                            MessageBox.Show(
                                "Some fields has been set incorrectly. Please check the position and data lenght. They together shouldn't exceed 64 bits.",
                                "Warning!", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        SwitchActiveAedDataFields(dataGridRow.GetAedData());
                        labelCANTabAedValue.Content =
                            dataGridRow.GetUnsignedValue().ToString(CultureInfo.InvariantCulture);
                        labelCANTabAedSignedValue.Content = dataGridRow.GetSignedValue().ToString(
                            CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        MessageBox.Show("Please enter proper CAN frame and " +
                                        "CAN parameters on list to run Analyzer");
                    }
                }
            }
            catch (InvalidCastException)
            {
                //if DataGridRow is a string this means is header!
            }
        }
        
        private void SwitchActiveAedDataFields(string result)
        {
            // Splits the result into two-character chunks, one per box in order. For example,
            // "1A2B3" (length 5) gives box 1 "1A" and box 2 "2B". The third box is disabled
            // because position 6 exceeds the length, so the odd trailing character is dropped.
            // Disabled boxes keep their old text.
            var resultPosition = 2;
            foreach (var checkboxField in _listOfAEDDataChecboxes)
            {
                checkboxField.IsEnabled = false;
                if (resultPosition <= result.Length)
                {
                    checkboxField.IsEnabled = true;
                    checkboxField.Text = result.Substring(resultPosition - 2, 2);
                }
                resultPosition += 2;
            }
        }

        /// <summary>
        /// aedData is read by the same index as the controls, so it needs at least as many entries
        /// as there are controls or the indexer throws. The caller catches IndexOutOfRangeException
        /// only for the position mask.
        /// </summary>
        private void HighlightCanFrameFields(IList<CanParameterList.MatchType> aedData, IEnumerable<TextBox> listOfControls)
        {
            var i = 0;
            foreach (var s in listOfControls)
            {
                switch (aedData[i])
                {
                    case CanParameterList.MatchType.FullMatch:
                        s.Background = Brushes.YellowGreen;
                        break;
                    case CanParameterList.MatchType.HalfMatch:
                        s.Background = Brushes.Orange;
                        break;
                    case CanParameterList.MatchType.NoMatch:
                        s.Background = Brushes.OrangeRed;
                        break;
                    // Any value other than the three match kinds, including the unused marker,
                    // paints the box light gray.
                    default: //NonUsed
                        s.Background = Brushes.LightGray;
                        break;
                }
                i++;
            }
        }
    }
}
