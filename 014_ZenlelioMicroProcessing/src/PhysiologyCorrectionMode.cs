/*
 * The background correction of physiology measurements.
 */
namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Members have no explicit values, so they number from 0 in order (None is 0, LocalRoi is 10);
    /// inserting or reordering one shifts every later value.
    /// </summary>
    public enum PhysiologyCorrectionMode
    {
        None,
        NoCorrection,
        Constant,
        Offset,
        Camera,
        Series,
        BackgroundImage,
        BackgroundImageDotConstantValue,
        ImageBased,
        RoiBased,
        LocalRoi,
    }
}
