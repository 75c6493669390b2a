/*
 * Calendar day given by month and day, written to and read from a "Start" element and turned into
 * a date for a chosen year.
 */
using System;
using System.Xml.Linq;

namespace Converter.ExcelConvert
{
    public class Start : CalendarDay
    {
        private static object __locker = new object();

        public override XElement ToXElement()
        {
            var e = new XElement("Start");
            // Month and Day are always written, even when 0.
            e.Add(new XAttribute("Month", Month));
            e.Add(new XAttribute("Day", Day));
            return e;
        }

        public static Start Parse(XElement e)
        {
            lock (__locker)
            {
                var p = new Start();
                if (e.Attribute("Month") != null) p.Month = Int32.Parse(e.Attribute("Month").Value);
                if (e.Attribute("Day") != null) p.Day = Int32.Parse(e.Attribute("Day").Value);
                return p;
            }
        }

        public Start Clone()
        {
            return new Start { Day = Day, Month = Month };
        }

        public override DateTime GetDate(int year)
        {
            // DateTime throws ArgumentOutOfRangeException for an impossible day, such as Month 0
            // after parsing without that attribute, or Month 2, Day 29 in a non-leap year.
            return new DateTime(year, Month, Day);
        }
    }
}
