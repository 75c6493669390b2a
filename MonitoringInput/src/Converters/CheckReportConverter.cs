/*
 * Picks a brush for a MonitorStatusEnum value by looking it up in a list of status/brush pairs,
 * and returns null when no pair matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace MonitoringInput.Converters
{

    public class CheckReportConverter : IValueConverter
    {
        public List<CheckReportData> CheckReportList { get; set; }

        public CheckReportConverter()
        {
            CheckReportList = new List<CheckReportData>();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value's text is parsed as an enum name or number inside the predicate, so it is
            // parsed once for each entry checked. With an empty list the predicate never runs and
            // null comes back. Text that is neither a name nor a number makes Enum.Parse throw.
            var item = CheckReportList.FirstOrDefault(a => a.MonitorStatus == (Converter.MonitorStatusEnum) Enum.Parse(typeof(Converter.MonitorStatusEnum), value.ToString()));
            return item == null ? null : item.Brush;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
