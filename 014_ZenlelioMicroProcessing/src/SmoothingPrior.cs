/*
 * The smoothing applied to a PSF estimate.
 */
namespace Zenlelio.Micro.Processing
{
    public enum SmoothingPrior
    {
        None,
        Gaussian,
        DifferenceOfGaussians,
        LogCurvature,
    }
}
