/*
 * Keeps the general tab and the network tab in step on APN profiles. Every network property change
 * copies the profile list and current profile to the general view model. Only a CurrentApnProfile
 * change flows back; both handlers are subscribed in the constructor.
 */
using System.ComponentModel;

namespace ConfigToolGUI
{
    public class MainApnMediator
    {
        private readonly GeneralTabViewModel _general;
        private readonly NetworkTabViewModel _network;

        public MainApnMediator(GeneralTabViewModel general, NetworkTabViewModel common)
        {
            _general = general;
            _network = common;

            _general.PropertyChanged += GeneralPropertyChanged;
            _network.PropertyChanged += CommonPropertyChanged;
        }

        void CommonPropertyChanged(object sender, PropertyChangedEventArgs e)
        {  
            // This runs for every property name the network view model raises, not just profile
            // changes.
            _general.ApnProfiles = _network.ApnProfiles;
            _general.CurrentApnProfile = _network.CurrentProfile;            
        }

        void GeneralPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other general-tab property changes are ignored here.
            if (e.PropertyName == "CurrentApnProfile")
            {
                _network.CurrentProfile = _general.CurrentApnProfile;
            }
        }
    }
}
