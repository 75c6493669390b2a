/*
 * Turns a binding value into a Visibility according to whether it is a null or empty string. The
 * Visibility for each case comes from the Data list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace MonitoringInput.Converters
{
    public class EmptyToVisibilityConverter : IValueConverter
    {
        public List<EmptyToVisibilityData> Data { get; set; }

        public EmptyToVisibilityConverter()
        {
            Data = new List<EmptyToVisibilityData>();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-string values count as empty because the as cast gives null, so the number 5
            // gives state true.
            bool state = string.IsNullOrEmpty(value as string);

            // Data needs an entry whose State matches, because VisibilityState is read straight
            // from the first match.
            return Data .FirstOrDefault(a => a.State == state).VisibilityState;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class EmptyToVisibilityData
    {
        public bool State { get; set; }

        public Visibility VisibilityState { get; set; }
    }
}
