using CyriTix;
using Xunit;

namespace Tests.Core005
{
    /// <summary>
    /// The largest value of a pixel type with the bit depth recorded for the image.
    /// </summary>
    public class PixelHelperTests
    {
        [Fact]
        public void FloatTypeWithItsRecordedDepthKeepsTheFloatRange()
        {
            Assert.Equal(float.MaxValue, PixelType.Gray32Float.GetMaxValue(32));
        }
    }
}
