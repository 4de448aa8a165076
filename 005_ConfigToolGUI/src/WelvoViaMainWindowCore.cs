/*
 * Builds the main window's state and runs its link to the tracking device. The constructor
 * prepares the data folder and converts old profile stores. It then loads every profile list into
 * the tab view models and window fields and hands the view models to the mediators. Last, it
 * subscribes the state machine's state actions and the communicator's events. From then on the
 * state machine drives connecting, reading and sending, each state action updating the UI through
 * SynchronizeWithGui. Device answers arrive as communicator events and either fill the tabs or
 * settle configuration jobs queued on the job consumer by the upload worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ConfigToolGUI.ProfilesDescriptions;
using ConfigToolGUI.Tabs;
using ConfigToolGUI.Tabs.ConsoleTab;
using Devices;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using SerialDeviceDetection;
using TrackingDevices.Velmefen;
using TrackingDevices.Velmefen.Configuration;
using TrackingDevices.Velmefen.Configuration.XConfigs;
using WelvoVia.Centaur.CommunicationManagement;
using WelvoVia.Centaur.DeviceConfig;
using WelvoVia.Centaur.DeviceProtocols;
using MessageBox = System.Windows.MessageBox;

namespace ConfigToolGUI
{
    /// <summary>
    /// Core of the main window: construction, fields, tab view models, the connection to the
    /// device through WelvoVia.Communication driven by the communication state machine, the
    /// background senders, the profile loaders and the small helpers the tab code calls.
    /// </summary>
    public partial class WelvoViaMainWindow
    {
        #region fields

        /// <summary>
        /// This one communicator is given to the job consumer, the FTP tab and the serial console,
        /// so all their traffic to the device goes through it.
        /// </summary>
        private readonly WelvoVia.Communication _configCommunicator = new WelvoVia.Communication();
        private readonly CommunicationStateMachine _communicationStateMachine = new CommunicationStateMachine();
        private readonly ConfigurationJobConsumer _configurationJobConsumer = new ConfigurationJobConsumer();
        private readonly BackgroundWorker _backgroundWorkerDelayConfigsSender = new BackgroundWorker { WorkerReportsProgress = true };
        private readonly BackgroundWorker _backgroundWorkerCanParametersSender = new BackgroundWorker { WorkerReportsProgress = true };
        /// <summary>
        /// Set in the constructor; its action saves all profiles on the UI thread.
        /// </summary>
        private readonly IdleStateAutoSaver _idleStateAutoSaver;
        private readonly List<string> _deletedProfiles = new List<string>();
        private readonly Dictionary<AreaDescription, GMapMarker> _markerAreaRelation = new Dictionary<AreaDescription, GMapMarker>();
        private ConfigurationKeeper _configurationKeeper;
        private SerialConsole _serialConsole;
        private Device _emulatedDevice;
        private SingleAreaProfile _selectedArea;
        private SingleXpertProfile _selectedCommonXpert;
        private SingleXpertProfile _selectedRS232Xpert;
        private SingleCanDescription _selectedCanProfile;
        private List<CanParameterList> _CanParameterList = new List<CanParameterList>();
        /// <summary>
        /// The next CAN parameter list index to request. The answer handler moves it up to 41 and
        /// sets it back to 1 when the read ends.
        /// </summary>
        private int _currentCaNrequest = 1;
        /// <summary>
        /// With 1, a job whose settings are not all acknowledged is sent once more, then moved to
        /// the rejected list.
        /// </summary>
        private const int MaxConfigurationJobRetries = 1;
        /// <summary>
        /// The job whose per-setting answers _answeredJobStates holds. A job's answers can come in
        /// over several events, so they are gathered until every setting has a final state.
        /// </summary>
        private ConfigurationJob _answeredJob;
        private readonly Dictionary<ConfigID, ConfigStatus> _answeredJobStates = new Dictionary<ConfigID, ConfigStatus>();
        private bool _readCaNsetting;
        private bool _readOnLineXpertConfig;

        private singleCIDDescription _AllKnownXpertCiDs = new singleCIDDescription();
        private singleCIDDescription _CurrentProcesedXpertCiDs = new singleCIDDescription();
        private singleCIDDescription _RS232CidS = new singleCIDDescription();

        private IPConfig _currentIpConfigOnDevice;
        private BasicConfig _currentBasicConfigOnDevice;
        private APNDescription _localCopyApnConfigFromDevice = new APNDescription();
        private IPDescription _localCopyIpcOnfigFromDevice = new IPDescription();
        private CommonDeviceDescription _localCopyConfigFromDevice = new CommonDeviceDescription();
        private List<AreaDescription> _localCopyAreaConfigFromDevice = new List<AreaDescription>();
        private OneWireTemperatureDescription _localCopyOneWireTempFromDevice;
        /// <summary>
        /// Reset each time a download from the device starts.
        /// </summary>
        private bool _ipConfigDownloaded, _commonConfigDownloaded, _areaConfigDownloaded, _downloadingAreasFromDeviceInitialized;
        private int _queringFollowingArea = 1;
        private string _localImei = string.Empty;
        private string _timerTs = "-", _timerMs = "-", _timerNm = "-";

        /// <summary>
        /// volatile so every thread reading it sees the latest write; the upload start sets it and
        /// the worker's completion clears it.
        /// </summary>
        private volatile bool _sendingConfigToDevice;
        /// <summary>
        /// Filled from event handlers and the upload worker and read when the result is shown, so
        /// every change or read of its contents locks on the list itself.
        /// </summary>
        private List<ConfigurationItem> _notSet = new List<ConfigurationItem>();

        private Dictionary<TextBox, string> _listOfCanFrameFields;
        private List<TextBox> _listOfCanMatchFields;
        private List<TextBox> _listOfCanAedPositionFields;
        private List<TextBox> _listOfAEDDataChecboxes;

        // Points drawn with the drag button while Shift is held form a new area on the main map.
        private GMapMarker _drawnMarker;
        /// <summary>
        /// The fixed corner of the rectangle being drawn; the mouse position gives the opposite
        /// corner.
        /// </summary>
        private PointLatLng _drawStart;

        #endregion

        #region view models

        public GeneralTabViewModel GeneralTabVM { get; private set; }
        public ServerTabViewModel ServerTabVM { get; private set; }
        public NetworkTabViewModel NetworkTabVM { get; private set; }
        public CommonTabViewModel CommonTabVM { get; private set; }
        public AedTabViewModel AedTabVM { get; private set; }
        internal OneWireTabViewModel OneWireTabVM { get; private set; }

        #endregion

        public WelvoViaMainWindow()
        {
            // The directory part of any data-file path is the ConfigTool folder. It is created
            // here before shipped files are copied into it and profiles are read from it.
            Directory.CreateDirectory(Path.GetDirectoryName(GetPathToDataFile("x")));
            CopyShippedDataFiles();
            // Old stores are converted before the loaders below run, so their profiles are read
            // back as separate files.
            new ConfigurationFilesRebuilder().Run();

            GeneralTabVM = new GeneralTabViewModel();
            ServerTabVM = new ServerTabViewModel(GetIpDescriptions());
            NetworkTabVM = new NetworkTabViewModel(GetApnDescriptions());
            CommonTabVM = new CommonTabViewModel(GetCommonDescriptions());
            AedTabVM = new AedTabViewModel(GetAedDescriptions());
            OneWireTabVM = new OneWireTabViewModel();
            // The window's local copy and the 1-Wire tab share one object, so answers written into
            // it appear on the tab.
            _localCopyOneWireTempFromDevice = OneWireTabVM.CurrentOneWireTemperatureSensorConfiguration;
            new MainIpMediator(GeneralTabVM, ServerTabVM);
            new MainApnMediator(GeneralTabVM, NetworkTabVM);
            new MainCommonMediator(GeneralTabVM, CommonTabVM);
            new MainAedMediator(GeneralTabVM, AedTabVM);
            // The general tab gets the same collection instances and current profiles as the
            // per-tab view models, so both show the same profiles.
            GeneralTabVM.IpProfiles = ServerTabVM.IpProfiles;
            GeneralTabVM.CurrentIpProfile = ServerTabVM.CurrentProfile;
            GeneralTabVM.ApnProfiles = NetworkTabVM.ApnProfiles;
            GeneralTabVM.CurrentApnProfile = NetworkTabVM.CurrentProfile;
            GeneralTabVM.CommonProfiles = CommonTabVM.CommonProfiles;
            GeneralTabVM.CurrentCommonProfile = CommonTabVM.CurrentProfile;
            GeneralTabVM.AedProfiles = AedTabVM.AedProfiles;
            GeneralTabVM.CurrentAedProfile = AedTabVM.CurrentAedProfile;

            // These lists must be loaded before InitialiseControls, which binds them to list boxes
            // and combo boxes.
            _allAreas = GetAreaDescriptions();
            _allXpertSettings = GetXConfigDescriptions();
            _allRS232XpertSettings = GetRs232Descriptions();
            _allCanDescriptions = GetCanDescriptions();
            LoadCommandDescriptions();

            InitializeComponent();

            _idleStateAutoSaver = new IdleStateAutoSaver(() => SynchronizeWithGui(SaveProfilesToXml));
            _backgroundWorkerDelayConfigsSender.DoWork += BackgroundWorkerDelayConfigsSenderDoWork;
            _backgroundWorkerDelayConfigsSender.ProgressChanged += (s, e) => progressBarGeneralTab.Value = e.ProgressPercentage;
            _backgroundWorkerDelayConfigsSender.RunWorkerCompleted += BackgroundWorkerDelayConfigsSenderCompleted;
            _backgroundWorkerCanParametersSender.DoWork += (s, e) => SendCanParamsConfig(s, (ICollection<CanParameterList>)e.Argument);
            _backgroundWorkerCanParametersSender.ProgressChanged += (s, e) => progressBarCANParamOperations.Value = e.ProgressPercentage;
            _backgroundWorkerCanParametersSender.RunWorkerCompleted += BackgroundWorkerCanParametersSenderCompleted;

            // Each action runs when the machine enters its state; all are set before the machine
            // is started below. PortFound only updates the label, while FirstRequesting also
            // starts reading the device's configuration.
            _communicationStateMachine.SetOnStateAction(CommunicationState.Idle, OnIdle);
            _communicationStateMachine.SetOnStateAction(CommunicationState.Disconnected, OnDisconnected);
            _communicationStateMachine.SetOnStateAction(CommunicationState.Emulated, OnEmulated);
            _communicationStateMachine.SetOnStateAction(CommunicationState.PortFound, () => SetLabelContentOnGui(labelGeneralTabConnectionState, "Device found, waiting for its identification"));
            _communicationStateMachine.SetOnStateAction(CommunicationState.Connected, OnConnected);
            _communicationStateMachine.SetOnStateAction(CommunicationState.FirstRequesting, () => { OnBusy("Reading configuration"); StartDownloadingConfigFromDevice(); });
            _communicationStateMachine.SetOnStateAction(CommunicationState.Sending, () => OnBusy("Sending configuration"));
            _communicationStateMachine.SetOnStateAction(CommunicationState.ManualRequesting, () => OnBusy("Reading configuration"));

            // Every received message goes to both handlers. The Xpert handler returns at once for
            // anything that is not an XCONFIG answer.
            _configCommunicator.DeviceMsgReceived += ConfigCommunicatorDeviceMsgReceived;
            _configCommunicator.DeviceMsgReceived += ConfigCommunicatorXpertAnswerReceived;
            _communicationStateMachine.MoveNext(CommunicationCommand.Start);
            // These events are passed through SynchronizeWithGui, so the state changes they cause
            // run on the UI thread.
            _configCommunicator.SerialCommunicationManager.DeviceConnected += (s, e) => SynchronizeWithGui(OnDevicePortFound);
            _configCommunicator.SerialCommunicationManager.DeviceDisconnected += (s, e) => SynchronizeWithGui(OnDeviceDisconnected);
            _configCommunicator.SerialDeviceSetup.ConnectionReady += (s, e) => SynchronizeWithGui(OnDeviceConnectionReady);
            _configCommunicator.DeviceConfig.ConfigRequestStatesChanged += DeviceConfigRequestStatesChanged;
            _configurationJobConsumer.SetCommunicationModule(_configCommunicator);

            // The keeper is built from LoadConfigurationFromOldSolution and shared with the FTP
            // tab, which also gets the communicator.
            _configurationKeeper = new ConfigurationKeeper(new LoadConfigurationFromOldSolution());
            tabControlMainApp.Items.Add(new FTPFileConfGenTab(_configurationKeeper, _configCommunicator));
            _serialConsole = new SerialConsole(_configCommunicator);
            _serialConsole.TracingPossible += (s, e) => SynchronizeWithGui(() => buttonConsoleStartTracing.IsEnabled = true);
            _serialConsole.TracingImpossible += (s, e) => SynchronizeWithGui(() => buttonConsoleStartTracing.IsEnabled = false);
            _serialConsole.TracingStarted += (s, e) => SynchronizeWithGui(() => labelConsoleLogPath.Content = e.CurrentLogPath);
            _serialConsole.TracingStopped += (s, e) => SynchronizeWithGui(() => labelConsoleLogPath.Content = string.Empty);

            // Runs last, because it binds the lists loaded above to controls created by
            // InitializeComponent.
            InitialiseControls();
        }

        private void InitialiseControls()
        {
            // One Device per DeviceType value, made by Device.DeviceFactory; the first becomes the
            // emulated device.
            comboBoxDeviceList.ItemsSource = Enum.GetValues(typeof(Device.DeviceType)).Cast<Device.DeviceType>().Select(Device.DeviceFactory).ToList();
            // Until a device connects, the model chosen for emulation maps the power modes.
            comboBoxDeviceList.SelectedIndex = 0;
            _emulatedDevice = (Device)comboBoxDeviceList.SelectedItem;
            CommonTabVM.DeviceType = _emulatedDevice;
            comboBoxDataAccessMode.ItemsSource = Enum.GetValues(typeof(AccessMode));
            comboBoxDataAccessMode.SelectedItem = MainMap.Manager.Mode;
            listBoxGeofencingTabAreaProfiles.ItemsSource = _allAreas.allProfiles;
            comboBoxGeneralTabAreaProfile.ItemsSource = _allAreas.allProfiles;
            // Index 0 exists because the area loader puts a default profile into an empty list;
            // the same holds for the Xpert list below.
            comboBoxGeneralTabAreaProfile.SelectedIndex = 0;
            listBoxXpertTabXpertSettings.ItemsSource = _allXpertSettings;
            comboBoxGeneralTabXpertSettings.ItemsSource = _allXpertSettings;
            comboBoxGeneralTabXpertSettings.SelectedIndex = 0;
            // The RS232 and CAN lists come from one shared file each and may be empty.
            listBoxRS232XpertSettings.ItemsSource = _allRS232XpertSettings;
            listBoxCanTabCanProfiles.ItemsSource = _allCanDescriptions;
            dataGridCanTabParamList.DataContext = _CanParameterList;
            propertyGridRS232XpertConfig.SelectedObject = _RS232CidS;
            tabItemOneWire.DataContext = OneWireTabVM;

            MainMap.OnMapTypeChanged += MainMap_OnMapTypeChanged;
            MapOperations.loadMainMapSettings(MainMap);
            MapOperations.loadPreviewMapSettings(previewMap);

            _listOfCanFrameFields = CreateListOfCanFrameFields();
            _listOfCanMatchFields = new List<TextBox> { textBoxCanTabMatch1, textBoxCanTabMatch2, textBoxCanTabMatch3, textBoxCanTabMatch4, textBoxCanTabMatch5, textBoxCanTabMatch6, textBoxCanTabMatch7, textBoxCanTabMatch8 };
            _listOfCanAedPositionFields = new List<TextBox> { textBoxCanTabAedPosition1, textBoxCanTabAedPosition2, textBoxCanTabAedPosition3, textBoxCanTabAedPosition4, textBoxCanTabAedPosition5, textBoxCanTabAedPosition6, textBoxCanTabAedPosition7, textBoxCanTabAedPosition8 };
            _listOfAEDDataChecboxes = new List<TextBox> { textBoxCanTabAedData1, textBoxCanTabAedData2, textBoxCanTabAedData3, textBoxCanTabAedData4 };
            SetTimers();
        }

        #region connection

        private void OnIdle()
        {
            // Idle stops the communicator when it runs; entering Disconnected starts it again.
            if (_configCommunicator.IsRunning)
            {
                _configCommunicator.Stop();
            }
        }

        /// <summary>
        /// Starts the gateway on the first entry (the serial tracker protocols and the built-in
        /// line filters) and clears what is shown about the last device.
        /// </summary>
        private void OnDisconnected()
        {
            if (!_configCommunicator.IsRunning)
            {
                _configCommunicator.Start(new List<DeviceProtocol> { new PicoTrac2StatusProtocol(), new VelmefenSerialProtocol() }, new List<Detector>());
            }
            SynchronizeWithGui(() =>
            {
                labelGeneralTabConnectionState.Content = "Disconnected";
                labelGeneralTabDeviceModel.Content = string.Empty;
                labelGeneralTabIMEI.Content = string.Empty;
                imageGeneralTabDevice.Source = null;
                SetDeviceButtons(false);
                buttonStartEmulating.IsEnabled = true;
                buttonStopEmulating.IsEnabled = false;
            });
        }

        private void OnEmulated()
        {
            SynchronizeWithGui(() =>
            {
                labelGeneralTabConnectionState.Content = "Emulating " + _emulatedDevice;
                ShowDevice(_emulatedDevice);
                buttonGeneralTabPreview.IsEnabled = true;
                buttonStartEmulating.IsEnabled = false;
                buttonStopEmulating.IsEnabled = true;
            });
        }

        private void OnConnected()
        {
            SynchronizeWithGui(() =>
            {
                // Model and identifier come from SerialDeviceSetup when Connected is entered.
                var device = _configCommunicator.SerialDeviceSetup.GetDeviceType();
                labelGeneralTabConnectionState.Content = "Connected";
                ShowDevice(device);
                labelGeneralTabIMEI.Content = _configCommunicator.SerialDeviceSetup.DeviceIdentifierString;
                // The connected model replaces the emulated one on the device tab, so power modes
                // map through the real device.
                CommonTabVM.DeviceType = device;
                SetDeviceButtons(true);
                buttonStartEmulating.IsEnabled = false;
                // Both emulation buttons stay off while a real device is connected.
                buttonStopEmulating.IsEnabled = false;
            });
        }

        /// <summary>
        /// While the device is busy the buttons that start another request are off; Connected
        /// turns them on again.
        /// </summary>
        private void OnBusy(string text)
        {
            SynchronizeWithGui(() =>
            {
                labelGeneralTabConnectionState.Content = text;
                SetDeviceButtons(false);
            });
        }

        private void ShowDevice(Device device)
        {
            labelGeneralTabDeviceModel.Content = device == null ? string.Empty : device.ToString();
            // No device or no photo clears the image.
            imageGeneralTabDevice.Source = device == null || device.Photo == null ? null : new BitmapImage(device.Photo);
        }

        private void SetDeviceButtons(bool connected)
        {
            buttonGeneralTabDownload.IsEnabled = connected;
            buttonGeneralTabUpload.IsEnabled = connected;
            buttonGeneralTabPreview.IsEnabled = connected;
        }

        private void OnDevicePortFound()
        {
            // A found port is acted on only in Disconnected or Emulated, so a real device found
            // during emulation takes over. In any other state the event is ignored.
            var state = _communicationStateMachine.GetCurrentState();
            if (state == CommunicationState.Disconnected || state == CommunicationState.Emulated)
            {
                _communicationStateMachine.MoveNext(CommunicationCommand.FindPort);
            }
        }

        /// <summary>
        /// The device has told its model and IMEI: the window connects and reads its configuration.
        /// </summary>
        private void OnDeviceConnectionReady()
        {
            // Called first, so a ConnectionReady arriving without an earlier DeviceConnected still
            // moves Disconnected or Emulated to PortFound.
            OnDevicePortFound();
            if (_communicationStateMachine.GetCurrentState() == CommunicationState.PortFound)
            {
                _communicationStateMachine.MoveNext(CommunicationCommand.Connect);
                // RequestFirst is sent right after Connect; the FirstRequesting action set in the
                // constructor starts the download.
                _communicationStateMachine.MoveNext(CommunicationCommand.RequestFirst);
            }
        }

        private void OnDeviceDisconnected()
        {
            var state = _communicationStateMachine.GetCurrentState();
            // Idle and Disconnected are left alone, so a second disconnect, or the call from
            // WindowClosing, sends Disconnect only when a connection state is left.
            if (state != CommunicationState.Idle && state != CommunicationState.Disconnected)
            {
                _communicationStateMachine.MoveNext(CommunicationCommand.Disconnect);
            }
        }

        /// <summary>
        /// Asks the device for its basic and IP configuration; the areas are asked for one by one
        /// by the message handler once both have come.
        /// </summary>
        private void StartDownloadingConfigFromDevice()
        {
            // All download flags and local copies are reset, so answers from an earlier read don't
            // mix with this one.
            _ipConfigDownloaded = false;
            _commonConfigDownloaded = false;
            _areaConfigDownloaded = false;
            _queringFollowingArea = 1;
            _localCopyAreaConfigFromDevice = new List<AreaDescription>();
            _localCopyApnConfigFromDevice = new APNDescription();
            _localCopyIpcOnfigFromDevice = new IPDescription();
            _downloadingAreasFromDeviceInitialized = true;
            AddLogThreadSafe("Reading configuration from device", LoggingOptionsFlags.UseTime | LoggingOptionsFlags.PutEnterOnTheEnd);
            // Each request is a one-entry dictionary with an empty value; the basic configuration
            // is asked for before the IP configuration.
            RegisterConfig(new Dictionary<ConfigID, string> { { ConfigID.cmdCONFIGReq, "" } });
            RegisterConfig(new Dictionary<ConfigID, string> { { ConfigID.cmdIPCONFIGReq, "" } });
        }

        /// <summary>
        /// Routes the device's XCONFIG answers into the tabs: the CAN parameter list while the CAN
        /// tab reads it (an entry per answer, the next index asked up to the last of 40; default
        /// entries are left out), any known Xpert values into the Xpert grid while "Read on line"
        /// is checked, the 1-Wire addresses, autoscan settings and offsets, the RS232 settings and
        /// the CAN bus settings.
        /// </summary>
        private void ConfigCommunicatorXpertAnswerReceived(object sender, DeviceMsgReceivedEventArgs e)
        {
            // Anything other than a Velmefen message carrying an XpertConfig is ignored.
            var message = e.Payload.ParsedMessage as VelmefenMessage;
            var answer = message == null ? null : message.Payload as XpertConfig;
            if (answer == null)
            {
                return;
            }
            var configs = answer.Configurations.Configs;
            // Each CAN parameter answer triggers the next request until the counter passes 40.
            if (_readCaNsetting && answer.SubCommand == XConfigID.ParamListCAN)
            {
                var parameter = CanParameterList.FromDeviceConfigs(configs);
                // Default entries are left out of the grid, but the read still goes on to the last
                // index.
                if (!parameter.IsParameterListDefault())
                {
                    _CanParameterList.Add(parameter);
                }
                if (_currentCaNrequest <= 40)
                {
                    // Integer division truncates. Example: counter 7 gives 700 / 40 = 17; counter
                    // 40 gives 100.
                    var progress = 100 * _currentCaNrequest / 40;
                    SynchronizeWithGui(() => progressBarCANParamOperations.Value = progress);
                    // Post-increment: the request uses the current value and the counter moves on
                    // afterwards. After index 40 it holds 41, so the next answer ends the read.
                    RegisterConfig(new Dictionary<ConfigID, string> { { ConfigID.cmdParamListCANReq, "" }, { ConfigID.cmdParamListCANListIdx, (_currentCaNrequest++).ToString(CultureInfo.InvariantCulture) } });
                }
                else
                {
                    _readCaNsetting = false;
                    _currentCaNrequest = 1;
                    SynchronizeWithGui(() =>
                    {
                        ShowParameterCanSettingOnGui();
                        // Called with null event arguments only to clear the CAN progress bar and
                        // enable the CAN controls again; the method does not read its arguments.
                        BackgroundWorkerCanParametersSenderCompleted(this, null);
                    });
                }
            }
            // Runs for every XCONFIG answer while the flag is set, whatever its subcommand.
            if (_readOnLineXpertConfig)
            {
                SynchronizeWithGui(() =>
                {
                    // Only CIDs in the known Xpert descriptions are shown. Each is added to the
                    // processed set once; later answers only update its value.
                    foreach (var property in _AllKnownXpertCiDs.Cast<CustomProperty>().Where(p => configs.ContainsKey((ConfigID)p.Cid)))
                    {
                        property.Value = configs[(ConfigID)property.Cid];
                        if (!_CurrentProcesedXpertCiDs.Cast<CustomProperty>().Contains(property))
                        {
                            _CurrentProcesedXpertCiDs.Add(property);
                        }
                    }
                    propertyGridExpertTabXpertConfig.SelectedObject = _CurrentProcesedXpertCiDs;
                    propertyGridExpertTabXpertConfig.Refresh();
                });
            }
            // One answer can match several blocks here, for example a CAN parameter list read
            // while Read on line is checked.
            if (answer.SubCommand == XConfigID.OneWireConfig || answer.SubCommand == XConfigID.OneWireExtConfig)
            {
                SynchronizeWithGui(() => ShowOneWireConfig(configs));
            }
            if (answer.SubCommand == XConfigID.RS232TransmisionConfig || answer.SubCommand == XConfigID.RS232ControllConfig)
            {
                SynchronizeWithGui(() =>
                {
                    foreach (var property in _RS232CidS.Cast<CustomProperty>().Where(p => configs.ContainsKey((ConfigID)p.Cid)))
                    {
                        property.Value = configs[(ConfigID)property.Cid];
                    }
                    propertyGridRS232XpertConfig.Refresh();
                    SetRs232Analisis1();
                });
            }
            if (answer.SubCommand == XConfigID.GeneralConfCAN)
            {
                // A key missing from the answer gives an empty string instead of an exception.
                Func<ConfigID, string> value = cid => configs.ContainsKey(cid) ? configs[cid] : string.Empty;
                var canSettings = new SingleCanDescription { CanbusBaudRate = value(ConfigID.cmdGeneralConfCANBaudeRate), AedUserId = value(ConfigID.cmdGeneralConfCANAEDUserID), MessageIdMask = value(ConfigID.cmdGeneralConfCANMsgIDMask) };
                SynchronizeWithGui(() => ShowGeneralCANSettiongOnGUI(canSettings));
            }
        }

        private void ShowOneWireConfig(IDictionary<ConfigID, string> configs)
        {
            var sensors = OneWireTabVM.CurrentOneWireTemperatureSensorConfiguration;
            string value;
            // Slot k reads the IDs OneWireConfAdrsDev1 + k and OneWireExtConfOffsetSens1 + k,
            // which relies on each sensor's IDs being consecutive enum values. Keys missing from
            // the answer leave that field unchanged.
            for (var slot = 0; slot < sensors.ListOfDevices.Count; slot++)
            {
                if (configs.TryGetValue(ConfigID.OneWireConfAdrsDev1 + slot, out value)) sensors.ListOfDevices[slot].AdressDevice = value;
                if (configs.TryGetValue(ConfigID.OneWireExtConfOffsetSens1 + slot, out value)) sensors.ListOfDevices[slot].OffsetDevice = value;
            }
            if (configs.TryGetValue(ConfigID.OneWireConfAutoScanMode, out value)) sensors.AutoscanMode = value;
            if (configs.TryGetValue(ConfigID.OneWireConfAutoScanTmr, out value)) sensors.AutoscanTimeout = value;
            // The bindings of the tab read the changed values again.
            tabItemOneWire.DataContext = null;
            tabItemOneWire.DataContext = OneWireTabVM;
            button1WireTabRead.IsEnabled = true;
        }

        /// <summary>
        /// Collects the configuration items the device rejected while an upload runs, and settles
        /// the configuration job the consumer is sending once the device has answered all its
        /// settings: acknowledged, it is done; else it is sent again, then given up as rejected.
        /// </summary>
        private void DeviceConfigRequestStatesChanged(object sender, ConfigStatesChangedEventArgs e)
        {
            // Outside an upload every state change is ignored, rejected items included.
            if (!_sendingConfigToDevice || e.UpdatedJob == null)
            {
                return;
            }
            // Invalid, failed and timed-out items are collected as they come; a job that is
            // retried removes its own items again below.
            foreach (var item in e.UpdatedJob.ConfigList.Values)
            {
                if (item.State == ConfigStatus.Invalid || item.State == ConfigStatus.Failure || item.State == ConfigStatus.TimeOuted)
                {
                    lock (_notSet)
                    {
                        _notSet.Add(item);
                    }
                }
            }
            // A job's settings may go in several lines, so their answers are gathered per job.
            var job = _configurationJobConsumer.GetAwaitingJob();
            // Only the consumer's job in Sending status is settled; other answers only add to
            // _notSet.
            if (job == null || job.Status != ConfigurationSendingStatus.Sending)
            {
                return;
            }
            // A different job starts a fresh set of gathered states.
            if (job != _answeredJob)
            {
                _answeredJob = job;
                _answeredJobStates.Clear();
            }
            // States are kept only for the job's own CIDs, and a later answer overwrites an
            // earlier one, so each setting counts once with its latest state.
            foreach (var cid in job.Settings.Keys.Where(e.UpdatedJob.ConfigList.ContainsKey))
            {
                _answeredJobStates[cid] = e.UpdatedJob.ConfigList[cid].State;
            }
            // Pending and Sent are not final. Example: for a job with CIDs A and B, an event
            // acknowledging A waits because B has no state; a later event acknowledging B settles
            // the job.
            if (job.Settings.Keys.Any(cid => !_answeredJobStates.ContainsKey(cid) || _answeredJobStates[cid] == ConfigStatus.Pending || _answeredJobStates[cid] == ConfigStatus.Sent))
            {
                return;
            }
            _answeredJob = null;
            // All acknowledged: the job is removed. Otherwise NumberOfRetries is compared before
            // it increments: 0 < 1 marks the job to send again and drops its items from _notSet,
            // so only the last outcome is reported. On the next failure 1 < 1 is false and the job
            // goes to the rejected list.
            if (_answeredJobStates.Values.All(state => state == ConfigStatus.Acknowledged))
            {
                _configurationJobConsumer.RemoveAwaitingJob();
            }
            else if (job.NumberOfRetries++ < MaxConfigurationJobRetries)
            {
                lock (_notSet)
                {
                    _notSet.RemoveAll(item => job.Settings.ContainsKey(item.CID));
                }
                job.Status = ConfigurationSendingStatus.ToSend;
            }
            else
            {
                _configurationJobConsumer.MoveAvaitingJobToRejectedList();
            }
            // Each settled case ends by telling the consumer it may go on.
            _configurationJobConsumer.SetConfigurationsReadyToProceed();
        }

        /// <summary>
        /// Waits until the consumer has sent every queued job; a job the device leaves unanswered
        /// for 10 s is reported as timed out and given up, so the next one is sent.
        /// </summary>
        private void WaitForConfigurationJobs()
        {
            // Polls every 100 ms. The wait count restarts whenever the awaited job changes, so
            // each job gets its own 10 s; the same job seen on 100 polls reaches 10000 ms.
            ConfigurationJob current = null;
            var waited = 0;
            while (_configurationJobConsumer.IsAwaitingJobs())
            {
                System.Threading.Thread.Sleep(100);
                var job = _configurationJobConsumer.GetAwaitingJob();
                waited = job == current ? waited + 100 : 0;
                current = job;
                // On timeout every setting of the job is recorded as TimeOuted, the job is
                // rejected and the consumer told to go on. The loop keeps waiting while jobs
                // remain.
                if (job != null && waited >= 10000)
                {
                    lock (_notSet)
                    {
                        _notSet.AddRange(job.Settings.Select(pair => new ConfigurationItem(pair.Key, pair.Value, ConfigStatus.TimeOuted)));
                    }
                    _configurationJobConsumer.MoveAvaitingJobToRejectedList();
                    _configurationJobConsumer.SetConfigurationsReadyToProceed();
                }
            }
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // The auto-saver and the job consumer are stopped first. Then the profiles are saved
            // and the device disconnected, and Stop is sent to the state machine last.
            _idleStateAutoSaver.Stop();
            _configurationJobConsumer.Stop();
            SaveProfilesToXml();
            OnDeviceDisconnected();
            _communicationStateMachine.MoveNext(CommunicationCommand.Stop);
        }

        #endregion

        #region background workers

        /// <summary>
        /// Uploads the chosen profiles: basic, IP and AED settings as configuration jobs the
        /// consumer sends one after the other as the device answers, then the areas and the Xpert
        /// settings, paced so the device can answer each.
        /// </summary>
        private void BackgroundWorkerDelayConfigsSenderDoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            // The argument list holds the area profile, the Xpert flag, the basic settings and the
            // IP settings, in that order. The AED settings are built here from the general tab's
            // current AED profile.
            var information = (List<object>)e.Argument;
            var areaProfile = (SingleAreaProfile)information[0];
            var useXpert = (bool)information[1];
            var basicList = (Dictionary<ConfigID, string>)information[2];
            var ipList = (Dictionary<ConfigID, string>)information[3];
            var aedList = CreateListOfAedConfigs(GeneralTabVM.CurrentAedProfile);

            // Empty lists are skipped, so no job is queued for an unused part. All queued jobs are
            // settled or given up before areas and Xpert settings are sent.
            foreach (var list in new[] { basicList, ipList, aedList }.Where(list => list.Count > 0))
            {
                _configurationJobConsumer.ConfigureDevice(new ConfigurationJob { Settings = list, Status = ConfigurationSendingStatus.ToSend });
            }
            WaitForConfigurationJobs();
            if (GeneralTabVM.UseAreaConfig)
            {
                SendAreaConfig(worker, areaProfile);
            }
            if (useXpert)
            {
                SendXpertConfigToDevice(worker);
            }
        }

        private void BackgroundWorkerDelayConfigsSenderCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Clearing the flag stops DeviceConfigRequestStatesChanged from collecting further
            // states.
            _sendingConfigToDevice = false;
            progressBarGeneralTab.Value = 0;
            if (e.Error != null)
            {
                AddLogThreadSafe("Sending failed: " + e.Error.Message, LoggingOptionsFlags.UseTime | LoggingOptionsFlags.UseExclamation | LoggingOptionsFlags.PutEnterOnTheEnd);
            }
            ShowSentStatus();
            // The machine goes back to Connected only if it is still in Sending; a disconnect
            // during the upload has already moved it on.
            if (_communicationStateMachine.GetCurrentState() == CommunicationState.Sending)
            {
                _communicationStateMachine.MoveNext(CommunicationCommand.Connect);
            }
        }

        private void BackgroundWorkerCanParametersSenderCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBarCANParamOperations.Value = 0;
            dataGridCanTabParamList.IsEnabled = true;
            buttonCanTABRead.IsEnabled = true;
            buttonCanTabSend.IsEnabled = true;
        }

        #endregion

        #region helpers

        private void AddLogThreadSafe(string message, LoggingOptionsFlags options)
        {
            var text = new StringBuilder();
            // Example: UseTime | PutEnterOnTheEnd with "Done" gives "14:03:07 Done\r\n";
            // UseExclamation puts "! " between the time and the text.
            if ((options & LoggingOptionsFlags.UseTime) != 0)
            {
                text.Append(DateTime.Now.ToString("HH:mm:ss ", System.Globalization.CultureInfo.InvariantCulture));
            }
            if ((options & LoggingOptionsFlags.UseExclamation) != 0)
            {
                text.Append("! ");
            }
            text.Append(message);
            if ((options & LoggingOptionsFlags.PutEnterOnTheEnd) != 0)
            {
                text.Append("\r\n");
            }
            SynchronizeWithGui(() =>
            {
                textBoxGeneralTabLog.AppendText(text.ToString());
                textBoxGeneralTabLog.ScrollToEnd();
            });
        }

        private void SynchronizeWithGui(Action action)
        {
            // On the UI thread the action runs at once. From any other thread Dispatcher.Invoke
            // blocks the caller until the UI thread has run it.
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.Invoke(action);
            }
        }

        private void SetLabelContentOnGui(Label label, string content)
        {
            SynchronizeWithGui(() => label.Content = content);
        }

        private MessageBoxResult ConfirmDelete(string profileName)
        {
            return MessageBox.Show(this, "Are you sure you want to delete profile " + profileName + "?", "Question",
                                   MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        private void WarningAgainstDeletingPredefined()
        {
            MessageBox.Show(this, "Predefined profiles can not be deleted.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void WarningAgainstSavingPredefined()
        {
            MessageBox.Show(this, "Predefined profiles can not be changed.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Runs the sending action only when the user confirms.
        /// </summary>
        private void ConfirmSentConfig(Action sendAction)
        {
            if (MessageBox.Show(this, "The configuration will be sent to the device and overwrite its settings.\r\n\r\nAre you sure?",
                                "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                sendAction();
            }
        }

        private StringBuilder BuildMessageRejectedConfigs()
        {
            var builder = new StringBuilder("Following configs have not been acknowledged by the device:\r\n\r\n");
            lock (_notSet)
            {
                foreach (var item in _notSet)
                {
                    // One line per item: the CID, its value and the state that kept it from being
                    // set.
                    builder.Append(item.CID + " = " + item.ConfigValue + " (" + item.State + ")\r\n");
                }
            }
            return builder;
        }

        private static string GetApplicationVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Profile files live in the ConfigTool folder of the roaming application data, the same
        /// place XMLDescriptionHandler reads and writes.
        /// </summary>
        private static string GetPathToDataFile(string fileName)
        {
            // Example: conf_ip__Office.xml gives <ApplicationData>\ConfigTool\conf_ip__Office.xml.
            // An empty name gives the folder path with its trailing backslash, which
            // LoadProfileFiles uses to cut full paths back to file names.
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ConfigTool\\" + fileName;
        }

        private static string MakeValidFileName(string name)
        {
            // Every character Path.GetInvalidFileNameChars lists becomes '_', so A/B:C gives
            // A_B_C.
            var invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// The command description files ship beside the program and are copied into the data
        /// folder when it has none.
        /// </summary>
        private static void CopyShippedDataFiles()
        {
            foreach (var name in new[] { XMLDescriptionHandler.XMLXConfigDescriptionFileName, "RS232CommandDescription.xml" })
            {
                var shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
                // A copy already in the data folder is never overwritten, and a file not shipped
                // is skipped.
                if (File.Exists(shipped) && !File.Exists(GetPathToDataFile(name)))
                {
                    File.Copy(shipped, GetPathToDataFile(name));
                }
            }
        }

        private void LoadCommandDescriptions()
        {
            var handler = new XMLDescriptionHandler();
            handler.ReadAllCommandDescription();
            // Both the Xpert and the RS232 descriptions come from one handler after it has read
            // all command descriptions.
            _AllKnownXpertCiDs = singleCIDDescription.FromDescriptions(handler.GetWholeXpertDescription());
            _RS232CidS = singleCIDDescription.FromDescriptions(handler.GetWholeRs232Description());
        }

        #endregion

        #region profile loaders

        /// <summary>
        /// Reads every profile file whose name starts with the prefix and remembers its file name;
        /// with none, the list holds one new profile that fillDefault sets up.
        /// </summary>
        private static List<T> LoadProfileFiles<T>(string prefix, Action<T, string> setFileName, Action<T> fillDefault) where T : class, new()
        {
            var result = new List<T>();
            var folderPrefix = GetPathToDataFile(string.Empty);
            var stem = GetPathToDataFile(prefix);
            var folder = Path.GetDirectoryName(stem);
            if (Directory.Exists(folder))
            {
                // Matching is ordinal and case-sensitive on the full path, and files come in path
                // order, so profiles of one prefix are listed by name. Because matching uses
                // StartsWith, no prefix may begin another; the five prefixes used here are all
                // nine characters and distinct.
                foreach (var file in Directory.GetFiles(folder).Where(f => f.StartsWith(stem, StringComparison.Ordinal) && f.EndsWith(".xml", StringComparison.Ordinal)).OrderBy(f => f))
                {
                    // Cutting the folder prefix leaves the bare file name, the form that
                    // XMLDescriptionHandler and the profiles' FileName take.
                    var fileName = file.Substring(folderPrefix.Length);
                    var profile = XMLDescriptionHandler.GetDataFromXml<T>(fileName);
                    // A file that reads as null is skipped.
                    if (profile != null)
                    {
                        setFileName(profile, fileName);
                        result.Add(profile);
                    }
                }
            }
            // With no files, or none readable, one default profile is made, so the lists and combo
            // boxes always have an entry.
            if (result.Count == 0)
            {
                var profile = new T();
                fillDefault(profile);
                result.Add(profile);
            }
            return result;
        }

        private static T LoadSharedFile<T>(string fileName) where T : class, new()
        {
            // A missing file, or one that reads as null, gives a new empty object.
            return File.Exists(GetPathToDataFile(fileName)) ? XMLDescriptionHandler.GetDataFromXml<T>(fileName) ?? new T() : new T();
        }

        internal static List<APNDescription> GetApnDescriptions()
        {
            return LoadProfileFiles<APNDescription>("conf_apn_", (p, f) => p.FileName = f, FillApnProfileWithDefaultData);
        }

        internal static List<IPDescription> GetIpDescriptions()
        {
            return LoadProfileFiles<IPDescription>("conf_ip__", (p, f) => p.FileName = f, FillIpProfileWithDefaultData);
        }

        internal static List<CommonDeviceDescription> GetCommonDescriptions()
        {
            return LoadProfileFiles<CommonDeviceDescription>("conf_bas_", (p, f) => p.FileName = f, FillDeviceProfileWithDefaultData);
        }

        internal static AreaProfiles GetAreaDescriptions()
        {
            var profiles = new AreaProfiles();
            profiles.allProfiles.AddRange(LoadProfileFiles<SingleAreaProfile>("conf_are_", (p, f) => p.FileName = f, p => p.profileName = "No areas"));
            return profiles;
        }

        internal static List<SingleXpertProfile> GetXConfigDescriptions()
        {
            // Upload and preview always read the chosen Xpert profile; an empty one sends nothing.
            return LoadProfileFiles<SingleXpertProfile>("conf_xpe_", (p, f) => p.FileName = f, p => p.profileName = "No XPert settings");
        }

        internal static List<SingleXpertProfile> GetRs232Descriptions()
        {
            // RS232 profiles are all kept in one shared file; an empty list is returned when it is
            // missing.
            return LoadSharedFile<List<SingleXpertProfile>>(XMLDescriptionHandler.Rs232XpertProfilesName);
        }

        internal static List<SingleCanDescription> GetCanDescriptions()
        {
            return LoadSharedFile<List<SingleCanDescription>>(XMLDescriptionHandler.CanProfilesFileName);
        }

        internal static List<AedProfile> GetAedDescriptions()
        {
            var profiles = LoadSharedFile<List<AedProfile>>(XMLDescriptionHandler.AedProfilesFileName);
            // An empty AED list gets a No AED profile with three slots, each offering only None
            // (number 0), the same slot count AddNewProfile creates.
            if (profiles.Count == 0)
            {
                var profile = new AedProfile { ProfileName = "No AED" };
                for (var slot = 0; slot < 3; slot++)
                {
                    profile.SlotsAvailableProtocols.Add(new AedSlot { AvailableProtocols = { new AedProtocol { Name = "None", AedNumber = 0 } } });
                }
                profiles.Add(profile);
            }
            return profiles;
        }

        #endregion

        #region map drawing

        /// <summary>
        /// Shift and the left button start a rectangle; the mouse-up handler turns the last marker
        /// into an area.
        /// </summary>
        private void MainMapMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Drawing starts only with an area profile selected, the left button pressed and Shift
            // held.
            if (_selectedArea == null || e.ChangedButton != MouseButton.Left || (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
            {
                return;
            }
            var p = e.GetPosition(MainMap);
            // The screen position is truncated to whole pixels before converting to latitude and
            // longitude.
            _drawStart = MainMap.FromLocalToLatLng((int)p.X, (int)p.Y);
            _drawnMarker = new GMapMarker(_drawStart);
            MainMap.Markers.Add(_drawnMarker);
            UpdateDrawnMarker(_drawStart);
        }

        private void MainMapMouseMove(object sender, MouseEventArgs e)
        {
            if (_drawnMarker == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            var p = e.GetPosition(MainMap);
            UpdateDrawnMarker(MainMap.FromLocalToLatLng((int)p.X, (int)p.Y));
        }

        private void UpdateDrawnMarker(PointLatLng corner)
        {
            // The polygon is rebuilt on each move from the start point, the corner sharing its
            // latitude, the current point and the corner sharing its longitude. The result is a
            // rectangle aligned to latitude and longitude.
            _drawnMarker.Polygon.Clear();
            _drawnMarker.Polygon.Add(_drawStart);
            _drawnMarker.Polygon.Add(new PointLatLng(_drawStart.Lat, corner.Lng));
            _drawnMarker.Polygon.Add(corner);
            _drawnMarker.Polygon.Add(new PointLatLng(corner.Lat, _drawStart.Lng));
            _drawnMarker.RegeneratePolygonShape(MainMap);
        }

        private void MainMapPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Dropping the reference ends the drawing, and the marker stays on the map. When no
            // drawing was in progress the event is marked handled.
            if (_drawnMarker == null)
            {
                e.Handled = true;
            }
            _drawnMarker = null;
        }

        #endregion

        #region console tab

        private void ButtonConsoleSendClick(object sender, RoutedEventArgs e)
        {
            // The command text is set on the console before Send is called.
            _serialConsole.Command = textBoxConsoleCommand.Text;
            _serialConsole.Send();
        }

        private void ButtonConsoleStartTracingClick(object sender, RoutedEventArgs e)
        {
            if (_serialConsole.State == TracerState.Enabled)
            {
                _serialConsole.Stop();
            }
            else
            {
                _serialConsole.Start();
            }
            // The label follows the state after the call, so it reads Stop tracing only when
            // tracing actually started.
            buttonConsoleStartTracing.Content = _serialConsole.State == TracerState.Enabled ? "Stop tracing" : "Start tracing";
        }

        #endregion
    }
}
