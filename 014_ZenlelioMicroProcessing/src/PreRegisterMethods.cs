/*
 * The pre-registrations of a multi view registration. Values combine as flags.
 */
using System;

namespace Zenlelio.Micro.Processing
{
    [Flags]
    public enum PreRegisterMethods
    {
        None = 0,
        Translation = 0x1,
        TransRotationX = 0x2,
        TransRotationY = 0x4,
        TransRotationXY = 0x8,
        HardwareRotation = 0x10,
        TransHardwareRotation = 0x20,
        CorrelationHardwareRotation = 0x40,
        QuadraticTranslationXY_Shell = 0x80,
    }
}
