// Stand-in for the device host's AOTF functions: what the fibers behind an AOTF serve (flags).
using System;

namespace Zenlelio.Micro.Devices.Mtb
{
    [Flags]
    public enum AOTFFunctions
    {
        None = 0,
        Excitation = 1,
        LaserLight = 2,
        Bleaching = 4,
        FRAP = 8,
        TIRF = 16,
        TIRFSlider = 32
    }
}
