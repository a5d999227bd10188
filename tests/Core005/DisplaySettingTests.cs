/*
 * Checks that turning the range indicator on clears channel merging, and that turning it off again
 * sets merging back to true.
 */
using CyriTix.View;
using Xunit;

namespace Tests.Core005
{
    public class DisplaySettingTests
    {
        [Fact]
        public void MergingComesBackWhenTheRangeIndicatorTurnsOff()
        {
            var setting = new DisplaySetting();

            setting.ShowRangeIndicator = true;
            Assert.False(setting.MergeChannels);
            setting.ShowRangeIndicator = false;

            Assert.True(setting.MergeChannels);
        }
    }
}
