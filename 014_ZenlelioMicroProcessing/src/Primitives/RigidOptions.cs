/*
 * The parameters a registration fits (translations, rotations, isotropic scaling, skews; Affine is
 * all of them) and how it fits them. Values combine as flags; a RegistrationMethod value is a set
 * of these flags.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    [Flags]
    public enum RigidOptions
    {
        None = 0,
        TranslationX = 0x1,
        TranslationY = 0x2,
        TranslationZ = 0x4,
        RotationX = 0x8,
        RotationY = 0x10,
        RotationZ = 0x20,
        Rotation = RotationX | RotationY | RotationZ,
        IsoScaling = 0x40,
        SkewX = 0x80,
        SkewY = 0x100,
        SkewZ = 0x200,
        Skew = SkewX | SkewY | SkewZ,
        Affine = TranslationX | TranslationY | TranslationZ | Rotation | IsoScaling | Skew,
        MatchGrey = 0x1000,
        AccumulateFit = 0x2000,
        FitLast = 0x4000,
        AssignInverseToForward = 0x8000,
        ZOnly = 0x10000,
    }
}
