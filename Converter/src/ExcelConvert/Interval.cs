/*
 * Holds one status interval: a key, a previous key, a name, start and end calendar days and a
 * Present value, and raises change notifications when Name, Start, End or Present is set.
 * ToXElement writes an "Interval" element that has attributes and child elements only for the
 * values that are set, and Parse reads that same shape back under a static lock. Clone copies the
 * strings and clones each child object. Equality looks only at Key, PrevKey, Start and End.
 * ContainsDate tests a date against the span from the start day to the end of the end month in a
 * given year.
 */
namespace Converter.ExcelConvert
{
    using System;
    using System.Xml.Linq;
    using Contracts;
    using Shared.Base;

    /// <summary>
    /// 1코드 1행 단위. 상태 인터벌 데이터
    /// </summary>
    public class Interval : BasePropertyChanged, IToXElement
    {
        /// <summary>
        /// 상태구분코드
        /// </summary>
        public string Key { get; set; }

        public string PrevKey { get; set; }

        private string _name;

        /// <summary>
        /// 상태명
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        private Start _start;
        /// <summary>
        /// 상태시작시간
        /// </summary>
        public Start Start
        {
            get { return _start; }
            set
            {
                _start = value;
                RaisePropertyChanged("Start");
            }
        }

        private End _end;
        /// <summary>
        /// 상태종료시간
        /// </summary>
        public End End
        {
            get { return _end; }
            set
            {
                _end = value;
                RaisePropertyChanged("End");
            }
        }
        /// <summary>
        /// Start and End must be set, and Start's month and day must exist in the given year, or
        /// the DateTime constructor throws. For example, with Start month 3 day 15 and End month 5,
        /// the range runs from 15 March 00:00:00 through 31 May 23:59:59 of that year, and both
        /// ends count as inside.
        /// </summary>
        public bool ContainsDate(int year, DateTime checkDate)
        {
            var start_date = new DateTime(year, Start.Month, Start.Day);
            // Moving to the first of the next month and stepping back one second gives the last
            // second of End's month, whatever its length. End's day is not used.
            var end_date = new DateTime(year, End.Month, 1).AddMonths(1).AddSeconds(-1);

            return checkDate >= start_date && checkDate <= end_date;
        }

        private Present _present;
        public Present Present
        {
            get { return _present; }
            set
            {
                _present = value;
                RaisePropertyChanged("Present");
            }
        }

        public override string ToString()
        {
            return string.Format("Name={0},Key={1},PrevKey={2},Start={3},End={4},Present={5}", Name, Key, PrevKey, Start, End, Present);
        }

        public override bool Equals(object obj)
        {
            // A null or non-Interval obj is never equal. Name and Present are not compared, so two
            // intervals that differ only in those are equal.
            if (false == (obj is Interval)) return false;

            var itv = obj as Interval;

            return isEquals(End, itv.End) && isEquals(Start, itv.Start) && Key == itv.Key && PrevKey == itv.PrevKey;
        }

        /// <summary>
        /// Two nulls match and a single null does not. Otherwise the result comes from the first
        /// CalendarDay's own Equals.
        /// </summary>
        private bool isEquals(CalendarDay v1, CalendarDay v2)
        {
            if (v1 == null && v2 == null) return true;
            else if (v1 != null && v2 == null) return false;
            else if (v1 == null && v2 != null) return false;
            else return v1.Equals(v2);
        }

        public XElement ToXElement()
        {
            var xml = new XElement("Interval");

            if (Key != null) xml.Add(new XAttribute("Key", Key));
            if (PrevKey != null) xml.Add(new XAttribute("PrevKey", PrevKey));
            if (Name != null) xml.Add(new XAttribute("Name", Name));
            // Start and End are written only when present, as Parse and Clone allow them to be
            // missing.
            if (Start != null) xml.Add(Start.ToXElement());
            if (End != null) xml.Add(End.ToXElement());
            if (Present != null) xml.Add(Present.ToXElement());

            return xml;
        }

        /// <summary>
        /// Each attribute or child is read only when it is present, and anything absent stays null.
        /// Missing parts therefore come back missing after a write and parse. The whole body runs
        /// under one static lock, so concurrent Parse calls run one at a time.
        /// </summary>
        public static Interval Parse(XElement e)
        {
            lock (__locker)
            {
                var interval = new Interval();
                if (e.Attribute("Name") != null) interval.Name = e.Attribute("Name").Value;
                if (e.Attribute("Key") != null) interval.Key = e.Attribute("Key").Value;
                if (e.Attribute("PrevKey") != null) interval.PrevKey = e.Attribute("PrevKey").Value;
                if (e.Element("Start") != null) interval.Start = Start.Parse(e.Element("Start"));
                if (e.Element("End") != null) interval.End = End.Parse(e.Element("End"));
                if (e.Element("Present") != null) interval.Present = Present.Parse(e.Element("Present"));
                return interval;
            }
        }

        /// <summary>
        /// Strings are assigned directly. Start, End and Present are cloned through their own
        /// Clone, so changing them on the copy leaves the original alone.
        /// </summary>
        public Interval Clone()
        {
            Interval itv =  new Interval
            {
                Key = Key,
                PrevKey = PrevKey,
                Name = Name,
            };
            if (Start != null) itv.Start = Start.Clone();
            if (End != null) itv.End = End.Clone();
            if (Present != null) itv.Present = Present.Clone();
            return itv;
        }
        private static readonly object __locker = new object();
    }
}
