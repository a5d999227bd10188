/*
 * Configures and runs a Haar gradient computation that turns a Gray32Float input into an x
 * gradient image (Output1) and a y gradient image (Output2). Both Execute overloads open data
 * access on all three images, pass the raw data to ExecuteOnData, and end access in finally.
 * StepSize is used by that computation and also sets the equal border on all sides reported by
 * GetBorder2d.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System.Windows;

    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using CyriTix.Primitives;

    /// <summary>
    /// Computes the Haar gradients in x and y of an image.
    /// </summary>
    public partial class HaarGradient2d : ImageProcessingPrimitive
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(HaarGradient2d));

        /// <summary>
        /// The number of pixels to smooth.
        /// </summary>
        private int stepSize = 3;

        /// <summary>
        /// Initializes a new instance of the <see cref="HaarGradient2d"/> class.
        /// </summary>
        /// <param name="input">
        /// The input.
        /// </param>
        /// <param name="output1">The output 1.</param>
        /// <param name="output2">The output 2.</param>
        public HaarGradient2d(Image2d input, Image2d output1, Image2d output2)
        {
            // Only the references are stored, and nothing is checked until Execute runs.
            this.Input = input;
            this.Output1 = output1;
            this.Output2 = output2;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HaarGradient2d"/> class.
        /// </summary>
        /// <remarks>
        /// Sets <see cref="Input"/>, <see cref="Output1"/>, <see cref="Output2" />, <see cref="StepSize"/> to their default values.
        /// </remarks>
        /// <seealso cref="StepSize"/>
        public HaarGradient2d()
        {            
        }

        /// <summary>
        /// Gets or sets the input Image.
        /// </summary>
        public Image2d Input { get; set; }

        /// <summary>
        /// Gets or sets the output Image. Stores the <c>X-HaarGradient(StepSize)</c>
        /// </summary>
        public Image2d Output1 { get; set; }

        /// <summary>
        /// Gets or sets the output Image. Stores the <c>Y-HaarGradient(StepSize)</c>
        /// </summary>
        public Image2d Output2 { get; set; }

        /// <summary>
        /// Gets or sets the average length.
        /// </summary>
        public int StepSize
        {
            get
            {
                return this.stepSize;
            }

            set
            {
                this.stepSize = value;
            }
        }

        /// <summary>
        /// Main execute method.
        /// </summary>
        public override void Execute()
        {
            // Access begins in the order input, Output1, Output2, and the finally block ends all
            // three even when ExecuteOnData throws.
            this.Input.BeginAccess();
            this.Output1.BeginAccess();
            this.Output2.BeginAccess();
            try
            {
                this.ExecuteOnData(this.Input.Data, this.Output1.Data, this.Output2.Data);
            }
            finally
            {
                this.Input.EndAccess();
                this.Output1.EndAccess();
                this.Output2.EndAccess();
            }
        }

        /// <summary>
        /// Main execute method.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="output">The output.</param>
        /// <param name="output2">The output2.</param>
        public void Execute(Image2d input, Image2d output, Image2d output2)
        {
            // This overload works on the images it is given and ignores the Input, Output1 and
            // Output2 properties.
            input.BeginAccess();
            output.BeginAccess();
            output2.BeginAccess();
            try
            {
                this.ExecuteOnData(input.Data, output.Data, output2.Data);
            }
            finally
            {
                input.EndAccess();
                output.EndAccess();
                output2.EndAccess();
            }
        }

        /// <summary>
        /// Returns whether the primitive supports the given pixel type.
        /// </summary>
        /// <param name="pixelType">The pixel type.</param>
        /// <returns>
        /// True if the given pixel type is supported. (Gray32Float).
        /// </returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray32Float;
        }

        /// <summary>
        /// Returns the necessary input enlargement overlap.
        /// <remarks>
        /// <para>The output will then be produced completely, that is, pixel that cannot be produced due to "cliffs" at the image borders will
        /// be excluded.</para>
        /// </remarks>
        /// </summary>
        /// <returns>The necessary input enlargement <see cref="Image2dBorder" />.</returns>
        public override Image2dBorder GetBorder2d()
        {
            // The border equals StepSize on every side. For example, StepSize 3 gives a border of
            // 3 on the left, top, right and bottom.
            return new Image2dBorder(this.stepSize, this.stepSize, this.stepSize, this.stepSize);
        }
    }
}
