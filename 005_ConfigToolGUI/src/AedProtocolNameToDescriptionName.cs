/*
 * A one-way WPF value converter that turns a selected protocol name into display text; ConvertBack
 * throws NotSupportedException, so it cannot serve a two-way binding.
 */
using System;

namespace ConfigToolGUI
{
    class AedProtocolNameToDescriptionName : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value means nothing is selected, so a fixed placeholder is returned instead
            // of text built from the value.
            if (value == null)
            {
                return "No protocol has been selected";
            }
            return "Description for " + value + " protocol";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
