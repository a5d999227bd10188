/*
 * Tests the colocalization primitives on small hand-built images. Gray16 and Image16 write values
 * row by row into 16-bit images. StackPixel and StackPlane produce the same 16 by 16 Gray8 planes
 * from a formula, so identical pixels can go both into an ImageDocument and straight into a
 * primitive. ScatterPlot2d is checked pixel by pixel on a float plot. ColocalizationTable2d is
 * checked by area, sums and coefficients, with the Pearson reference computed here.
 * ColocalizationThreshold along Z is compared with ColocalizationThreshold2d on the same two
 * slices.
 */
using System;
using System.Linq;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Analyzing
{
    /// <summary>
    /// The colocalization primitives as ScatterPlot and ColocalizationTable run them: the scatter
    /// plot counts each pixel pair at its plot position (vertical axis up); the table splits the
    /// pixels into the threshold regions and computes the coefficients per region.
    /// </summary>
    public class ColocalizationTests
    {
        private static Image2d Gray16(int width, params int[] values) => Image16(PixelType.Gray16, width, values);

        private static unsafe Image2d Image16(PixelType pixelType, int width, params int[] values)
        {
            // Height is the value count divided by width, and the values are row-major, so i /
            // width is the row and i % width the column.
            var image = new Image2d(width, values.Length / width, pixelType);
            image.BeginAccess();
            // Int16 images get the same bit pattern: -5 cast to ushort stores 65531, which reads
            // back as -5 in a signed image.
            for (int i = 0; i < values.Length; i++)
            {
                ((ushort**)image.Data.dataLines)[i / width][i % width] = (ushort)values[i];
            }

            image.EndAccess();
            return image;
        }

        [Fact]
        public unsafe void ScatterPlotCountsPairsAtTheirPlotPosition()
        {
            // pairs (100, 50) twice, (300, 0) beyond the horizontal scale, (0, 100)
            var horizontal = Gray16(2, 100, 100, 300, 0);
            var vertical = Gray16(2, 50, 50, 0, 100);
            var plot = new Image2d(128, 128, PixelType.Gray32Float);
            plot.Clear(0);
            // The frame starts at (10, 10) and is 101 by 51 pixels, so x runs from 10 to 110 and y
            // from 10 to 60.
            var frame = new Int32Rect(10, 10, 101, 51);
            new ScatterPlot2d { ScaleHorizontal = 200, ScaleVertical = 100, Frame = frame }
                .Execute(new[] { horizontal, vertical }, new[] { plot });

            plot.BeginAccess();
            float At(int x, int y) => ((float**)plot.Data.dataLines)[y][x];
            Assert.Equal(2f, At(60, 35));   // x 10 + 100 * 100 / 200, y 60 - 50 * 50 / 100
            Assert.Equal(1f, At(110, 60));  // clipped to the right edge, on the bottom line
            Assert.Equal(1f, At(10, 10));   // the top of the vertical scale
            float total = 0;
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    total += At(x, y);
                }
            }

            plot.EndAccess();
            // All four pairs land on the plot, the out-of-scale one included, so none is dropped.
            Assert.Equal(4f, total);
        }

        [Fact]
        public void TableSplitsThePixelsIntoRegionsAndComputesTheCoefficients()
        {
            int[] h = { 200, 150, 250, 200, 210, 50, 10, 20, 30 };
            int[] v = { 210, 160, 240, 40, 60, 220, 10, 30, 20 };
            var table = new ColocalizationTable2d { ThresholdHorizontal = 100, ThresholdVertical = 100 };
            table.Execute(new[] { Gray16(3, h), Gray16(3, v) }, null);
            ImageStats stats = table.Stats;

            // With both thresholds at 100, pixels 3 and 4 are above only horizontally (area 2),
            // pixel 5 only vertically (1), pixels 0 to 2 both (3), and pixels 6 to 8 neither (3),
            // with all 9 in the last entry. The sums follow: 200+150+250=600, 210+160+240=610, and
            // 10+30+20=60.
            Assert.Equal(new double[] { 2, 1, 3, 3, 9 }, stats.Area);
            Assert.Equal(600, stats.SumGrayHorizontal[2]);
            Assert.Equal(610, stats.SumGrayVertical[2]);
            Assert.Equal(60, stats.SumGrayVertical[3]);

            // Coefficient 0 and Overlap 0 cover only the three pixels above both thresholds;
            // coefficient 1 covers all nine.
            int[] coloc = { 0, 1, 2 };
            Assert.Equal(Pearson(coloc.Select(i => (double)h[i]).ToArray(), coloc.Select(i => (double)v[i]).ToArray()), stats.PearsonCoefficient[0], 6);
            Assert.Equal(Pearson(h.Select(x => (double)x).ToArray(), v.Select(x => (double)x).ToArray()), stats.PearsonCoefficient[1], 6);
            double overlap = coloc.Sum(i => (double)h[i] * v[i]) / Math.Sqrt(coloc.Sum(i => (double)h[i] * h[i]) * coloc.Sum(i => (double)v[i] * v[i]));
            Assert.Equal(overlap, stats.Overlap[0], 6);
        }

        [Fact]
        public void TableReadsSignedSixteenBitPixelsWithTheirSign()
        {
            // -5 is below the horizontal threshold; read without its sign it would be 65531, above it
            var table = new ColocalizationTable2d { ThresholdHorizontal = 100, ThresholdVertical = 100 };
            table.Execute(new[] { Image16(PixelType.Int16, 2, 200, -5), Image16(PixelType.Int16, 2, 210, 300) }, null);

            // Pixel 0 (200, 210) is above both thresholds and pixel 1 (-5, 300) only vertically;
            // read unsigned, pixel 1 would count as above both.
            Assert.Equal(new double[] { 0, 1, 1, 0, 2 }, table.Stats.Area);
        }

        /// <summary>
        /// Slice 0 peaks at 15*15+15=240 and slice 1 stays below 200, so both fit in a byte.
        /// </summary>
        private static byte StackPixel(int x, int y, int z) => (byte)(z == 0 ? x * 15 + y : (x * 7 + y * 11) % 200);

        private static unsafe Image2d StackPlane(int z)
        {
            var image = new Image2d(16, 16, PixelType.Gray8);
            image.BeginAccess();
            for (int y = 0; y < 16; y++)
                for (int x = 0; x < 16; x++)
                    ((byte**)image.Data.dataLines)[y][x] = z < 0 ? (byte)255 : StackPixel(x, y, z);
            image.EndAccess();
            return image;
        }

        [Fact]
        public void ThresholdFunctionAlongZTakesTheSlicesItsIndicesName()
        {
            // a one-channel stack of two slices, as the primitive would see its slices 0 and 1
            var input = new ImageDocument();
            for (int z = 0; z < 2; z++)
            {
                var block = new ImageSubBlock();
                // Each block holds one Z slice at StartZ z, so after RecalculateBounds the
                // document is one channel with two slices.
                block.Initialize(PixelType.Gray8, new SubsetBounds(0, 0, 16, 16) { StartZ = z, SizeZ = 1 });
                var pixels = new byte[16 * 16];
                for (int y = 0; y < 16; y++)
                    for (int x = 0; x < 16; x++)
                        pixels[y * 16 + x] = StackPixel(x, y, z);
                System.Runtime.InteropServices.Marshal.Copy(pixels, 0, block.BeginImageDataAccess().GetPtr(), pixels.Length);
                input.SubBlocks.Add(block);
            }
            input.RecalculateBounds();

            var function = new ColocalizationThreshold { Input = input };
            function.Dimension3rd = ThirdProcessingDimension.Z;
            function.IndexHorizontal = 0;
            function.IndexVertical = 1;
            function.Execute();
            Assert.Null(function.LastError);

            // Run on the same two planes with vertical index 1, the primitive must compute the
            // thresholds the function found along Z.
            var primitive = new ColocalizationThreshold2d { IndexVertical = 1 };
            primitive.Execute(new[] { StackPlane(0), StackPlane(1), StackPlane(-1) }, null);
            Assert.Equal(primitive.ThresholdHorizontal, function.ThresholdHorizontal);
            Assert.Equal(primitive.ThresholdVertical, function.ThresholdVertical);
        }

        private static double Pearson(double[] a, double[] b)
        {
            // Covariance over the root of the product of both sums of squared deviations; the 1/n
            // factors cancel, so plain sums suffice.
            double ma = a.Average(), mb = b.Average();
            double cov = a.Zip(b, (x, y) => (x - ma) * (y - mb)).Sum();
            return cov / Math.Sqrt(a.Sum(x => (x - ma) * (x - ma)) * b.Sum(y => (y - mb) * (y - mb)));
        }
    }
}
