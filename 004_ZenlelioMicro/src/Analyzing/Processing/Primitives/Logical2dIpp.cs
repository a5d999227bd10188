/*
 * Combines two 2D images pixel by pixel with a bitwise AND, OR or XOR, chosen by the mode, and
 * writes the result into a third image. The static Execute requires all three images to share one
 * pixel type and returns silently otherwise. It then opens access on all three, switches first on
 * pixel type and then on mode, and ends access in a finally block. Only Byte, UShort, ULong and
 * Word pixels reach the native routines. The instance Execute forwards Input, Input2, Output and
 * Mode.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    /// <summary>
    /// Executes the IPP binary logical mask operations directly.
    /// </summary>
    internal class Logical2dIpp : ImageProcessingPrimitive2d2In1Out
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Logical2dIpp"/> class.
        /// </summary>
        public Logical2dIpp()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Logical2dIpp"/> class.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="input2">The input2.</param>
        /// <param name="output">The output.</param>
        public Logical2dIpp(Image2d input, Image2d input2, Image2d output)
            : base(input, input2, output)
        {
        }
        #endregion

        #region Primitive object model

        /// <summary>
        /// Gets or sets the Unit8 Value.
        /// </summary>
        /// <value>
        /// The Unit8 value.
        /// </value>
        public double Value
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        public Logical2dIppMode Mode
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
        /// <param name="imageInput2">The image input2.</param>
        /// <param name="imageOutput1">The image output1.</param>
        /// <param name="mode">The mode.</param>
        public static void Execute(Image2d imageInput1, Image2d imageInput2, Image2d imageOutput1, Logical2dIppMode mode)
        {
            // Logical bit functions all have the same image type for all input and output images.
            if (imageInput1.PixelType != imageInput2.PixelType)
            {
                // Two separate checks cover all three images: first input1 against input2, then
                // input1 against the output. Either mismatch leaves the output as it was.
                return;
            }

            if (imageInput1.PixelType != imageOutput1.PixelType)
            {
                return;
            }

            // Access opens only after both checks pass, so the early returns need no cleanup. The
            // finally block ends access on all three images.
            imageInput1.BeginAccess();
            imageInput2.BeginAccess();
            imageOutput1.BeginAccess();

            try
            {
                // Pixel types not listed, such as Float and Double, match no case. They pass
                // through with nothing written, because the bitwise operations are dispatched only
                // for the four integer types.
                switch (imageInput1.PixelType)
                {
                    case PixelType.Gray8:
                    case PixelType.Gray16:
                        // A mode outside And, Or and Xor also falls through without writing.
                        switch (mode)
                        {
                            case Logical2dIppMode.And:
                                // Each operation takes both inputs' buffers and strides and writes
                                // into the output buffer. The region is the first input's width
                                // and height, so the second input and the output must be at least
                                // that large.
                                IppPrimitives.And(
                                    imageInput1.PixelType,
                                    imageInput1.GetDataBufferAtOffset(),
                                    imageInput1.Stride,
                                    imageInput2.GetDataBufferAtOffset(),
                                    imageInput2.Stride,
                                    imageOutput1.GetDataBufferAtOffset(),
                                    imageOutput1.Stride,
                                    imageInput1.Width,
                                    imageInput1.Height);
                                break;
                            case Logical2dIppMode.Or:
                                IppPrimitives.Or(
                                    imageInput1.PixelType,
                                    imageInput1.GetDataBufferAtOffset(),
                                    imageInput1.Stride,
                                    imageInput2.GetDataBufferAtOffset(),
                                    imageInput2.Stride,
                                    imageOutput1.GetDataBufferAtOffset(),
                                    imageOutput1.Stride,
                                    imageInput1.Width,
                                    imageInput1.Height);
                                break;
                            case Logical2dIppMode.Xor:
                                IppPrimitives.Xor(
                                    imageInput1.PixelType,
                                    imageInput1.GetDataBufferAtOffset(),
                                    imageInput1.Stride,
                                    imageInput2.GetDataBufferAtOffset(),
                                    imageInput2.Stride,
                                    imageOutput1.GetDataBufferAtOffset(),
                                    imageOutput1.Stride,
                                    imageInput1.Width,
                                    imageInput1.Height);
                                break;
                        }
                        break;
                }
            }
            finally
            {
                // Access is ended in the same order it was opened, whatever happened in the
                // switches.
                imageInput1.EndAccess();
                imageInput2.EndAccess();
                imageOutput1.EndAccess();
            }
        }
        #endregion

        #region ImageProcessingPrimitive members

        /// <inheritdoc/>
        public override void Execute()
        {
            // Input2 must be set as well as Input and Output, because all three are handed to the
            // static method.
            Execute(Input, Input2, Output, Mode);
        }

        /// <inheritdoc/>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Only the pixel types that Execute dispatches are reported as supported. Execute
            // itself returns or skips other types without an error.
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                    return true;
                default:
                    return false;
            }
        }
        #endregion
    }
}
