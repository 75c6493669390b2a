using System.Globalization;

namespace System.ObjectModel.DataProcessing
{
    /// <summary>
    /// A date read by a free format pattern (yyyy, yy, MM, M, dd, d, HH, H, mm, m, ss, s; every other
    /// character of the pattern must stand as it is). Seconds are checked but not kept (no caller
    /// uses them); parts that the pattern lacks stay null.
    /// </summary>
    public class Date
    {
        public int Year;
        public int? Month;
        public int? Day;
        public int? Hour;
        public int? Minute;

        /// <summary>
        /// Reads the value by the format; null when the value does not match it.
        /// </summary>
        public static Date Parse(string value, string format)
        {
            if (value == null || string.IsNullOrEmpty(format))
                return null;

            var result = new Date();
            int pos = 0, i = 0;
            while (i < format.Length)
            {
                char c = format[i];
                int run = 1;
                while (i + run < format.Length && format[i + run] == c)
                    run++;

                if ("yMdHms".IndexOf(c) < 0)
                {
                    for (int k = 0; k < run; k++, pos++)
                        if (pos >= value.Length || value[pos] != c)
                            return null;
                    i += run;
                    continue;
                }

                // A single letter takes one or two digits, a doubled one exactly as many as it has letters.
                int maxDigits = run == 1 ? 2 : run;
                int start = pos;
                while (pos < value.Length && pos - start < maxDigits && char.IsDigit(value[pos]))
                    pos++;
                if (pos == start || (run > 1 && pos - start != run))
                    return null;

                int number = int.Parse(value.Substring(start, pos - start), CultureInfo.InvariantCulture);
                switch (c)
                {
                    case 'y': result.Year = run == 2 ? 2000 + number : number; break;
                    case 'M': result.Month = number; break;
                    case 'd': result.Day = number; break;
                    case 'H': result.Hour = number; break;
                    case 'm': result.Minute = number; break;
                }
                i += run;
            }

            return pos == value.Length ? result : null;
        }
    }
}
