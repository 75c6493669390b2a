/*
 * Tests Utils.Date: parsing with the fixed default format or with a free format, output in several
 * formats, day capping, and the result on bad input.
 */
using Utils;
using Xunit;

namespace Tests
{
    public class DateTests
    {
        [Fact]
        public void FixedFormatParsesAndFormats()
        {
            // A null format means the fixed yyyyMMdd layout.
            var d = Date.Parse("20210305", null);
            Assert.Equal("05.03.2021", d.ToShortDateString());
            Assert.Equal("5 марта 2021 г.", d.ToLongDateString());
            Assert.Equal("05.03.2021 г.", d.ToString(true, false));
            Assert.Equal("20210305", d.ToString(DateFormatOutput.ISODate));
            Assert.Equal("202103051430", Date.Parse("202103051430", "yyyyMMddHHmm").ToString("yyyyMMddHHmm"));
        }

        [Fact] // free formats go through System.ObjectModel.DataProcessing.Date.Parse; missing parts become 0
        public void FreeFormatParsesKnownParts()
        {
            var d = Date.Parse("05.03.2021", "dd.MM.yyyy");
            Assert.True(d == new Date(2021, 3, 5));
            // A format without a day gives a month date. It prints as month and year only and
            // compares after a year-only date.
            var m = Date.Parse("3/21", "M/yy");
            Assert.Equal("03.2021", m.ToShortDateString());
            Assert.Equal("март 2021 г.", m.ToString());
            Assert.True(Date.Parse("2021", "yyyy") < m);
        }

        [Fact]
        public void DayIsCappedAtMonthLength() => Assert.Equal(28, Date.Parse("20230231", "yyyyMMdd").Day);

        [Fact]
        public void BadInputGivesNullOrThrows()
        {
            // Blank input or text that does not match a free format gives null. Errors in the
            // fixed format throw instead: too short gives ArgumentOutOfRangeException, letters
            // give FormatException.
            Assert.Null(Date.Parse("  ", "dd.MM.yyyy"));
            Assert.Null(Date.Parse("05-03-2021", "dd.MM.yyyy"));
            Assert.Null(Date.Parse((object)20210305, null));
            Assert.Throws<System.ArgumentOutOfRangeException>(() => Date.Parse("202103", null));
            Assert.Throws<System.FormatException>(() => Date.Parse("2021ab05", null));
        }
    }
}
