/*
 * Represents a calendar date whose parts may be missing: month or day 0 marks a year-only or
 * year-and-month value, and year 0 marks an empty date. The Year, Month and Day setters clamp
 * values, while the constructors write the fields without checks. Conversions produce dotted or
 * Russian text forms and compact digit strings. Parse reads compact digit strings back and passes
 * other formats to an external parser. The ordering and equality operators compare only year,
 * month and day, whereas Equals also compares hour, minute and second.
 */
using System;
using System.Text;
using Utils;

using System.Diagnostics;
using System.Linq;

namespace Utils
{
    /// <summary>
    /// The debugger shows the dotted short form in braces, such as {05.03.2021}.
    /// </summary>
    [DebuggerDisplay("\\{{ToShortDateString(),nq}\\}")]
    public class Date : IConvertible, IEquatable<Date>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_Year;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_Month;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_Day;

        /// <summary>
        /// MonthsRP holds the genitive forms used after a day number ("5 марта"); Months holds the
        /// nominative forms used when there is no day.
        /// </summary>
        private static readonly String[] MonthsRP = new String[] { "января", "февраля", "марта", "апреля", "мая", "июня", "июля", "августа", "сентября", "октября", "ноября", "декабря" };
        private static readonly String[] Months = new String[] { "январь", "февраль", "март", "апрель", "май", "июнь", "июль", "август", "сентябрь", "октябрь", "ноябрь", "декабрь" };

        /// <summary>
        /// Used by Parse, whose object initializers set Year, Month and Day in that order so that
        /// each setter sees the parts before it.
        /// </summary>
        private Date()
        { }

        public int Year
        {
            get { return this.m_Year; }
            // Negative values become 0, meaning an empty date; there is no upper bound.
            set { this.m_Year = (value > 0 ? value : 0); }
        }

        public int Month
        {
            get { return this.m_Month; }
            set
            {
                // Clamped to 0..12: 0 and negatives mean no month, and 13 becomes 12.
                this.m_Month = (value > 0 ? (value > 12 ? 12 : value) : 0);
            }
        }

        public int Day
        {
            get { return this.m_Day; }
            set
            {
                // Non-positive values become 0. When Year and Month are already set, the day is
                // capped at the month's length, so with Year 2023 and Month 2, Day 31 becomes 28.
                // With either part still 0 the value is kept unchecked. DateTime.DaysInMonth
                // accepts only years 1 to 9999, so a larger Year makes this setter throw.
                this.m_Day = (value > 0 ? ((this.Year > 0 && this.Month > 0 && DateTime.DaysInMonth(this.Year, this.Month) < value) ? DateTime.DaysInMonth(this.Year, this.Month) : value) : 0);
            }
        }

        /// <summary>
        /// Time parts have no range checks and are ignored by the comparison operators.
        /// </summary>
        public int Hour { set; get; }
        public int Minute { set; get; }
        public int Second { set; get; }

        /// <summary>
        /// Writes the fields directly, so nothing is clamped: new Date(2023, 2, 31) keeps day 31,
        /// and month 13 is stored as given.
        /// </summary>
        public Date(int _Year, int _Month, int _Day)
        {
            this.m_Year = _Year;
            this.m_Month = _Month;
            this.m_Day = _Day;
            this.Hour = 0;
            this.Minute = 0;
            this.Second = 0;
        }

        ///<summary>
        /// Конструктор копирования
        ///</summary>

        public Date(Date _date)
        {
            this.m_Year = _date.Year;
            this.m_Month = _date.Month;
            this.m_Day = _date.Day;
            // Only the date parts are copied; the source's Hour, Minute and Second are reset to 0.
            this.Hour = 0;
            this.Minute = 0;
            this.Second = 0;
        }
        ///<summary>
        /// Конструктор копирования из DateTime
        ///</summary>

        public Date(DateTime _date)
        {
            this.m_Year = _date.Year;
            this.m_Month = _date.Month;
            this.m_Day = _date.Day;
            // The DateTime's time of day is dropped.
            this.Hour = 0;
            this.Minute = 0;
            this.Second = 0;
        }


        #region /* конвертеры */

