/*
 * How stitching treats the planes off the principal plane.
 */
namespace Zenlelio.Micro.Processing
{
    public enum OffPrincipalPlaneStitchMode
    {
        ByReference,
        Individually,
        Independent,
        AllIndependent,
        AdjustOffPlane,
        Skip,
    }
}
