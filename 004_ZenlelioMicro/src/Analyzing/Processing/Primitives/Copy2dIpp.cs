/*
 * Copies one 2D image into another, converting the pixel type when the two differ. Execute passes
 * both images' pixel types to IppPrimitives.CopyConvert, which picks the copy or conversion. It
 * brackets the call with access on both images, and that access ends in a finally block even if
 * the call throws.
 */
namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Ipp;

    /// <summary>
    /// Copies an image to another image, or converts between pixel types.
    /// </summary>
    internal class Copy2dIpp : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Initializes a new instance of the Copy2dIpp class.
        /// </summary>
        public Copy2dIpp()
        {
        }

        /// <summary>
        /// Initializes a new instance of the Copy2dIpp class.
        /// </summary>
        /// <param name="input">The effort input.</param>
        /// <param name="output">The effort output.</param>
        public Copy2dIpp(Image2d input, Image2d output) : base(input, output)
        {
        }

        /// <summary>
        /// Copies an image to another image, or converts it from one pixel type to another.
        /// </summary>
        /// <param name="imageInput1">The image to be copied.</param>
        /// <param name="imageOutput1">The destination image.</param>
        public static void Execute(Image2d imageInput1, Image2d imageOutput1)
        {
            // No type check is made here; whether a given pair of pixel types can be converted is
            // left to CopyConvert.
            imageInput1.BeginAccess();
            imageOutput1.BeginAccess();

            try
            {
                // The region is the input's width and height, so the output must be at least that
                // large.
                IppPrimitives.CopyConvert(
                    imageInput1.PixelType,
                    imageInput1.GetDataBufferAtOffset(),
                    imageInput1.Stride,
                    imageOutput1.PixelType,
                    imageOutput1.GetDataBufferAtOffset(),
                    imageOutput1.Stride,
                    imageInput1.Width,
                    imageInput1.Height);
            }
            finally
            {
                imageInput1.EndAccess();
                imageOutput1.EndAccess();
            }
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
            // Every type is reported as supported; unsupported pairs show up only inside
            // CopyConvert.
            return true;
        }
    }
}
