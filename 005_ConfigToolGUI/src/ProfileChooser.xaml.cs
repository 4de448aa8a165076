/*
 * Shows one labelled combo box and check box over a set of profiles, and keeps each profile's
 * IsActive and IsUsed flags in step with them. The constructor picks the first profile already
 * flagged active, or else the first item, then builds the controls and fills them through
 * UpdateGUI. Changing the selection clears IsActive on every item and sets it on the chosen one.
 * Toggling the check box writes IsUsed on the active profile. The handlers then call UpdateGUI,
 * which rebinds the list, reselects the active profile and redraws the check box from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ConfigToolGUI.Tabs;

namespace ConfigToolGUI
{
    public partial class ProfileChooser
    {
        private string ProfilChoserName { get; set; }
        private IEnumerable<ContainerConfigurationBase> Items { get; set; }
        private ContainerConfigurationBase ActiveProfile { get; set; }

        public ProfileChooser(string profileChoserName, IEnumerable<ContainerConfigurationBase> items)
        {
            // An empty but non-null sequence passes this check, and First() below then throws
            // InvalidOperationException.
            if (items == null)
            {
                throw new ArgumentNullException();
            }

            ProfilChoserName = profileChoserName;
            Items = items;

            // Only the first active profile is shown, and later ones keep IsActive until the
            // selection changes.
            foreach (ContainerConfigurationBase item in Items.Where(containerConfigurationBase => containerConfigurationBase.IsActive))
            {
                ActiveProfile = item;
                break;
            }

            if (ActiveProfile == null)
            {
                ActiveProfile = Items.First();
            }

            // InitializeComponent creates label1, comboBox1 and checkBox1, so it must run before
            // UpdateGUI.
            InitializeComponent();
            UpdateGUI();
        }

        private void UpdateGUI()
        {
            label1.Content = ProfilChoserName;

            comboBox1.ItemsSource = Items;
            comboBox1.Items.Refresh();
            comboBox1.SelectedItem = ActiveProfile;

            checkBox1.IsChecked = ActiveProfile.IsUsed;
        }

        private void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Flags are cleared before the sender check, so a call whose sender is not a ComboBox
            // leaves no profile active.
            foreach (ContainerConfigurationBase item in Items)
            {
                item.IsActive = false;
            }

            var obj = sender as ComboBox;

            if (obj == null)
            {
                return;
            }

            // SelectedItem may be null or not a profile; then the previous profile stays active
            // and is selected again.
            var selected = obj.SelectedItem as ContainerConfigurationBase;
            if (selected != null)
            {
                ActiveProfile = selected;
            }
            ActiveProfile.IsActive = true;

            UpdateGUI();
        }

        private void checkBox1_Checked(object sender, RoutedEventArgs e)
        {
            ActiveProfile.IsUsed = true;
            UpdateGUI();
        }

        private void checkBox1_Unchecked(object sender, RoutedEventArgs e)
        {
            ActiveProfile.IsUsed = false;
            UpdateGUI();
        }
    }
}
