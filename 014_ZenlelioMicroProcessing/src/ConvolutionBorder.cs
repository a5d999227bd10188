/*
 * How a convolution treats the image border.
 */
namespace Zenlelio.Micro.Processing
{
    public enum ConvolutionBorder
    {
        None,
        Default,
        Optimal,
        MeanPadding,
        ApodizingZero,
        ApodizingMean,
    }
}
