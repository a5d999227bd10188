/*
 * Wraps ParallelHaarGradientMagnitude2d as a processing function with one input, one output and a StepSize
 * property. Every query and execution builds a fresh primitive from the current StepSize, so the
 * border reported to the framework and the filter that runs always use the same step. Execute2d
 * sizes the output to the input as Gray32Float, hands the execute site to the primitive for the
 * duration of the call, and then clears it.
 */
namespace Zenlelio.Micro.Processing
{
    using CyriTix;
    using Zenlelio.Micro.Processing.Ipp;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Processing function that computes the Haar-gradient magnitude. Faster than the Sobel
    /// operator for larger filter sizes.
    /// </summary>
    [Function(
        "HaarGradientMagnitude", "Produces a simple gradient magnitude image by binning stepsize-number of pixels.")]
    public class HaarGradientMagnitude : ImageProcessingFunction1In1Out
    {
        /// <summary>
        /// Default contructor.
        /// </summary>
        public HaarGradientMagnitude()
        {
            // The default of 1 matches the lower end of the 1 to 100 range (step 1) declared in
            // the metadata below.
            this.StepSize = 1;

            // One null slot each reserves the single input and single output position of this
            // function.
            this.InputImages.Add(null);
            this.OutputImages.Add(null);

            this.Metadata.Add(new FunctionPropertyMetadata(
                "StepSize", new RangeMetadata(1, 100, 1)));
        }

        /// <summary>
        /// Gets or sets the step_size.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int StepSize { get; set; }

        /// <summary>
        /// The supports input pixel type.
        /// </summary>
        /// <param name="pixelType">
        /// The pixel type.
        /// </param>
        /// <returns>
        /// the input image pixel type which is supported by this function.
        /// </returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Supported pixel types come from a fresh primitive, so they always match what
            // Execute2d will run.
            return new Primitives.ParallelHaarGradientMagnitude2d().SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Executes the gradient magnitude 2d function.
        /// </summary>
        /// <param name="input2d">Input image.</param>
        /// <param name="output2d">Output image.</param>
        /// <param name="tileContext">Tile context.</param>
        protected override void Execute2d(Imaging.Primitives.Image2d input2d, Imaging.Primitives.Image2d output2d, TileContext tileContext)
        {
            // set up
            var haarGrad = this.Get2dPrimitive();
            // The output is reinitialized to the input's size as Gray32Float before the primitive
            // writes into it.
            output2d.Initialize(input2d.Width, input2d.Height, PixelType.Gray32Float);

            // execute
            haarGrad.ExecuteSite = this.ExecuteSite;
            // The execute site is set only for this call and reset to null on normal return.
            haarGrad.Execute(input2d, output2d);
            haarGrad.ExecuteSite = null;
        }

        /// <summary>
        /// Returns the necessary overlap for the 2D-function.
        /// </summary>
        /// <returns>
        /// Necessary input enlargement overlap.
        /// </returns>
        protected override Imaging.Primitives.Image2dBorder GetBorder2d()
        {
            // The border comes from a primitive built with the same StepSize that Execute2d uses.
            return this.Get2dPrimitive().GetBorder2d();
        }

        /// <summary>
        /// Gets the underlying 2d primitive.
        /// </summary>
        /// <returns>
        /// Underlying primitive .
        /// </returns>
        private Primitives.ParallelHaarGradientMagnitude2d Get2dPrimitive()
        {
            return new Primitives.ParallelHaarGradientMagnitude2d { StepSize = this.StepSize };
        }
    }
}
