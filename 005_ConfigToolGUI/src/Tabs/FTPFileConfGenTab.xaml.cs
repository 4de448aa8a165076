namespace ConfigToolGUI.Tabs
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using WelvoVia;
    using WelvoVia.Centaur.CommunicationManagement;
    using WelvoVia.Centaur.Common;
    using WelvoVia.Centaur.DeviceProtocols;
    using WelvoVia.Centaur.SerialDeviceCommunication;

    using TrackingDevices.Velmefen;
    using TrackingDevices.Velmefen.Configuration;


    /// <summary>
    /// New tab for configuration tool
    /// Generates file contents
    /// </summary>
    public partial class FTPFileConfGenTab : TabItem
    {
        /// <summary>
        /// First configuration id of company name fields.
        /// </summary>
        private const int CompanyNameFirstId = 201353473;

        /// <summary>
        /// Last configuration id of company name fields.
        /// </summary>
        private const int CompanyNameLastId = 201353600;

        /// <summary>
        /// Containers this tab registers with the keeper; only used to declare which profile kinds
        /// the tab supports.
        /// </summary>
        private readonly List<ContainerConfigurationBase> _supportedContainers = new List<ContainerConfigurationBase>();

        /// <summary>
        /// Filled once at construction, so profiles stored later are not seen until restart, as the
        /// information message says.
        /// </summary>
        private List<ContainerConfigurationBase> _availableConfigurations = new List<ContainerConfigurationBase>();

        private WelvoVia.Communication communication;

        /// <summary>
        /// Prefix added for the connected device; removed again on disconnect by reference, so it
        /// must be the same instance that was added.
        /// </summary>
        private DevicesFileNameConfigurationPrefix _currentDevicePrefix;

        /// <summary>
        /// Will generate messages from profile or cache.
        /// </summary>
        private string _messages = string.Empty;

        /// <summary>
        /// Bildings from configurations are fetched from here.
        /// </summary>
        private ConfigurationKeeper _configurationKeeper;

        /// <summary>
        /// Is "this Experimental feature?"-message have been shown.
        /// </summary>
        private bool _hasExperimentalMessageBeenShowed;
    
        /// <summary>
        /// The view model comes from the XAML DataContext, so InitializeComponent must run before
        /// any ViewModel access below.
        /// </summary>
        public FTPFileConfGenTab(ConfigurationKeeper configurationKeeper, WelvoVia.Communication communication)
        {
            _configurationKeeper = configurationKeeper;
            InitializeComponent();
            this.ViewModel.HashStrategies.Add(new Crc16HashStrategy());
            this.ViewModel.CurrentHashStrategy = this.ViewModel.HashStrategies[0];
            this.ViewModel.Prefixes.Add(new DevicesFileNameConfigurationPrefix() { Name = "SBC3", Value = "SBC3_" });
            this.ViewModel.Prefixes.Add(new DevicesFileNameConfigurationPrefix() { Name = "AVL", Value = "AVL_" });
            // Prefixes[0] is relied on as the fallback after a device disconnects, so the first
            // fixed prefix must stay at index 0.
            this.ViewModel.SelectedPrefix = this.ViewModel.Prefixes[0];
            this.communication = communication;
            ((SerialDeviceSetupBase)this.communication.SerialDeviceSetup).ConnectionReady += this.SerialDeviceSetupConnectionReady;
            this.communication.SerialCommunicationManager.DeviceDisconnected += this.SerialCommunicationManagerDeviceDisconnected;

            _supportedContainers.Add(ContainerConfigurationFactory.CreateConfigurationContainer(ContainerConfigurationTypes.BasicConfiguration));
            _supportedContainers.Add(ContainerConfigurationFactory.CreateConfigurationContainer(ContainerConfigurationTypes.ServerConfiguration));
            _supportedContainers.Add(ContainerConfigurationFactory.CreateConfigurationContainer(ContainerConfigurationTypes.NetworkConfiguration));
            _supportedContainers.Add(ContainerConfigurationFactory.CreateConfigurationContainer(ContainerConfigurationTypes.AreaConfiguration));

            // Registration must happen before LoadProfileChosers, which asks the keeper for
            // configurations tied to this tab.
            configurationKeeper.RegisterSupportedConfigs(this, _supportedContainers);

            this.LoadProfileChosers(configurationKeeper);
        }

        /// <summary>
        /// In main configuration panel only available tabs are shown. Proper profile chosers
        /// are created for collected profiles.
        /// </summary>
        /// <param name="configurationKeeper">this.
        /// </param>
        private void LoadProfileChosers(ConfigurationKeeper configurationKeeper)
        {
            // ToList is needed because the same lists feed both _availableConfigurations and the
            // profile choosers.
            var basicConfigurations = configurationKeeper.GetListOfAvailableConfigurations<BasicContainerConfiguration>(this).ToList();
            var serverConfigurations = configurationKeeper.GetListOfAvailableConfigurations<ServerContainerConfiguration>(this).ToList();
            var networkConfigurations = configurationKeeper.GetListOfAvailableConfigurations<NetworkContainerConfiguration>(this).ToList();
            var areaConfigurations = configurationKeeper.GetListOfAvailableConfigurations<AreaContainerConfiguration>(this).ToList();

            _availableConfigurations.AddRange(basicConfigurations);
            _availableConfigurations.AddRange(serverConfigurations);
            _availableConfigurations.AddRange(networkConfigurations);
            _availableConfigurations.AddRange(areaConfigurations);

            this.stackPanel1.Children.Add(new ProfileChooser("Common profile", basicConfigurations));
            this.stackPanel1.Children.Add(new ProfileChooser("Server profile", serverConfigurations));
            this.stackPanel1.Children.Add(new ProfileChooser("Network profile", networkConfigurations));
            this.stackPanel1.Children.Add(new ProfileChooser("Area profile", areaConfigurations));
        }

        /// <summary>
        /// Raised from the communication layer, so the collection change is marshalled to the UI
        /// thread.
        /// </summary>
        private void SerialCommunicationManagerDeviceDisconnected(object sender, TransparentConnectionEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(
              () =>
              {
                // Move the selection off the device prefix first so the combo box is not left
                // selecting a removed item.
                if(this.ViewModel.SelectedPrefix == _currentDevicePrefix)
                {
                    this.ViewModel.SelectedPrefix = this.ViewModel.Prefixes[0];
                }
                this.ViewModel.Prefixes.Remove(_currentDevicePrefix);
              }));
        }

        private void SerialDeviceSetupConnectionReady(object sender, EventArgs e)
        {
            this.SetCurrentDeviceAsFileConfigurationPrefix();
        }

        /// <summary>
        /// Devices without FTP configuration support get no "Current" prefix, and
        /// _currentDevicePrefix keeps its previous value.
        /// </summary>
        private void SetCurrentDeviceAsFileConfigurationPrefix()
        {
            if (!this.communication.SerialDeviceSetup.GetDeviceType().IsFTPConfigurationSupported)
            {
                return;
            }

            // The value is the device type name plus underscore, for example a type printed as "X"
            // gives "X_".
            _currentDevicePrefix = new DevicesFileNameConfigurationPrefix()
                                     {
                                         Name = "Current", 
                                         Value = this.communication.SerialDeviceSetup.GetDeviceType().ToString() + "_"
                                     };

            Application.Current.Dispatcher.Invoke(new Action(
              () =>
              {
                this.ViewModel.Prefixes.Add(_currentDevicePrefix);
              }));
        }

        /// <summary>
        /// Click event handler for "Generate configuration" button.
        /// </summary>
        /// <param name="sender">
        /// </param>
        /// <param name="e">
        /// </param>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            var confIDstringDictionary = new Dictionary<ConfigID, string>();
            var messages = new List<DeviceMessage>();

            // Message generation needs a protocol; the serial protocol is added when none is
            // present.
            if (!communication.IsAnyProtocolAvailable())
            {
               communication.AddProtocol(
                            new List<DeviceProtocol>()
                                { 
                                    new VelmefenSerialProtocol()
                                });
            }

            // For every profile aviable create device messages
            // Company name fields are collected separately, up to 10 of them per portion
            // Other configuration fields are collected in one dictionary
            foreach (var containerConfigurationBase in _availableConfigurations)
            {
                // Only profiles both active and used contribute content.
                if ( containerConfigurationBase.IsActive 
                    && containerConfigurationBase.IsUsed)
                {
                    // Index configuration as indexed configuration fields should be collected in separately
                    // indexed confiugration container contains multiple SerializableDictionary<ConfigID, string> which shoudl be save in separate files
                    if (containerConfigurationBase.IsIndexed)
                    {
                        foreach (var serializableDictionary in containerConfigurationBase.SupportedConfigurationFields)
                        {
                            var confIDstringDictionaryIndexed = new Dictionary<ConfigID, string>();
                            foreach (var keyValuePair in serializableDictionary)
                            {
                                confIDstringDictionaryIndexed.Add(keyValuePair.Key, keyValuePair.Value);
                            }

                            messages.AddRange(communication.GetDeviceMessages(confIDstringDictionaryIndexed, TransportMedium.UDP));
                        }
                    }
                    else
                    {
                        foreach (var serializableDictionary in containerConfigurationBase.SupportedConfigurationFields)
                        {
                            // Just filter everything besides company name fields
                            foreach (var keyValuePair in serializableDictionary)
                            {
                                // Everything outside the company name id range is merged into one
                                // shared dictionary; Add throws if two profiles supply the same
                                // id.
                                if ((int)keyValuePair.Key < CompanyNameFirstId
                                    || (int)keyValuePair.Key > CompanyNameLastId)
                                {
                                    confIDstringDictionary.Add(keyValuePair.Key, keyValuePair.Value);
                                }
                            }
                        }
                    }

                    // Company name fields
                    var iterator = 0;
                    // Company name ids are sent in portions of 10 ids each, so 23 ids yield
                    // portions of 10, 10 and 3.
                    var confIDstringDictionarySingular = new Dictionary<ConfigID, string>();
                    foreach (var serializableDictionary in containerConfigurationBase.SupportedConfigurationFields)
                    {
                        foreach (var keyValuePair in serializableDictionary)
                        {
                            if ((int)keyValuePair.Key >= CompanyNameFirstId
                                && (int)keyValuePair.Key <= CompanyNameLastId)
                            {
                                confIDstringDictionarySingular.Add(keyValuePair.Key, keyValuePair.Value);
                                iterator++;

                                // iterator counts ids in the current portion and is reset with the
                                // dictionary.
                                if (iterator == 10)
                                {
                                    // Add configuration from up to 10 devices to file
                                    messages.AddRange(communication.GetDeviceMessages(confIDstringDictionarySingular, TransportMedium.UDP));

                                    // Clear dictionary for next portion of devices
                                    confIDstringDictionarySingular.Clear();
                                    iterator = 0;
                                }
                            }
                        }

                        // Flushes the remainder after each dictionary; this may be called with an
                        // empty dictionary when no company name ids are left.
                        messages.AddRange(communication.GetDeviceMessages(confIDstringDictionarySingular, TransportMedium.UDP));
                        confIDstringDictionarySingular.Clear();
                        iterator = 0;
                    }
                }
            }

            // Generate messages for rest of confIDs
            messages.AddRange(communication.GetDeviceMessages(confIDstringDictionary, TransportMedium.UDP));
           
            // Reset so repeated clicks do not append to earlier output.
            _messages = string.Empty;

            foreach (var message in messages)
            {
                _messages = _messages + message.GetMessage() + "\n";
            }
            
            // Asked before the preview is overwritten, because the prompt saves what is still in
            // the preview.
            this.CheckIfNotSaved();

            this.ViewModel.PreviewMessages = _messages;
            // Set after the preview so the edit state reflects the generated content.
            this.ViewModel.EditingType = EditingType.GeneraterdOnProfiles;
        }

        /// <summary>
        /// If file content have been changed and save button pressed
        /// this function can aks user for saving it.
        /// For safty of complete part can be avoided if cotent of configuration file was changed manualy.
        /// </summary>
        private void CheckIfNotSaved()
        {
            // Only manual edits prompt; generated or loaded content is discarded silently.
            if (this.ViewModel.EditingType == EditingType.EditedManualy)
            {
                var result = MessageBox.Show(
                  "The content of configuration has been changed. Do you want to save it first?",
                  "Question",
                  MessageBoxButton.YesNo,
                  MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    this.ViewModel.SaveFile();
                }
            }
        }

        /// <summary>
        /// Click event listener for "Save file" button.
        /// </summary>
        /// <param name="sender">
        /// </param>
        /// <param name="e">
        /// </param>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.SaveFile();
            // Marked Saved after SaveFile returns; if it throws the state stays unchanged.
            this.ViewModel.EditingType = EditingType.Saved;
        }

        /// <summary>
        /// Double click for file will load its content to "Preview" text box
        /// so user would be able to edit it.
        /// </summary>
        /// <param name="sender">
        /// </param>
        /// <param name="e">
        /// </param>
        private void listBox1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Unsaved manual edits are offered for saving before the file content replaces them.
            this.CheckIfNotSaved();
            this.ViewModel.LoadFile();
            this.ViewModel.EditingType = EditingType.LoadedFromFiles;
        }

        /// <summary>
        /// Update source of binding after keystock to avoid data leaking during 
        /// generating "Preview".
        /// </summary>
        /// <param name="sender">
        /// </param>
        /// <param name="e">
        /// </param>
        private void textBoxOptionalNameEdited(object sender, KeyEventArgs e)
        {
            // The binding uses UpdateSourceTrigger Explicit, so the source is pushed on every key
            // event.
            UpdateTextBoxRelatedProperty(sender);
        }

        /// <summary>
        /// If manual modification of "Preview" is detected than change editing source
        /// property to EditingSource.EditedManualy.
        /// </summary>
        /// <param name="sender">
        /// </param>
        /// <param name="e">
        /// </param>
        private void textBoxPreviewEdited(object sender, KeyEventArgs e)
        {
            // A true result means the sender was not a TextBox, so nothing is marked as edited.
            if (UpdateTextBoxRelatedProperty(sender))
            {
                return;
            }

            // Any key event, including navigation keys, marks the preview as manually edited.
            this.ViewModel.EditingType = EditingType.EditedManualy;
        }

        /// <summary>
        /// Returns true only when sender is not a TextBox; a missing binding still returns false.
        /// </summary>
        private static bool UpdateTextBoxRelatedProperty(object sender)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return true;
            }

            var bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpression != null)
            {
                bindingExpression.UpdateSource();
            }

            return false;
        }

        /// <summary>
        /// On got focus shows information about generatng FTP configurations. 
        /// Is called once in programs live.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles from child controls, so the flag keeps the message to once per tab
            // instance.
            if (_hasExperimentalMessageBeenShowed)
            {
                return;
            }

            MessageBox.Show(
            "This tab provides experimental feature which allows generating FTP configuration files from stored profiles. To see new profiles added since start the application you have to restart ConfigTool.\r\n\r\nAll files created here you can edit manualy using common text file editor. Files are stored in folder displayed on the bottom of window.",
            "Information",
            MessageBoxButton.OK,
            MessageBoxImage.Asterisk);
            _hasExperimentalMessageBeenShowed = true;
        }

        /// <summary>
        /// Click event handler for "Open directory" button.
        /// </summary>
        /// <param name="sender">
        /// </param>
        /// <param name="e">
        /// </param>
        private void button3_Click(object sender, RoutedEventArgs e)
        {
            // Opens Explorer at the folder shown in the status bar.
            System.Diagnostics.Process.Start("explorer.exe", this.ViewModel.ConfigurationSubFolder);
        }
    }
}
