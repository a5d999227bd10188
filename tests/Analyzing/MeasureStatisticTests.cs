/*
 * Checks that the measurement statistics give the same value whether values are accumulated one at
 * a time, merged in from a second instance, or continued on a clone, and that the mean and
 * second-order sum come out of their sums as expected.
 */
using System;
using Xunit;
using Zenlelio.Micro.Analyzing.Measurement;

namespace Tests.Analyzing
{
    /// <summary>
    /// The statistics over measured regions accumulate power sums per tile and merge them; the
    /// value comes from the merged sums (Calc).
    /// </summary>
    public class MeasureStatisticTests
    {
        [Fact]
        public void MergedStandardDeviationEqualsThatOfAllValues()
        {
            var first = new MeasureStatisticStd();
            first.Accumulate(2.0);
            first.Accumulate(4.0);
            var second = new MeasureStatisticStd();
            second.Accumulate(9.0);

            // Merging adds the second statistic's sums into the first, so the result must match
            // accumulating 2, 4 and 9 directly.
            first.Accumulate(second);

            // Values 2, 4, 9: mean 5, population variance (9 + 1 + 16) / 3.
            Assert.Equal(Math.Sqrt(26.0 / 3.0), first.GetValue(), 12);

            var mean = new MeasureStatisticMean2();
            // The expected 5.0 is the second argument divided by the first, 15 / 3.
            mean.Accumulate(3.0, 15.0);
            Assert.Equal(5.0, mean.GetValue(), 12);
        }

        [Fact]
        public void ClonedStatisticsGoOnAccumulatingSingleValues()
        {
            var std = new MeasureStatisticStd();
            std.Accumulate(2.0);
            // The clone already holds the 2, and adding 4 and 9 to it gives the same three values
            // as the merge test, so the expected deviation is the same.
            var stdClone = (MeasureStatisticBase)std.Clone();
            stdClone.Accumulate(4.0);
            stdClone.Accumulate(9.0);
            Assert.Equal(Math.Sqrt(26.0 / 3.0), stdClone.GetValue(), 12);

            var range = new MeasureStatisticRange();
            range.Accumulate(3.0);
            var rangeClone = (MeasureStatisticBase)range.Clone();
            // The clone keeps 3 as its minimum, and adding 8 gives a range of 8 - 3 = 5.
            rangeClone.Accumulate(8.0);
            Assert.Equal(5.0, rangeClone.GetValue(), 12);
        }

        [Fact]
        public void SecondOrderSumAddsTheSquaresOfTheValues()
        {
            var sum2 = new MeasureStatisticSum2();
            sum2.Accumulate(3.0);
            sum2.Accumulate(4.0);

            // The squares are 9 and 16, which sum to 25.
            Assert.Equal(25.0, sum2.GetValue(), 12);
        }
    }
}
