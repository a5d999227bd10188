/*
 * Runs the native median filter from one 2D image into another, using a mask of the given width
 * and height. The static Execute opens both images for access and passes their offset buffers,
 * strides and the input's size to IppPrimitives.FilterMedian. It closes access in a finally block.
 * The instance Execute forwards the Input, Output and kernel-size properties.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    /// <summary>
    /// Executes the IPP ippiMedian filter directly.
    /// </summary>
    internal class FilterMedianIpp : ImageProcessingPrimitive2d1In1Out
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterMedianIpp"/> class.
        /// </summary>
        public FilterMedianIpp()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterMedianIpp"/> class.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="output">The output.</param>
        public FilterMedianIpp(Image2d input, Image2d output)
            : base(input, output)
        {
        }
        #endregion

        #region Primitive object model

        /// <summary>
        /// Gets or sets the width of a mask used for the convolution.
        /// Must be bigger than zero.
        /// </summary>
        /// <value>
        /// The width of the kernel.
        /// </value>
        public int KernelSizeX
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the height of a mask used for the convolution.
        /// Must be bigger than zero.
        /// </summary>
        /// <value>
        /// The height of the kernel.
        /// </value>
        public int KernelSizeY
        {
            get;
            set;
        }
        #endregion

        #region Static execution methods

        /// <summary>
        /// Executes the specified primitive instance.
        /// </summary>
        /// <param name="imageIn">The image in.</param>
        /// <param name="imageOut">The image out.</param>
        /// <param name="kernelSizeX"> Mask width. </param>
        /// <param name="kernelSizeY"> Mask height. </param>
        public static void Execute(Image2d imageIn, Image2d imageOut, int kernelSizeX = 3, int kernelSizeY = 3)
        {
            // Access is opened on both images before any buffer is taken. It is ended in the
            // finally block, so an exception from the native call still releases them.
            imageIn.BeginAccess();
            imageOut.BeginAccess();

            try
            {
                // The mask size comes from the parameters and is 3x3 when the caller omits them.
                // The region size comes from the input alone, so the output must be at least as
                // large.
                IppPrimitives.FilterMedian(
                    imageIn.PixelType,
                    imageIn.GetDataBufferAtOffset(),
                    imageIn.Stride,
                    imageOut.GetDataBufferAtOffset(),
                    imageOut.Stride,
                    imageIn.Width,
                    imageIn.Height,
                    kernelSizeX,
                    kernelSizeY);
            }
            finally
            {
                imageIn.EndAccess();
                imageOut.EndAccess();
            }
        }
        #endregion

        #region ImageProcessingPrimitive members

        /// <inheritdoc/>
        public override void Execute()
        {
            // Unlike the static defaults, these properties start at zero, so a zero mask size is
            // passed unless KernelSizeX and KernelSizeY are set first.
            FilterMedianIpp.Execute(Input, Output, KernelSizeX, KernelSizeY);
        }

        /// <inheritdoc/>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Every pixel type is reported as supported, and no pixel type is checked before the
            // native call.
            return true;
        }
        #endregion
    }
}
