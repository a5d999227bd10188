using CyriTix;
using Xunit;

namespace Tests.Core005
{
    /// <summary>
    /// Pixels converted to float keep their values, as the float pixel's conversions back expect.
    /// </summary>
    public class PixelConversionTests
    {
        [Fact]
        public void A16BitGrayValueKeepsItsValueAsFloat()
        {
            Assert.Equal(1000, new Gray16Pixel(1000).ToGray32FloatPixel().ToGray16Pixel().Value);
        }
    }
}
