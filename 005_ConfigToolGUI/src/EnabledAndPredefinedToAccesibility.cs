/*
 * Multi-binding converter that returns false whenever the first value is true and otherwise
 * returns the second, e.g. (false, true) gives true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ConfigToolGUI
{
   public class EnabledAndPredefinedToAccesibility : IMultiValueConverter 
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var opened = (bool) values[0];
            var predefined = (bool) values[1];
            return opened ? false : predefined;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Works in one direction only, so the binding must not write back.
            throw new NotImplementedException();
        }

        #endregion
    }
}
