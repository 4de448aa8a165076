using System.Windows;

namespace ConfigToolGUI.DialogWindows
{
    /// <summary>
    /// Edits the extended data logging settings of the device tab's current profile in place.
    /// </summary>
    public partial class ExtendedConfiguration
    {
        public ExtendedConfiguration(CommonTabViewModel commonTabViewModel)
        {
            DataContext = commonTabViewModel;
            InitializeComponent();
        }

        private void ButtonCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
