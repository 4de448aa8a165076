/*
 * Holds the event data and a display converter for serial tracing, plus a debug hash strategy
 * whose hash is just the text length.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ConfigToolGUI.Tabs
{
    public class TracingStartedEventsArgs : EventArgs
    {
        public string CurrentLogPath { get; private set; }

        public TracingStartedEventsArgs(String currentLogPath)
        {
            CurrentLogPath = currentLogPath;
        }
    }
    
    public class PathToUserMessage : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            var path = value as string;
            // A null or non-string value becomes null through as, and the concatenation then
            // leaves only the prefix text.
            return "Files stored in following path: " + path;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


    public class SizeHashStrategy : HashStrategy
    {
        public SizeHashStrategy()
        {
            Name = "Size [DEBUG]";
            Prefix = "SIZE";
        }

        public override string GetHash(string text)
        {
            // Invariant culture keeps the digits independent of the user's culture: "abc" gives
            // "3".
            return text.Length.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public override string GetFile(string text)
        {
            // Returns the input with "THE END" appended, so "abc" becomes "abcTHE END".
            text += "THE END";
            return text;
        }

        public sealed override string Name
        {
            get; set;
        }
    }
}
