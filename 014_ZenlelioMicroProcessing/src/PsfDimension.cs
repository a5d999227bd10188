/*
 * The dimensions of a PSF: a transverse plane, an axial section, a full stack and their orders.
 */
namespace Zenlelio.Micro.Processing
{
    public enum PsfDimension
    {
        None,
        Undefined,
        Auto,
        OneDim,
        Transverse,
        TwoDimensional,
        TwoDimXZ,
        AxialXZSection,
        AxialZYSection,
        XYOnly,
        X,
        Y,
        Z,
        ZStack,
        ZxStack,
        ZyStack,
        ZyxStack,
        XYZ,
        Cube,
        ThreeD,
        ThreeDim,
        ThreeDimensional,
        Dimension3d,
        MultiviewDimension3d,
        Bead,
        VectorPSF,
        More,
        Other,
    }
}
