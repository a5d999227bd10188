using System;
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingPrimitives
{
    /// <summary>
    /// The morphology primitives that run through the line programs of ImplMorphOperator: gray
    /// reconstruction (dilation under a mask until nothing changes) and thinning (hit-or-miss
    /// sweeps on packed lines until nothing changes).
    /// </summary>
    public class MorphologyTests
    {
        internal static unsafe Image2d Gray8(int width, int height, System.Func<int, int, byte> value)
        {
            var image = new Image2d(width, height, PixelType.Gray8);
            image.BeginAccess();
            byte** lines = (byte**)image.Data.dataLines;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    lines[y][x] = value(x, y);
            image.EndAccess();
            return image;
        }

        private static unsafe byte[,] Pixels(Image2d image)
        {
            var result = new byte[image.Width, image.Height];
            image.BeginAccess();
            byte** lines = (byte**)image.Data.dataLines;
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    result[x, y] = lines[y][x];
            image.EndAccess();
            return result;
        }

        [Fact]
        public void GrayReconstructionFillsOnlyTheMaskRegionTheMarkerTouches()
        {
            // Mask: a 100 blob on the left (x 2..14) and a 200 blob on the right (x 20..37),
            // both y 2..7; the marker is one 150 pixel inside the left blob.
            var marker = Gray8(40, 10, (x, y) => (byte)(x == 5 && y == 4 ? 150 : 0));
            var mask = Gray8(40, 10, (x, y) => (byte)(y >= 2 && y <= 7 ? (x >= 2 && x <= 14 ? 100 : x >= 20 && x <= 37 ? 200 : 0) : 0));
            var output = new Image2d(40, 10, PixelType.Gray8);

            new GrayReconstruction2d(marker, mask, output) { StructureElement = StructureElement.Cross }.Execute();

            byte[,] result = Pixels(output);
            Assert.Equal(100, result[2, 2]);
            Assert.Equal(100, result[14, 7]);
            Assert.Equal(0, result[25, 4]);
            Assert.Equal(0, result[17, 4]);
            Assert.Equal(0, result[5, 0]);
        }

        [Fact]
        public void ThinningLeavesAThinLineInsideTheBar()
        {
            // A bar 30 pixels long and 5 thick in a 40 x 11 image (two packed words a line).
            var input = Gray8(40, 11, (x, y) => (byte)(x >= 5 && x <= 34 && y >= 3 && y <= 7 ? 255 : 0));
            var output = new Image2d(40, 11, PixelType.Gray8);

            new Thinning2d(input, output) { ThinningElement = ThinningElement.Arcelli, Converge = true }.Execute();

            byte[,] result = Pixels(output);
            int set = 0;
            for (int y = 0; y < 11; y++)
            {
                for (int x = 0; x < 40; x++)
                {
                    if (result[x, y] == 0) continue;
                    set++;
                    Assert.True(x >= 5 && x <= 34 && y >= 3 && y <= 7, $"({x},{y}) outside the bar");
                    if (x < 39 && y < 10)
                        Assert.False(result[x + 1, y] != 0 && result[x, y + 1] != 0 && result[x + 1, y + 1] != 0, $"2x2 block at ({x},{y})");
                }
            }
            Assert.InRange(set, 10, 40);
            Assert.NotEqual(0, result[20, 5]);
        }

        [Fact]
        public void ThinningRunsOnAnImageOneWordWide()
        {
            // A bar 16 pixels long and 5 thick in a 20 x 11 image (one packed word a line).
            var input = Gray8(20, 11, (x, y) => (byte)(x >= 2 && x <= 17 && y >= 3 && y <= 7 ? 255 : 0));
            var output = new Image2d(20, 11, PixelType.Gray8);

            new Thinning2d(input, output) { ThinningElement = ThinningElement.Arcelli, Converge = true }.Execute();

            byte[,] result = Pixels(output);
            Assert.NotEqual(0, result[10, 5]);
            Assert.Equal(0, result[10, 3]);
            Assert.Equal(0, result[1, 5]);
        }

        [Fact]
        public void WatershedsSplitTwoValleysAlongTheirRidge()
        {
            // Two valleys with their lowest columns at x 10 and x 30 meet on the ridge at x 20.
            var input = Gray8(40, 9, (x, y) => (byte)(x < 20 ? Math.Abs(x - 10) * 10 : Math.Abs(x - 30) * 10));
            var basins = new Image2d(40, 9, PixelType.Gray8);
            var sheds = new Image2d(40, 9, PixelType.Gray8);

            new Watersheds2d { Input = input, Output = basins, Basins = true }.Execute();
            new Watersheds2d { Input = input, Output = sheds, Basins = false }.Execute();

            byte[,] b = Pixels(basins);
            byte[,] s = Pixels(sheds);
            Assert.NotEqual(0, b[5, 4]);
            Assert.NotEqual(0, b[35, 4]);
            Assert.NotEqual(b[5, 4], b[35, 4]);
            for (int y = 0; y < 9; y++)
            {
                for (int x = 0; x < 40; x++)
                {
                    if (x < 19) Assert.Equal(b[5, 4], b[x, y]);
                    if (x > 21) Assert.Equal(b[35, 4], b[x, y]);
                    if (s[x, y] != 0) Assert.InRange(x, 18, 21);
                }
            }
            Assert.NotEqual(0, s[19, 4] | s[20, 4]);
        }

        [Fact]
        public void WatershedsKeepAFlatZoneFarFromItsMinimumInOneBasin()
        {
            // One minimum column at x 0 and a flat zone of 299 columns at grey level 1: flooding
            // the zone takes more than 255 distance layers.
            var input = Gray8(300, 3, (x, y) => (byte)(x == 0 ? 0 : 1));
            var basins = new Image2d(300, 3, PixelType.Gray8);

            new Watersheds2d { Input = input, Output = basins, Basins = true }.Execute();

            byte[,] b = Pixels(basins);
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 300; x++)
                    Assert.Equal(b[0, 1], b[x, y]);
        }
    }
}
