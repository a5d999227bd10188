/*
 * Runs PSFGenerator2d on a one-channel dummy TheoreticalPSF over a 48 × 9 image that forms a
 * single tile, then reads pixels back. The tests check the profile shape, the slice OTF against a
 * numerically integrated Hankel transform, the resolution in reference pixels, that a change on a
 * cloned channel stays with the clone, and the multiview rule. Generate hands the generator a
 * clone of the PSF, which leaves the caller's instance free for direct intensity queries.
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Processing
{
    /// <summary>
    /// PSFGenerator2d fills a polar PSF (intensity over radius and z) and a polar slice OTF (the
    /// Hankel transform of each intensity row) for the types PSFGenerator offers; the slice OTF
    /// evaluated on an oversampled radial grid and resampled is the Hankel transform of the intensity
    /// at the frequencies of Output's grid. PSFAdaptationHelper turns the channel's Rayleigh width into reference pixels.
    /// </summary>
    public class PSFGenerator2dTests
    {
        private const int Width = 48, Height = 9;

        /// <summary>
        /// The dummy PSF must have exactly one channel, because the tests index
        /// ChannelParameters[0].
        /// </summary>
        private static TheoreticalPSF DummyPsf()
        {
            var psf = new TheoreticalPSF(new ImageDocument());
            psf.CreateDebugDummyPSF();
            Assert.Single(psf.ChannelParameters);
            return psf;
        }

        private static Image2d Generate(TheoreticalPSF psf, PsfTypes type, PixelType pixelType, int oversamplingLimit)
        {
            var output = new Image2d(Width, Height, pixelType);
            var rect = new Int32Rect(0, 0, Width, Height);
            // The tile, input and output rects all equal the whole image, so the generator fills
            // every pixel in one pass.
            var generator = new PSFGenerator2d(output)
            {
                PSF = psf.Clone(),
                PSFType = type,
                TileContext = new TileContext(rect) { InputBoundingRect = rect, OutputBoundingRect = rect },
                OversamplingLimit = oversamplingLimit,
            };
            generator.Execute();
            return output;
        }

        private static unsafe double Real(Image2d image, int x, int y)
        {
            // The pixel type decides whether the real part of a complex pixel or a plain float is
            // read.
            using (new ImageDataLock(image))
            {
                byte* line = ((byte**)image.Data.dataLines)[y];
                return image.PixelType == PixelType.Gray64ComplexFloat ? ((Gray64ComplexFloatPixel*)line)[x].Real : ((float*)line)[x];
            }
        }

        [Fact]
        public void PolarPsfHoldsTheNormalizedIntensityProfile()
        {
            Image2d psf = Generate(DummyPsf(), PsfTypes.PolarPsf, PixelType.Gray32Float, 128);
            // Row Height / 2 = 4, the middle of the nine z rows, is taken as the focal plane.
            int focus = Height / 2;
            double peak = Real(psf, 0, focus);
            Assert.InRange(peak, 0.5, 1.05);
            for (int r = 1; r < Width; r++)
                Assert.True(Real(psf, r, focus) <= peak);
            // At radius 47 the profile must have fallen below 5 % of its peak.
            Assert.True(Real(psf, Width - 1, focus) < 0.05 * peak);
        }

        [Fact]
        public void OversampledSliceOtfIsTheHankelTransformOfTheIntensity()
        {
            TheoreticalPSF psf = DummyPsf();
            Assert.True(psf.ChannelParameters[0].Info.TransverseSampling < 2.5, "the dummy PSF is sampled coarsely enough to be oversampled");

            Image2d otf = Generate(psf, PsfTypes.PolarSliceOtf, PixelType.Gray64ComplexFloat, 128);
            int focus = Height / 2;
            // F(k) = integral of 2 pi r I(r, 0) J0(2 pi r k / ((2 Width - 1) dr)) dr, in pixel units
            double dr = psf.TransverseScale, step = dr / 32;
            // UnityNormalized is set only after generation, so it changes only the reference
            // intensities that the integral below reads.
            psf.UnityNormalized = true;
            foreach (int k in new[] { 0, 3, 6 })
            {
                // The OTF grid spans 2·48 − 1 = 95 samples, so index k means k / (95·dr). For k =
                // 3 that is about 0.0316 / dr.
                double rho = k / ((2.0 * Width - 1) * dr), sum = 0;
                // A midpoint rule with 32 steps per pixel, running out to the 48-pixel radius that
                // the profile covers.
                for (double r = step / 2; r < Width * dr; r += step)
                    sum += 2 * Math.PI * r * psf.GetIntensity(r, 0, 0) * Bessel.J0(2 * Math.PI * rho * r) * step;
                // Dividing by dr² turns the integral in physical units into pixel units.
                double expected = sum / (dr * dr);
                // The generated OTF may differ from the integral by 3 % plus 0.05.
                Assert.InRange(Real(otf, k, focus), expected - 0.03 * Math.Abs(expected) - 0.05, expected + 0.03 * Math.Abs(expected) + 0.05);
            }
        }

        [Fact]
        public void TransverseResolutionIsCountedInReferencePixels()
        {
            TheoreticalPSF psf = DummyPsf();
            double rayleigh = psf.ChannelParameters[0].Info.TransverseRayleigh;
            var reference = new ImageDocument();
            reference.Metadata.Scaling["X"] = new DistanceUnitItem(0.05e-6);
            // The scaling is 0.05e-6 but the expected count divides by 0.05, so the test expects
            // TransverseRayleigh in micrometres: round(3·rayleigh / 0.05).
            Assert.Equal((int)Math.Round(3 * rayleigh / 0.05), PSFAdaptationHelper.GetTransverseResolutionPixels(psf, reference, 3));
            // without an X scaling the width is unknown
            Assert.Equal(0, PSFAdaptationHelper.GetTransverseResolutionPixels(psf, new ImageDocument(), 3));
        }

        [Fact]
        public void AChangeOnAClonedChannelRefreshesTheCloneNotTheOriginal()
        {
            TheoreticalPSF psf = DummyPsf();
            PSFChannelParameter channel = psf.ChannelParameters[0];
            // The clone is attached to a cloned TheoreticalPSF rather than to psf.
            PSFChannelParameter clone = channel.Clone(psf.Clone());
            PSFChannelInfo info = clone.Info;
            int originalChanges = 0;
            // Counts notifications on the original channel, which must stay at zero after the
            // clone is changed.
            channel.PropertyChanged += (sender, e) => originalChanges++;

            // A 20 % longer detection wavelength is a change that must make the clone rebuild its
            // Info.
            clone.DetectionWavelength = 1.2 * channel.DetectionWavelength;

            // the clone's own Update replaced its info; the original heard nothing
            Assert.NotSame(info, clone.Info);
            Assert.Equal(0, originalChanges);
        }

        [Fact]
        public void OnlyAMultiviewChannelRequiresAFull3dPsf()
        {
            TheoreticalPSF psf = DummyPsf();
            Assert.Equal(ObservationModes.SingleView, psf.ChannelParameters[0].ObservationMode);
            // The dummy channel is single view, so RequireFull3dPsf must be false.
            Assert.False(PSFAdaptationHelper.RequireFull3dPsf(psf));
        }
    }
}
