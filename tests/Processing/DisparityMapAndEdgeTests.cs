using System;
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Processing
{
    /// <summary>
    /// AffineMap2d writes the displacement of every pixel under its affine matrix (what
    /// RegionDisparityMap hands to the disparity warping); SmoothEdgeDetection2d gives the binned
    /// gradient magnitude: the slope times (length + 1) on a ramp, nothing where the image is flat.
    /// </summary>
    public class DisparityMapAndEdgeTests
    {
        [Fact]
        public unsafe void AffineMapHoldsTheDisplacementOfEachPixel()
        {
            // x' = 2x + 1, y' = 0.5y - 3 (translation in the last column, as the affine filters keep it)
            var output = new Image2d(8, 6, PixelType.Gray64ComplexFloat);
            var map = new AffineMap2d(output) { Matrix = new double[,] { { 2, 0, 0, 1 }, { 0, 0.5, 0, -3 }, { 0, 0, 1, 0 } } };
            map.Execute();

            output.BeginAccess();
            try
            {
                float* line = ((float**)output.Data.dataLines)[4];
                Assert.Equal(4f, line[2 * 3], 4);        // (3, 4): 2*3 + 1 - 3
                Assert.Equal(-5f, line[2 * 3 + 1], 4);   // 0.5*4 - 3 - 4
                float* first = ((float**)output.Data.dataLines)[0];
                Assert.Equal(1f, first[0], 4);
                Assert.Equal(-3f, first[1], 4);
            }
            finally { output.EndAccess(); }
        }

        [Fact]
        public unsafe void EdgeDetectionGivesTheSlopeOnARampAndZeroWhereFlat()
        {
            const int width = 40, height = 12, length = 3;
            Func<int, float> value = x => x < 20 ? 10f * x : 200f;
            var input = new Image2d(width, height, PixelType.Gray32Float, new Image2dBorder(length, BorderMode.Reflect));
            var output = new Image2d(width, height, PixelType.Gray32Float);
            input.BeginAccess();
            for (int y = -length; y < height + length; y++)
                for (int x = -length; x < width + length; x++)
                    ((float**)input.Data.dataLines)[y][x] = value(x);
            input.EndAccess();

            new SmoothEdgeDetection2d(length).Execute(input, output);

            output.BeginAccess();
            try
            {
                float** lines = (float**)output.Data.dataLines;
                for (int y = 0; y < height; y++)
                {
                    Assert.Equal(40f, lines[y][10], 3);    // ramp: 10 * (3 + 1) along x, none along y
                    Assert.Equal(0f, lines[y][30], 3);     // flat
                }
                Assert.True(lines[5][20] > 0);              // the kink at x 20
            }
            finally { output.EndAccess(); }
        }
    }
}
