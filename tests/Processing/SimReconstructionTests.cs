/*
 * Builds synthetic grating data and checks four things against it: SimReconstruction's split of
 * phase rows into the mean and the harmonic amplitudes, GratingHelper's period and spectrum,
 * ApoTomeProcessing2d's sectioned and widefield images with and without saturation, and a row-sum
 * projection. Phases and PhaseImage generate the inputs from known mean and amplitude formulas, so
 * every assertion compares against those formulas. Pixel reads single results back.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Tests.ProcessingPrimitives;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Processing
{
    /// <summary>
    /// The SIM (ApoTome) reconstruction of phase images: order 0 is the widefield image (the mean),
    /// order k the amplitude of the grating's harmonic 2k - 1, separated by least squares over the
    /// phase angles.
    /// </summary>
    public class SimReconstructionTests
    {
        /// <summary>
        /// One row per phase angle, each sample being mean + first·cos(θ+φ) + third·cos(3(θ+φ));
        /// e.g. x = 0 at 120° with first 20 gives 100 + 20·(−0.5) = 90.
        /// </summary>
        private static float[][] Phases(double[] angles, Func<int, double> mean, Func<int, double> first, Func<int, double> third, int length)
        {
            var data = new float[angles.Length][];
            for (int i = 0; i < angles.Length; i++)
            {
                data[i] = new float[length];
                // Angles come in degrees, the same values the reconstruction is built with.
                double phi = angles[i] * Math.PI / 180.0;
                for (int x = 0; x < length; x++)
                {
                    // The grating advances 0.7 rad per sample, so the samples sit at different
                    // grating positions.
                    double theta = 0.7 * x;
                    data[i][x] = (float)(mean(x) + first(x) * Math.Cos(theta + phi) + third(x) * Math.Cos(3 * (theta + phi)));
                }
            }

            return data;
        }

        [Fact]
        public void ThreePhasesGiveTheWidefieldAndTheSectionedImage()
        {
            // With three phases 120° apart the cosines of the first harmonic sum to zero, so order
            // 0 is the plain mean.
            var reconstruction = new SimReconstruction(new[] { 0.0, 120.0, 240.0 }, 2, SimCorrectionMode.None);
            // No third harmonic here, since three phases can only separate the mean and the first
            // harmonic.
            float[][] data = Phases(new[] { 0.0, 120.0, 240.0 }, x => 100 + x, x => 20 + 2 * x, x => 0, 16);

            float[] widefield = reconstruction.ReconstructArray(data, 0, false, false);
            // Order 1 returns the first harmonic's amplitude whatever the grating position; at x =
            // 5 that is 30.
            float[] sectioned = reconstruction.ReconstructArray(data, 1, false, false);

            for (int x = 0; x < 16; x++)
            {
                // Compared to 3 decimal places; at x = 5 the widefield value is 105.
                Assert.Equal(100 + x, widefield[x], 3);
                Assert.Equal(20 + 2 * x, sectioned[x], 3);
            }
        }

        [Fact]
        public void TheThirdHarmonicIsSeparatedWithItsOneThirdScaling()
        {
            // Five unknowns (the mean plus a cosine and sine pair for each of harmonics 1 and 3)
            // need at least five phases, hence 72° steps.
            var angles = new[] { 0.0, 72.0, 144.0, 216.0, 288.0 };
            var reconstruction = new SimReconstruction(angles, 3, SimCorrectionMode.None);
            float[][] data = Phases(angles, x => 50, x => 10, x => 4 + x, 8);

            float[] first = reconstruction.ReconstructArray(data, 1, false, false);
            float[] third = reconstruction.ReconstructArray(data, 2, false, false);

            for (int x = 0; x < 8; x++)
            {
                Assert.Equal(10, first[x], 3);
                Assert.Equal(4 + x, third[x], 3);
            }

            // Order 3 lies past the orders 0 to 2 this reconstruction was built for.
            Assert.Throws<ArgumentException>(() => reconstruction.ReconstructArray(data, 3, false, false));
        }

        [Fact]
        public void TheGratingPeriodIsReadFromTheSpectrumOfTheProjectionProfiles()
        {
            // three phases of a grating with a period of 16 pixels over 256 samples
            var profiles = new float[3][];
            for (int i = 0; i < 3; i++)
            {
                profiles[i] = new float[256];
                for (int x = 0; x < 256; x++)
                {
                    // Mean 100, amplitude 30, phase shifted by 120° per profile.
                    profiles[i][x] = (float)(100 + 30 * Math.Cos(2 * Math.PI * x / 16.0 + i * 2 * Math.PI / 3));
                }
            }

            // Compared to 1 decimal place.
            Assert.Equal(16.0, GratingHelper.DetermineGratingPeriod(profiles), 1);

            // the half spectrum of one profile holds bins 0..N/2, its peak at bin 256 / 16
            var spectrum = GratingHelper.DftArray(profiles[0], DftWindowMode.Rectangular);
            // A 256-sample real signal has 256 / 2 + 1 = 129 bins.
            Assert.Equal(129, spectrum.Length);
            // With no window, a cosine of amplitude 30 over 256 samples gives 30 · 256 / 2 = 3840
            // at its bin.
            Assert.Equal(30 * 128.0, spectrum[16].Abs(), 0);
        }

        /// <summary>
        /// 32 × 16 Gray16 grating of period 8 along x, mean 500, amplitude 200 + 10y; values stay
        /// within 150 to 850.
        /// </summary>
        private static unsafe Image2d PhaseImage(double phase)
        {
            var image = new Image2d(32, 16, PixelType.Gray16);
            image.BeginAccess();
            for (int y = 0; y < 16; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    double value = 500 + (200 + 10 * y) * Math.Cos(2 * Math.PI * x / 8.0 + phase * Math.PI / 180.0);
                    ((ushort*)((IntPtr*)image.GetDataLines())[y])[x] = (ushort)Math.Round(value);
                }
            }

            image.EndAccess();
            return image;
        }

        /// <summary>
        /// Reads one 16-bit pixel inside an ImageDataLock scope.
        /// </summary>
        private static unsafe ushort Pixel(Image2d image, int x, int y)
        {
            using (new ImageDataLock(image))
            {
                return ((ushort*)((byte**)image.Data.dataLines)[y])[x];
            }
        }

        [Theory]
        [InlineData(SimCorrectionMode.None)]
        [InlineData(SimCorrectionMode.LocalIntensity)]
        public void ApoTomePhaseImagesGiveTheSectionedAndTheWidefieldImage(SimCorrectionMode correction)
        {
            var angles = new[] { 0.0, 120.0, 240.0 };
            // One phase image per angle.
            Image2d[] phases = Array.ConvertAll(angles, PhaseImage);

            // the outputs come sized: ExecuteImage2d's InitializeFrom(CreateDataOnly) keeps their extent
            var sectioned = new Image2d(32, 16, PixelType.Gray16);
            ApoTomeProcessing2d.ExecuteImage2d(phases, sectioned, 0, angles, ApoTomeProcessingMode.Sectioned, correction, 1, 0.05, 8.0, NormalizeMode.Clip, 5);
            var widefield = new Image2d(32, 16, PixelType.Gray16);
            ApoTomeProcessing2d.ExecuteImage2d(phases, widefield, 0, angles, ApoTomeProcessingMode.Widefield, correction, 1, 0.05, 8.0, NormalizeMode.Clip, 5);

            // the grating's amplitude (200 + 10 y) and its mean (500), within rounding; the local
            // intensity weights of evenly lit phases leave both as they are
            foreach (int y in new[] { 0, 7, 15 })
            {
                foreach (int x in new[] { 3, 16, 29 })
                {
                    // ±2 covers the rounding to ushort; at y = 15 the range is 348 to 352.
                    Assert.InRange(Pixel(sectioned, x, y), 200 + 10 * y - 2, 200 + 10 * y + 2);
                    Assert.InRange(Pixel(widefield, x, y), 498, 502);
                }
            }
        }

        [Fact]
        public unsafe void APhaseAtTheTwelveBitMaximumMarksTheSectionedPixelSaturated()
        {
            var angles = new[] { 0.0, 120.0, 240.0 };
            Image2d[] phases = Array.ConvertAll(angles, PhaseImage);
            using (new ImageDataLock(phases[1]))
            {
                // 12 valid bits in a 16-bit image: 4093 lies within the threshold 5 of 4095
                ((ushort*)((byte**)phases[1].Data.dataLines)[5])[5] = 4093;
            }

            var sectioned = new Image2d(32, 16, PixelType.Gray16);
            // 12 valid bits give a maximum of 2^12 − 1 = 4095.
            ApoTomeProcessing2d.ExecuteImage2d(phases, sectioned, 12, angles, ApoTomeProcessingMode.Sectioned, SimCorrectionMode.None, 1, 0.05, 8.0, NormalizeMode.Clip, 5);

            // the saturated pixel gets the replacement grey value (the clip value without a range),
            // the others keep the grating's amplitude
            Assert.Equal(4095, Pixel(sectioned, 5, 5));
            // A pixel away from the altered one keeps amplitude 270 at y = 7.
            Assert.InRange(Pixel(sectioned, 16, 7), 200 + 70 - 2, 200 + 70 + 2);
        }

        [Fact]
        public void TheProjectionProfileOfAnEightBitPhaseImageHoldsItsRowSums()
        {
            Image2d image = MorphologyTests.Gray8(5, 3, (x, y) => (byte)(x + 10 * y));

            // row y holds 0..4 plus 10 y: its sum is 10 + 50 y
            float[][] profiles = GratingHelper.GetProjection(new[] { image }, 0.0);
            // One profile per input image, holding one entry per row: 3 values, not 5.
            Assert.Equal(new[] { 10f, 60f, 110f }, profiles[0]);
        }
    }
}
