// Stand-in for the device host's kinds of microscope stand, combined as flags.
using System;

namespace Zenlelio.Micro.Devices
{
    [Flags]
    public enum StandCharacteristic
    {
        Standard = 0,
        Inverted = 1,
        FixedStage = 2,
        SteREO = 4,
        MacroScope = 8,
        Pollux = 16,
    }
}
