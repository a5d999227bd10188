// Stand-in for the device host's ReflectorFeatureTypes: the special features of a reflector module, as flags.
using System;

namespace Zenlelio.Micro.Devices.Mtb
{
    [Flags]
    public enum ReflectorFeatureTypes
    {
        None = 0,
        TIRF = 1,
    }
}
