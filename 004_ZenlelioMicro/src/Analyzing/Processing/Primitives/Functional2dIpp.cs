/*
 * Applies one pointwise mathematical function, chosen by a mode, from an input 2D image to a
 * separate output image of the same pixel type. The static Execute first returns without touching
 * either image when the pixel types differ. It then opens access on both images, dispatches on the
 * mode to the matching IppPrimitives routine and closes access in a finally block. The integer
 * parameter is read only by the Shift mode. The instance Execute forwards Input, Output and the
 * Shift and Mode properties.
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
    internal class Functional2dIpp : ImageProcessingPrimitive2d1In1Out
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Functional2dIpp"/> class.
        /// </summary>
        public Functional2dIpp()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Functional2dIpp"/> class.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="output">The output.</param>
        public Functional2dIpp(Image2d input, Image2d output)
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
            // Read only when Mode is Shift, where it is passed unchanged as the native shift
            // argument.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the function mode.
        /// </summary>
        /// <value>
        /// The function mode.
        /// </value>
        public Functional2dIppMode Mode
        {
            get;
            set;
        }
        #endregion

        #region Static execution methods
        /// <summary>
        /// Executes the specified primitive instance.
        /// </summary>
        /// <param name="imageInput1">The image input1.</param>
        /// <param name="imageOutput1">The image output1.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="mode">The mode.</param>
        public static void Execute(Image2d imageInput1, Image2d imageOutput1, int parameter, Functional2dIppMode mode)
        {
            // Input and output must have the same pixel type.
            if (imageOutput1.PixelType != imageInput1.PixelType)
            {
                // A mismatch is not reported: the method simply returns and the output keeps its
                // previous contents.
                return;
            }

            // Access is opened only after the type check, so the early return needs no matching
            // EndAccess.
            imageInput1.BeginAccess();
            imageOutput1.BeginAccess();

            try
            {
                // A mode value not listed below matches no case, so the images are opened and
                // closed with no pixels changed.
                switch (mode)
                {
                    // Abs is only computed for floating point pixels; other types are copied.
                    case Functional2dIppMode.Abs:

                        if ((imageInput1.PixelType == PixelType.Gray32Float))
                        {
                            // Buffers are taken at each image's offset with their own strides.
                            // Width and height come from the input only, so the output must be at
                            // least as large.
                            IppPrimitives.Abs(
                                imageInput1.PixelType,
                                imageInput1.GetDataBufferAtOffset(),
                                imageInput1.Stride,
                                imageOutput1.GetDataBufferAtOffset(),
                                imageOutput1.Stride,
                                imageInput1.Width,
                                imageInput1.Height);
                        }
                        else
                        {
                            // Both pixel types are passed, and the check at the top has already
                            // made them equal.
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

                        break;

                    case Functional2dIppMode.Sqr:
                        // Square, SquareRoot, Ln and Exp all receive the same fixed argument 1
                        // between the output stride and the width. Shift receives the caller's
                        // parameter in that position instead.
                        IppPrimitives.Square(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            1,
                            imageInput1.Width,
                            imageInput1.Height);
                        break;

                    case Functional2dIppMode.Sqrt:
                        IppPrimitives.SquareRoot(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            1,
                            imageInput1.Width,
                            imageInput1.Height);
                        break;

                    case Functional2dIppMode.Ln:
                        IppPrimitives.Ln(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            1,
                            imageInput1.Width,
                            imageInput1.Height);
                        break;

                    case Functional2dIppMode.Exp:
                        IppPrimitives.Exp(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            1,
                            imageInput1.Width,
                            imageInput1.Height);
                        break;

                    case Functional2dIppMode.Shift:
                        // parameter is passed through without any range check, so its valid range
                        // is whatever the native routine accepts.
                        IppPrimitives.Shift(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            parameter,
                            imageInput1.Width,
                            imageInput1.Height);
                        break;

                    case Functional2dIppMode.Transpose:
                        // As in the other modes, only the input's width and height are passed. The
                        // output image must be laid out to receive the transposed region.
                        IppPrimitives.Transpose(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            imageInput1.Width,
                            imageInput1.Height);
                        break;
                }
            }
            finally
            {
                // Both images are released in the order they were opened, whatever happened in the
                // switch.
                imageInput1.EndAccess();
                imageOutput1.EndAccess();
            }
        }
        #endregion

        #region ImageProcessingPrimitive members

        /// <inheritdoc/>
        public override void Execute()
        {
            // The Shift property fills the static method's parameter argument.
            Execute(Input, Output, Shift, Mode);
        }

        /// <inheritdoc/>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // All pixel types are reported as supported. The only type rule, matching input and
            // output, is enforced inside Execute by returning early.
            return true;
        }
        #endregion
    }
}
