/*
 * Applies one pointwise mathematical function, chosen by a mode, to a single 2D image and
 * overwrites its pixels. The static Execute opens access on that one image, dispatches on the mode
 * to the matching in-place IppPrimitives routine and ends access in a finally block. Unlike the
 * two-image variant there is no pixel-type check. Every pixel type reaches the native routines,
 * except in Abs mode. The instance Execute passes only Input, together with the Shift and Mode
 * properties.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    /// <summary>
    /// Executes the IPP mathematical operators directly.
    /// </summary>
    internal class FunctionalInplace2dIpp : ImageProcessingPrimitive2d1In1Out
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionalInplace2dIpp"/> class.
        /// </summary>
        public FunctionalInplace2dIpp()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionalInplace2dIpp"/> class.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="output">The output.</param>
        public FunctionalInplace2dIpp(Image2d input, Image2d output)
            : base(input, output)
        {
        }
        #endregion

        #region Primitive object model

        /// <summary>
        /// Gets or sets the shift value.
        /// </summary>
        /// <value>
        /// The shift value.
        /// </value>
        public int Shift
        {
            // Read only when Mode is Shift, where it reaches the native routine unchanged.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the function mode.
        /// </summary>
        /// <value>
        /// The function mode.
        /// </value>
        public FunctionalInplace2dIppMode Mode
        {
            get;
            set;
        }
        #endregion

        #region Static execution methods

        /// <summary>
        /// Executes the specified primitive instance.
        /// </summary>
        /// <param name="imageInputOutput">The image input output.</param>
        /// <param name="shift">The shift.</param>
        /// <param name="mode">The mode.</param>
        public static void Execute(Image2d imageInputOutput, int shift, FunctionalInplace2dIppMode mode)
        {
            // Access is opened before the buffer is taken and always ended in finally, even if a
            // native routine throws.
            imageInputOutput.BeginAccess();

            try
            {
                // A mode value outside the listed cases matches nothing and leaves the image
                // unchanged.
                switch (mode)
                {
                    case FunctionalInplace2dIppMode.Abs:

                        // Abs is only applied to floating point pixels; other types stay unchanged.
                        if ((imageInputOutput.PixelType == PixelType.Gray32Float))
                        {
                            // The region is the image's own width and height at its offset buffer,
                            // so each pixel is read and written in the same place.
                            IppPrimitives.AbsInplace(
                                imageInputOutput.PixelType,
                                imageInputOutput.GetDataBufferAtOffset(),
                                imageInputOutput.Stride,
                                imageInputOutput.Width,
                                imageInputOutput.Height);
                        }

                        break;

                    case FunctionalInplace2dIppMode.Sqr:
                        // Sqr, Sqrt, Ln and Exp each receive the same fixed argument 1 after the
                        // stride, as the separate-output variant does.
                        IppPrimitives.SquareInplace(
                            imageInputOutput.PixelType,
                            imageInputOutput.GetDataBufferAtOffset(),
                            imageInputOutput.Stride,
                            1,
                            imageInputOutput.Width,
                            imageInputOutput.Height);
                        break;

                    case FunctionalInplace2dIppMode.Sqrt:
                        IppPrimitives.SquareRootInplace(
                            imageInputOutput.PixelType,
                            imageInputOutput.GetDataBufferAtOffset(),
                            imageInputOutput.Stride,
                            1,
                            imageInputOutput.Width,
                            imageInputOutput.Height);
                        break;

                    case FunctionalInplace2dIppMode.Ln:
                        IppPrimitives.LnInplace(
                            imageInputOutput.PixelType,
                            imageInputOutput.GetDataBufferAtOffset(),
                            imageInputOutput.Stride,
                            1,
                            imageInputOutput.Width,
                            imageInputOutput.Height);
                        break;

                    case FunctionalInplace2dIppMode.Exp:
                        IppPrimitives.ExpInplace(
                            imageInputOutput.PixelType,
                            imageInputOutput.GetDataBufferAtOffset(),
                            imageInputOutput.Stride,
                            1,
                            imageInputOutput.Width,
                            imageInputOutput.Height);
                        break;

                    case FunctionalInplace2dIppMode.Shift:
                        // The shift argument is passed unchanged, with no range check.
                        IppPrimitives.ShiftInplace(
                            imageInputOutput.PixelType,
                            imageInputOutput.GetDataBufferAtOffset(),
                            imageInputOutput.Stride,
                            shift,
                            imageInputOutput.Width,
                            imageInputOutput.Height);
                        break;

                    case FunctionalInplace2dIppMode.Transpose:
                        // The in-place transpose gets the image's current width and height. This
                        // method does not change the Image2d's Width or Height itself.
                        IppPrimitives.TransposeInplace(
                            imageInputOutput.PixelType,
                            imageInputOutput.GetDataBufferAtOffset(),
                            imageInputOutput.Stride,
                            imageInputOutput.Width,
                            imageInputOutput.Height);
                        break;
                }
            }
            finally
            {
                imageInputOutput.EndAccess();
            }
        }
        #endregion

        #region ImageProcessingPrimitive members

        /// <inheritdoc/>
        public override void Execute()
        {
            // Only Input is passed, so the operation writes into the input image itself.
            Execute(Input, Shift, Mode);
        }

        /// <inheritdoc/>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Every pixel type is reported as supported. Only Abs restricts itself to floating
            // point, and it does so by skipping other types.
            return true;
        }
        #endregion
    }
}