        /// <summary>
        /// Gives dd.MM.yyyy, MM.yyyy or yyyy depending on which parts are set: 5 March 2021 gives
        /// "05.03.2021" and year-only 2021 gives "2021". With no year it returns null.
        /// </summary>
        public string ToShortDateString()
        {
            if (this.Year > 0 && this.Month > 0 && this.Day > 0)
                return String.Format("{0:D2}.{1:D2}.{2:D4}", Day, Month, Year);
            else if (this.Year > 0 && this.Month > 0 && this.Day == 0)
                return String.Format("{0:D2}.{1:D4}", Month, Year);
            else if (this.Year > 0 && this.Month == 0)
                return String.Format("{0:D4}", Year);
            else
                return null;
        }

        /// <summary>
        /// Covers the same cases in words: "5 марта 2021 г." with a day, "март 2021 г." without
        /// one, "2021 г." for a year alone, and null without a year.
        /// </summary>
        public string ToLongDateString()
        {
            if (this.Year > 0 && this.Month > 0 && this.Day > 0)
                return String.Format("{0} {1} {2} г.", Day, Date.MonthsRP[this.Month - 1], this.Year);
            else if (this.Year > 0 && this.Month > 0 && this.Day == 0)
                return String.Format("{0} {1} г.", Date.Months[this.Month - 1], this.Year);
            else if (this.Year > 0 && this.Month == 0)
                return String.Format("{0} г.", this.Year);
            else
                return null;
        }

        /// <summary>
        /// Any value other than ISODate gives the longer form with hour and minute, so 2021-03-05
        /// 14:07 gives "202103051407". Missing parts print as zeros: year-only 2021 gives
        /// "20210000".
        /// </summary>
        public string ToString(DateFormatOutput format)
        {
            return format == DateFormatOutput.ISODate ?

                (string.Format("{0:D4}{1:D2}{2:D2}", this.Year, this.Month, this.Day)) :

                (string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}", this.Year, this.Month, this.Day, this.Hour, this.Minute));
        }


