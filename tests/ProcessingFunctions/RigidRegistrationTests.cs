/*
 * Builds a two-time-point float series of Gaussian spots, the second shifted by (+5, -2). It runs
 * rigid translation registration along T and checks that the intensity centroid of the registered
 * second frame lands within one pixel of the first spot's centre (28, 32). AddSpot and Centroid
 * share the Size constant and the row-major layout y * Size + x.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// The rigid registration function on a 2D time series: the second time point shows the
    /// first one's spot moved, and the function's output moves it back onto the first one.
    /// </summary>
    public class RigidRegistrationTests
    {
        private const int Size = 64;

        /// <summary>
        /// Adds one 64 x 64 float sub-block at time point t, holding a Gaussian spot of sigma 5 and
        /// height 20000 on a baseline of 100.
        /// </summary>
        private static void AddSpot(ImageDocument document, int t, double centerX, double centerY)
        {
            var block = new ImageSubBlock();
            block.Initialize(PixelType.Gray32Float, new SubsetBounds(0, 0, Size, Size) { StartT = t, SizeT = 1 });
            var pixels = new float[Size * Size];
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                {
                    double r2 = (x - centerX) * (x - centerX) + (y - centerY) * (y - centerY);
                    // At the centre r2 is 0, giving 20100; at a distance of 5 the exponent is
                    // -0.5, giving about 12230.
                    pixels[y * Size + x] = (float)(100 + 20000 * Math.Exp(-r2 / (2 * 5.0 * 5.0)));
                }
            Marshal.Copy(pixels, 0, block.BeginImageDataAccess().GetPtr(), pixels.Length);
            document.SubBlocks.Add(block);
        }

        private static (double X, double Y) Centroid(ImageSubBlock block)
        {
            var pixels = new float[Size * Size];
            Marshal.Copy(block.BeginImageDataAccess().GetPtr(), pixels, 0, pixels.Length);
            double sum = 0, sumX = 0, sumY = 0;
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                {
                    // Subtracting 1000 and clamping at zero removes the baseline of 100 and the
                    // faint tails; a pixel only counts where 20000 * exp(-r2 / 50) exceeds 900,
                    // about 12.4 pixels from the centre.
                    double v = Math.Max(0, pixels[y * Size + x] - 1000);
                    sum += v;
                    sumX += v * x;
                    sumY += v * y;
                }
            // If no pixel exceeds 1000, sum is 0 and both coordinates come out NaN, which fails
            // the range checks.
            return (sumX / sum, sumY / sum);
        }

        [Fact]
        public void TheSecondTimePointIsMovedOntoTheFirst()
        {
            var input = new ImageDocument();
            AddSpot(input, 0, 28, 32);
            AddSpot(input, 1, 33, 30);   // moved by (+5, -2)
            // Recalculates the document bounds after both blocks are added, so they cover time
            // points 0 and 1.
            input.RecalculateBounds();
            var output = new ImageDocument();

            using (var registration = new RigidRegistration { Input = input, Output = output, RegisterDimension = ImageDimension.T, RegistrationMethod = RegistrationMethod.Translation })
            {
                registration.Execute();
                Assert.Null(registration.LastError);
            }

            // Single throws if the output holds no block or more than one block at T = 1.
            var moved = output.SubBlocks.Single(b => b.Bounds.StartT == 1);
            var (x, y) = Centroid(moved);
            // The ranges allow one pixel either way around the first spot's centre (28, 32).
            Assert.InRange(x, 27.0, 29.0);
            Assert.InRange(y, 31.0, 33.0);
        }
    }
}
