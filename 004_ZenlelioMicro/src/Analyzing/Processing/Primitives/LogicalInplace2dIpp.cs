/*
 * Applies a bitwise AND, OR or XOR between two 2D images, or a bitwise NOT of one, selected by the
 * mode. The three binary operations use the native in-place routines, and Not uses a two-buffer
 * routine. The static Execute returns without writing unless both images share a pixel type. It
 * then opens access on both, dispatches on the mode and ends access in a finally block. The
 * instance Execute forwards Input, Output and Mode.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    /// <summary>
    /// Executes the IPP binary and unary logical operations directly.
    /// </summary>
    internal class LogicalInplace2dIpp : ImageProcessingPrimitive2d1In1Out
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicalInplace2dIpp"/> class.
        /// </summary>
        public LogicalInplace2dIpp()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicalInplace2dIpp"/> class.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="output">The output.</param>
        public LogicalInplace2dIpp(Image2d input, Image2d output)
            : base(input, output)
        {
        }
        #endregion

        #region Primitive object model

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        public LogicalInplace2dIppMode Mode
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
        /// <param name="mode">The mode.</param>
        public static void Execute(Image2d imageInput1, Image2d imageOutput1, LogicalInplace2dIppMode mode)
        {
            // Input and output must have the same pixel type.
            if (imageOutput1.PixelType != imageInput1.PixelType)
            {
                // A mismatch is not reported, and both images are left as they were.
                return;
            }

            // Access opens only after the type check and is ended for both images in the finally
            // block.
            imageInput1.BeginAccess();
            imageOutput1.BeginAccess();

            try
            {
                // A mode outside And, Or, Xor and Not matches no case, so neither image changes.
                switch (mode)
                {
                    case LogicalInplace2dIppMode.And:
                        // The in-place routines receive both images' buffers and strides. The
                        // region is taken from the first image's width and height, so the second
                        // image must be at least as large.
                        IppPrimitives.AndInplace(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            imageInput1.Width,
                            imageInput1.Height);
                        break;

                    case LogicalInplace2dIppMode.Or:
                        IppPrimitives.OrInplace(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            imageInput1.Width,
                            imageInput1.Height);
                        break;

                    case LogicalInplace2dIppMode.Xor:
                        IppPrimitives.XorInplace(
                            imageInput1.PixelType,
                            imageInput1.GetDataBufferAtOffset(),
                            imageInput1.Stride,
                            imageOutput1.GetDataBufferAtOffset(),
                            imageOutput1.Stride,
                            imageInput1.Width,
                            imageInput1.Height);
                        break;

                    case LogicalInplace2dIppMode.Not:
                        // Not is the only mode here that uses the separate-output routine: it
                        // reads the input buffer and writes the output buffer.
                        IppPrimitives.Not(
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
                imageInput1.EndAccess();
                imageOutput1.EndAccess();
            }
        }
        #endregion

        #region ImageProcessingPrimitive members

        /// <inheritdoc/>
        public override void Execute()
        {
            // Output is passed as the second image, so both properties must be set before this
            // runs.
            Execute(Input, Output, Mode);
        }

        /// <inheritdoc/>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Every pixel type is reported as supported. The only rule, equal pixel types, is
            // enforced inside Execute by returning early.
            return true;
        }
        #endregion
    }
}
