using System;
using System.Xml.Linq;
using Contracts;
using Shared.Base;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// A day of the year given by Month and Day; base of Start, End and Present.
    /// </summary>
    public abstract class CalendarDay : BasePropertyChanged, IToXElement
    {
        private int _month;
        private int _day;

        public int Month
        {
            get { return _month; }
            set { _month = value; RaisePropertyChanged("Month"); }
        }

        public int Day
        {
            get { return _day; }
            set { _day = value; RaisePropertyChanged("Day"); }
        }

        public abstract XElement ToXElement();

        public abstract DateTime GetDate(int year);

        public override string ToString()
        {
            return String.Format("Month={0},Day={1}", Month, Day);
        }

        /// <summary>
        /// Two days are equal when Month and Day match, whatever their kind.
        /// </summary>
        public override bool Equals(object obj)
        {
            var day = obj as CalendarDay;
            return day != null && day.Month == Month && day.Day == Day;
        }

        public override int GetHashCode()
        {
            return Month * 32 + Day;
        }
    }
}
