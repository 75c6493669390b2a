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
    }
}
