/*
 * Combines each pixel of a 2D image with a constant by bitwise AND, OR or XOR, chosen by the mode,
 * and writes the result to a separate output image. The static Execute accepts only matching input
 * and output pixel types among Byte, UShort, ULong and Word, and returns without writing
 * otherwise. It then opens access on both images, converts the constant to uint for the matching
 * IppPrimitives routine and ends access in a finally block. The instance Execute forwards Input,
 * Value, Output and Mode.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    /// <summary>
    /// Executes the IPP binary logical constant operations directly.
    /// </summary>
    internal class LogicalConstant2dIpp : ImageProcessingPrimitive2d1In1Out
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicalConstant2dIpp"/> class.
        /// </summary>
        public LogicalConstant2dIpp()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicalConstant2dIpp"/> class.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="output">The output.</param>
        public LogicalConstant2dIpp(Image2d input, Image2d output)
            : base(input, output)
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
            // Forwarded as the static method's value argument, and it reaches the native routines
            // only as a whole number.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        public LogicalConstant2dIppMode Mode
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
        /// <param name="value">The value.</param>
        /// <param name="imageOutput1">The image output1.</param>
        /// <param name="mode">The mode.</param>
        public static void Execute(Image2d imageInput1, double value, Image2d imageOutput1, LogicalConstant2dIppMode mode)
        {
            // Input and output must share the same pixel type, and only integer pixel types are supported.
            if (imageOutput1.PixelType != imageInput1.PixelType ||
            ((imageInput1.PixelType != PixelType.Gray8) &&
             (imageInput1.PixelType != PixelType.Gray16) &&
            (imageInput1.PixelType != PixelType.Gray16)))
            {
                // The method returns silently when either rule fails, and the output keeps its
                // previous contents.
                return;
            }

            // Access opens only after validation, so the early return has nothing to release.
            imageInput1.BeginAccess();
            imageOutput1.BeginAccess();

            try
            {
                // A mode outside And, Or and Xor matches no case, and the output is left
                // unchanged.
                switch (mode)
                {
                    case LogicalConstant2dIppMode.And:
                        // The (uint) cast drops the fraction, so 255.7 is passed as 255. The
                        // input's width and height set the region, so the output must be at least
                        // as large.
                        IppPrimitives.AndConstant(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            (uint)value,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            imageInput1.Width,
                            imageInput1.Height);
                        break;

                    case LogicalConstant2dIppMode.Or:
                        IppPrimitives.OrConstant(
                        imageInput1.PixelType,
                        imageInput1.GetDataBufferAtOffset(),
                        imageInput1.Stride,
                        (uint)value,
                        imageOutput1.GetDataBufferAtOffset(),
                        imageOutput1.Stride,
                        imageInput1.Width,
                        imageInput1.Height);
                        break;

                    case LogicalConstant2dIppMode.Xor:
                        IppPrimitives.XorConstant(
                        imageInput1.PixelType,
                        imageInput1.GetDataBufferAtOffset(),
                        imageInput1.Stride,
                        (uint)value,
                        imageOutput1.GetDataBufferAtOffset(),
                        imageOutput1.Stride,
                        imageInput1.Width,
                        imageInput1.Height);
                        break;
                }
            }
            finally
            {
                // Both images are released even when a native routine throws.
                imageInput1.EndAccess();
                imageOutput1.EndAccess();
            }
        }
        #endregion

        #region ImageProcessingPrimitive members

        /// <inheritdoc/>
        public override void Execute()
        {
            Execute(Input, Value, Output, Mode);
        }

        /// <inheritdoc/>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Only the pixel types that Execute accepts are reported as supported. Execute
            // itself returns other types without an error.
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
