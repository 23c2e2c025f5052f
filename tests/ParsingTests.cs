/*
 * Pins down the lenient parse helpers and the window position string format. The helpers take
 * either text or an already typed value and report success as a bool. On failure they set the out
 * value to a fallback: NaN for doubles, the given default for ints and null for nullables. The
 * window test switches the thread culture to German, which uses a decimal comma, and restores it
 * before asserting.
 */
using System;
using System.Globalization;
using System.Threading;
using ElriBex;
using Xunit;

namespace DittoDirector.Tests
{
    public class ParsingTests
    {
        [Fact]
        public void TryParseBoolTakesWordsAndDigits()
        {
            bool result;
            Assert.True(CalviRioExtendedFunctionality.TryParseBool("True", out result) && result);
            Assert.True(CalviRioExtendedFunctionality.TryParseBool("1", out result) && result);
            // The middle argument is a fallback, yet "0" still parses, giving false and success.
            Assert.True(CalviRioExtendedFunctionality.TryParseBool("0", true, out result) && !result);
            Assert.False(CalviRioExtendedFunctionality.TryParseBool("maybe", out result));
            // A DateTime is no bool, so parsing fails and result takes the fallback true passed
            // in.
            Assert.False(CalviRioExtendedFunctionality.TryParseBool(DateTime.Now, true, out result));
            Assert.True(result);
        }

        [Fact]
        public void TryParseDoubleAndIntRefuseWhatIsNoNumber()
        {
            double number;
            Assert.True(CalviRioExtendedFunctionality.TryParseDouble("12.5", out number));
            Assert.Equal(12.5, number);
            Assert.False(CalviRioExtendedFunctionality.TryParseDouble("abc", out number));
            Assert.True(double.IsNaN(number));

            int whole;
            Assert.True(CalviRioExtendedFunctionality.TryParseInt("42", -1, out whole));
            Assert.Equal(42, whole);
            // "4.2" is refused as an int rather than truncated, and whole takes the default -1.
            Assert.False(CalviRioExtendedFunctionality.TryParseInt("4.2", -1, out whole));
            Assert.Equal(-1, whole);
            Assert.True(CalviRioExtendedFunctionality.TryParseInt("0", 0, out whole));
            // Typed values pass straight through: the int 42 as an int, and the int 7 as a double.
            Assert.True(CalviRioExtendedFunctionality.TryParseInt(42, -1, out whole));
            Assert.Equal(42, whole);
            Assert.True(CalviRioExtendedFunctionality.TryParseDouble(7, out number));
            Assert.Equal(7, number);

            int? nullable;
            Assert.True(CalviRioExtendedFunctionality.TryParseNullableInt("7", out nullable));
            Assert.Equal(7, nullable);
            Assert.False(CalviRioExtendedFunctionality.TryParseNullableInt("seven", out nullable));
            Assert.Null(nullable);
        }

        [Fact]
        public void TryParseDateTimeReordersDayFirstDates()
        {
            DateTime? date;
            Assert.True(CalviRioExtendedFunctionality.TryParseDateTime("2020-12-31 10:15:00", out date));
            Assert.Equal(new DateTime(2020, 12, 31, 10, 15, 0), date);

            // The day-first text 31/12/2020 comes back as 31 December 2020.
            Assert.True(CalviRioExtendedFunctionality.TryParseDateTime("31/12/2020", out date));
            Assert.Equal(new DateTime(2020, 12, 31), date);

            Assert.False(CalviRioExtendedFunctionality.TryParseDateTime("not a date", out date));

            Assert.True(CalviRioExtendedFunctionality.TryParseDateTime(new DateTime(2021, 3, 4), out date));
            Assert.Equal(new DateTime(2021, 3, 4), date);
        }

        [Fact]
        public void WindowPositionStringIsReadBack()
        {
            var previousCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            // The fractional 10.5 and 800.25 and the negative -20 check that decimal separators
            // and signs survive the round trip under this culture.
            var position = new WindowPosition(10.5, -20, 800.25, 600, true);

            var readBack = WindowPosition.ParseFromString(position.ToString(), WindowPosition.DELIMITER);
            Thread.CurrentThread.CurrentCulture = previousCulture;

            Assert.Equal(10.5, readBack.Left);
            Assert.Equal(-20, readBack.Top);
            Assert.Equal(800.25, readBack.Width);
            Assert.Equal(600, readBack.Height);
            Assert.True(readBack.IsMaximized);

            // NaN width and height describe a position with location only. They come back as NaN
            // with no maximized state, while a maximized flag given without a size is still kept.
            var locationOnly = WindowPosition.ParseFromString(new WindowPosition(5, 6, double.NaN, double.NaN).ToString(), WindowPosition.DELIMITER);
            Assert.Equal(5, locationOnly.Left);
            Assert.True(double.IsNaN(locationOnly.Width));
            Assert.Null(locationOnly.IsMaximized);

            var maximizedWithoutSize = WindowPosition.ParseFromString(new WindowPosition(5, 6, double.NaN, double.NaN, true).ToString(), WindowPosition.DELIMITER);
            Assert.True(maximizedWithoutSize.IsMaximized);
            // Text without the delimiter yields null instead of throwing.
            Assert.Null(WindowPosition.ParseFromString("no delimiter", WindowPosition.DELIMITER));
        }
    }
}
