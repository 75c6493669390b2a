/*
 * Describes a named reporting period with an optional year, an optional list of intervals and an
 * optional single interval, and converts it to and from a "Period" element. The intervals form a
 * chain through each one's PrevKey, which FindNextInterval and FindPrevInterval follow in either
 * direction. Clone and Parse rebuild the child intervals through Interval's own Clone and Parse,
 * so a copy shares no interval objects with its source.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Contracts;
using Shared.Base;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Период
    /// </summary>
    public class Period : BasePropertyChanged, IToXElement
    {
        private static object __locker = new object();

        #region Properties
        private string _name;
        /// <summary>
        /// Наименование
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged("Name"); }
        }
        /// <summary>
        /// Признак фиктивного периода(не указывать в выходном XML файле)
        /// </summary>
        public bool IsFake { get; set; }

        private ObservableCollection<Interval> _intervals;
        /// <summary>
        /// Интервалы
        /// </summary>
        public ObservableCollection<Interval> Intervals
        {
            get { return _intervals; }
            set { _intervals = value; RaisePropertyChanged("Intervals"); }
        }

        private Interval _interval;
        /// <summary>
        /// Интервал
        /// </summary>
        public Interval Interval
        {
            get { return _interval; }
            set { _interval = value; RaisePropertyChanged("Interval"); }
        }
        private int _year;

        public int Year
        {
            get { return _year; }
            set { _year = value; RaisePropertyChanged("Year"); }
        }

        /// <summary>
        /// Returns the interval whose PrevKey matches i.Key. SingleOrDefault gives null when none
        /// matches and throws InvalidOperationException when more than one does.
        /// </summary>
        public Interval FindNextInterval(Interval i)
        {
            return Intervals.SingleOrDefault(a => i.Key == a.PrevKey);
        }

        /// <summary>
        /// Returns the interval whose Key equals i.PrevKey, with the same null and duplicate
        /// behaviour as FindNextInterval.
        /// </summary>
        public Interval FindPrevInterval(Interval i)
        {
            return Intervals.SingleOrDefault(a => a.Key == i.PrevKey);
        }

        public XElement ToXElement()
        {
            var e = new XElement("Period");
            if (!String.IsNullOrEmpty(Name)) e.Add(new XAttribute("Name", Name));
            // Year 0 means no year and is left out, matching Parse, which leaves Year at 0 when
            // the attribute is missing.
            if (Year != 0) e.Add(new XAttribute("Year", Year));
            // A null Intervals writes no element, while an empty one writes an empty Intervals
            // element. Parse keeps the two cases apart by creating the collection only when that
            // element exists.
            if (Intervals != null)
            {
                var ei = new XElement("Intervals");
                foreach (var interval in Intervals) ei.Add(interval.ToXElement());
                e.Add(ei);
            }
            if (Interval != null)
            {
                e.Add(Interval.ToXElement());
            }
            return e;
        }

        /// <summary>
        /// Copies Name, Year and fresh clones of the intervals. IsFake is not copied, so the copy
        /// has it false.
        /// </summary>
        public Period Clone()
        {
            var p = new Period { Name = Name, Year = Year };
            if (Intervals != null)
            {
                p.Intervals = new ObservableCollection<Interval>();
                foreach (var i in Intervals) p.Intervals.Add(i.Clone());
            }
            if (Interval != null) p.Interval = Interval.Clone();
            return p;
        }

        public static Period Parse(XElement e)
        {
            lock (__locker)
            {
                var p = new Period();
                if (e.Attribute("Name") != null) p.Name = e.Attribute("Name").Value;
                if (e.Attribute("Year") != null) p.Year = Int32.Parse(e.Attribute("Year").Value);
                var ei = e.Element("Intervals");
                if (ei != null)
                {
                    p.Intervals = new ObservableCollection<Interval>();
                    foreach (var eInt in ei.Elements("Interval")) p.Intervals.Add(Converter.ExcelConvert.Interval.Parse(eInt));
                }
                var eInterval = e.Element("Interval");
                if (eInterval != null) p.Interval = Converter.ExcelConvert.Interval.Parse(eInterval);
                return p;
            }
        }
        #endregion
    }
}
