/*
 * A one-way WPF converter that negates a boolean; it accepts only a bool target type and throws on
 * ConvertBack.
 */
using System;
using System.Windows.Data;

namespace ConfigToolGUI
{
    internal class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            
            if (targetType != typeof(bool))
            {
                throw new InvalidOperationException("The target must be a boolean");
            }

            // A null or non-bool value makes this cast throw.
            return !((bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
