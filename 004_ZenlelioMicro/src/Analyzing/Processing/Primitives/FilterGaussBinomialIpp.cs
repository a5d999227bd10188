/*
 * Smooths a 2D image with a fixed 3x3 binomial kernel by passing the kernel to FilterIpp. Execute
 * builds either an integer or a float kernel, depending on the input's pixel type, and leaves the
 * other one null. FilterIpp switches on the same pixel type and pins only the matching array.
 */
namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Ipp;

    /// <summary>
    /// Filters an image using a Gauss kernel and stores the result in another image.
    /// </summary>
    internal class FilterGaussBinomialIpp : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Initializes a new instance of the FilterGaussBinomialIpp class.
        /// </summary>
        public FilterGaussBinomialIpp()
        {
        }

        /// <summary>
        /// Initializes a new instance of the FilterGaussBinomialIpp class.
        /// </summary>
        /// <param name="input">The effort input.</param>
        /// <param name="output">The effort output.</param>
        public FilterGaussBinomialIpp(Image2d input, Image2d output) : base(input, output)
        {
        }

        /// <summary>
        /// Filters an image using a constant gauss 3x3 kernel and stores the result in another image.
        /// </summary>
        /// <param name="imageIn">The image to be filtered.</param>
        /// <param name="imageOut">The effect of the filter.</param>
        public static void Execute(Image2d imageIn, Image2d imageOut)
        {
            int[] kernel = null;
            float[] kernelf = null;

            // The integer weights are 1-2-1 by 1-2-1 and sum to 16, the divisor passed below. The
            // float weights are those values already divided by 16 (0.0625, 0.125, 0.25), so they
            // sum to 1.
            switch (imageIn.PixelType)
            {
                case PixelType.Gray32Float:
                case PixelType.Bgr96Float:
                    kernelf = new float[9];
                    kernelf[0] = kernelf[2] = kernelf[6] = kernelf[8] = 0.0625f;
                    kernelf[1] = kernelf[3] = kernelf[5] = kernelf[7] = 0.125f;
                    kernelf[4] = 0.25f;
                    break;
                // Every non-float type gets the integer kernel; a type FilterIpp does not handle
                // leaves the output unwritten.
                default:
                    kernel = new int[9];
                    kernel[0] = kernel[2] = kernel[6] = kernel[8] = 1;
                    kernel[1] = kernel[3] = kernel[5] = kernel[7] = 2;
                    kernel[4] = 4;
                    break;
            }

            // A 3 by 3 kernel with anchor (1, 1) is centred on each pixel, and 16 is the divisor
            // for the integer weights.
            FilterIpp.Execute(imageIn, imageOut, kernel, kernelf, 3, 3, 1, 1, 16);
        }

        /// <summary>
        /// Executes the effort.
        /// </summary>
        public override void Execute()
        {
            Execute(Input, Output);
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }
    }
}
