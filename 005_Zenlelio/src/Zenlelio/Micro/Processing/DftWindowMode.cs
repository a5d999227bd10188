using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Specifies the window function applied before a discrete Fourier transform.
    /// </summary>
    [LocalizedEnum(GroupKey = "DftWindowMode")]
    public enum DftWindowMode
    {
        /// <summary>
        /// Rectangular window.
        /// </summary>
        Rectangular = 0,

        /// <summary>
        /// Parzen window.
        /// </summary>
        Parzen = 1,

        /// <summary>
        /// Welch window.
        /// </summary>
        Welch = 2,

        /// <summary>
        /// Hamming window.
        /// </summary>
        Hamming = 3,

        /// <summary>
        /// Blackman window.
        /// </summary>
        Blackman = 4,
        // Names that callers of another version use: they act as the default
        Bartlett,
        Empty,
        Hann,
        Hanning,
        Unknown,
    }
}
