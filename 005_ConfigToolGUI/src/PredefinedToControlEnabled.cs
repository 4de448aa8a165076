/*
 * A WPF value converter that returns the negation of a boolean flag, so true gives false; a
 * non-boolean value fails the cast. ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace ConfigToolGUI
{
    public class PredefinedToControlEnabled : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            var isPredefined = (bool)value;
            return !isPredefined;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
