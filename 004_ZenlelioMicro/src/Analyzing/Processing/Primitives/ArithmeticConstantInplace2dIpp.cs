/*
 * Changes a single 2D image in place by adding, subtracting, multiplying or dividing each pixel
 * with a constant. The static Execute takes only that one image, so there is no pixel-type check
 * against a second image. It opens access, dispatches on the mode to an IppPrimitives in-place
 * routine and ends access in a finally block. The instance Execute works on Input with the
 * Operand, Shift and Mode properties.
 */
namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Ipp;

    /// <summary>
    /// IPP arithmetic constant in-place 2d effort.
    /// </summary>
    internal class ArithmeticConstantInplace2dIpp : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Initializes a new instance of the ArithmeticConstantInplace2dIpp class.
        /// </summary>
        public ArithmeticConstantInplace2dIpp()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ArithmeticConstantInplace2dIpp class.
        /// </summary>
        /// <param name="input">The effort input.</param>
        /// <param name="output">The effort output.</param>
        public ArithmeticConstantInplace2dIpp(Image2d input, Image2d output) :
            base(input, output)
        {
        }

        /// <summary>
        /// Gets or sets the constant operand.
        /// </summary>
        public double Operand { get; set; }

        /// <summary>
        /// Gets or sets the scale shift.
        /// </summary>
        public int Shift { get; set; }

        /// <summary>
        /// Gets or sets the operation mode.
        /// </summary>
        public ArithmeticConstantInplace2dIppMode Mode { get; set; }

        /// <summary>
        /// Executes an elementwise arithmectic operation with a constant operand in place.
        /// </summary>
        /// <param name="imageInputOutput">The image 1 to be processed.</param>
        /// <param name="value">The value.</param>
        /// <param name="shift">The scale shift.</param>
        /// <param name="mode">The operation mode.</param>
        public static void Execute(Image2d imageInputOutput, double value, int shift, ArithmeticConstantInplace2dIppMode mode)
        {
            // Access is opened before the try, so the finally block only ends access that was
            // actually begun.
            imageInputOutput.BeginAccess();

            try
            {
                // Only the four arithmetic modes are handled; any other mode value leaves the
                // image unchanged while still opening and closing access.
                switch (mode)
                {
                    case ArithmeticConstantInplace2dIppMode.Add:
                        // All four modes pass both the constant and the shift. Width and height
                        // bound the region the routine rewrites, starting at the buffer returned
                        // by GetDataBufferAtOffset.
                        IppPrimitives.AddConstantInplace(
                            imageInputOutput.PixelType,
                            imageInputOutput.GetDataBufferAtOffset(),
                            imageInputOutput.Stride,
                            value,
                            shift,
                            imageInputOutput.Width,
                            imageInputOutput.Height);
                        break;

                    case ArithmeticConstantInplace2dIppMode.Sub:
                        IppPrimitives.SubConstantInplace(
                            imageInputOutput.PixelType,
                            imageInputOutput.GetDataBufferAtOffset(),
                            imageInputOutput.Stride,
                            value,
                            shift,
                            imageInputOutput.Width,
                            imageInputOutput.Height);
                        break;

                    case ArithmeticConstantInplace2dIppMode.Mul:
                        IppPrimitives.MulConstantInplace(
                            imageInputOutput.PixelType,
                            imageInputOutput.GetDataBufferAtOffset(),
                            imageInputOutput.Stride,
                            value,
                            shift,
                            imageInputOutput.Width,
                            imageInputOutput.Height);
                        break;

                    case ArithmeticConstantInplace2dIppMode.Div:
                        IppPrimitives.DivConstantInplace(
                            imageInputOutput.PixelType,
                            imageInputOutput.GetDataBufferAtOffset(),
                            imageInputOutput.Stride,
                            value,
                            shift,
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

        /// <summary>
        /// Executes the IPP function with the image contained in Input.
        /// </summary>
        public override void Execute()
        {
            // Output is taken by the constructor but never used here; the result is written back
            // into Input.
            Execute(Input, Operand, Shift, Mode);
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Reports every type as supported; what IppPrimitives accepts for each pixel type is
            // only found out when Execute runs.
            return true;
        }
    }
}
