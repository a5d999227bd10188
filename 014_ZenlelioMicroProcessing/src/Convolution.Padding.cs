/*
 * Padding is a ConvolutionBorder for the user, while the margin that the primitives get holds a
 * BorderMode: these two maps translate between them.
 */
namespace Zenlelio.Micro.Processing
{
    using CyriTix.Primitives;

    public partial class Convolution
    {
        /// <summary>
        /// Mean padding fills with the grey mean, the apodizing modes taper to zero or to the mean;
        /// Default and Optimal pad with a constant, zero (as Correlation2dDFT does for them), which
        /// RunPSFAdaptation takes as zero padding without a circularization margin.
        /// </summary>
        private static BorderMode ToBorderMode(ConvolutionBorder border)
        {
            switch (border)
            {
                case ConvolutionBorder.None:
                    return BorderMode.None;
                case ConvolutionBorder.MeanPadding:
                    return BorderMode.GrayMean;
                case ConvolutionBorder.ApodizingZero:
                    return BorderMode.CosineZero;
                case ConvolutionBorder.ApodizingMean:
                    return BorderMode.CosineMean;
                default:
                    return BorderMode.Zero;
            }
        }

        private static ConvolutionBorder ToConvolutionBorder(BorderMode mode)
        {
            switch (mode)
            {
                case BorderMode.None:
                    return ConvolutionBorder.None;
                case BorderMode.GrayMean:
                    return ConvolutionBorder.MeanPadding;
                case BorderMode.CosineZero:
                    return ConvolutionBorder.ApodizingZero;
                case BorderMode.CosineMean:
                    return ConvolutionBorder.ApodizingMean;
                default:
                    return ConvolutionBorder.Default;
            }
        }
    }
}
