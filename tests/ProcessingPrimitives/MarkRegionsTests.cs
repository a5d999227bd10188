using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingPrimitives
{
    /// <summary>
    /// MarkRegions2d keeps the regions of the input that a marker pixel touches.
    /// </summary>
    public class MarkRegionsTests
    {
        internal static unsafe Image2d Gray16(int width, int height, System.Func<int, int, ushort> value)
        {
            var image = new Image2d(width, height, PixelType.Gray16);
            image.BeginAccess();
            ushort** lines = (ushort**)image.Data.dataLines;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    lines[y][x] = value(x, y);
            image.EndAccess();
            return image;
        }

        [Fact]
        public void Gray16RegionUnderTheMarkerIsKept()
        {
            // Two 1000 blobs, x 1..3 and x 6..8 on rows 1..4; the marker touches the left one.
            var input = Gray16(10, 6, (x, y) => (ushort)(y >= 1 && y <= 4 && (x >= 1 && x <= 3 || x >= 6 && x <= 8) ? 1000 : 0));
            var marker = Gray16(10, 6, (x, y) => (ushort)(x == 2 && y == 2 ? 1 : 0));
            var output = new Image2d(10, 6, PixelType.Gray16);

            new MarkRegions2d().Execute(input, marker, output);

            Assert.NotEqual(0, output.GetPixel(2, 3));
            Assert.Equal(0, output.GetPixel(7, 3));
            Assert.Equal(0, output.GetPixel(2, 0));
        }
    }
}
