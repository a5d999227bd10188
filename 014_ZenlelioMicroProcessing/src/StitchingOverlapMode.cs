/*
 * Which overlaps stitching compares.
 */
namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Plain ordinal values, not flags: None is 0 and the default, and the modes do not combine.
    /// </summary>
    public enum StitchingOverlapMode
    {
        None,
        Regular,
        Determined,
        Prior,
        NoCorners,
        Sobel,
        NoCornersAndSobel,
        IndependentStitchingStandard,
        IndependentStitchingFastStandard,
    }
}
