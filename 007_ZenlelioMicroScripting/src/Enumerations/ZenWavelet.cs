namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.Wavelet: the same member names.
    /// </summary>
    public enum ZenWavelet
    {
        Haar,
        Daubechies2,
        Daubechies3,
        Daubechies4,
        Daubechies5,
        Daubechies6,
        DualTreeComplex10,
        DualTreeComplex14,
        DualTreeComplex16,
        DualTreeComplex18,
    }
}
