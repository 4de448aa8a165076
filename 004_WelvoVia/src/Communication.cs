/*
 * Exposes one tracking device through ICommunicationGateway. The public Start builds a
 * ProtocolHandler from the given protocols. CreateComponents then builds a serial communicator and
 * manager, a CommunicationGateway, a configurator and a config observer, all sharing one
 * SingleDeviceManager, and starts them. Processed messages come back through
 * ProtocolManager_DeviceMsgProcessed, which resolves the device, runs the per-medium connection
 * state and raises DeviceMsgReceived. Sends, bearer queries and GetDeviceMessages always target
 * the fixed single-device ID. ProtocolManager and ComGateway exist only after Start, so the
 * methods that use them need Start to have run first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using WelvoVia.Centaur.CommunicationGateway;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.CommunicationManagement;
using WelvoVia.Centaur.DeviceManagement;
using WelvoVia.Centaur.DeviceObserver;
using WelvoVia.Centaur.DeviceProtocols;
using WelvoVia.Centaur.Devices;
using WelvoVia.Centaur.RequestDistributor;
using System.Linq;
using WelvoVia.Centaur.SerialDeviceCommunication;
using WelvoVia.Centaur.DeviceConfig;
using TrackingDevices;
using TrackingDevices.Velmefen;
using TrackingDevices.Velmefen.Messaging;
using SerialDeviceDetection;
using TrackingDevices.Velmefen.Configuration;
using PribeRix.WelvoVia.Centaur.CommunicationGateway;
using PribeRix.TrackingDevices.Velmefen.Configuration;

namespace WelvoVia
{
    public class Communication : IDisposable, ICommunicationGateway
    {
        // Serial Communication Handling.
        public SerialTelicCommunicator SerialTelicCommunicator { get; set; }
        public SerialComManager SerialCommunicationManager { get; set; }
        /// <summary>
        /// Estimators and detectors handed to SerialTelicCommunicator in CreateComponents; Filters
        /// is filled from Start's allowFilters and the public addFilters, and the built-in list is
        /// added only while it is still empty.
        /// </summary>
        List<SerialDeviceDetection.DeviceEstimatorBase> SerialEstimators = new List<SerialDeviceDetection.DeviceEstimatorBase>();
        List<SerialDeviceDetection.Detector> Filters = new List<SerialDeviceDetection.Detector>();
        
        private CommunicationGateway ComGateway { get; set; }

        /// <summary>
        /// Created by the public Start before CreateComponents, because SerialComManager receives
        /// it there; it is null until then, so the protocol methods below throw
        /// NullReferenceException if called earlier.
        /// </summary>
        private ProtocolHandler ProtocolManager;

        /// <summary>
        /// Set true only after every component in Start has started, and cleared by Stop.
        /// </summary>
        private bool isRunning = false;

        public DeviceConfigurator DeviceConfig { get; set; }

        public DeviceConfigObserver ConfigObserver { get; set; }

        public SerialDeviceSetup SerialDeviceSetup { get; set; }

        public RequestDistributor RequestProcessor { get; set; }

        /// <summary>
        /// Occurs when a device message was received via any communication medium.
        /// </summary>
        public event EventHandler<DeviceMsgReceivedEventArgs> DeviceMsgReceived;

        /// <summary>
        /// True when the welvovia is running.
        /// </summary>
        public bool IsRunning
        {
            get { return this.isRunning; }
        }

        /// <summary>
        /// The uniqe identifier of the device wich is managed by this class. This class can 
        /// device only one device.
        /// </summary>
        public uint DeviceID
        {
            // Always the fixed ID of SingleDeviceManager, whatever device is attached.
            get { return SingleDeviceManager.IDOfSingleDevice; }
        }

        /// <summary>
        /// The date and time when the application (WelvoVia) was started.
        /// </summary>
        protected DateTime systemStartupDateTime;

        /// <summary>
        /// Provides the single managed device.
        /// </summary>        
        private SingleDeviceManager DevManager;      

        private ConfigObserverSettingsBase DevconfObserverSettings;

        /// <summary>
        /// Ports the serial scanner probes, handed to the communicator that Start creates; null
        /// scans SerialPort.GetPortNames() (which on Linux lists no pseudo-terminals).
        /// </summary>
        public string[] ScanPortNames { get; set; }

        private void CreateComponents()
        {
            DevManager = new SingleDeviceManager();

            SerialEstimators.Add(DeviceEstimatorBase.EstimatorFactory(DeviceEstimatorBase.EstimatorType.Periodic));
            // Built-in detectors are used only when no caller filters were supplied: if Start
            // received two allowFilters, Filters.Count is 2 here and none of the defaults are
            // added.
            if (Filters.Count == 0)
                addFilters();
            this.SerialDeviceSetup = new SerialDeviceSetup();
            // ScanPortNames is assigned to the communicator once, here, so it has to be set before
            // Start to take effect.
            SerialTelicCommunicator = new SerialTelicCommunicator(this.SerialDeviceSetup, SerialEstimators, Filters) { ScanPortNames = ScanPortNames };
            // The same DevManager instance serves the serial manager, gateway, configurator and
            // observer, so all of them resolve devices to ID 1.
            SerialCommunicationManager = new SerialComManager(SerialTelicCommunicator, (IDeviceCommunicationHelper)this.DevManager, this.ProtocolManager);

            ComGateway = new CommunicationGateway(this.DevManager, new UniPosConverter());
            // Serial is the only transport medium registered on the gateway here.
            ComGateway.AddCommunicator(TransportMedium.Serial, SerialCommunicationManager);

            // The configurator and observer get this object as their gateway, so their sends pass
            // through SendMessage below and reach ComGateway with the single device ID.
            DeviceConfig = new DeviceConfigurator((ICommunicationGateway)this, this.DevManager);
            DevconfObserverSettings = new ConfigObserverSettingsBase()
            {
                SaveAndRestoreConfigs = false
            };
            ConfigObserver = new DeviceConfigObserver(DevconfObserverSettings, (ICommunicationGateway)this, this.DevManager);

        }

        /// <summary>
        /// Empties the handler's protocol list; requires Start to have created ProtocolManager.
        /// </summary>
        public void RemoveSupportedProtocols()
        {
            ProtocolManager.SupportedProtocols.Clear();
        }
        public bool IsAnyProtocolAvailable()
        {
            return (ProtocolManager.SupportedProtocols.Count != 0);
        }
        /// <summary>
        /// Replaces rather than appends: the list is cleared first, so an empty sequence leaves no
        /// protocols, which IsAnyProtocolAvailable then reports as false.
        /// </summary>
        public void AddProtocol(IEnumerable<DeviceProtocol> supportedProtocols)
        {
            ProtocolManager.SupportedProtocols.Clear();
            foreach(DeviceProtocol supportedprot in supportedProtocols){
                ProtocolManager.SupportedProtocols.Add(supportedprot);
            }
        }

        /// <summary>
        /// Default detectors, added only when Filters is empty at component creation; each pairs a
        /// literal text with a DetectorParam, the first group for configuration replies and the
        /// second for debug output.
        /// </summary>
        private void addFilters()
        {
            //Allow to parse config messages, important ones
            Filters.Add(new Detector("D:GPS", Detector.DetectorParam.AllowAndTerminator));
            Filters.Add(new Detector("CONFIG=", Detector.DetectorParam.AllowAndTerminator));
            Filters.Add(new Detector("IPCONFIG=", Detector.DetectorParam.AllowAndTerminator));
            Filters.Add(new Detector("XCONFIG=", Detector.DetectorParam.AllowAndTerminator));
            Filters.Add(new Detector("AREA=", Detector.DetectorParam.AllowAndTerminator));
            Filters.Add(new Detector("RESPONSE:CONFIG=", Detector.DetectorParam.Allow)); //PT41
            Filters.Add(new Detector("RESPONSE:IPCONFIG=", Detector.DetectorParam.Allow)); //PT41
            Filters.Add(new Detector("RESPONSE:XCONFIG=", Detector.DetectorParam.Allow)); //PT41
            Filters.Add(new Detector("RESPONSE:AREA=", Detector.DetectorParam.AllowAndTerminator)); //PT41
            //Debug Filters
            Filters.Add(new Detector("DBMSG: ", Detector.DetectorParam.AllowIgnore));
            Filters.Add(new Detector("SW-V:", Detector.DetectorParam.AllowIgnore));
            Filters.Add(new Detector("RTC:", Detector.DetectorParam.AllowIgnore));
            Filters.Add(new Detector("pos fix", Detector.DetectorParam.AllowIgnore));
            Filters.Add(new Detector("gsm status", Detector.DetectorParam.AllowIgnore));
            Filters.Add(new Detector("app status", Detector.DetectorParam.AllowIgnore));
            Filters.Add(new Detector("app timer", Detector.DetectorParam.AllowIgnore));
            Filters.Add(new Detector("GSM Firmware", Detector.DetectorParam.AllowIgnore));
            Filters.Add(new Detector("GPSVersion", Detector.DetectorParam.AllowIgnore));
            Filters.Add(new Detector("Vbatt", Detector.DetectorParam.AllowIgnore));
            Filters.Add(new Detector("CIMEI=<", Detector.DetectorParam.AllowIgnoreAndTerminator));
            Filters.Add(new Detector("PID22:SE", Detector.DetectorParam.AllowIgnore));
            Filters.Add(new Detector("PID20:SE", Detector.DetectorParam.AllowIgnore));
        }

        /// <summary>
        /// Handles ProtocolManager.DeviceMsgProcessed by resolving the sender to a device and
        /// dropping messages from unknown devices. It then runs the medium's connection state
        /// around raising DeviceMsgReceived.
        /// </summary>
        private void ProtocolManager_DeviceMsgProcessed(object sender, DeviceMsgProcessedEventArgs e)
        {
            uint msgClientID = 0;
            CommunicationDevice device;
            try
            {

                // SingleDeviceManager maps every non-empty identifier to 1; otherwise the
                // message's own ClientID is used, and GetDevice throws for anything but 1, so a
                // ClientID of 7 is traced as unknown and dropped.
                if (!string.IsNullOrEmpty(e.Message.ProtocolClientIdentifier))
                {
                    msgClientID = (uint)DevManager.GetDeviceID(e.Message.ProtocolClientIdentifier);
                }
                else
                {
                    msgClientID = e.Message.ClientID;
                }

                device = DevManager.GetDevice(msgClientID);

            }
            catch (DeviceNotFoundException ex)
            {
                Trace.TraceInformation(string.Format("Received message from unknown device: '{0}' over '{1}'", ex.RequestedMsgIdentifier, e.Message.RawMessage.Medium));
                return;
            }

            // Assign known device id to the message as it might have been overwritten by invalid values
            e.Message.ClientID = msgClientID;

            // Connection states are created on first use as MultiConnectionStates; the cast below
            // expects any existing value to be of that type.
            if (device.TechData.CommunicationStates == null)
            {
                device.TechData.CommunicationStates = new MultiConnectionStates();
            }
            MultiConnectionStates connectionStates = (MultiConnectionStates)device.TechData.CommunicationStates;

            // The state is looked up by the transport medium the raw message arrived on.
            var currentState = connectionStates.GetState(e.Message.RawMessage.Medium);

            try
            {
                // If the previous message on this medium has not finished processing, the state is
                // reset and this message is dropped without raising DeviceMsgReceived.
                currentState.ProcessIncoming(e.Message);

            }
            catch (DeviceNotReadyException ex)
            {
                Trace.TraceWarning("Ignoring incoming message over '{0}', message processing of last message was not completed: {1}", e.Message.RawMessage.Medium, ex.Message);
                currentState.ConnectionReset();
                return;
            }

            // Subscribers run synchronously before InboxProcessed, so the inbox is marked done
            // only after they return; an exception from a subscriber propagates and skips the two
            // calls below.
            OnDeviceMsgReceived(e.Message);

            currentState.InboxProcessed();

            currentState.IsTransparent();
        }
        private void OnDeviceMsgReceived(DeviceMsgContainer msgContainer)
        {
            // Copying the delegate to a local means a subscriber detaching between the null check
            // and the call cannot cause a null invocation.
            EventHandler<DeviceMsgReceivedEventArgs> copy = DeviceMsgReceived;
            if (copy != null)
            {
                DeviceMsgReceivedEventArgs e = new DeviceMsgReceivedEventArgs(msgContainer, false);
                copy(this, e);
            }
        }
        /// <summary>
        /// Caller filters are appended first, so any non-empty allowFilters suppresses the built-in
        /// defaults; then a new ProtocolHandler is filled before the private Start creates
        /// components that depend on it.
        /// </summary>
        public void Start(IEnumerable<DeviceProtocol> supportedProtocols, IEnumerable<Detector> allowFilters)
        {
            foreach(Detector inputFilter in allowFilters)
            {
                Filters.Add(inputFilter);
            }

            //Copy all the available device protocols into the processor
            ProtocolManager = new ProtocolHandler();
            foreach (DeviceProtocol supportedprot in supportedProtocols)
            {
                ProtocolManager.SupportedProtocols.Add(supportedprot);
            }
            Start();
        }
        private void Start()
        {
            //Record start-up time
            systemStartupDateTime = DateTime.UtcNow;

            // Components must exist before the handler subscription and the Start calls below.
            CreateComponents();

            // Stop removes this subscription again.
            ProtocolManager.DeviceMsgProcessed += this.ProtocolManager_DeviceMsgProcessed;

            // Components start in this order, and isRunning becomes true only if all four succeed;
            // on failure the exception is traced and wrapped in WelvoViaException, and components
            // already started are not stopped here.
            try
            {
                DeviceConfig.Start();

                ConfigObserver.Start();

                SerialCommunicationManager.Start();

                ComGateway.Start();

                this.isRunning = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                throw new WelvoViaException("Centaur could not be started.", ex);
            }
        }
        /// <summary>
        /// Every step is null-checked, so Stop can run before Start, after a failed Start, or a
        /// second time, as when Dispose follows Stop.
        /// </summary>
        public void Stop()
        {
            if (ProtocolManager != null)
            {
                // Detaching first means no further processed-message events reach the handler
                // while the components shut down.
                ProtocolManager.DeviceMsgProcessed -= this.ProtocolManager_DeviceMsgProcessed;
            }

            // Shutdown order differs from startup: configurator, serial manager, gateway, and the
            // observer last.
            if (DeviceConfig != null)
            {
                DeviceConfig.Stop();
            }
            if (SerialCommunicationManager != null)
            {
                SerialCommunicationManager.Stop();
            }
            if (ComGateway != null)
            {
                ComGateway.Stop();
            }
            if (ConfigObserver != null)
            {
                try
                {
                    ConfigObserver.Stop();
                }
                catch (WelvoViaException)
                {
                    // ignore this exception because the observer was terminated earlier on purpose
                }
            }

            this.isRunning = false; 
        }

        public void Dispose()
        {
            // Disposing does the same as Stop.
            Stop();
        }

        #region ICommunicationGateway Members

        /// <summary>
        /// Occurs when a new unified position was received.
        /// </summary>
        public event EventHandler<UnifiedPositionReceivedEventArgs> UnifiedPositionReceived;

        public event EventHandler<MessageStatusUpdatedEventArgs> MessageStatusUpdated;

        /// <summary>
        /// Provides methods and properties for observing transparent connection changes.
        /// </summary>
        public TransparentConnectionNotifier ConnectionNotifier
        {
            // Reads through to the gateway, which exists only after Start.
            get { return ComGateway.ConnectionNotifier; }
        }

        public TransportMedium[] GetAvailableBearers(uint deviceID)
        {
            // The deviceID argument is not used; the query always targets the single device.
            return ComGateway.GetAvailableBearers(SingleDeviceManager.IDOfSingleDevice);
        }

        /// <summary>
        /// Sends a device message to the specified device.
        /// </summary>
        /// <param name="deviceID">The device to which to send the message.</param>
        /// <param name="devmsg">The message to send. Can be of any type
        /// which can be processed by active device protocols.</param>
        public void SendMessage(uint deviceID, object devmsg)
        {
            // The deviceID argument is not used; the message always goes to the single device.
            ComGateway.SendMessage(SingleDeviceManager.IDOfSingleDevice, devmsg);
        }

        /// <summary>
        /// Sends a device message to the specified device over the specified 
        /// transport medium.
        /// </summary>
        /// <param name="deviceID">The device to which to send the message.</param>
        /// <param name="medium">The transport medium to use for send.</param>
        /// <param name="payload">Device message specific payload.</param>
        public void SendMessage(uint deviceID, TransportMedium medium, object payload)
        {
            // As above, the deviceID argument is replaced by the single device's ID.
            ComGateway.SendMessage(SingleDeviceManager.IDOfSingleDevice, medium, payload);
        }

        /// <summary>
        /// Generates the device messages that carry the given unified configuration
        /// for the connected device.
        /// </summary>
        /// <param name="obj">unified configuration class Dictionary<ConfigIDs, String> or Dictionary<Std3xCommandsId, String></param>
        /// <param name="medium">what type of transfer media serial, gsm</param>
        /// <returns>list of devicemessage</returns>
        public List<DeviceMessage> GetDeviceMessages(object obj, TransportMedium medium)
        {
            // Stays empty when obj is neither of the two dictionary types handled below.
            List<DeviceMessage> out_devmsgs = new List<DeviceMessage>();
            CommunicationDevice device = DevManager.GetDevice((uint)WelvoVia.SingleDeviceManager.IDOfSingleDevice);
            // The protocol is chosen from the single device and the requested medium, and it
            // generates every message below.
            DeviceProtocol protocol = ProtocolManager.GetProtocol(device, medium);

            //Generating common properties of the header, other than those controlled by the serializer
            MessageHeader header = new MessageHeader
            {
                DeviceIdentifier = device.MsgIdentifier,
                
            };

            // Every supported config set claims the entries it understands. The sets are then
            // visited from most to least important, and each non-empty one becomes one request
            // message; the loop stops at the first empty set. Example: if only the two most
            // important sets receive entries, two messages result, the more important first.
            if (obj is Dictionary<ConfigID, String>)
            {
                Dictionary<ConfigID, string> pair = (Dictionary<ConfigID, string>) obj;
                List<ConfigurationSetBase> sets;
                VelmefenConfig.GetSupportedConfigSets(out sets);
                foreach (var set in sets)
                {
                    set.AddSupported(pair);
                }
                //go downwards to least important ones and deleting of all the configs that are supported
                foreach (var set in sets.OrderByDescending(set => VelmefenConfig.ConfigSetImportanceComparer.GetValue(set)))
                {
                    //escaping foreach on first max config set
                    if (set.Configs.Count == 0)
                        break;
                    MessagePayload payload = VelmefenConfig.MakePayload(set);
                    // The one header object gets the content type derived from this payload and
                    // the Request motivation before each message is built.
                    header.MsgCodeContent = TelicMessaging.GetMsgCodeContentType(payload);
                    header.MsgCodeMotivation = TelicMsgMotivation.Request;
                    TrackingDevices.Velmefen.VelmefenMessage message = new TrackingDevices.Velmefen.VelmefenMessage
                    {
                        Header = header,
                        Medium = medium,
                        Payload = payload
                    };

                    DeviceMessage out_devmsg = protocol.GenerateMessage(message, SingleDeviceManager.IDOfSingleDevice);
                    out_devmsgs.Add(out_devmsg);
                }
            }
            else if (obj is Dictionary<Std3xCommandsId, String>)
            {
                Dictionary<Std3xCommandsId, string> pair = (Dictionary<Std3xCommandsId, string>)obj;
                ConfigurationSetBaseSTD32 set = STD32Config.CreateConfigSubset(pair);
                Std3XMessagePayload payload = STD32Config.MakePayload(set);
                Std3XMessage message = new Std3XMessage
                {
                    Medium = medium,
                    Payload = payload
                };
                DeviceMessage out_devmsg = protocol.GenerateMessage(message, SingleDeviceManager.IDOfSingleDevice);
                out_devmsgs.Add(out_devmsg);
            }
            return out_devmsgs;
        }

        /// <summary>
        /// Appends caller detectors; any entry added before Start keeps the built-in defaults from
        /// being added.
        /// </summary>
        public void addFilters(List<SerialDeviceDetection.Detector> listOfFilters)
        {
            foreach(Detector filter in listOfFilters)
            {
                Filters.Add(filter);
            }
        }
        #endregion
    }
}
