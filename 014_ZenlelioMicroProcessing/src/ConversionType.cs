/*
 * The orientation change of a PSF conversion.
 */
namespace Zenlelio.Micro.Processing
{
    public enum ConversionType
    {
        CartesianToCartesian,
        CartesianToPolar,
        PolarToCartesian,
        PolarToPolar,
    }
}
