using System;
using System.Globalization;
using System.Text;

namespace Utils
{
    /// <summary>
    /// Extension methods for strings and builders.
    /// </summary>
    public static class Extensions
    {
        public static bool IsNullOrWhiteSpace(this string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }

        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static bool IsNullOrEmpty(this StringBuilder sb)
        {
            return sb == null || sb.Length == 0;
        }

        /// <summary>
        /// Pads the text on the left with zeroes up to the given length.
        /// </summary>
        public static string ForwardZeroes(this string s, int length)
        {
            return (s ?? string.Empty).PadLeft(length, '0');
        }

        /// <summary>
        /// The integer written in the text; 0 when the text holds none.
        /// </summary>
        public static int ToInt(this string s)
        {
            int result;
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        /// <summary>
        /// The integer an object holds or writes; 0 for null or when it holds none.
        /// </summary>
        public static int ToInt(this object o)
        {
            return o is int ? (int)o : o == null ? 0 : o.ToString().ToInt();
        }

        /// <summary>
        /// A date written as yyyyMMdd (as in report periods) or in any form DateTime.Parse reads.
        /// </summary>
        public static DateTime ToDateTime(this string s)
        {
            DateTime result;
            return DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : DateTime.Parse(s);
        }

        /// <summary>
        /// The value of the object's public property of the given name, by reflection.
        /// </summary>
        public static T GetProperty<T>(this object o, string name)
        {
            return (T)o.GetType().GetProperty(name).GetValue(o, null);
        }
    }
}
