/*
 * An optional hint about image content for stitching; NoInformation is 0, the default when no hint
 * is given.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// Hinting is not mandatory but spares calculation time when the hint is right :-)
    /// </summary>
    public enum StitchingMethodHint
    {
        NoInformation,
        BrightField,
        MostlyBlack
    }
}
