// Stand-in for AutoExposureResult of the native camera image primitives (absent assembly): the outcome of one auto-exposure measurement.
namespace Zenlelio.Micro.Cameras.Primitives
{
    public enum AutoExposureResult
    {
        /// <summary>
        /// The frame was exposed as wanted; the exposure time stays.
        /// </summary>
        Success = 0,
        /// <summary>
        /// A new exposure time was proposed: take another frame with it.
        /// </summary>
        Repeat = 1,
        /// <summary>
        /// No exposure time can be found (empty frame or measuring area).
        /// </summary>
        Failed = 2,
    }
}