        public string ToString(string format)
        {
            // After trimming, formats are matched exactly and case-sensitively; a null or blank
            // format means yyyyMMdd.
            format = (format.IsNullOrWhiteSpace() ? "yyyyMMdd" : format.Trim());

            if (string.Equals(format, "yyyyMMdd"))
                return (string.Format("{0:D4}{1:D2}{2:D2}", this.Year, this.Month, this.Day));
            if (string.Equals(format, "yyyyMMddHHmm"))
                return (string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}", this.Year, this.Month, this.Day, this.Hour, this.Minute));
            if (string.Equals(format, "yyyyMMddHHmmss"))
                return (string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", this.Year, this.Month, this.Day, this.Hour, this.Minute, this.Second));
            // This spelling produces the same output as yyyyMMddHHmmss.
            if (string.Equals(format, "yyyyNNnnHHmmss"))
                return (string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", this.Year, this.Month, this.Day, this.Hour, this.Minute, this.Second));
            if (string.Equals(format, "yyyy"))
                return (string.Format("{0:D4}", this.Year));

            // Any other format falls back to the dotted short form, which can be null.
            return ToShortDateString();
        }

        /// <summary>
        /// Reads fixed-width digit runs, so a value shorter than the format throws
        /// ArgumentOutOfRangeException from Substring, and non-digits throw FormatException. Values
        /// pass through the clamping setters, so "20230231" gives 28 February 2023. Null or blank
        /// input returns null.
        /// </summary>
        public static Date Parse(string value, string format)
        {
            if (value.IsNullOrWhiteSpace())
                return null;

            value = value.Trim();
            format = (format.IsNullOrWhiteSpace() ? "yyyyMMdd" : format.Trim());

            if (string.Equals(format, "yyyyMMdd"))
                return new Date() { Year = Int32.Parse(value.Substring(0, 4)), Month = Int32.Parse(value.Substring(4, 2)), Day = Int32.Parse(value.Substring(6, 2)) };
            if (string.Equals(format, "yyyy"))
                return new Date() { Year = Int32.Parse(value.Substring(0, 4)) };
            if (string.Equals(format, "yyyyMMddHHmm"))
                return new Date() { Year = Int32.Parse(value.Substring(0, 4)), Month = Int32.Parse(value.Substring(4, 2)), Day = Int32.Parse(value.Substring(6, 2)), Hour = Int32.Parse(value.Substring(8, 2)), Minute = Int32.Parse(value.Substring(10, 2)) };

            // Formats not handled above, including yyyyMMddHHmmss, go to the external parser. Its
            // null parts become 0, and no seconds are copied, so Second stays 0.
            System.ObjectModel.DataProcessing.Date parsedDate = System.ObjectModel.DataProcessing.Date.Parse(value, format);

            if (parsedDate != null)
                return new Date() { Year = parsedDate.Year, Month = parsedDate.Month ?? 0, Day = parsedDate.Day ?? 0, Hour = parsedDate.Hour ?? 0, Minute = parsedDate.Minute ?? 0 };

            return null;
        }


        /// <summary>
        /// Anything that is not a string, including a boxed DateTime, gives null and is not
        /// converted.
        /// </summary>
        public static Date Parse( object value, string format)
        {
            if(value == null || (value is string == false))
                return null;

            return Parse((string)value, format);
        }


        /// <summary>
        /// Only Year decides emptiness, so a date with a month and day but year 0 still counts as
        /// empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return this.Year == 0; }
        }

        #endregion

        /// <summary>
        /// Сравнение на <
        /// </summary>
        /// <param name="_a">Дата</param>
        /// <param name="_b">Дата</param>

        public static bool operator <(Date _a, Date _b)
        {
            // These null checks go through the overloaded ==, which casts to object and does not
            // recurse. Null on either side, or on both, gives false.
            if (_b == null && _a == null)
                return false;
            if (_a == null || _b == null)
                return false;
            // Each date is packed as Year*10000 + Month*100 + Day. For example, 2021-03-05 becomes
            // 20210305 and year-only 2021 becomes 20210000, which sorts before every full date in
            // that year.
            if (_a.Year * 10000 + _a.Month * 100 + _a.Day < _b.Year * 10000 + _b.Month * 100 + _b.Day)
                return true;

            return false;
        }

        /// <summary>
        /// Сравнение на >
        /// </summary>
        /// <param name="_a">Дата</param>
        /// <param name="_b">Дата</param>

        public static bool operator >(Date _a, Date _b)
        {
            // A null on one side only gives false for either order of operands.
            if (_b == null && _a == null)
                return false;
            if (_a == null || _b == null)
                return false;
            if (_a.Year * 10000 + _a.Month * 100 + _a.Day > _b.Year * 10000 + _b.Month * 100 + _b.Day)
                return true;

            return false;
        }

        /// <summary>
        /// Сравнение на <=
        /// </summary>
        /// <param name="_a">Дата</param>
        /// <param name="_b">Дата</param>

        public static bool operator <=(Date _a, Date _b)
        {
            // Two nulls give false here, although >= returns true for the same pair.
            if (_b == null && _a == null )
                return false;
            if (_a == null || _b == null)
                return false;
            if (_a.Year * 10000 + _a.Month * 100 + _a.Day <= _b.Year * 10000 + _b.Month * 100 + _b.Day)
                return true;

            return false;
        }

        /// <summary>
        /// Сравнение на >=
        /// </summary>
        /// <param name="_a">Дата</param>
        /// <param name="_b">Дата</param>

        public static bool operator >=(Date _a, Date _b)
        {
            // Unlike <, > and <=, two nulls compare as true here.
            if (_b == null && _a == null)
                return true;
            if (_a == null || _b == null)
                return false;

            if (_a.Year * 10000 + _a.Month * 100 + _a.Day >= _b.Year * 10000 + _b.Month * 100 + _b.Day)
                return true;

            return false;
        }

        /// <summary>
        /// Сравнение на ==
        /// </summary>
        /// <param name="_a">Дата</param>
        /// <param name="_b">Дата</param>

        public static bool operator ==(Date _a, Date _b)
        {
            // Casting to object makes these plain reference checks rather than recursive calls to
            // this operator.
            if ((object)_b == null && (object)_a == null)
                return true;
            if ((object)_b == null || (object)_a == null)
                return false;
            // Hours are ignored here, so two dates that differ only in Hour are equal under == but
            // not under Equals(Date).
            if (_a.Year == _b.Year && _a.Month == _b.Month && _a.Day == _b.Day)
                return true;

            return false;
        }
        /// <summary>
        /// Сравнение != 
        /// </summary>
        /// <param name="_a">Дата</param>
        /// <param name="_b">Дата</param>
        public static bool operator !=(Date _a, Date _b)
        {
            if ((object)_b == null && (object)_a == null)
                return false;
            if ((object)_b == null || (object)_a == null)
                return true;
            if (_a.Year == _b.Year && _a.Month == _b.Month && _a.Day == _b.Day)
                return false;


            return true;
        }

        /// <summary>
        ///  Получить строковое представление даты
        /// </summary>
        public string ToString(bool _pring_g = true, bool _txt_month = true)
        {
            // All parts zero gives "-". With _txt_month the month is a word ("5 марта 2021 г.");
            // otherwise the parts are dotted digits ("05.03.2021 г.").
            if (this.Year == 0 && this.Month == 0 && this.Day == 0)
                return "-";
            else
            {
                var monthrp = new String[] { "января", "февраля", "марта", "апреля", "мая", "июня", "июля", "августа", "сентября", "октября", "ноября", "декабря" };
                var month = new String[] { "январь", "февраль", "март", "апрель", "май", "июнь", "июль", "август", "сентябрь", "октябрь", "ноябрь", "декабрь" };

                var sb = new StringBuilder();
                // A day is shown only together with a month; a day without a month is dropped.
                if (this.Day > 0 && this.Month > 0)
                {
                    if (_txt_month)
                        sb.AppendFormat("{0} {1}", this.Day, monthrp[this.Month - 1]);
                    else
                        sb.AppendFormat("{0}.{1}.", this.Day.ToString().PadLeft(2, '0'), this.Month.ToString().PadLeft(2, '0'));
                }
                else
                    if (this.Month > 0)
                        sb.Append(_txt_month ? month[this.Month - 1] : string.Format("{0}.", this.Month.ToString().PadLeft(2, '0')));
                if (this.Year > 0)
                {
                    // The space before the year is added only in word mode, because the dotted
                    // form already ends with a dot, as in "05.03.".
                    if (!sb.IsNullOrEmpty() & _txt_month)
                        sb.Append(" ");
                    sb.Append(this.Year);
                    // The "г." suffix is dropped only when _pring_g is false and there is no
                    // month, so year-only 2021 prints "2021".
                    if (_pring_g || this.Month > 0)
                        sb.Append(" г.");
                }

                // Year 0 with only a day set builds nothing, so the dash is returned.
                return (sb.ToString() != "" ? (sb.ToString()) : "-");
            }
        }

        /// <summary>
        ///  Получиту строковое представление даты в формате YYYYMMDD
        /// </summary>
        public string ToYYYYMMDD()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(this.Year.ToString().ForwardZeroes(4));
            sb.AppendFormat(this.Month.ToString().ForwardZeroes(2));
            sb.AppendFormat(this.Day.ToString().ForwardZeroes(2));

            return (sb.ToString());
        }

