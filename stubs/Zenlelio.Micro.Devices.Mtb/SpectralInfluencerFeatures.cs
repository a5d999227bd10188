// Stand-in for the device host's flags telling what a spectral changer element is.
using System;

namespace Zenlelio.Micro.Devices.Mtb
{
    [Flags]
    public enum SpectralInfluencerFeatures
    {
        None = 0,
        EmissionFilter = 1,
        ExcitationFilter = 2,
        BeamSplitterEm = 4,
        BeamSplitterEx = 8,
    }
}
