/*
 * Builds 16 x 12 float images from a fixed pseudo-random pattern and from a copy shifted by (3,
 * 2), then checks Correlation2dSpatial on them. Make fills an image through its line pointers
 * while an ImageDataLock is held. The first test runs the normalized correlation over an 8 x 6
 * rectangle and scans the whole output for its maximum. The second compares
 * NormalizedScalarProduct on matching and on unmatched rectangles.
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Processing
{
    /// <summary>
    /// The spatial correlation the stitching match finder uses: the correlation of an image with a
    /// shifted copy peaks at the shift, and the overlap check scores equal regions 1 and unrelated
    /// ones lower.
    /// </summary>
    public class Correlation2dSpatialTests
    {
        private const int Width = 16, Height = 12;

        // A fixed pseudo-random texture between 0.2 and 1.8.
        private static float Pattern(int x, int y) => (float)(1 + (0.8 * ((((x * 73856093) ^ (y * 19349663)) & 0x7fffffff) % 201 / 100.0 - 1)));

        private static unsafe Image2d Make(Func<int, int, float> value)
        {
            var image = new Image2d(Width, Height, PixelType.Gray32Float, Image2dBorder.Empty);
            using (new ImageDataLock(image))
            {
                IntPtr* lines = (IntPtr*)image.GetDataLines();
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        ((float*)lines[y])[x] = value(x, y);
            }

            return image;
        }

        [Fact]
        public unsafe void NormalizedCorrelationPeaksAtTheShift()
        {
            var input = Make(Pattern);
            // shifted(x, y) equals Pattern(x + 3, y + 2), so pixel (0, 0) of the copy shows input
            // pixel (3, 2).
            var shifted = Make((x, y) => Pattern(x + 3, y + 2));
            var output = new Image2d(Width, Height, PixelType.Gray32Float, Image2dBorder.Empty);
            var correlation = new Correlation2dSpatial(input, shifted, output, new Int32Rect(4, 3, 8, 6)) { Normalize = SpatialCorrelationNormalization.Normalized };

            correlation.Execute();

            // Starting at float.MinValue, the first pixel always becomes the best; the strict
            // comparison keeps the first maximum in row order on a tie.
            int bestX = -1, bestY = -1;
            float best = float.MinValue;
            using (new ImageDataLock(output))
            {
                IntPtr* lines = (IntPtr*)output.GetDataLines();
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        if (((float*)lines[y])[x] > best)
                        {
                            best = ((float*)lines[y])[x];
                            bestX = x;
                            bestY = y;
                        }
            }

            Assert.Equal(3, bestX);
            Assert.Equal(2, bestY);
        }

        [Fact]
        public void TheOverlapScoreIsOneForEqualRegionsAndLowerOtherwise()
        {
            var image = Make(Pattern);
            var shifted = Make((x, y) => Pattern(x + 3, y + 2));

            // The image rectangle from (3, 2) and the shifted rectangle from (0, 0) hold the same
            // 8 x 6 pixels, so the score is 1 to five places.
            Assert.Equal(1.0, Correlation2dSpatial.NormalizedScalarProduct(image, new Int32Rect(3, 2, 8, 6), shifted, new Int32Rect(0, 0, 8, 6)), 5);
            Assert.True(Correlation2dSpatial.NormalizedScalarProduct(image, new Int32Rect(0, 0, 8, 6), shifted, new Int32Rect(0, 0, 8, 6)) < 0.99);
        }
    }
}
