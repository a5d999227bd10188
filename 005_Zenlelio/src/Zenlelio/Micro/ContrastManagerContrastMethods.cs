using System;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Bit flags meant to be combined. Unknown is 1, not 0, so it is a set bit like every other
    /// member.
    /// </summary>
    [Flags]
    public enum ContrastManagerContrastMethods
    {
        Unknown = 1,

        TransmittedLightBrightfield = 2,
        TransmittedLightPhase = 4,
        TransmittedLightDarkfield = 8,
        TransmittedLightDIC = 16,
        TransmittedLightFluorescence = 32,
        TransmittedLightPol = 64,
        TransmittedLightRAC = 128,
        TransmittedLightPGC = 256,
        /// <summary>
        /// The bits are distinct, so their sum equals their OR: 2+4+8+16+32+64+128+256 = 510.
        /// </summary>
        TransmittedLight = TransmittedLightBrightfield + TransmittedLightPhase + TransmittedLightDarkfield
                            + TransmittedLightDIC + TransmittedLightFluorescence + TransmittedLightPol
                            + TransmittedLightRAC + TransmittedLightPGC,

        ReflectedLightBrightfield = 512,
        ReflectedLightDarkfield = 2048,
        ReflectedLightDIC = 4096,
        ReflectedLightFluorescence = 8192,
        ReflectedLightPol = 16384,
        ReflectedLight = ReflectedLightBrightfield + ReflectedLightDarkfield + ReflectedLightDIC
                        + ReflectedLightFluorescence + ReflectedLightPol,
        // A channel set of several fluorescence dyes (HardwareExperimentFactory: no colour-generating background).
        MultiColorFluorescence = 32768,
        // Structured illumination through the ApoTome grid (the acquisition engine runs its channels in two passes).
        Apotome = 65536,
    }
}
