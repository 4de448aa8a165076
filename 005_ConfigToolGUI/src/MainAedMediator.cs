/*
 * Keeps two view models in step through their PropertyChanged events. Any change on the AED side
 * copies the profile list and the current profile to the general tab. On the general tab, only a
 * change of CurrentAedProfile is pushed back.
 */
using System.ComponentModel;

namespace ConfigToolGUI
{
    public class MainAedMediator
    {
        readonly GeneralTabViewModel _general;
        readonly AedTabViewModel _aed;

        public MainAedMediator(GeneralTabViewModel general, AedTabViewModel common)
        {
            _general = general;
            _aed = common;

            _general.PropertyChanged += GeneralPropertyChanged;
            _aed.PropertyChanged += AedPropertyChanged;
        }

        /// <summary>
        /// This runs for every property name raised by the AED view model, not just the profile
        /// properties.
        /// </summary>
        private void AedPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _general.AedProfiles = _aed.AedProfiles;
            _general.CurrentAedProfile = _aed.CurrentAedProfile;
        }

        private void GeneralPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentAedProfile")
            {
                _aed.CurrentAedProfile = _general.CurrentAedProfile;
            }
        }
    }
}
