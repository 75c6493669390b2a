/*
 * Maps a boolean-like binding value to a brush picked from a list of state/brush pairs. The same
 * pair type is copied through Clone by NullToColorConverter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace MonitoringInput.Converters
{
    public class BoolToColorConverter : IValueConverter
    {
        /// <summary>
        /// Lookup table in which the first entry whose BoolState matches wins, so any later
        /// duplicate is ignored.
        /// </summary>
        public List<BoolToColorData> BoolToColorData { get; set; }

        public BoolToColorConverter()
        {
            BoolToColorData = new List<BoolToColorData>();
        }


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An empty table or a null value yields null before any parsing.
            if (!BoolToColorData.Any() || value == null) return null;
            var strToBool = false;

            // Parses the value's text, so bool values and case-insensitive strings such as "True"
            // or "false" are accepted, while any other text yields null.
            if (Boolean.TryParse(value.ToString(), out strToBool))
            {
                var item = BoolToColorData.FirstOrDefault(a => a.BoolState == strToBool);
                if (item == null) return null;

                return item.Brush;
            }
            else
            {
                return null;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: a binding that writes back throws.
            throw new NotImplementedException();
        }
    }

    public class BoolToColorData
    {
        public bool BoolState { get; set; }
        public Brush Brush { get; set; }

        /// <summary>
        /// Brush.Clone gives an independent, modifiable copy, so changing the copy leaves the
        /// original brush untouched.
        /// </summary>
        public BoolToColorData Clone()
        {
            return new BoolToColorData()
            {
                BoolState = BoolState,
                Brush = Brush.Clone()
            };
        }
    }
}
