/*
 * What a stitching job does: stitch in place or into a copy, fuse, and correct shading.
 */
namespace Zenlelio.Micro.Processing
{
    public enum StitchingMode
    {
        Inplace,
        StitchInplace,
        CopyAndStitch,
        Free,
        Registered,
        RegisteredAndFused,
        Fusion,
        StitchAndFuse,
        ShadingCorrection,
        ShadeAndStitch,
        ShadeAndStitchAndFuse,
        FusionShadingCorrection,
        FusionAndShadingCorrection,
        Workflow,
    }
}
