/*
 * Two WPF value converters turn device values into display text. TelicDailyToHuman writes a whole
 * number as "quotient:remainder" in base 60 and parses such text back.
 * TempSensorErrorToReadibleValue works one way only: it maps fixed negative codes to messages and
 * shows any other value as hundredths of a degree Celsius.
 */
using System;
using System.Text;
using System.Windows.Data;

namespace ConfigToolGUI
{
    public class TelicDailyToHuman : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // Unboxing needs a boxed int; 125 gives quotient 2 and remainder 5.
            var input = (int)value;
            int qoutient = input / 60;
            int remainder = input % 60;

            // Pads the remainder to two digits, so 125 shows as "2:05" rather than "2:5".
            string seconds = remainder < 10 ? "0" + remainder : remainder.ToString();
            return qoutient + ":" + seconds;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            var input = (string)value;
            // Only the first two parts are read, so "2:05" gives 2 * 60 + 5 = 125, the inverse of
            // Convert; Convert.ToInt32 accepts the leading zero.
            var elements = input.Split(':');
            string hours = elements[0];
            string minutes = elements[1];

            return System.Convert.ToInt32(hours) * 60 + System.Convert.ToInt32(minutes);

        }
    }

    internal class TempSensorErrorToReadibleValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return "Not read yet";
            }

            // Codes are matched as text from ToString, so the numeric type of the value does not
            // matter as long as it prints these digits.
            string error = value.ToString();
            if (error == "-30000")
            {
                return "Sensor error";
            }

            if (error == "-30010")
            {
                return "Permanent communication error";
            }

            if (error == "-30020")
            {
                return "Wrong sensor type or no sensor ID";
            }

            if (error == "-30030")
            {
                return "Unused";
            }

            if (error == "-30040")
            {
                return "Sensor initialization error";
            }

            if (error == "-30050")
            {
                return "Unused";
            }

            if (error == "-30060")
            {
                return "Temperature below range (< -40°C)";
            }

            if (error == "-30070")
            {
                return "Temperature above range (> +80°C)";
            }

            if (error == "-30080")
            {
                return "No sensor ID";
            }

            if (error == "-30090")
            {
                return "Temporary communication error";
            }

            // Any value without a code is read as hundredths of a degree: 2345 gives "23.45°C".
            string sign = error.StartsWith("-") ? "-" : String.Empty;
            // Padding to three digits keeps at least one digit before the point: -5 becomes sign
            // "-" and digits "005", shown as "-0.05°C".
            string digits = error.TrimStart('-').PadLeft(3, '0');

            var builder = new StringBuilder();
            builder.Append(sign);
            builder.Append(digits.Substring(0, digits.Length - 2));
            builder.Append(".");
            builder.Append(digits.Substring(digits.Length - 2));
            builder.Append("°C");
            return builder.ToString();
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws, so this converter fits only bindings that never write back to the source.
            throw new NotImplementedException();
        }
    }
}
