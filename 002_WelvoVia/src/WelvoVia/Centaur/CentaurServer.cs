/*
 * Builds the whole Centaur server and routes data between its parts. The constructor wires device
 * traffic: the TCP/SMS and serial managers share one ProtocolHandler and feed the gateway, whose
 * unified positions are stored in the position database and applied to the device register. Client
 * requests go to a RequestDistributor that holds the ClientRightsProvider, kept current by login
 * and disconnect events, and the registered processors, this server included. Device register
 * changes and configuration events become broadcasts to UI clients. The UI server starts after all
 * modules and stops before any.
 */
namespace WelvoVia.Centaur
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using TrackingDevices.Velmefen;
    using WelvoVia.Centaur.ClientAuthentication;
    using WelvoVia.Centaur.Common;
    using WelvoVia.Centaur.CommunicationGateway;
    using WelvoVia.Centaur.CommunicationManagement;
    using WelvoVia.Centaur.DeviceConfig;
    using WelvoVia.Centaur.DeviceManagement;
    using WelvoVia.Centaur.DeviceObserver;
    using WelvoVia.Centaur.DeviceProtocols;
    using WelvoVia.Centaur.ModuleRequests;
    using WelvoVia.Centaur.Modules;
    using WelvoVia.Centaur.PositionDatabase;
    using WelvoVia.Centaur.SerialDeviceCommunication;

    /// <summary>
    /// The Centaur server: creates the modules from its settings, joins them, starts them in the
    /// order they depend on each other and stops them in reverse order. Also handles the requests
    /// that no module handles (device register, status, system settings).
    /// </summary>
    public class CentaurServer : IServerInterface, IUIRequestHandler
    {
        /// <summary>
        /// The client whose device request is being handled on this thread; its own broadcast is
        /// left out, since it gets the response.
        /// </summary>
        [ThreadStatic]
        private static uint? requesterOnThread;

        /// <summary>
        /// Updated by the login and disconnect handlers wired in the constructor and shared with
        /// the request distributor.
        /// </summary>
        private readonly ClientRightsProvider rightsProvider;

        /// <summary>
        /// The modules in start order; Stop runs them in reverse.
        /// </summary>
        private readonly IModuleBase[] modules;

        public CentaurServer(ServerConfiguration settings)
        {
            this.Settings = settings;
            new InterfaceFactory(this);

            this.DevManager = new DeviceManager(settings.DeviceManSettings, null);
            this.Protocols = new ProtocolHandler();
            // The first protocol that accepts a message wins; the serial protocol accepts every
            // serial line, so the status lines' protocol comes before it.
            this.Protocols.SupportedProtocols.AddRange(new DeviceProtocol[] { new VelmefenProtocol(), new PicoTrac2StatusProtocol(), new VelmefenSerialProtocol() });
            this.ComManager = new CommunicationManager(settings.ComHSettings, this.Protocols);
            SerialTelicCommunicator serialCommunicator = new SerialTelicCommunicator(new SerialTelicDeviceSetup());
            // An empty SerialPorts list gives null, not an empty array.
            serialCommunicator.ScanPortNames = settings.SerialPorts.Count > 0 ? settings.SerialPorts.ToArray() : null;
            this.SerialManager = new SerialComManager(serialCommunicator, this.DevManager, this.Protocols);
            this.Gateway = new CommunicationGateway.CommunicationGateway(this.DevManager, new UniPosConverter());
            // TCP and SMS traffic both go through ComManager; only serial traffic goes through
            // SerialManager.
            this.Gateway.AddCommunicator(TransportMedium.TCP, this.ComManager);
            this.Gateway.AddCommunicator(TransportMedium.SMS, this.ComManager);
            this.Gateway.AddCommunicator(TransportMedium.Serial, this.SerialManager);
            this.PositionDB = new TelicPositionDatabase(settings.DBSettings);
            this.Configurator = new DeviceConfigurator(this.Gateway, this.DevManager);
            this.ConfigObserver = new DeviceConfigObserver(settings.DevconfObserverSettings, this.Gateway, this.DevManager);

            this.rightsProvider = new ClientRightsProvider(settings.AuthenticationSettings);
            UserAuthentication authentication = new UserAuthentication(settings.AuthenticationSettings);
            authentication.UserLoggedIn += (s, e) => this.rightsProvider.LoggedIn(e.ClientID, e.Username);
            RequestDistributor.RequestDistributor distributor = new RequestDistributor.RequestDistributor(this.rightsProvider);
            distributor.RegisterRequestProcessor(authentication);
            distributor.RegisterRequestProcessor(this.PositionDB);
            distributor.RegisterRequestProcessor(this.Configurator);
            distributor.RegisterRequestProcessor(this.ConfigObserver);
            // This server registers itself last, for the device, status and settings requests that
            // CanHandle accepts.
            distributor.RegisterRequestProcessor(this);
            // RequestProcessor, exposed through IServerInterface, is the distributor, not this
            // server.
            this.RequestProcessor = distributor;

            // Every unified position from the gateway is stored and then applied to the device
            // register; see Gateway_UnifiedPositionReceived.
            this.Gateway.UnifiedPositionReceived += this.Gateway_UnifiedPositionReceived;
            this.DevManager.DeviceUpdated += this.DevManager_DeviceUpdated;
            // Configuration job changes and observed configuration updates are pushed to UI
            // clients with the changed item as data.
            this.Configurator.ConfigRequestStatesChanged += (s, e) => this.Broadcast(new BroadCastData(EventType.DeviceConfResponse, e.UpdatedJob));
            this.ConfigObserver.ConfigUpdated += (s, e) => this.Broadcast(new BroadCastData(EventType.DeviceLastKnownConfResponse, e.UpdatedConfigObservation));

            this.UIServer = new UIClientTCPServer(settings.TCPClientSettings);
            // Removes the client's login from the rights provider when its connection ends.
            this.UIServer.ClientDisconnected += (s, e) => this.rightsProvider.LoggedOut(e.ClientID);

            // Receivers first, so nothing a device sends at once is lost.
            this.modules = new IModuleBase[] { this.DevManager, this.PositionDB, this.Configurator, this.ConfigObserver, this.Gateway, this.ComManager, this.SerialManager };
        }

        public ServerConfiguration Settings { get; private set; }

        public IUIRequestHandler RequestProcessor { get; private set; }

        public DeviceManager DevManager { get; private set; }

        public ProtocolHandler Protocols { get; private set; }

        public CommunicationManager ComManager { get; private set; }

        public SerialComManager SerialManager { get; private set; }

        public CommunicationGateway.CommunicationGateway Gateway { get; private set; }

        public TelicPositionDatabase PositionDB { get; private set; }

        public DeviceConfigurator Configurator { get; private set; }

        public DeviceConfigObserver ConfigObserver { get; private set; }

        public UIClientTCPServer UIServer { get; private set; }

        /// <summary>
        /// Modules start in array order and the UI server last, so no client request arrives before
        /// every module is running; an exception from one Start leaves the later modules and the UI
        /// server unstarted.
        /// </summary>
        public void Start()
        {
            foreach (IModuleBase module in this.modules)
            {
                module.Start();
            }

            this.UIServer.Start();
            Trace.WriteLine("Centaur server started.");
        }

        /// <summary>
        /// The reverse of Start: the UI server stops first so no client request reaches a stopping
        /// module, then the modules stop from last to first.
        /// </summary>
        public void Stop()
        {
            this.UIServer.Stop();
            foreach (IModuleBase module in this.modules.Reverse())
            {
                module.Stop();
            }

            Trace.WriteLine("Centaur server stopped.");
        }

        /// <summary>
        /// Queues the data for every connected UI client that is not on its black list.
        /// </summary>
        public void Broadcast(BroadCastData data)
        {
            // requesterOnThread is thread-static and set only while a DBRequestDevice is handled,
            // so only broadcasts raised on that thread during that call leave out the requester.
            if (requesterOnThread.HasValue)
            {
                data.ClientBlackList.Add(requesterOnThread.Value);
            }

            this.UIServer.Broadcast(data);
        }

        public bool CanHandle(ClientRequestBase request)
        {
            // Must match the branches of HandleClientRequest; a type accepted here but not handled
            // there would get no answer.
            return request is DBRequestDevice || request is StatusRequest || request is SystemSettingsRequest;
        }

        public void HandleClientRequest(ref ClientRequestBase request)
        {
            if (request is DBRequestDevice)
            {
                requesterOnThread = request.RequesterID;
                try
                {
                    ((DBRequestDevice)request).ProcessThisRequest(new DeviceAdminProxy(this.DevManager));
                }
                finally
                {
                    // Reset in finally so an exception does not leave the requester set for later
                    // broadcasts on the same thread.
                    requesterOnThread = null;
                }
            }
            else if (request is StatusRequest)
            {
                StatusRequest status = (StatusRequest)request;
                // A new response each call; the status groups are flags, so asking for
                // ConnectedDevices and Modem together gives all three keys.
                status.Response = new Dictionary<string, object>();
                if ((status.RequestedStatusGroups & StatusGroups.ConnectedDevices) != 0)
                {
                    // TCP IDs are asked for only while ComManager runs; otherwise the list is
                    // empty.
                    status.Response.Add("ConnectedDevicesTCP", this.ComManager.IsStarted ? this.ComManager.GetConnectedDeviceIDs(TransportMedium.TCP) : new List<uint>());
                    status.Response.Add("ConnectedDevicesSerial", this.SerialManager.GetConnectedDeviceIDs(TransportMedium.Serial));
                }

                if ((status.RequestedStatusGroups & StatusGroups.Modem) != 0)
                {
                    status.Response.Add("Modem", this.ComManager.ExternalConnectivity.Modem);
                }
            }
            else if (request is SystemSettingsRequest)
            {
                SystemSettingsRequest settingsRequest = (SystemSettingsRequest)request;
                // Settings are applied one by one, so when one fails the earlier ones stay set;
                // argument, format and overflow errors are reported as invalid parameters.
                if (settingsRequest.Action == SystemSettingsAction.Set)
                {
                    try
                    {
                        foreach (KeyValuePair<string, string> setting in settingsRequest.ReqSettings)
                        {
                            this.Settings.SetValue(setting.Key, setting.Value);
                        }
                    }
                    catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is OverflowException)
                    {
                        throw new InvalidRequestException(RequestErrorType.InvalidParameters, ex.Message, ex);
                    }
                }

                Dictionary<string, string> all = this.Settings.GetValues();
                // With no requested keys all settings are returned, else only requested keys
                // present in GetValues: asking for A and X when A and B exist returns just A.
                settingsRequest.ResponseSettings = settingsRequest.ReqSettings == null || settingsRequest.ReqSettings.Count == 0 ? all
                    : all.Where(s => settingsRequest.ReqSettings.ContainsKey(s.Key)).ToDictionary(s => s.Key, s => s.Value);
            }
        }

        private void Gateway_UnifiedPositionReceived(object sender, UnifiedPositionReceivedEventArgs e)
        {
            try
            {
                // Write runs first, so a failed write leaves the device data unchanged; any error
                // is traced, not passed back to the gateway.
                this.PositionDB.Write(e.Frame);
                this.DevManager.UpdateDeviceData(e.Frame);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Position of device " + e.Frame.DeviceID + " not stored: " + ex.Message);
            }
        }

        private void DevManager_DeviceUpdated(object sender, DeviceUpdatedEventArgs e)
        {
            // Add maps to AddDevice, Remove to DeleteDevice, and every other action, Get and
            // Modify included, to UpdateDevice.
            EventType type = e.OccuredAction == DeviceAction.Add ? EventType.AddDevice
                : e.OccuredAction == DeviceAction.Remove ? EventType.DeleteDevice : EventType.UpdateDevice;
            // The event args themselves are the broadcast data.
            this.Broadcast(new BroadCastData(type, e));
        }
    }
}
