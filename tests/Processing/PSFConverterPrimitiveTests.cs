/*
 * Builds small polar Gaussian profiles by writing float or complex pixels through unsafe pointers,
 * runs PSFConverterPrimitive on them, and reads the output back the same way to compare it with
 * closed-form Gaussian values. PolarGaussian supplies the input for the first two tests, and the
 * third builds a polar OTF directly. Every image is read or written only between BeginAccess and
 * EndAccess.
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
    /// PSFConverterPrimitive: a polar PSF profile (row z = slice z, column = radius) expands into a
    /// Cartesian volume centred at size / 2; a polar PSF converted to a Cartesian slice OTF holds
    /// the 2D Fourier transform of the radially symmetric PSF (Hankel transform of order 0).
    /// </summary>
    public class PSFConverterPrimitiveTests
    {
        /// <summary>
        /// Radius is the number of radial samples in each row, and Rows is the number of z rows,
        /// which become output slices.
        /// </summary>
        private const int Radius = 32, Rows = 2;
        private const double Sigma = 2;

        /// <summary>
        /// Row z holds (z + 1)·exp(-r²/2σ²), so row 1 is exactly twice row 0, and the tests check
        /// the z mapping by that factor of 2.
        /// </summary>
        private static unsafe Image3d PolarGaussian()
        {
            var polar = new Image3d(Radius, Rows, 1, PixelType.Gray32Float, Image3dBorder.Empty);
            polar.BeginAccess();
            // The index order is [slice 0][line z][column r].
            for (int z = 0; z < Rows; z++)
                for (int r = 0; r < Radius; r++)
                    ((float***)polar.Data.dataSlices)[0][z][r] = (float)((z + 1) * Math.Exp(-r * r / (2 * Sigma * Sigma)));
            polar.EndAccess();
            return polar;
        }

        [Fact]
        public unsafe void PolarPsfExpandsIntoACentredVolume()
        {
            // A width of 2·32 − 1 = 63 lets the 32 radial samples reach both sides of the centre
            // pixel c = 31.
            int size = 2 * Radius - 1;
            var output = new Image3d(size, size, Rows, PixelType.Gray32Float, Image3dBorder.Empty);
            var converter = new PSFConverterPrimitive { Input = PolarGaussian(), Output = output, SourcePSFType = PsfTypes.PolarPsf, DestinationPSFType = PsfTypes.Psf };
            converter.Execute();

            output.BeginAccess();
            float*** data = (float***)output.Data.dataSlices;
            int c = size / 2;
            // At the centre, distance 0, slice 1 gives 2·exp(0) = 2.
            Assert.Equal(2f, data[1][c][c], 4);
            // distance 5 (3, 4) lies on a sample of the profile
            Assert.Equal((float)Math.Exp(-25 / (2 * Sigma * Sigma)), data[0][c + 4][c + 3], 4);
            // The corner lies about 43.8 pixels from the centre, beyond the 32 profile samples, so
            // it must be zero.
            Assert.Equal(0f, data[0][0][0], 6);
            output.EndAccess();
        }

        [Fact]
        public unsafe void PolarPsfToSliceOtfIsTheFourierTransformOfTheGaussian()
        {
            int full = 2 * Radius - 1;
            // half spectrum along X (frequency 0 in column 0), centred along Y
            var output = new Image3d(Radius, full, Rows, PixelType.Gray64ComplexFloat, Image3dBorder.Empty);
            var converter = new PSFConverterPrimitive { Input = PolarGaussian(), Output = output, SourcePSFType = PsfTypes.PolarPsf, DestinationPSFType = PsfTypes.SliceOtf };
            converter.Execute();

            output.BeginAccess();
            var data = (Gray64ComplexFloatPixel***)output.Data.dataSlices;
            int cy = full / 2;
            // The 2D Fourier transform of exp(-r²/2σ²) is 2πσ²·exp(-2π²σ²ρ²). On a 63-pixel grid,
            // index k means ρ = k/63, so for k = 0 the expected value is 8π ≈ 25.13.
            double volume = 2 * Math.PI * Sigma * Sigma;
            for (int k = 0; k < 6; k++)
            {
                double expected = volume * Math.Exp(-2 * Math.PI * Math.PI * Sigma * Sigma * k * k / (full * full));
                // Values are checked along X (column k) and along Y (row cy + k), because a
                // radially symmetric PSF has a radially symmetric OTF. Slice 1 must be twice slice
                // 0, within 3 % plus a small absolute margin.
                Assert.InRange(data[0][cy][k].Real, expected * 0.97 - 0.01, expected * 1.03 + 0.01);
                Assert.InRange(data[0][cy + k][0].Real, expected * 0.97 - 0.01, expected * 1.03 + 0.01);
                Assert.InRange(data[1][cy][k].Real, 2 * expected * 0.97 - 0.02, 2 * expected * 1.03 + 0.02);
            }
            output.EndAccess();
        }

        [Fact]
        public unsafe void PolarSliceOtfOfTheGaussianGivesBackTheGaussianPsf()
        {
            int full = 2 * Radius - 1;
            double volume = 2 * Math.PI * Sigma * Sigma;
            var polar = new Image3d(Radius, 1, 1, PixelType.Gray64ComplexFloat, Image3dBorder.Empty);
            polar.BeginAccess();
            // Fills the analytic transform of the σ = 2 Gaussian at k = 0 … 31, so the conversion
            // must undo the previous test's direction.
            for (int k = 0; k < Radius; k++)
                ((Gray64ComplexFloatPixel***)polar.Data.dataSlices)[0][0][k] =
                    new Gray64ComplexFloatPixel((float)(volume * Math.Exp(-2 * Math.PI * Math.PI * Sigma * Sigma * k * k / (full * full))));
            polar.EndAccess();
            var output = new Image3d(full, full, 1, PixelType.Gray32Float, Image3dBorder.Empty);
            var converter = new PSFConverterPrimitive { Input = polar, Output = output, SourcePSFType = PsfTypes.PolarSliceOtf, DestinationPSFType = PsfTypes.Psf };
            converter.Execute();

            output.BeginAccess();
            float*** data = (float***)output.Data.dataSlices;
            int c = full / 2;
            for (int r = 0; r < 6; r++)
                Assert.InRange(data[0][c][c + r], Math.Exp(-r * r / (2 * Sigma * Sigma)) - 0.03, Math.Exp(-r * r / (2 * Sigma * Sigma)) + 0.03);
            output.EndAccess();
        }
    }
}
