/*
 * The normalization of an FFT based correlation.
 */
namespace Zenlelio.Micro.Processing
{
    public enum FftCorrelationNormalization
    {
        Standard,
        Normalized,
        PhaseOnly,
    }
}
