/*
 * WPF converter that turns a profile name into a window title, so "A" becomes "Extended
 * configuration for A profile". It converts one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ConfigToolGUI
{
    public class ProfileNameToWindowTitle : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value throws InvalidCastException, and null leaves the name empty in
            // the title.
            var profileName = (string)value;
            return "Extended configuration for " + profileName + " profile";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
