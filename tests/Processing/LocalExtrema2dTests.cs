/*
 * Runs LocalExtrema2d on 12 x 10 Gray32Float images and checks the Gray8 location map and the
 * listed extrema. MakeImage fills the whole image, its one-pixel border included, with a
 * background value and then sets single pixels. Run hands input and a new map to the primitive
 * through Input and Output, calls Execute and copies the map into an array indexed [row, column].
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Processing
{
    /// <summary>
    /// The extrema detection that LocalExtrema, LandmarkRegistration and LandmarkRemoval run: the
    /// peaks of an image are marked in the location map and listed with their values; a plateau
    /// counts once; minima are found when asked for.
    /// </summary>
    public class LocalExtrema2dTests
    {
        private const int Width = 12, Height = 10;

        private static unsafe Image2d MakeImage(float background, params (int X, int Y, float Value)[] pixels)
        {
            var image = new Image2d(Width, Height, PixelType.Gray32Float, new Image2dBorder(1, BorderMode.Zero));
            // The lock is disposed at the end of the block, so the image's access is released even
            // if a write throws.
            using (new ImageDataLock(image))
            {
                IntPtr* lines = (IntPtr*)image.GetDataLines();
                // The loops run from -1 to the size, so the border gets the background instead of
                // zero.
                for (int y = -1; y <= Height; y++)
                    for (int x = -1; x <= Width; x++)
                        ((float*)lines[y])[x] = background;
                // Pixels are set in order, so a later entry at the same place wins.
                foreach (var p in pixels)
                    ((float*)lines[p.Y])[p.X] = p.Value;
            }

            return image;
        }

        /// <summary>
        /// The map has no border and is read back as [y, x], so the asserts index it as map[row,
        /// column].
        /// </summary>
        private static unsafe byte[,] Run(LocalExtrema2d primitive, Image2d input)
        {
            var map = new Image2d(Width, Height, PixelType.Gray8, Image2dBorder.Empty);
            primitive.Input = input;
            primitive.Output = map;
            primitive.Execute();
            var result = new byte[Height, Width];
            using (new ImageDataLock(map))
            {
                IntPtr* lines = (IntPtr*)map.GetDataLines();
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        result[y, x] = ((byte*)lines[y])[x];
            }

            return result;
        }

        [Fact]
        public void PeaksAreMarkedAndListedAndAPlateauCountsOnce()
        {
            // Two lone peaks, 5 at (3, 4) and 7 at (8, 6), and a plateau of two 4s at (5, 1) and
            // (6, 1) on a background of 1.
            var input = MakeImage(1f, (3, 4, 5f), (8, 6, 7f), (5, 1, 4f), (6, 1, 4f));
            var primitive = new LocalExtrema2d { SmoothingPrior = SmoothingPrior.None, CreateLocationArray = true, ExtremaInLocationArray = true };

            byte[,] map = Run(primitive, input);

            Assert.Equal(255, map[4, 3]);
            Assert.Equal(255, map[6, 8]);
            // Together with the count of three marked pixels below, a sum of 255 means exactly one
            // plateau pixel is marked, with 255.
            Assert.Equal(255, map[1, 5] + map[1, 6]);
            int marked = 0;
            foreach (byte b in map)
                if (b != 0) marked++;
            Assert.Equal(3, marked);

            // Each entry holds x, y and value; the plateau's entry is not checked since the test
            // does not fix which pixel stands for it.
            var points = primitive.ExtremaLocations;
            Assert.Equal(3, points.Length);
            Assert.Contains(points, p => p[0] == 8 && p[1] == 6 && p[2] == 7);
            Assert.Contains(points, p => p[0] == 3 && p[1] == 4 && p[2] == 5);
        }

        [Fact]
        public void MinimaAreFoundWhenDetectMinimaIsSet()
        {
            var input = MakeImage(9f, (2, 7, 3f));
            var primitive = new LocalExtrema2d { SmoothingPrior = SmoothingPrior.None, CreateLocationArray = true, ExtremaInLocationArray = true, DetectMinima = true };

            byte[,] map = Run(primitive, input);

            Assert.Equal(255, map[7, 2]);
            // Assert.Single also returns the one entry, whose x and y are then checked.
            var point = Assert.Single(primitive.ExtremaLocations);
            Assert.Equal(2, point[0]);
            Assert.Equal(7, point[1]);
        }

        [Fact]
        public unsafe void GaussianSmoothingTooNarrowToApplyLeavesTheInputIntact()
        {
            // With Sigma 0.4 the map must still mark the single-pixel peak, and the input's 5 must
            // be unchanged afterwards, so the primitive may not write its smoothing into the
            // caller's image.
            var input = MakeImage(1f, (3, 4, 5f));
            var primitive = new LocalExtrema2d { SmoothingPrior = SmoothingPrior.Gaussian, Sigma = 0.4 };

            byte[,] map = Run(primitive, input);

            Assert.Equal(255, map[4, 3]);
            using (new ImageDataLock(input))
                Assert.Equal(5f, ((float*)((IntPtr*)input.GetDataLines())[4])[3]);
        }
    }
}
