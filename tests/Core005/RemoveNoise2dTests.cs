using CyriTix.Primitives;
using Tests.ProcessingPrimitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Core005
{
    /// <summary>
    /// With threshold 0 noise removal is a plain 3x3 median filter.
    /// </summary>
    public class RemoveNoise2dTests
    {
        [Fact]
        public unsafe void ThresholdZeroSetsAPixelToTheMedianOfItsNeighbourhood()
        {
            byte[] values = { 10, 50, 60, 70, 80, 90, 20, 30, 40 };
            Image2d image = MorphologyTests.Gray8(3, 3, (x, y) => values[y * 3 + x]);

            new RemoveNoise2d { Threshold = 0 }.Execute(image);

            image.BeginAccess();
            byte centre = ((byte**)image.Data.dataLines)[1][1];
            image.EndAccess();
            // The nine values sorted run 10 to 90 in steps of 10, so the median is 50.
            Assert.Equal(50, centre);
        }
    }
}
