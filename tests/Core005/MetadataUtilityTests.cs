using System;
using Xunit;
using Zenlelio.Micro.Metadata;

namespace Tests.Core005
{
    /// <summary>
    /// The time string gives the time of day, also when the date string holds one.
    /// </summary>
    public class MetadataUtilityTests
    {
        [Fact]
        public void TimeStringReplacesTimeOfDayInDateString()
        {
            var dateTime = MetadataUtility.GetDateTimeByParsingStrings("2020-05-04 10:00:00", "11:30:00");

            Assert.Equal(new DateTime(2020, 5, 4, 11, 30, 0), dateTime);
        }
    }
}
