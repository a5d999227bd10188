using CyriTix;
using CyriTix.Primitives;
using Xunit;

namespace Tests.Core005
{
    /// <summary>
    /// A 3d image can be initialized again before its slices are allocated.
    /// </summary>
    public class Image3dTests
    {
        [Fact]
        public void InitializingAgainWithTheSameTotalsAndAnotherBorderSplitKeepsTheNewLayout()
        {
            var image = new Image3d(4, 4, 4, PixelType.Gray8, new Image3dBorder(1));

            // Same totals (6 x 6 x 6), the border now only in front of the data.
            image.Initialize(5, 5, 5, PixelType.Gray8, new Image3dBorder(1, 1, 1, 0, 0, 0));

            Assert.Equal(5, image.Width);
            Assert.Equal(6, image.TotalDepth);
            image.Dispose();
        }
    }
}
