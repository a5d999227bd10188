/*
 * Sets the minute and second parts of the warning and alert times one by one, then assigns one
 * whole TimeSpan and checks all three times against the values the assertions expect.
 */
using System;
using Zenlelio.Micro.ViewModels;
using Xunit;

namespace Tests.ViewModels
{
    /// <summary>
    /// Setting a whole time applies its minutes and seconds together, so the other times are
    /// adjusted to the new time only.
    /// </summary>
    public class DosimeterViewModelTests
    {
        [Fact]
        public void SettingTheFirstWarningTimeLeavesALaterSecondWarningInPlace()
        {
            var dosimeter = new DosimeterViewModel();
            dosimeter.AlertMinute = 1;
            dosimeter.SecondWarningMinute = 1;
            dosimeter.SecondWarningSecond = 5;

            // At 1:00 this time stays below the second warning at 1:05, so the assertions expect
            // that warning to remain at 1:05.
            dosimeter.FirstWarningTime = new TimeSpan(0, 1, 0);

            Assert.Equal(new TimeSpan(0, 1, 0), dosimeter.FirstWarningTime);
            Assert.Equal(new TimeSpan(0, 1, 5), dosimeter.SecondWarningTime);
            Assert.Equal(new TimeSpan(0, 1, 30), dosimeter.AlertTime);
        }

        [Fact]
        public void SettingTheAlertTimeLeavesEarlierWarningsInPlace()
        {
            var dosimeter = new DosimeterViewModel();
            dosimeter.AlertMinute = 1;
            dosimeter.AlertSecond = 5;
            dosimeter.SecondWarningSecond = 50;

            // At 0:55 this alert lies above the second warning at 0:50, so the assertions expect
            // that warning to stay at 0:50 and the first at 0:10.
            dosimeter.AlertTime = new TimeSpan(0, 0, 55);

            Assert.Equal(new TimeSpan(0, 0, 10), dosimeter.FirstWarningTime);
            Assert.Equal(new TimeSpan(0, 0, 50), dosimeter.SecondWarningTime);
            Assert.Equal(new TimeSpan(0, 0, 55), dosimeter.AlertTime);
        }
    }
}
