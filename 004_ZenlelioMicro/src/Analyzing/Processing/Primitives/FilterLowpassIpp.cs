/*
 * Smooths a 2D image with a uniform box average of a given width and height and writes the result
 * into a separate output image. Square 3x3 and 5x5 kernels go straight to the native low-pass
 * routine, with access opened on both images around the call. Every other size builds an explicit
 * kernel of equal weights and hands it to FilterIpp.Execute. The instance Execute forwards the
 * Input, Output and kernel-size properties to the static method, which holds all the logic.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    /// <summary>
    /// Executes the IPP ippiProcess low pass filter directly.
    /// </summary>
    /// <remarks>
    /// A 5x5 filter has been added for the baselevel version.
    /// </remarks>
    internal class FilterLowpassIpp : ImageProcessingPrimitive2d1In1Out
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterLowpassIpp"/> class.
        /// </summary>
        public FilterLowpassIpp()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterLowpassIpp"/> class.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="output">The output.</param>
        public FilterLowpassIpp(Image2d input, Image2d output)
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
        /// <param name="kernelSizeX"> Width of the kernel.</param>
        /// <param name="kernelSizeY"> Height of the kernel.</param>
        public static void Execute(Image2d imageIn, Image2d imageOut, int kernelSizeX, int kernelSizeY)
        {
            bool dotMask = false;
            // kerneltype keeps this start value only when dotMask stays false, and on that path it
            // is never read. The two checks below set the value the native call uses: 33 for a 3x3
            // mask and 55 for a 5x5 mask.
            int kerneltype = 33;

            // Check if we have a baselevel kernel, otherwise do general version
            if ((kernelSizeX == 3) && (kernelSizeY == 3))
            {
                kerneltype = 33;
                dotMask = true;
            }

            if ((kernelSizeX == 5) && (kernelSizeY == 5))
            {
                kerneltype = 55;
                dotMask = true;
            }

            // Any other size takes the general path, including rectangular sizes such as 3x5 and
            // sizes of zero.
            if (dotMask == false)
            {
                // General version: uniform averaging kernel run by the generic filter.
                int[] kernelInt = null;
                float[] kernelFloat = null;
                // divisor is the number of kernel cells, so a 7x5 kernel gives 35.
                int divisor = kernelSizeX * kernelSizeY;
                PixelType pixelType = imageIn.PixelType;

                // Only one of the two kernels is built and the other array stays null. Floating
                // point images get kernelFloat with weights that already sum to one, for example
                // 1/35 (about 0.0286) each for 7x5. All other pixel types get kernelInt filled
                // with ones.
                if ((pixelType == PixelType.Gray32Float))
                {
                    float weight = 1f;
                    // A zero size makes divisor zero. This guard keeps the weight at 1 instead of
                    // dividing by zero, and the kernel array is then empty.
                    if (divisor != 0)
                    {
                        weight = (float)(1d / divisor);
                    }

                    kernelFloat = new float[kernelSizeX * kernelSizeY];
                    for (int index = 0; index < kernelSizeX * kernelSizeY; index++)
                    {
                        kernelFloat[index] = weight;
                    }
                }
                else
                {
                    kernelInt = new int[kernelSizeX * kernelSizeY];
                    for (int index = 0; index < kernelSizeX * kernelSizeY; index++)
                    {
                        kernelInt[index] = 1;
                    }
                }

                // The anchor is the kernel centre by integer division. Odd sizes are centred
                // exactly (7 gives 3), and even sizes lean right or down (4 gives 2). divisor is
                // passed on for both kernel kinds.
                FilterIpp.Execute(
                    imageIn,
                    imageOut,
                    kernelInt,
                    kernelFloat,
                    kernelSizeX,
                    kernelSizeY,
                    kernelSizeX / 2,
                    kernelSizeY / 2,
                    divisor);
            }
            else
            {
                // Both images are opened for access before their buffers are taken, and the
                // finally block closes them even if the native call throws.
                imageIn.BeginAccess();
                imageOut.BeginAccess();

                try
                {
                    // Only the input's width and height are passed, so the output buffer must be
                    // at least that large.
                    IppPrimitives.FilterLowPass(
                        imageIn.PixelType,
                        imageIn.GetDataBufferAtOffset(),
                        imageIn.Stride,
                        imageOut.GetDataBufferAtOffset(),
                        imageOut.Stride,
                        kerneltype,
                        imageIn.Width,
                        imageIn.Height);
                }
                finally
                {
                    imageIn.EndAccess();
                    imageOut.EndAccess();
                }
            }
        }
        #endregion

        #region ImageProcessingPrimitive members

        /// <inheritdoc/>
        public override void Execute()
        {
            // The kernel-size properties default to zero, so unless they are set this takes the
            // general path with an empty kernel.
            Execute(Input, Output, KernelSizeX, KernelSizeY);
        }

        /// <inheritdoc/>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Every pixel type is reported as supported, and Execute checks none before
            // dispatching.
            return true;
        }
        #endregion
    }
}
