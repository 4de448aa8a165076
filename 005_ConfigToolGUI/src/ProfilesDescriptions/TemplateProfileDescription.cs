using System.ComponentModel;
using System.Xml.Serialization;

namespace ConfigToolGUI.ProfilesDescriptions
{
    /// <summary>
    /// Base of every stored profile: its name, whether it ships with the tool (predefined, so it
    /// can be neither edited nor deleted) and whether the tab currently lets the user edit it.
    /// </summary>
    public class TemplateProfileDescription : INotifyPropertyChanged
    {
        private string _profileName;
        private bool _editable;

        public string profileName
        {
            get { return _profileName; }
            set
            {
                _profileName = value;
                OnPropertyChanged("profileName");
            }
        }

        public bool isPredefined { get; set; }

        [XmlIgnore]
        public bool Editable
        {
            get { return _editable; }
            set
            {
                _editable = value;
                OnPropertyChanged("Editable");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A memberwise copy must not keep the original's listeners.
        /// </summary>
        protected void ClearPropertyChangedHandlers()
        {
            PropertyChanged = null;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return profileName;
        }
    }
}
