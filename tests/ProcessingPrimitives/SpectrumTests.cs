/*
 * Checks the spectrum primitives against a brute-force discrete Fourier transform of the test
 * signal Value. HalfWidthTransform stores the complex coefficients of columns 0 .. N/2 as the
 * input. After Spectrum2d or Spectrum3d runs, each output pixel, read with the zero frequency
 * moved to the centre, must match the power that Power computes directly. A tiled run in two
 * passes (X, then Y over the first pass's result) must give the same result as one XY pass. A last
 * test checks, pass by pass, which axes BlockShift2d swaps.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingPrimitives
{
    /// <summary>
    /// Spectrum2d/Spectrum3d on the half-width transform of a real image (columns 0 .. N/2, as a
    /// real-to-complex transform stores it): the power spectrum is expanded to the full width and
    /// centred, and must equal the power of the full discrete Fourier transform at every frequency;
    /// and the block shift that centres it, pass by pass.
    /// </summary>
    public class SpectrumTests
    {
        /// <summary>
        /// The x * y and 2 * z * x terms make the signal differ along each axis, so a wrong mirror
        /// or shift would show in the spectrum. For example, Value(1, 2, 0) = (7 + 6) % 11 + 2 = 4.
        /// </summary>
        private static double Value(int x, int y, int z) => ((x * 7 + y * 3 + z * 5) % 11) + (x * y) + (2 * z * x);

        /// <summary>|F(k, l, m)|^2 of Value over a width x height x depth volume.</summary>
        private static double Power(int k, int l, int m, int width, int height, int depth, out double re, out double im)
        {
            // re and im build up the sum of Value times e^(-i a), so a negative angle gives the
            // forward transform's sign.
            re = 0;
            im = 0;
            for (int z = 0; z < depth; z++)
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // For example, k = 1, width = 4 and x = 1 with l = m = 0 give a = -pi / 2.
                        double a = -2 * Math.PI * (((double)k * x / width) + ((double)l * y / height) + ((double)m * z / depth));
                        re += Value(x, y, z) * Math.Cos(a);
                        im += Value(x, y, z) * Math.Sin(a);
                    }
                }
            }

            // Callers that fill the input use the re and im out values; callers that check the
            // output use the returned |F|^2.
            return (re * re) + (im * im);
        }

        /// <summary>
        /// For a width of 6 this stores columns k = 0 .. 3, each as two floats (real, then
        /// imaginary). The other columns follow from the conjugate symmetry of a real signal's
        /// transform, so Spectrum2d has to rebuild them.
        /// </summary>
        private static unsafe Image2d HalfWidthTransform(int width, int height)
        {
            var input = new Image2d((width / 2) + 1, height, PixelType.Gray64ComplexFloat);
            input.BeginAccess();
            for (int l = 0; l < height; l++)
            {
                float* line = ((float**)input.Data.dataLines)[l];
                for (int k = 0; k <= width / 2; k++)
                {
                    // Depth 1 and m = 0 reduce the volume transform to the plane's 2D transform.
                    Power(k, l, 0, width, height, 1, out double re, out double im);
                    line[2 * k] = (float)re;
                    line[(2 * k) + 1] = (float)im;
                }
            }

            input.EndAccess();
            return input;
        }

        /// <summary>
        /// Frequency (k, l) is read from row (l + height / 2) % height and column (k + width / 2) %
        /// width. With height 5, l = 0 lands on row 2 and l = 4 (frequency -1) on row 1. The
        /// tolerance is 1e-3 relative to the expected value, with a floor of 1e-3 absolute.
        /// </summary>
        private static unsafe void AssertCentredPowerSpectrum(Image2d output, int width, int height)
        {
            output.BeginAccess();
            for (int l = 0; l < height; l++)
            {
                for (int k = 0; k < width; k++)
                {
                    // zero frequency at the centre (width / 2, height / 2)
                    float actual = ((float**)output.Data.dataLines)[(l + (height / 2)) % height][(k + (width / 2)) % width];
                    double expected = Power(k, l, 0, width, height, 1, out _, out _);
                    Assert.True(Math.Abs(actual - expected) <= 1e-3 * Math.Max(1, expected), $"({k},{l}): {actual} != {expected}");
                }
            }

            output.EndAccess();
        }

        [Fact]
        public void TiledPassesGiveTheSameSpectrumAsOnePass()
        {
            // as the Spectrum function runs it with tiling: pass 1 along X from the input into the
            // output, pass 2 along Y over the output (its columns already block-shifted in X)
            const int Width = 6, Height = 5;
            // One tile covers the whole 6 x 5 area. The odd height 5 checks the uneven centre
            // shift, which is 5 / 2 = 2 rows.
            var area = new TileContext(new System.Windows.Int32Rect(0, 0, Width, Height));
            var pass1 = new Image2d(Width, Height, PixelType.Gray32Float);
            // Pass 1 reads the half-width complex input and writes full-width floats. Pass 2 then
            // takes pass1 as its input, so the two passes must run in this order.
            new Spectrum2d { TilingDimension = ProcessingDimensions.X, ProcessingDimension = ProcessingDimensions.XY, Mode = SpectrumKind.LogPower, TileContext = area }
                .Execute(HalfWidthTransform(Width, Height), pass1);
            var pass2 = new Image2d(Width, Height, PixelType.Gray32Float);
            new Spectrum2d { TilingDimension = ProcessingDimensions.Y, ProcessingDimension = ProcessingDimensions.XY, Mode = SpectrumKind.LogPower, TileContext = area }
                .Execute(pass1, pass2);

            AssertCentredPowerSpectrum(pass2, Width, Height);
        }

        [Fact]
        public void HalfWidthTransformGivesTheCentredFullPowerSpectrum()
        {
            // An even height of 4 and a single XY pass with no TileContext, in contrast to the
            // tiled test above.
            const int Width = 6, Height = 4;
            var output = new Image2d(Width, Height, PixelType.Gray32Float);
            new Spectrum2d { TilingDimension = ProcessingDimensions.XY, ProcessingDimension = ProcessingDimensions.XY, Mode = SpectrumKind.LogPower }
                .Execute(HalfWidthTransform(Width, Height), output);

            AssertCentredPowerSpectrum(output, Width, Height);
        }

        [Fact]
        public unsafe void HalfWidthVolumeTransformIsMirroredThroughAllThreeAxes()
        {
            // Half = 4 / 2 + 1 = 3 complex columns per line.
            const int Width = 4, Height = 3, Depth = 3, Half = (Width / 2) + 1;
            var input = new Image3d(Half, Height, Depth, PixelType.Gray64ComplexFloat, Image3dBorder.Empty);
            input.BeginAccess();
            for (int m = 0; m < Depth; m++)
            {
                for (int l = 0; l < Height; l++)
                {
                    // dataSlices indexes slice, then line; the line pointer is recast to floats so
                    // that each complex value takes two entries.
                    float* line = (float*)((byte***)input.Data.dataSlices)[m][l];
                    for (int k = 0; k < Half; k++)
                    {
                        Power(k, l, m, Width, Height, Depth, out double re, out double im);
                        line[2 * k] = (float)re;
                        line[(2 * k) + 1] = (float)im;
                    }
                }
            }

            input.EndAccess();
            var output = new Image3d(Width, Height, Depth, PixelType.Gray32Float, Image3dBorder.Empty);
            new Spectrum3d
            {
                TilingDimension = ProcessingDimensions.XYZ,
                ProcessingDimension = ProcessingDimensions.XYZ,
                Mode = SpectrumKind.LogPower,
                BlockContext = new BlockContext(new Int32Box(0, 0, 0, Width, Height, Depth)),
            }.Execute(input, output);

            output.BeginAccess();
            for (int m = 0; m < Depth; m++)
            {
                for (int l = 0; l < Height; l++)
                {
                    for (int k = 0; k < Width; k++)
                    {
                        // All three axes are shifted by half their size. Depth 3 shifts by 1, so
                        // frequency m = 0 is read from slice 1.
                        float* line = (float*)((byte***)output.Data.dataSlices)[(m + (Depth / 2)) % Depth][(l + (Height / 2)) % Height];
                        float actual = line[(k + (Width / 2)) % Width];
                        double expected = Power(k, l, m, Width, Height, Depth, out _, out _);
                        Assert.True(Math.Abs(actual - expected) <= 1e-3 * Math.Max(1, expected), $"({k},{l},{m}): {actual} != {expected}");
                    }
                }
            }

            output.EndAccess();
        }

        [Fact]
        public unsafe void BlockShiftSwapsOnlyTheAxesOfItsPass()
        {
            // the tiled passes of FFT/Spectrum: X swaps the columns only, Y the rows only, Z neither
            float Shifted(ProcessingDimensions tiling, int x, int y)
            {
                // Pixel i holds the value i at row i / 4 and column i % 4, so row 0 is 0 .. 3 and
                // row 1 is 4 .. 7.
                var input = new Image2d(4, 2, PixelType.Gray32Float);
                input.BeginAccess();
                for (int i = 0; i < 8; i++)
                {
                    ((float**)input.Data.dataLines)[i / 4][i % 4] = i;
                }

                input.EndAccess();
                // The shift runs in place, with the same image as input and output.
                new BlockShift2d { TilingDimension = tiling }.Execute(input, input);
                input.BeginAccess();
                float value = ((float**)input.Data.dataLines)[y][x];
                input.EndAccess();
                return value;
            }

            // An X pass swaps the column halves, so (0, 0) receives column 2 of row 0, which is 2.
            // A Y pass gives row 1, column 0, which is 4. XY gives row 1, column 2, which is 6. A
            // Z pass leaves the 2D image unchanged, so (0, 0) stays 0.
            Assert.Equal(2f, Shifted(ProcessingDimensions.X, 0, 0));
            Assert.Equal(4f, Shifted(ProcessingDimensions.Y, 0, 0));
            Assert.Equal(6f, Shifted(ProcessingDimensions.XY, 0, 0));
            Assert.Equal(0f, Shifted(ProcessingDimensions.Z, 0, 0));
        }
    }
}
