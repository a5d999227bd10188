/*
 * Each test passes text through one static conversion and checks the outcome: a dictionary of
 * lists written and read back, a string array through XML, an integer list with a word, and a time
 * with a UTC offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zenlelio.Micro.Utilities;

namespace Tests.Core005
{
    /// <summary>
    /// Text that the property converter writes into stored settings reads back as it was written,
    /// and text it cannot read gives the caller's fallback.
    /// </summary>
    public class PropertyConverterStoredTextTests
    {
        [Fact]
        public void ListWithEqualValuesInTheLastEntryReadsBack()
        {
            var written = PropertyConverter.GetInvariantStringFromDictionary(
                new Dictionary<string, IList<string>> { { "Channels", new List<string> { "A", "A" } } });

            // The fallback is null, so unreadable text would make the key lookup below fail.
            var read = PropertyConverter.GetDictionaryFromString(written, (IDictionary<string, IList<string>>)null);

            // Both equal values must come back, not be merged into one.
            Assert.Equal(new[] { "A", "A" }, read["Channels"]);
        }

        [Fact]
        public void AccentedStringsSurviveTheXmlText()
        {
            var xml = PropertyConverter.ConvertStringArrayToXmlString(new[] { "Zellkern", "Gr\u00fcn" });

            Assert.Equal(new[] { "Zellkern", "Gr\u00fcn" }, PropertyConverter.ConvertXmlStringToStringArray(xml).ToArray());
        }

        [Fact]
        public void IndexListWithAWordGivesNoArray()
        {
            // A single non-number makes the whole list unreadable, giving null rather than a
            // partial array.
            Assert.Null(PropertyConverter.GetInt32ArrayFromInvariantString("1 two 3"));
        }

        [Fact]
        public void TimeWithAnOffsetIsConvertedToLocalTime()
        {
            var time = PropertyConverter.GetDateTimeFromFormattedString("2020-01-01T10:00:00+05:00", DateTime.MinValue);

            // 10:00 at +05:00 is 05:00 UTC; comparing in UTC keeps the result independent of the
            // machine's time zone.
            Assert.Equal(new DateTime(2020, 1, 1, 5, 0, 0, DateTimeKind.Utc), time.ToUniversalTime());
        }
    }
}
