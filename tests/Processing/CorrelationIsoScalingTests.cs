using System.Reflection;
using System.Runtime.Serialization;
using CyriTix;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;

namespace Tests.Processing
{
    /// <summary>
    /// Correlation's isotropy correction (GetIsoScaling, which ExecuteCore runs first) takes the
    /// pixel sizes a PSF's resolution info implies: a sampling counts pixels per resolution width,
    /// so the pixel is the width over the sampling. The function is made without its constructor
    /// (its metadata holds WPF Visibility, absent under Mono) and the private step is called.
    /// </summary>
    public class CorrelationIsoScalingTests
    {
        private static Vector IsoScaling(ImageDocument input, PSFChannelInfo info, out double isoScale)
        {
            var correlation = (Correlation)FormatterServices.GetUninitializedObject(typeof(Correlation));
            MethodInfo method = typeof(Correlation).GetMethod("GetIsoScaling", BindingFlags.Instance | BindingFlags.NonPublic);
            object[] arguments = { input, info, 0.0, false };
            var correction = (Vector)method.Invoke(correlation, arguments);
            isoScale = (double)arguments[2];
            return correction;
        }

        // Rayleigh width 0.2 um sampled twice (0.1 um pixels), axial FWHM 0.8 um sampled twice (0.4 um planes).
        private static PSFChannelInfo Info(double transverseSampling, double axialSampling)
        {
            return new PSFChannelInfo(1, 0, 0.8, 0.15, 0.2, axialSampling, transverseSampling, 0.2, 0.8, 1);
        }

        [Fact]
        public void ResolutionInfoGivesThePixelSizesItsSamplingsImply()
        {
            Vector correction = IsoScaling(new ImageDocument(), Info(2, 2), out double isoScale);

            Assert.Equal(0.1e-6, isoScale, 12);
            Assert.Equal(1.0, correction[0], 9);
            Assert.Equal(1.0, correction[1], 9);
            Assert.Equal(4.0, correction[2], 9);
        }

        [Fact]
        public void AxialSamplingAloneCombinesWithTheDocumentScaling()
        {
            var input = new ImageDocument();
            input.Metadata.Scaling["X"] = new DistanceUnitItem(0.1e-6);
            input.Metadata.Scaling["Y"] = new DistanceUnitItem(0.1e-6);

            Vector correction = IsoScaling(input, Info(0, 4), out double isoScale);

            Assert.Equal(0.1e-6, isoScale, 12);
            Assert.Equal(1.0, correction[0], 9);
            Assert.Equal(2.0, correction[2], 9);
        }

        [Fact]
        public void AxesWithoutScalingAreNotStretched()
        {
            // X and Y have no scaling (the document reads them as pixels): only Z has a size.
            Vector correction = IsoScaling(new ImageDocument(), Info(0, 4), out double isoScale);

            Assert.Equal(0.2e-6, isoScale, 12);
            Assert.Equal(1.0, correction[0], 9);
            Assert.Equal(1.0, correction[1], 9);
            Assert.Equal(1.0, correction[2], 9);
        }
    }
}
