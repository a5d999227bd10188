// Stand-in for the device host's contrast manager modes of the stand (how the contrast method follows objective changes); bit flags, so that a configuration can list the modes a stand supports.
using System;

namespace Zenlelio.Micro.Devices.Mtb
{
    [Flags]
    public enum ContrastManagerModes
    {
        Unknown = 1,
        Off = 2,
        OnDemand = 4,
        ContrastRetaining = 8,
        BrightField = 16
    }
}
