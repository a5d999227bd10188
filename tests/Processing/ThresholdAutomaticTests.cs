using System;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Processing
{
    /// <summary>
    /// The histogram threshold rules of ThresholdBase that ThresholdAutomatic2d (automatic threshold
    /// function, analysis APL ThresholdAutomatic) applies. (ImageHistogram2d itself touches
    /// PresentationCore types through DataMapping, so the primitive does not run under Mono.)
    /// </summary>
    public class ThresholdAutomaticTests
    {
        [Fact]
        public void EachMethodPutsTheLowerLimitBetweenTheTwoModes()
        {
            var histogram = new Histogram(256, StatisticsEvaluationMode.ComponentWise, false);
            ulong[] bins = histogram.GetArray();
            for (int i = 30; i <= 50; i++) bins[i] = 100;   // background
            for (int i = 180; i <= 190; i++) bins[i] = 20;  // objects

            foreach (ThresholdingMethod method in new[] { ThresholdingMethod.Otsu, ThresholdingMethod.IsoData, ThresholdingMethod.TriangleThreshold })
            {
                ThresholdBase.GetThresholds(histogram, method, false, true, out double low, out double high);
                Assert.InRange(low, 51, 180);
                Assert.Equal(190, high);
            }

            // A sampled histogram keeps the top of the range as upper limit.
            ThresholdBase.GetThresholds(histogram, ThresholdingMethod.Otsu, false, false, out _, out double sampledHigh);
            Assert.Equal(255, sampledHigh);
        }
    }
}
