/*
 * Checks that a ChannelHistogram filled from Bgr24 bins and then from Gray8 bins keeps only the
 * gray data. The second fill leaves one component and nothing from the first fill in the intensity
 * data.
 */
using CyriTix;
using Xunit;

namespace Tests.Core005
{
    /// <summary>
    /// A histogram object is filled again from the bins of the image shown next.
    /// </summary>
    public class ChannelHistogramTests
    {
        [Fact]
        public void GrayBinsAfterColorBinsReplaceThem()
        {
            var colorBins = new uint[256];
            colorBins[10] = 100;
            var grayBins = new uint[256];
            grayBins[200] = 50;
            var histogram = new ChannelHistogram();
            // The color fill puts 100 counts in bin 10 for all three components.
            histogram.UpdateFromArray(colorBins, colorBins, colorBins, 0, 255, 0, 255, PixelType.Bgr24);

            histogram.UpdateFromArray(grayBins, grayBins, grayBins, 0, 255, 0, 255, PixelType.Gray8);

            Assert.Single(histogram.ComponentData);
            // The only filled gray bin, holding 50, reads as 1, and bin 10 from the color fill
            // reads 0.
            Assert.Equal(1f, histogram.IntensityData[200]);
            Assert.Equal(0f, histogram.IntensityData[10]);
        }
    }
}
