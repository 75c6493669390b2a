/*
 * Day of a calendar given either as month and day or as an offset Delta, with IsDeltaUsed and
 * IsDayUsed choosing between them. The setters keep the two flags opposite, and ToString,
 * ToXElement and Parse all follow the chosen mode.
 */
using System;
using System.Xml.Linq;

namespace Converter.ExcelConvert
{
    public class Present : CalendarDay
    {
        private static object __locker = new object();

        /// <summary>
        /// A new Present has both flags false, and setting either one to false changes nothing, so
        /// both stay false until one is set true.
        /// </summary>
        private bool _isDeltaUsed;
        private bool _isDayUsed;
        private int _delta;

        public bool IsDeltaUsed
        {
            get { return _isDeltaUsed; }
            set
            {
                // The equality check ends the mutual updates: setting true here sets IsDayUsed
                // false, whose setter sets IsDeltaUsed true again and returns at once.
                if(_isDeltaUsed==value) return;
                _isDeltaUsed = value;
                RaisePropertyChanged("IsDeltaUsed");
                IsDayUsed = !IsDeltaUsed;
            }
        }

        public bool IsDayUsed
        {
            get { return _isDayUsed; }
            set
            {
                if (_isDayUsed == value) return;
                _isDayUsed = value;
                RaisePropertyChanged("IsDayUsed");
                IsDeltaUsed = !IsDayUsed;
            }
        }

        public int Delta
        {
            get { return _delta; }
            set { _delta = value; RaisePropertyChanged("Delta"); }
        }

        public override string ToString()
        {
            if (IsDeltaUsed) return String.Format("Delta={0}", Delta);
            return base.ToString();
        }

        public override XElement ToXElement()
        {
            var e = new XElement("Present");
            if (IsDeltaUsed)
            {
                e.Add(new XAttribute("Delta", Delta));
            }else
            {
                e.Add(new XAttribute("Month", Month));
                e.Add(new XAttribute("Day", Day));
            }
            return e;
        }

        /// <summary>
        /// The mode comes from which attributes exist: a Delta attribute means delta mode, even
        /// when its value is 0.
        /// </summary>
        public static Present Parse(XElement e)
        {
            lock (__locker)
            {
                var p = new Present();
                if (e.Attribute("Month") != null) p.Month = Int32.Parse(e.Attribute("Month").Value);
                if (e.Attribute("Day") != null) p.Day = Int32.Parse(e.Attribute("Day").Value);
                if(e.Attribute("Delta") != null) p.Delta = Int32.Parse(e.Attribute("Delta").Value);
                p.IsDeltaUsed = e.Attribute("Delta") != null;
                // Needed for day mode: on a fresh object both flags are false, so assigning
                // IsDeltaUsed false changes nothing and only this line turns IsDayUsed on.
                p.IsDayUsed = !p.IsDeltaUsed;
                return p;
            }
        }

        public Present Clone()
        {
            // Both flags are copied, so a source with both false gives a copy in that same state.
            return new Present { Day = Day, Month = Month, Delta = Delta, IsDeltaUsed = IsDeltaUsed, IsDayUsed = IsDayUsed };
        }

        public override DateTime GetDate(int year)
        {
            throw new NotSupportedException();
        }
    }
}
