/*
 * Collects one settings object for each server part: history database, client TCP server, com
 * handler, device manager, config observer and user authentication. It adds a log file name and a
 * serial position download flag, all under one abstract type derived from SettingsBase. Every
 * member is a plain auto-property with no checks or defaults, so each stays null, or false, until
 * set.
 */
namespace WelvoVia.Centaur
{
    using WelvoVia.Centaur.ClientAuthentication;
    using WelvoVia.Centaur.ComHandler;
    using WelvoVia.Centaur.DeviceManagement;
    using WelvoVia.Centaur.DeviceObserver;
    using WelvoVia.Centaur.PositionDatabase;
    using WelvoVia.Centaur.SerialDeviceCommunication;
    using WelvoVia.TCPServer;


    public abstract class ServerConfigurationBase : SettingsBase
    {
        public HistoryDBSettingsBase DBSettings
        {
            get;
            set;
        }

        public ClientTCPServerSettingsBase TCPClientSettings
        {
            get;
            set;
        }

        public BasicComHSettingsBase ComHSettings
        {
            get;
            set;
        }

        public DeviceManagerSettingsBase DeviceManSettings
        {
            get;
            set;
        }

        public ConfigObserverSettingsBase DevconfObserverSettings
        {
            get;
            set;
        }

        public UserAuthenticationSettingsBase AuthenticationSettings
        {
            get;
            set;
        }

        /// <summary>
        /// Nothing here checks that a name was given.
        /// </summary>
        public string LogFileName
        {
            get;
            set;
        }

        /// <summary>
        /// Defines if the Serial Connection Manager tries "CGPSDATA" commands over serial device connections.
        /// </summary>
        public bool AutoPositionDownloadOverSerial
        {
            get;
            set;
        }

    }
}
