/*
 * Keeps the general tab and the server tab in step on IP profiles. Every server property change
 * copies the profile list and current profile to the general view model. Only a CurrentIpProfile
 * change flows back; both handlers are subscribed in the constructor.
 */
using System.ComponentModel;

namespace ConfigToolGUI
{
    public class MainIpMediator
    {
        private readonly GeneralTabViewModel _general;
        private readonly ServerTabViewModel _server;

        public MainIpMediator(GeneralTabViewModel general, ServerTabViewModel common)
        {
            _general = general;
            _server = common;

            _general.PropertyChanged += GeneralPropertyChanged;
            _server.PropertyChanged += ServerPropertyChanged;
        }

        void ServerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This runs for every property name the server view model raises, whatever changed.
            _general.IpProfiles = _server.IpProfiles;
            _general.CurrentIpProfile = _server.CurrentProfile;
        }

        void GeneralPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other general-tab property changes are ignored here.
            if(e.PropertyName == "CurrentIpProfile")
            {
                _server.CurrentProfile = _general.CurrentIpProfile;
            }
        }
    }
}
