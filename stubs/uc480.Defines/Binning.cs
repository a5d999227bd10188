// Stand-in for the uc480 camera SDK's binning flags: a horizontal and a vertical factor joined with |.
using System;

namespace uc480.Defines
{
    [Flags]
    public enum Binning
    {
        Disable = 0,
        Binning2X = 0x1,
        Binning2Y = 0x2,
        Binning4X = 0x4,
        Binning4Y = 0x8,
    }
}
