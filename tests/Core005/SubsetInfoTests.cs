/*
 * Parses a Z interval from 1 with no upper end and a step of 2; its hull starts at 0, not at 1.
 */
using CyriTix;
using Xunit;

namespace Tests.Core005
{
    public class SubsetInfoTests
    {
        [Fact]
        public void AnOpenEndedIntervalWithAStepHasAnInfiniteHull()
        {
            var hull = new SubsetInfo("Z(1-*:2)").HullQuader;

            Assert.Equal(0, hull.GetStart(ImageDimension.Z));
            Assert.Equal(1073741824, hull.GetSize(ImageDimension.Z));
        }
    }
}
