using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.Processing
{
    /// <summary>
    /// The wavelet functions tell the dual-tree wavelets (DualTreeComplex10 and after) from the plain
    /// ones: only plain wavelets run stationary, and only dual-tree ones get the Antonini filter of
    /// the first level.
    /// </summary>
    public class WaveletDualTreeTests
    {
        [Fact]
        public void DualTreeWaveletsDoNotRunStationary()
        {
            using (var decomposition = new WaveletDecomposition { Stationary = true, Wavelet = Wavelet.Daubechies6 })
                Assert.Throws<ImageProcessingException>(() => decomposition.Wavelet = Wavelet.DualTreeComplex10);
            using (var reconstruction = new WaveletReconstruction { Wavelet = Wavelet.DualTreeComplex14 })
                Assert.Throws<ImageProcessingException>(() => reconstruction.Stationary = true);
        }

        [Fact]
        public void OnlyDualTreeWaveletsGetTheAntoniniFilterOfTheFirstLevel()
        {
            var daubechies = Assert.IsType<MallatFilter>(WaveletHelper.GetWaveletFilter(Wavelet.Daubechies4, 0, false));
            Assert.Equal(16, daubechies.Kernel.Length);
            Assert.IsType<AntoniniFilter>(WaveletHelper.GetWaveletFilter(Wavelet.DualTreeComplex10, 0, false));
            Assert.IsType<MallatFilter>(WaveletHelper.GetWaveletFilter(Wavelet.DualTreeComplex10, 1, false));
        }
    }
}
