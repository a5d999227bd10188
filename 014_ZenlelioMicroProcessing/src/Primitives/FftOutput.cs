/*
 * The outputs of the radial power spectrum primitives, by index: the Fourier transform of the
 * input first, then the radial power spectrum reduced from it. Their errors name the output by
 * index and name.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    internal enum FftOutput
    {
        FftImage = 0,
        RadialPowerSpectrum = 1,
    }
}
