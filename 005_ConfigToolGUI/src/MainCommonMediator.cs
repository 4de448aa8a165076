/*
 * Keeps the general tab and the common tab in step on common profiles. Every common-tab property
 * change copies the profile list and current profile to the general view model. Only a
 * CurrentCommonProfile change flows back; both handlers are subscribed in the constructor.
 */
using System.ComponentModel;

namespace ConfigToolGUI
{
    public class MainCommonMediator
    {
        private readonly GeneralTabViewModel _general;
        private readonly CommonTabViewModel _common;

        public MainCommonMediator(GeneralTabViewModel general, CommonTabViewModel common)
        {
            _general = general;
            _common = common;

            _general.PropertyChanged += GeneralPropertyChanged;
            _common.PropertyChanged += CommonPropertyChanged;
        }

        void CommonPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This runs for every property name the common view model raises, whatever changed.
            _general.CommonProfiles = _common.CommonProfiles;
            _general.CurrentCommonProfile = _common.CurrentProfile;
        }

        void GeneralPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other general-tab property changes are ignored here.
            if (e.PropertyName == "CurrentCommonProfile")
            {
                _common.CurrentProfile = _general.CurrentCommonProfile;
            }
        }
    }
}
