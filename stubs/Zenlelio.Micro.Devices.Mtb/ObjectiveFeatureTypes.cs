// Stand-in for the device host's ObjectiveFeatureTypes: the special features of an objective, as flags.
using System;

namespace Zenlelio.Micro.Devices.Mtb
{
    [Flags]
    public enum ObjectiveFeatureTypes
    {
        None = 0,
        Tirf = 1,
    }
}