        #region IConvertible Members

        TypeCode IConvertible.GetTypeCode()
        {
            throw new NotImplementedException();
        }

        bool IConvertible.ToBoolean(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        byte IConvertible.ToByte(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        char IConvertible.ToChar(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A year outside 1901..2099 becomes 1900, and a month or day of 0 becomes 1. So year-only
        /// 2021 gives 1 January 2021 and an empty date gives 1 January 1900. Time parts are
        /// dropped. A day beyond the month's length, or a month above 12, which the int constructor
        /// can store, makes the DateTime constructor throw.
        /// </summary>
        public DateTime ToDateTime(IFormatProvider provider)
        {
            return new DateTime((Year > 1900 && Year < 2100 ? Year : 1900), (Month > 0 ? Month : 1), (Day > 0 ? Day : 1));
        }

        public DateTime ToDateTime()
        {
            return this.ToDateTime(null);
        }

        decimal IConvertible.ToDecimal(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        double IConvertible.ToDouble(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        short IConvertible.ToInt16(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        int IConvertible.ToInt32(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        long IConvertible.ToInt64(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        sbyte IConvertible.ToSByte(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        float IConvertible.ToSingle(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        string IConvertible.ToString(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        object IConvertible.ToType(Type conversionType, IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        ushort IConvertible.ToUInt16(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        uint IConvertible.ToUInt32(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        ulong IConvertible.ToUInt64(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IEquatable<Date> Members
        /// <summary>
        /// Two nulls are equal and one null is unequal; otherwise this defers to the instance
        /// Equals, which includes the time parts.
        /// </summary>
        public static bool Equals(Date x, Date y)
        {
            if (x == null && y == null)
                return true;
            if(x != null && y != null)
                return x.Equals(y);

            return false;
        }
        public bool Equals(Date other)
        {
            // Unlike ==, this also compares Hour, Minute and Second. The other != null check uses
            // the overloaded operator, which handles null without recursion.
            return other != null && this.Year == other.Year && this.Month == other.Month && this.Day == other.Day 
                && this.Hour == other.Hour && this.Minute == other.Minute && this.Second == other.Second;
        }

        #endregion
    }
}
