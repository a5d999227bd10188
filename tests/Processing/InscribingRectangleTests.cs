using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Xunit;

namespace Tests.Processing
{
    /// <summary>
    /// The valid-area cut of the fusion functions (InscribingBox and FusionTransform call
    /// InscribingRectangle): the largest rectangle whose pixels are all above the threshold.
    /// </summary>
    public class InscribingRectangleTests
    {
        [Fact]
        public unsafe void LargestRectangleAboveThresholdLeavesOutTheDarkMarginsAndHole()
        {
            // 12 x 8, valid data in columns 2..10 and rows 1..6, with one dark pixel at (3, 2).
            var image = new Image2d(12, 8, PixelType.Gray16);
            image.BeginAccess();
            for (int y = 0; y < 8; y++)
                for (int x = 0; x < 12; x++)
                {
                    bool valid = x >= 2 && x <= 10 && y >= 1 && y <= 6 && !(x == 3 && y == 2);
                    ((ushort*)((System.IntPtr*)image.GetDataLines())[y])[x] = (ushort)(valid ? 500 : 3);
                }
            image.EndAccess();

            // Right of the hole: columns 4..10, rows 1..6 (42 pixels); below it only 36.
            Assert.Equal(new Int32Rect(4, 1, 7, 6), image.InscribingRectangle(10f));
            Assert.True(image.InscribingRectangle(1000f).IsEmpty);
            Assert.Equal(new Int32Box(4, 1, 0, 7, 6, 1), image.InscribingBox(10f));
        }
    }
}
