using Xunit;
using Zenlelio.Micro.Data;

namespace Tests.Core005
{
    /// <summary>
    /// Integer labels on a range that is small beside the number of labels.
    /// </summary>
    public class SmartAxisLabelsTests
    {
        [Fact]
        public void IntegerLabelsOnASmallRangeStepByOne()
        {
            var labels = new SmartAxisLabels { ForceRoundingToInteger = true, MinDataValue = 1, MaxDataValue = 4, MaxNumberOfLabels = 10 };
            labels.Update();
            Assert.Equal(1, labels.MajorTickStep);
            Assert.Equal(1, labels.SeedValue);
        }
    }
}
