using System;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Defines a bit mask of the Fourier components kept by a filter.
    /// </summary>
    [Flags]
    public enum FourierFilterComponents
    {
        /// <summary>
        /// The principal component.
        /// </summary>
        PrincipalComponent = 0x01,

        /// <summary>
        /// The first harmonic.
        /// </summary>
        FirstHarmonic = 0x02,

        /// <summary>
        /// The second harmonic.
        /// </summary>
        SecondHarmonic = 0x04,

        /// <summary>
        /// The third harmonic.
        /// </summary>
        ThirdHarmonic = 0x08,

        /// <summary>
        /// The fourth harmonic.
        /// </summary>
        FourthHarmonic = 0x10,

        /// <summary>
        /// The fifth harmonic.
        /// </summary>
        FifthHarmonic = 0x20,

        /// <summary>
        /// The sixth harmonic.
        /// </summary>
        SixthHarmonic = 0x40,

        /// <summary>
        /// The seventh harmonic.
        /// </summary>
        SeventhHarmonic = 0x80,

        /// <summary>
        /// The second and the fifth harmonic.
        /// </summary>
        SecondAndFifthHarmonic = SecondHarmonic | FifthHarmonic,

        /// <summary>
        /// The principal component, the second and the fifth harmonic.
        /// </summary>
        PrincipalSecondAndFifthHarmonic = PrincipalComponent | SecondHarmonic | FifthHarmonic,

        /// <summary>
        /// The principal component, the first, the second and the fifth harmonic.
        /// </summary>
        PrincipalFirstSecondAndFifthHarmonic = PrincipalComponent | FirstHarmonic | SecondHarmonic | FifthHarmonic,

        /// <summary>
        /// All components.
        /// </summary>
        All = 0xFF,

        /// <summary>
        /// No component.
        /// </summary>
        None = 0x00,
        // Names that callers of another version use: they act as the default
        Y = 1 << 8,
    }
}
