// Stand-in for the device host's ParameterMode: flags that say when and how a camera or device parameter is used (combined with | and tested with &).
using System;

namespace Zenlelio.Micro.Devices
{
    [Flags]
    public enum ParameterMode
    {
        Normal = 0,
        ReadOnly = 0x1,
        ReadWrite = 0x2,
        InternalReadOnly = 0x4,
        Apply = 0x8,
        Advanced = 0x10,
        Mand = 0x20,
        Setup = 0x40,
        Snap = 0x80,
        Live = 0x100,
        Arm = 0x200,
        Linked = 0x400,
        Local = 0x800,
        MultiStepAccess = 0x1000,
        PerformFunction = 0x2000,
        SpecialHidden = 0x4000,
        SpecialVisible = 0x8000,
        CameraSettings = 0x10000,
    }
}
