/*
 * Chooses a brush by whether the binding value is null, reusing BoolToColorConverter. Each call
 * copies the Data pairs into a private inner converter and asks it to convert the bool result of
 * value == null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace MonitoringInput.Converters
{
    public class NullToColorConverter : IValueConverter
    {
        /// <summary>
        /// Owned by this instance and refilled on every Convert, so its list always matches Data as
        /// of the latest call.
        /// </summary>
        private BoolToColorConverter _converter;

        public List<NullToColorData> Data { get; set; }

        public NullToColorConverter()
        {
            Data = new List<NullToColorData>();
            _converter = new BoolToColorConverter();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
           _converter.BoolToColorData.Clear();
           foreach (var item in Data)
                _converter.BoolToColorData.Add(item.Clone());

            // A null value becomes true, so the entry with BoolState true supplies the brush.
            // Because the entries were cloned, each call returns a fresh copy of that brush.
            return _converter.Convert(value==null, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        
    }

    public class NullToColorData:BoolToColorData
    {

    }
}
