/*
 * The registration methods. A rigid method is the set of RigidOptions flags it fits (the functions
 * cast one to the other); the tile and correlation based methods lie above those flags.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public enum RegistrationMethod
    {
        None = 0,
        Translation = 0x3,
        Rotation = 0x20,
        TranslationRotation = 0x23,
        RotationIsoScaling = 0x60,
        TranslationIsoScaling = 0x43,
        TranslationRotationIsoScaling = 0x63,
        TranslationSkewScaling = 0x3C3,
        RigidXYZ = 0x3F,
        Affine = 0x3FF,
        QuadraticTranslationXYZ = 0x100000,
        QuadraticTranslationXY_PODAC = 0x200000,
        MaximumMutualInformation = 0x300000,
        UseStagePositions = 0x400000,
        RigidChromaticAberrationAutoFocus = 0x500000,
        NccMediumTile = 0x600000,
        NccLargeTile = 0x700000,
        ZncMediumTile = 0x800000,
        ZncLargeTile = 0x900000,
        ZncXLargeTile = 0xA00000,
        ZncNccLargeTile = 0xB00000,
        SsimMediumTile = 0xC00000,
        SsimLargeTile = 0xD00000,
    }
}
