/*
 * Stores the last day of an interval as an End XML element with Month and Day, reads it back with
 * Parse and turns it into a date of a given year.
 */
using System;
using System.Xml.Linq;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// The last day of an interval, given by Month and Day.
    /// </summary>
    public class End : CalendarDay
    {
        private static object __locker = new object();

        public override XElement ToXElement()
        {
            var e = new XElement("End");
            e.Add(new XAttribute("Month", Month));
            e.Add(new XAttribute("Day", Day));
            return e;
        }

        public static End Parse(XElement e)
        {
            lock (__locker)
            {
                var p = new End();
                // A missing attribute leaves the value at 0.
                if (e.Attribute("Month") != null) p.Month = Int32.Parse(e.Attribute("Month").Value);
                if (e.Attribute("Day") != null) p.Day = Int32.Parse(e.Attribute("Day").Value);
                return p;
            }
        }

        public End Clone()
        {
            return new End { Day = Day, Month = Month };
        }

        public override DateTime GetDate(int year)
        {
            // Month 2, Day 29 with year 2023 throws ArgumentOutOfRangeException, as does a 0 that
            // Parse left for a missing attribute.
            return new DateTime(year, Month, Day);
        }
    }
}
