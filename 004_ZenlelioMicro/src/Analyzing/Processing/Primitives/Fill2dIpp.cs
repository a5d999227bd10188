/*
 * Sets every pixel of a 2D image region to constant values through IppPrimitives.Fill. Three
 * values are always supplied, one per channel. The single-value overload repeats its value three
 * times, so grayscale and uniform colour fills share one path. Access on the image is begun before
 * the native call and ended in a finally block after it.
 */
namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Ipp;

    /// <summary>
    /// Fills an ROI with a constant value.
    /// </summary>
    internal class Fill2dIpp : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Initializes a new instance of the Fill2dIpp class.
        /// </summary>
        public Fill2dIpp()
        {
        }

        /// <summary>
        /// Initializes a new instance of the Fill2dIpp class.
        /// </summary>
        /// <param name="input">The effort input.</param>
        /// <param name="output">The effort output.</param>
        public Fill2dIpp(Image2d input, Image2d output) : base(input, output)
        {
        }

        /// <summary>
        /// Gets or sets the value of grayscale images or red channel of color images.
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// Gets or sets the value of green channel.
        /// </summary>
        public double ValueG { get; set; }

        /// <summary>
        /// Gets or sets the value of blue channel.
        /// </summary>
        public double ValueB { get; set; }

        /// <summary>
        /// Fills an ROI with a constant value.
        /// </summary>
        /// <param name="imageInput1">The image containing the ROI to be filled.</param>
        /// <param name="value">The value to fill the ROI with.</param>
        public static void Execute(Image2d imageInput1, double value)
        {
            // For example, Execute(image, 128) calls the three-value overload as (128, 128, 128).
            Execute(imageInput1, value, value, value);
        }

        /// <summary>
        /// Fills an ROI with a constant value.
        /// </summary>
        /// <param name="imageInput1">The image containing the ROI to be filled.</param>
        /// <param name="value1">The value of grayscale images or red channel of color images.</param>
        /// <param name="value2">The green value of color images.</param>
        /// <param name="value3">The blue value of color images.</param>
        public static void Execute(Image2d imageInput1, double value1, double value2, double value3)
        {
            imageInput1.BeginAccess();

            try
            {
                // Width and height define the filled region, starting at the buffer returned by
                // GetDataBufferAtOffset.
                IppPrimitives.Fill(imageInput1.PixelType, imageInput1.GetDataBufferAtOffset(), imageInput1.Stride, value1, value2, value3, imageInput1.Width, imageInput1.Height);
            }
            finally
            {
                imageInput1.EndAccess();
            }
        }

        /// <summary>
        /// Executes the effort.
        /// </summary>
        public override void Execute()
        {
            // Writes into Input and never uses Output. ValueG and ValueB stay at 0 unless set, so
            // setting only Value passes (Value, 0, 0).
            Execute(Input, Value, ValueG, ValueB);
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }
    }
}
