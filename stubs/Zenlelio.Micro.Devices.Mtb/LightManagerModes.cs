// Stand-in for the device host's light manager modes of the stand (how the lamp intensity follows objective and contrast changes); bit flags, so that a configuration can list the modes a stand supports.
using System;

namespace Zenlelio.Micro.Devices.Mtb
{
    [Flags]
    public enum LightManagerModes
    {
        Off = 1,
        Classic = 2,
        Objective = 4,
        ObjectiveColorTemperature = 8,
        SmartContrast = 16,
        TransmittedLight = 32,
        ReflectedLight = 64,
        EpiDIC = 128
    }
}
