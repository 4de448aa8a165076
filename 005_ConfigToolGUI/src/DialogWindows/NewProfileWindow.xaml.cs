using System.Windows;

namespace ConfigToolGUI.DialogWindows
{
    /// <summary>
    /// Asks for the name of a new profile, or the new name of a renamed one.
    /// </summary>
    public partial class NewProfileWindow
    {
        public enum TypeWindow
        {
            newProfileType,
            renameProfileType
        }

        public NewProfileWindow(TypeWindow type)
        {
            InitializeComponent();
            Title = type == TypeWindow.renameProfileType ? "Rename profile" : "New profile";
        }

        /// <summary>
        /// True when the user pressed OK.
        /// </summary>
        public bool IsProcessingConfirmed { get; private set; }

        public string ProfileName
        {
            get { return textBoxProfileName.Text; }
        }

        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            IsProcessingConfirmed = true;
            Close();
        }
    }
}
