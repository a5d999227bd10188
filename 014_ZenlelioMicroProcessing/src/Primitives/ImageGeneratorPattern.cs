/*
 * The patterns the image generator draws.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Members take implicit values from 0 in declaration order, so ProliferationAnalysisDemo is
    /// 13, and inserting or reordering members shifts every later value.
    /// </summary>
    public enum ImageGeneratorPattern
    {
        /// <summary>
        /// Uniform is 0, so a field or array element of this type that is never set reads as
        /// Uniform.
        /// </summary>
        Uniform,
        Ramp,
        RampHorizontal,
        RampVertical,
        Gaussian,
        Checker,
        CosineChecker,
        ChirpChecker,
        ChirpCosine,
        SingleSphere,
        SphereArray,
        RandomSpheres,
        WhiteLight,
        ProliferationAnalysisDemo,
    }
}
