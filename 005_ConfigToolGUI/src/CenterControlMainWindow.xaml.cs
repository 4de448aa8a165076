namespace ConfigToolGUI
{
    using ConfigToolGUI.DialogWindows;
    using ConfigToolGUI.ProfilesDescriptions;
    using WelvoVia;
    using WelvoVia.Centaur.DeviceConfig;
    using WelvoVia.Centaur.DeviceProtocols;
    using Devices;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using TrackingDevices.Velmefen;
    using TrackingDevices.Velmefen.Configuration;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class WelvoViaMainWindow : Window
    {
        /// <summary>
        /// The button 1 click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // The confirmation is asked first; the list of offsets is only built and registered
            // inside the callback, so a declined send never reads the sensor list.
            ConfirmSentConfig(() =>
                {
                    // Eight consecutive config IDs map one-to-one onto sensor slots 0 to 7 in
                    // order, so ListOfDevices must hold at least eight entries or the indexer
                    // throws before anything is registered.
                    var configList =
                        new Dictionary<ConfigID, string>
                            {
                                { (ConfigID)0x0C025503, 
                                  this._localCopyOneWireTempFromDevice.ListOfDevices[0].OffsetDevice }, 
                                { (ConfigID)0x0C025504, 
                                  this._localCopyOneWireTempFromDevice.ListOfDevices[1].OffsetDevice }, 
                                { (ConfigID)0x0C025505, 
                                  this._localCopyOneWireTempFromDevice.ListOfDevices[2].OffsetDevice }, 
                                { (ConfigID)0x0C025506, 
                                  this._localCopyOneWireTempFromDevice.ListOfDevices[3].OffsetDevice }, 
                                { (ConfigID)0x0C025507, 
                                  this._localCopyOneWireTempFromDevice.ListOfDevices[4].OffsetDevice }, 
                                { (ConfigID)0x0C025508, 
                                  this._localCopyOneWireTempFromDevice.ListOfDevices[5].OffsetDevice }, 
                                { (ConfigID)0x0C025509, 
                                  this._localCopyOneWireTempFromDevice.ListOfDevices[6].OffsetDevice }, 
                                { (ConfigID)0x0C02550A, 
                                  this._localCopyOneWireTempFromDevice.ListOfDevices[7].OffsetDevice }
                            };

                    // All eight offsets go to RegisterConfig as one dictionary, so they are
                    // handled as a single batch rather than per sensor.
                    this.RegisterConfig(configList);
                });
        }

        /// <summary>
        /// The property grid r s 232 xpert config_ property value changed.
        /// </summary>
        /// <param name="s">
        /// The s.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void propertyGridRS232XpertConfig_PropertyValueChanged(object s, System.Windows.Forms.PropertyValueChangedEventArgs e)
        {
            // The property grid here is only fed CustomPropertyDescriptor items; any other
            // descriptor type makes this cast throw.
            var selected = (CustomPropertyDescriptor)e.ChangedItem.PropertyDescriptor;
            // Only properties whose name contains "AEDFlags" change the second analysis line;
            // every change, whichever property it is, refreshes the first one.
            if (selected.Name.Contains("AEDFlags"))
            {
                // GetValue is given null as its component, so the value is read from the
                // descriptor itself rather than from an object instance.
                var value = (string)selected.GetValue(null);
                this.SetRs232Analisis2(value);
            }

            this.SetRs232Analisis1();
        }

        /// <summary>
        /// The set rs 232 analisis 2.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        private void SetRs232Analisis2(string value)
        {
            // An empty flags string means no AED events are generated; any other value, even
            // whitespace, counts as generating them.
            this.labelRs232TabAnalisis2.Content = value == "" ? "- Filter settings will not generate AED-events" : "- Filter settings will generate AED-events";
        }

        /// <summary>
        /// The text box can tab users description_ text changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void textBoxCanTabUsersDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The description box writes straight into the selected CAN parameter row; with no row
            // selected the typed text is not stored anywhere.
            var selectedItem = this.dataGridCanTabParamList.SelectedItem as CanParameterList;
            if (selectedItem != null)
            {
                selectedItem.UsersDescription = this.textBoxCanTabUsersDescription.Text;
            }
        }

        /// <summary>
        /// The menu item_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The same dialog class is reused in rename mode; it is shown topmost and centred so
            // it stays in front of the main window.
            var dlg = new NewProfileWindow(ConfigToolGUI.DialogWindows.NewProfileWindow.TypeWindow.renameProfileType)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen, 
                Topmost = true
            };

            dlg.ShowDialog();

            // Cancelling the dialog leaves the profile name unchanged.
            if (!dlg.IsProcessingConfirmed)
            {
                return;
            }

            // The selected item is re-read after the modal dialog closes, so the rename applies to
            // whatever profile is selected at that moment.
            this._selectedRS232Xpert = (SingleXpertProfile)this.listBoxRS232XpertSettings.SelectedItem;
            this._selectedRS232Xpert.profileName = dlg.ProfileName;
            // The list is refreshed through SynchronizeWithGui because the profile object is
            // edited in place and the list box does not pick up the new name by itself.
            this.SynchronizeWithGui(
                delegate
                    {
                        this.listBoxRS232XpertSettings.Items.Refresh();
                    });
        }

        /// <summary>
        /// The list box RS 232 xpert settings_ selection changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void listBoxRS232XpertSettings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every selection change reloads the RS232 settings into the controls, including the
            // change made when a profile is deleted.
            this.LoadRS232SettingsToGui();
        }

        /// <summary>
        /// The data grid can tab param list_ preview mouse down.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void dataGridCanTabParamList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // CurrentColumn is null until a cell has been focused; in that case no description is
            // shown.
            var grid = sender as DataGrid;
            if (grid == null || grid.CurrentColumn == null)
            {
                return;
            }

            // The column header text is the key used to look up the property description, so
            // renaming a header changes which description is shown.
            this.SetCanPropertyDesription(grid.CurrentColumn.Header.ToString());
        }

        /// <summary>
        /// The button 1 wire tab send basic settings_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Button1WireTabSendBasicSettings_Click(object sender, RoutedEventArgs e)
        {
            this.ConfirmSentConfig(delegate
                {
                    var configList = new Dictionary<ConfigID, string>
                            {
                                { ConfigID.OneWireConfAutoScanMode, this._localCopyOneWireTempFromDevice.AutoscanMode }, 
                                { ConfigID.OneWireConfAutoScanTmr, this._localCopyOneWireTempFromDevice.AutoscanTimeout }
                            };
                    this.RegisterConfig(configList);
                });
        }

        /// <summary>
        /// The button 2_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // The CAN bus settings form the first part of the preview, so their messages appear
            // before any per-parameter messages in the log.
            var configList = new Dictionary<ConfigID, string>
                                 {
                                     {
                                         (ConfigID)0x0C047003,
                                         this.textBoxCanTabUserID.Text
                                     },
                                     {
                                         (ConfigID)0x0C047001,
                                         this.textBoxCanTabBaudRate.Text
                                     },
                                     {
                                         (ConfigID)0x0C047004,
                                         this.textBoxCanTabMessageID.Text
                                     }
                                 };

            // Only the first allowed bearer is used to render the preview, so a request with
            // several bearers shows messages for one of them only.
            var req = GetConfigRequest(configList);
            var preview = this._configCommunicator.GetDeviceMessages(req.ConfigList, req.AllowedBearers[0]);

            // The selected CAN profile is re-read from the list box here, so the preview always
            // follows the current selection; with nothing selected the loop below cannot run.
            this._selectedCanProfile = (SingleCanDescription)this.listBoxCanTabCanProfiles.SelectedItem;
            if (this._selectedCanProfile != null)
            foreach (CanParameterList item in this._selectedCanProfile.CanParametersList)
            {
                // configList and req are reused per parameter; each parameter yields its own
                // request, and its messages are appended in list order after the bus settings.
                configList = createSingleCanParamConfigList(item);
                req = GetConfigRequest(configList);
                preview.AddRange(this._configCommunicator.GetDeviceMessages(req.ConfigList, req.AllowedBearers[0]));
            }

            // The start and end markers frame the preview so it can be told apart from other log
            // output.
            this.AddLogThreadSafe("\r\n____MESSAGES PREVIEW____", LoggingOptionsFlags.PutEnterOnTheEnd);
            foreach (var msg in preview)
            {
                this.AddLogThreadSafe(msg.GetMessage(), LoggingOptionsFlags.None);
            }

            this.AddLogThreadSafe("____END OF PREVIEW____\r\n", LoggingOptionsFlags.PutEnterOnTheEnd);
        }

        /// <summary>
        /// The user guide_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void button3_Click(object sender, RoutedEventArgs e)
        {
            var path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            Process.Start(new ProcessStartInfo(path + "\\QuickStartGuide_ConfigTool.pdf") { UseShellExecute = true });
        }

        /// <summary>
        /// The button 4_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void button4_Click(object sender, RoutedEventArgs e)
        {
            // When the list is empty the handler does nothing, so no delete dialog is shown.
            if (_allRS232XpertSettings.Count > 0)
            {
                var selectedProfile = (SingleXpertProfile)this.listBoxRS232XpertSettings.SelectedItem;
                string name = selectedProfile.profileName;
                // Predefined profiles cannot be deleted; only a warning is shown.
                if (selectedProfile.isPredefined)
                {
                    WarningAgainstDeletingPredefined();
                }
                else
                {
                    if (ConfirmDelete(name) == MessageBoxResult.Yes)
                    {
                        _allRS232XpertSettings.Remove(selectedProfile);
                        // After a delete the selection moves to the first profile, and the current
                        // profile is re-read from it so it never points at the removed one.
                        this.listBoxRS232XpertSettings.SelectedIndex = 0;
                        this._selectedRS232Xpert = (SingleXpertProfile)this.listBoxRS232XpertSettings.SelectedItem;
                        this.listBoxRS232XpertSettings.Items.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// The check if numeric value.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="er">
        /// The er.
        /// </param>
        private void CheckIfNumericValue(object sender, RoutedEventArgs er)
        {
            var tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }

            try
            {
                // The value is only parsed to check it; the result is thrown away.
                Convert.ToInt32(tb.Text);
            }
            catch (FormatException)
            {
                MessageBox.Show(
                    "Wrong value. Please set proper numeric value.", 
                    "Warning!", 
                    MessageBoxButton.OK, 
                    MessageBoxImage.Exclamation);
                // Bad input is replaced by "0" and that single character is selected, so the next
                // keystroke overwrites it.
                tb.Text = "0";
                tb.SelectionStart = 0;
                tb.SelectionLength = 1;
            }
            catch (OverflowException)
            {
                // Numbers outside the Int32 range reset the field in the same way as text that is
                // not a number.
                MessageBox.Show("Value too big", "Warning!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                tb.Text = "0";
                tb.SelectionStart = 0;
                tb.SelectionLength = 1;
            }
        }

        /// <summary>
        /// The text box routine lost focus.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void TextBoxRoutineLostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }

            // Hours 0 to 23 with one or two digits and minutes 00 to 59 with two digits; "7:05"
            // and "23:59" match, "07:5" and "24:00" do not.
            var pattern = @"^([0-9]|1[0-9]|2[0-3]):[0-5][0-9]$";
            var regexItem = new System.Text.RegularExpressions.Regex(pattern);
            if (regexItem.IsMatch(tb.Text))
            {
                return;
            }

            MessageBox.Show(
                "The proper value for routine time is from 0:00 to 23.59.", 
                "Warning", 
                MessageBoxButton.OK, 
                MessageBoxImage.Exclamation);
            // On a mismatch the field falls back to midnight.
            tb.Text = "0:00";
        }


        /// <summary>
        /// The text box device tab routine interval_ on lost focus.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void TextBoxDeviceTabRoutineInterval_OnLostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }

            // Valid values are 1 to 672 hours, i.e. up to 28 days of 24 hours.
            int hours;
            int.TryParse(tb.Text, out hours);
            if (hours > 0 && hours < 673)
            {
                return;
            }

            MessageBox.Show("The proper value for interval is from 1 to 672.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            // Any out-of-range interval falls back to the smallest one, 1 hour.
            tb.Text = "1";
        }

        /// <summary>
        /// The button_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Toggles whether the current common profile can be edited; each click flips the
            // state.
            this.CommonTabVM.CurrentProfile.Editable = !this.CommonTabVM.CurrentProfile.Editable;
        }

        /// <summary>
        /// The button_ click_ 1.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.AedTabVM.AddNewProfile();
        }

        /// <summary>
        /// The button_ click_ 2.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // After removing the profile, the selection moves to the first remaining one, or to
            // null when the list is empty.
            this.AedTabVM.AedProfiles.Remove(this.AedTabVM.CurrentAedProfile);
            this.AedTabVM.CurrentAedProfile = this.AedTabVM.AedProfiles.FirstOrDefault();
        }

        /// <summary>
        /// The button_ click_ 3.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            this.AedTabVM.CurrentAedProfile.IsEditable = !this.AedTabVM.CurrentAedProfile.IsEditable;
        }

        /// <summary>
        /// The button_ click_ 4.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            this.NetworkTabVM.CurrentProfile.Editable = !this.NetworkTabVM.CurrentProfile.Editable;
        }

        /// <summary>
        /// The tab control main app_ selection changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void tabControlMainApp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ////if the event raise by inner control don't do anything
            var tc = e.Source as TabControl;
            // SelectionChanged also bubbles up from nested selectors such as list boxes and combo
            // boxes; only events raised by a TabControl are handled.
            if(tc == null)
            {
                return;
            }

            var thisTabControl = sender as TabControl;
            // The autosaver may not exist yet while the window is still initialising, so tab
            // changes in that phase are ignored.
            if (thisTabControl == null || this._idleStateAutoSaver == null)
            {
                return;
            }

            // Tab 0 stops the idle autosave and saves the profiles straight away; any other tab
            // restarts the idle autosave.
            if(thisTabControl.SelectedIndex == 0)
            {
                this._idleStateAutoSaver.Stop();
                this.SaveProfilesToXml();
            }
            else
            {
                this._idleStateAutoSaver.Start();
            }
        }

        /// <summary>
        /// The button start emulating click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ButtonStartEmulatingClick(object sender, RoutedEventArgs e)
        {
            var device = comboBoxDeviceList.SelectedItem as Device;
            if (device == null)
            {
                return;
            }

            // The chosen device is kept both here and as the common tab's device type, so the tabs
            // reflect the device being emulated.
            this._emulatedDevice = device;
            this.CommonTabVM.DeviceType = this._emulatedDevice;

            // The status and serial protocols are added before the state machine moves to Emulate,
            // so they are in place when emulation starts.
            var newProtocols = new List<DeviceProtocol> { new PicoTrac2StatusProtocol(), new VelmefenSerialProtocol() };
            this._configCommunicator.AddProtocol(newProtocols);
            this._communicationStateMachine.MoveNext(CommunicationCommand.Emulate);
        }

        /// <summary>
        /// The button stop emulating click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ButtonStopEmulatingClick(object sender, RoutedEventArgs e)
        {
            // Emulation is stopped by sending the ordinary Disconnect command to the communication
            // state machine.
            this._communicationStateMachine.MoveNext(CommunicationCommand.Disconnect);
        }

        /// <summary>
        /// The text box_ lost focus.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void TextBox_LostFocus_1(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if(tb == null)
            {
                return;
            }

            int direction;
            int.TryParse(tb.Text, out direction);
            // Direction is accepted from 1 to 359 inclusive; anything else is reset to 1.
            if(direction >= 1 && direction <= 359)
            {
                return;
            }

            MessageBox.Show("The proper value for direction is from 1 to 359.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            tb.Text = "1";
        }

        /// <summary>
        /// The text box_ lost focus 2.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void TextBox_LostFocus_2(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }

            int speed;
            int.TryParse(tb.Text, out speed);
            // Minimum speed is accepted from 6 to 250 inclusive; anything else is reset to the
            // lower bound, 6.
            if (speed >= 6 && speed <= 250)
            {
                return;
            }

            MessageBox.Show("The proper value for minimum speed is from 6 to 250.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            tb.Text = "6";
        }
    }
}
