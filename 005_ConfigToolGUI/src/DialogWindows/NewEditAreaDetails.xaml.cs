/*
 * Edits an area description in place: on load the text boxes are filled from the description and
 * the title from the given window name, and button2 writes the edited text back and closes. The
 * caller reads Proceed afterwards to tell a confirmed edit from a cancel, since AreaDetails is the
 * same object it passed in.
 */
using System;
using System.Windows;
using ConfigToolGUI.ProfilesDescriptions;

namespace ConfigToolGUI.DialogWindows
{
    /// <summary>
    /// Interaction logic for NewEditAreaDetails.xaml
    /// </summary>
    public partial class NewAreaDetails 
    {
        private readonly AreaDescription _areaDetails;
        private readonly string _windowName;

        public NewAreaDetails(AreaDescription areaDetails, string windowName)
        {
            _areaDetails = areaDetails;
            // Stays false unless button2's input parses, so closing through button1 or the window
            // frame counts as a cancel.
            Proceed = false;
            _windowName = windowName;
            InitializeComponent();
        }

        public bool Proceed { get; private set; }

        public AreaDescription AreaDetails
        {
            get { return _areaDetails; }
        }


        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // Half-side lengths must be whole numbers; other text leaves the dialog open and the
            // description unchanged.
            int aHalf, bHalf;
            // Both values are parsed before anything is assigned, so a bad second value never
            // leaves the description half updated.
            if (!int.TryParse(textBoxAHalf.Text, out aHalf) || !int.TryParse(textBoxBHalf.Text, out bHalf))
                return;
            Proceed = true;
            // Coordinates are stored as typed, with no format check.
            _areaDetails.CenterLatitude = textBoxLatitude.Text;
            _areaDetails.CenterLongitude = textBoxLongitude.Text;
            _areaDetails.AHalfSideLength = aHalf;
            _areaDetails.BHalfSideLength = bHalf;
            _areaDetails.UsersName = textBoxName.Text;
            Close();
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            Title = _windowName;
            textBoxLatitude.Text = _areaDetails.CenterLatitude;
            textBoxLongitude.Text = _areaDetails.CenterLongitude;
            textBoxName.Text = _areaDetails.UsersName;
            // The integer is shown as text so that button2 can parse it back, e.g. 250 becomes
            // "250" and then 250 again.
            textBoxAHalf.Text = Convert.ToString(_areaDetails.AHalfSideLength);
            textBoxBHalf.Text = Convert.ToString(_areaDetails.BHalfSideLength);
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
