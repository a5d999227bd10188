/*
 * Applies a bitwise AND, OR or XOR with an integer constant, or a bitwise NOT, to one 2D image in
 * place, chosen by the mode. The static Execute opens access on the image, calls the matching
 * in-place IppPrimitives routine on its offset buffer, stride, width and height, and ends access
 * in a finally block. No pixel-type check is made before the native call. The instance Execute
 * passes Input, Operand and Mode.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    /// <summary>
    /// Executes the IPP binary and unary logical constant operations directly.
    /// </summary>
    internal class LogicalConstantInplace2dIpp : ImageProcessingPrimitive2d1In1Out
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicalConstantInplace2dIpp"/> class.
        /// </summary>
        public LogicalConstantInplace2dIpp()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicalConstantInplace2dIpp"/> class.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="output">The output.</param>
        public LogicalConstantInplace2dIpp(Image2d input, Image2d output)
            : base(input, output)
        {
        }
        #endregion

        #region Primitive object model

        /// <summary>
        /// Gets or sets the operand.
        /// </summary>
        /// <value>
        /// The operand; it is ignored by the Not operation.
        /// </value>
        public int Operand
        {
            // Passed to the static method as value and cast to uint there.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        public LogicalConstantInplace2dIppMode Mode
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
        /// <param name="value">The value.</param>
        /// <param name="mode">The mode.</param>
        public static void Execute(Image2d imageInputOutput, int value, LogicalConstantInplace2dIppMode mode)
        {
            // Access is always ended in finally, even if the native routine throws.
            imageInputOutput.BeginAccess();

            try
            {
                // A mode outside the four listed cases matches nothing and leaves the image
                // unchanged.
                switch (mode)
                {
                    case LogicalConstantInplace2dIppMode.And:
                        // The int is reinterpreted as uint without a check. For example, 255 stays
                        // 255, while -1 becomes 4294967295 with all 32 bits set.
                        IppPrimitives.AndConstantInplace(
                            imageInputOutput.PixelType,
                            imageInputOutput.GetDataBufferAtOffset(),
                            imageInputOutput.Stride,
                            (uint)value,
                            imageInputOutput.Width,
                            imageInputOutput.Height);
                        break;

                    case LogicalConstantInplace2dIppMode.Or:
                        IppPrimitives.OrConstantInplace(
                            imageInputOutput.PixelType,
                            imageInputOutput.GetDataBufferAtOffset(),
                            imageInputOutput.Stride,
                            (uint)value,
                            imageInputOutput.Width,
                            imageInputOutput.Height);
                        break;

                    case LogicalConstantInplace2dIppMode.Xor:
                        IppPrimitives.XorConstantInplace(
                            imageInputOutput.PixelType,
                            imageInputOutput.GetDataBufferAtOffset(),
                            imageInputOutput.Stride,
                            (uint)value,
                            imageInputOutput.Width,
                            imageInputOutput.Height);
                        break;

                    case LogicalConstantInplace2dIppMode.Not:
                        // Not needs only the image's buffer, stride and size.
                        IppPrimitives.NotInplace(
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
            // Only Input is passed, so the image given as input is the one overwritten.
            Execute(Input, Operand, Mode);
        }

        /// <inheritdoc/>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // All pixel types are reported as supported, and Execute itself checks none.
            return true;
        }
        #endregion
    }
}
