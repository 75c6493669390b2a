/*
 * Picks a brush for an ItemStatusEnum value from a list of status/brush pairs. A null input or a
 * value with no matching pair gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace MonitoringInput.Converters
{
    public class ItemStatusToColorConverter : IValueConverter
    {
        public List<ItemStatusToColorData> Data { get; set; }

        public ItemStatusToColorConverter()
        {
            Data = new List<ItemStatusToColorData>();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;

            // The value's text is parsed once before the lookup, so either an enum value or its
            // name as a string works. Text that is neither a name nor a number makes Enum.Parse
            // throw.
            ItemStatusEnum itemStatus = (ItemStatusEnum)Enum.Parse(typeof(ItemStatusEnum), value.ToString());
            // When a status appears more than once, the first matching entry wins.
            ItemStatusToColorData item = Data.FirstOrDefault(a => a.Status == itemStatus);
            return item == null ? null : item.Brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class ItemStatusToColorData
    {
        public Brush Brush { get; set; }
        public ItemStatusEnum Status { get; set; }
    }
}
