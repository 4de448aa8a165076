/*
 * Backs a form that builds configuration text files in a fixed folder under the user's Documents
 * directory and saves or reloads them. The file name is derived from the chosen prefix, an
 * optional name, the current minute and a hash of the preview text, so each setter that feeds it
 * also raises a change for Filename. A one-minute timer refreshes the timestamp so the suggested
 * name stays current. The constructor ensures the folder exists and lists its files; SaveFile
 * writes the preview text through the selected hash strategy and LoadFile reads a chosen file back
 * into the preview.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Timers;
using ConfigToolGUI.Annotations;

namespace ConfigToolGUI.Tabs
{
    public sealed class FtpFileConfGenViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts and ends with a backslash, so appending it to the Documents path and then a bare
        /// file name gives a full path.
        /// </summary>
        private const string ConfigurationsSubFolder = @"\Velmefen\ConfigTool PT SBC AVL\FTP Configuration Files\";
        private EditingType _editingType;

        public EditingType EditingType
        {
            get { return _editingType; }
            set
            {
                if (_editingType == value) return;
                _editingType = value;
                OnPropertyChanged("EditingType");
            }
        }

        public string ConfigurationSubFolder
        {
            get { return GetConfigurationPath(); }
        }

        private string _previewMessages = string.Empty;
        private HashStrategy _currenHashStrategy;
        private string _optionalName = string.Empty;
        /// <summary>
        /// Interval is in milliseconds. Without a SynchronizingObject, Elapsed runs on a
        /// thread-pool thread, so the change notifications it causes are raised off the UI thread.
        /// </summary>
        private readonly Timer _oneMinuteTimer = new Timer(60000);
        private List<HashStrategy> _hashStrategies = new List<HashStrategy>();
        private ObservableCollection<string> _availableFilesNames = new ObservableCollection<string>();
        private DateTime _currentDateTime;
        private string _selectedFile;
        private DevicesFileNameConfigurationPrefix _selectedPrefix;
        private ObservableCollection<DevicesFileNameConfigurationPrefix> _prefixes = new ObservableCollection<DevicesFileNameConfigurationPrefix>();

        public FtpFileConfGenViewModel()
        {
            _oneMinuteTimer.Start();
            _oneMinuteTimer.Elapsed += OneMinuteTimerElapsed;
            CurrentDataTime = DateTime.Now;
            LoadAvailableConfigurations();
        }

        /// <summary>
        /// Creates the folder if absent, then adds the name of each file directly inside it,
        /// without subfolders or paths, to AvailableFilesNames.
        /// </summary>
        private void LoadAvailableConfigurations()
        {
            if (!ConfigurationSubFolderExists())
            {
                System.IO.Directory.CreateDirectory(GetConfigurationPath());
            }

            var files = Directory.GetFiles(GetConfigurationPath());

            foreach (var file in files)
            {
                AvailableFilesNames.Add(Path.GetFileName(file));
            }
        }

        /// <summary>
        /// Combines the Personal (Documents) special folder with the fixed subfolder; rebuilt on
        /// every call.
        /// </summary>
        private static string GetConfigurationPath()
        {
            var fullpath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + ConfigurationsSubFolder;
            return fullpath;
        }

        private static bool ConfigurationSubFolderExists()
        {
            return Directory.Exists(GetConfigurationPath());
        }

        public string PreviewMessages
        {
            get { return _previewMessages; }
            set
            {
                if (value == _previewMessages) return;
                _previewMessages = value;
                OnPropertyChanged("PreviewMessages");
                // Filename embeds a hash of this text, so any edit changes the generated name.
                OnPropertyChanged("Filename");
            }
        }

        private void OneMinuteTimerElapsed(object sender, ElapsedEventArgs e)
        {
            CurrentDataTime = DateTime.Now;
        }

        /// <summary>
        /// Private; the view sees it only through CurrentDataTimeFormated and Filename, and both
        /// are notified when it changes.
        /// </summary>
        private DateTime CurrentDataTime
        {
            get { return _currentDateTime; }
            set
            {
                if (_currentDateTime == value)
                {
                    return;
                }
                _currentDateTime = value;
                OnPropertyChanged("CurrentDataTimeFormated");
                OnPropertyChanged("Filename");
            }
        }

        public string CurrentDataTimeFormated
        {
            // Minute precision, so a timer tick within the same minute still changes this string
            // only when the minute rolls over.
            get { return CurrentDataTime.ToString("yyyyMMdd_HHmm"); }
        }

        public string OptionalName
        {
            get { return _optionalName; }
            set { 
                if (_optionalName == value) return;
                _optionalName = value;
                OnPropertyChanged("Filename");
            }
        }

        public List<HashStrategy> HashStrategies
        {
            get
            {
                return _hashStrategies;
            }
            set
            {
                _hashStrategies = value;
            }
        }

        public HashStrategy CurrentHashStrategy
        {
            get { return _currenHashStrategy; }
            set
            {
                if (_currenHashStrategy == value) return;
                _currenHashStrategy = value;
                OnPropertyChanged("CurrentHashStrategy");
                OnPropertyChanged("Filename");
            }
        }

        /// <summary>
        /// Empty until both a hash strategy and a prefix are selected. Otherwise the pattern is
        /// prefix value + optional name + "_" + yyyyMMdd_HHmm + "_" + strategy prefix + "=" + hash
        /// + ".txt"; for example prefix P, name N, strategy prefix S and hash H give
        /// PN_yyyyMMdd_HHmm_S=H.txt. The hash is recomputed on every read.
        /// </summary>
        public string Filename
        {
            get
            {
                if (CurrentHashStrategy == null || SelectedPrefix == null)
                {
                    return string.Empty;
                }
                var result = SelectedPrefix.Value + OptionalName +"_"+ CurrentDataTimeFormated + "_" + CurrentHashStrategy.Prefix + "=" + CurrentHashStrategy.GetHash(PreviewMessages) + ".txt";
                return result;
            }
        }

        public ObservableCollection<string> AvailableFilesNames
        {
            get { return _availableFilesNames; }
            set { _availableFilesNames = value; }
        }

        public string SelectedFile
        {
            get { return _selectedFile; }
            set
            {
                if (_selectedFile == value)
                {
                    return;
                }
                _selectedFile = value;
                OnPropertyChanged("SelectedFile");
            }
        }

        public DevicesFileNameConfigurationPrefix SelectedPrefix
        {
            get { return _selectedPrefix; }
            set
            {
                // Compares by reference, so a different instance with equal content still counts
                // as a change and notifies.
                if (ReferenceEquals(_selectedPrefix, value)) return;
                _selectedPrefix = value;
                OnPropertyChanged("SelectedPrefix");
                OnPropertyChanged("Filename");
            }
        }

        public ObservableCollection<DevicesFileNameConfigurationPrefix> Prefixes
        {
            get { return _prefixes; }
            set { _prefixes = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged(string propertyName)
        {
            // Copies the delegate first so an unsubscribe between the null check and the call
            // cannot leave it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Expects a hash strategy and prefix to be selected beforehand. StreamWriter creates or
        /// overwrites the target, and the computed name is then added to the list the view shows.
        /// </summary>
        internal void SaveFile()
        {
            var fileContent = _currenHashStrategy.GetFile(PreviewMessages);
            var filePath = GetConfigurationPath() + Filename;
            using (var file = new StreamWriter(filePath))
            {
                file.Write(fileContent);
            }
            AvailableFilesNames.Add(Filename);
        }

        /// <summary>
        /// Reads SelectedFile from the configuration folder. Assigning PreviewMessages raises
        /// change events for both the preview and Filename, so the suggested name is recomputed
        /// from the loaded content.
        /// </summary>
        internal void LoadFile()
        {
            var filePath = GetConfigurationPath() + SelectedFile;
            using (var file = new StreamReader(filePath))
            {
                PreviewMessages = file.ReadToEnd();
            }
        }
    }
}
