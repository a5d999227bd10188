/*
 * Convolves a 2D image with a caller-supplied kernel through IppPrimitives.Filter and writes the
 * result to a second image. The static Execute uses the input's pixel type to choose a kernel
 * array. It takes the integer kernel for SingleBuffer, SingleShortBuffer, RgbBuffer and
 * RgbShortBuffer, and the float kernel for SingleFloatBuffer and RgbFloatBuffer. It pins that
 * array, hands its address to the native call and ends access on both images in a finally block.
 * The instance Execute forwards all seven kernel properties, and FilterGaussBinomialIpp calls the
 * static method directly.
 */
namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    using System;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Ipp;

    /// <summary>
    /// Filters an image using a kernel and stores the result in another image.
    /// </summary>
    internal class FilterIpp : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Initializes a new instance of the FilterIpp class.
        /// </summary>
        public FilterIpp()
        {
        }

        /// <summary>
        /// Initializes a new instance of the FilterIpp class.
        /// </summary>
        /// <param name="input">The effort input.</param>
        /// <param name="output">The effort output.</param>
        public FilterIpp(Image2d input, Image2d output) : base(input, output)
        {
        }

        /// <summary>
        /// Gets or sets the int kernel.
        /// </summary>
        public int[] Kernel { get; set; }

        /// <summary>
        /// Gets or sets the float kernel.
        /// </summary>
        public float[] KernelF { get; set; }

        /// <summary>
        /// Gets or sets the kernel size x.
        /// </summary>
        public int KernelSizeX { get; set; }

        /// <summary>
        /// Gets or sets the kernel size y.
        /// </summary>
        public int KernelSizeY { get; set; }

        /// <summary>
        /// Gets or sets the anchor x.
        /// </summary>
        public int AnchorX { get; set; }

        /// <summary>
        /// Gets or sets the anchor y.
        /// </summary>
        public int AnchorY { get; set; }

        /// <summary>
        /// Gets or sets the divisor.
        /// </summary>
        public int Divisor { get; set; }

        /// <summary>
        /// Filters an image using the specified parameters.
        /// </summary>
        /// <param name="imageIn">The image to be filtered.</param>
        /// <param name="imageOut">The effect of the filter.</param>
        /// <param name="kernel">The int kernel to be used for filtering.</param>
        /// <param name="kernelf">The float kernel to be used for filtering.</param>
        /// <param name="kernelSizeX">The size of the kernel in the horizontal direction.</param>
        /// <param name="kernelSizeY">The size of the kernel in the vertical direction.</param>
        /// <param name="anchorX">Position of the anchor cell within the kernel in the x direction.</param>
        /// <param name="anchorY">Position of the anchor cell within the kernel in the y direction.</param>
        /// <param name="divisor">The divisor.</param>
        public static unsafe void Execute(Image2d imageIn, Image2d imageOut, int[] kernel, float[] kernelf, int kernelSizeX, int kernelSizeY, int anchorX, int anchorY, int divisor)
        {
            // Only one kernel array is read per call, so the other may be null.
            imageIn.BeginAccess();
            imageOut.BeginAccess();

            try
            {
                int strideIn = imageIn.Stride;
                int strideOut = imageOut.Stride;

                // Pixel types outside the six listed match no case, so nothing is filtered and the
                // output keeps its contents.
                switch (imageIn.PixelType)
                {
                    case PixelType.Gray8:
                    case PixelType.Gray16:
                    case PixelType.Bgr24:
                    case PixelType.Bgr48:
                        // fixed pins the array so the garbage collector cannot move it while the
                        // native routine reads it through the raw pointer. A null or empty array
                        // yields a null pointer.
                        fixed (int* pKernel = kernel)
                        {
                            // No array length is passed, only kernelSizeX and kernelSizeY; the 3x3
                            // Gauss kernel, for instance, supplies 9 weights. Width and height
                            // come from imageIn alone.
                            IppPrimitives.Filter(
                                imageIn.PixelType,
                                imageIn.GetDataBufferAtOffset(),
                                strideIn,
                                imageOut.GetDataBufferAtOffset(),
                                strideOut,
                                imageIn.Width,
                                imageIn.Height,
                                (IntPtr)(void*)pKernel,
                                kernelSizeX,
                                kernelSizeY,
                                anchorX,
                                anchorY,
                                divisor);
                        }

                        break;
                    case PixelType.Gray32Float:
                    case PixelType.Bgr96Float:
                        // Float images use the float kernel, and the divisor is still passed.
                        // FilterGaussBinomialIpp supplies weights already divided by 16 for this
                        // path.
                        fixed (float* pKernelf = kernelf)
                        {
                            IppPrimitives.Filter(
                                 imageIn.PixelType,
                                 imageIn.GetDataBufferAtOffset(),
                                 strideIn,
                                 imageOut.GetDataBufferAtOffset(),
                                 strideOut,
                                 imageIn.Width,
                                 imageIn.Height,
                                 (IntPtr)(void*)pKernelf,
                                 kernelSizeX,
                                 kernelSizeY,
                                 anchorX,
                                 anchorY,
                                 divisor);
                        }

                        break;
                }
            }
            finally
            {
                imageIn.EndAccess();
                imageOut.EndAccess();
            }
        }

        /// <summary>
        /// Executes the effort.
        /// </summary>
        public override void Execute()
        {
            // Properties left unset pass null kernels and zero sizes, anchors and divisor to the
            // static method.
            Execute(Input, Output, Kernel, KernelF, KernelSizeX, KernelSizeY, AnchorX, AnchorY, Divisor);
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }
    }
}
