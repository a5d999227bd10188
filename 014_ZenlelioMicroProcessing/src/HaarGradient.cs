/*
 * Produces two gradient images from one input by binning StepSize pixels, leaving the work to
 * HaarGradient2d. Input, Output1 and Output2 are views onto the first input slot and the first two
 * output slots created by the constructor. Each 2D execution sizes both outputs like the input as
 * 32-bit float, then runs a primitive configured with the current StepSize. The border comes from
 * a primitive built the same way.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Bin stepsize-number of pixels and report horizontal and vertical gradient as corner values in of a new image 
    /// </summary>
    [Function("HaarGradient", "Produces a simple gradient image by binning stepsize-number of pixels.")]
    public class HaarGradient : ImageProcessingFunction
    {
        /// <summary>
        /// Initializes a new instance of the HaarGradient class.
        /// </summary>
        public HaarGradient()
        {
            // StepSize defaults to 3, and metadata limits it to 1 through 100.
            StepSize = 3;
            // One input slot and two output slots are added, so Input, Output1 and Output2 can
            // address positions 0, 0 and 1.
            this.InputImages.Add(null);
            this.OutputImages.Add(null);
            this.OutputImages.Add(null);
            Metadata.Add(new FunctionPropertyMetadata("StepSize", new RangeMetadata(1, 100, 1)));
        }

        #region Function properties...

        /// <summary>
        /// Gets or sets the input IImage.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Input
        {
            get
            {
                return InputImages[0];
            }
            set
            {
                InputImages[0] = value;
            }
        }

        /// <summary>
        /// Gets or sets the output IImage.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output1
        {
            get
            {
                return OutputImages[0];
            }
            set
            {
                OutputImages[0] = value;
            }
        }

        /// <summary>
        /// Gets or sets the output IImage.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output2
        {
            get
            {
                return OutputImages[1];
            }
            set
            {
                OutputImages[1] = value;
            }
        }

        /// <summary>
        ///   Gets or sets the stepsize to use for Haar gradient.
        /// </summary>
        [FunctionProperty]
        public int StepSize { get; set; }

        #endregion

        #region Public methods...

        #region ImageProcessingFunction Overrides...
        
        /// <summary>
        /// Determines whether this instance can process the specified pixel type.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Pixel-type support is taken from the primitive that does the work.
            return new HaarGradient2d().SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Executes two-dimensionally.
        /// </summary>
        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            HaarGradient2d primitive = Get2dPrimitive();

            // Both outputs take the input's full width and height as 32-bit float before the
            // primitive writes to them.
            outputs2d[0].Initialize(inputs2d[0].Width, inputs2d[0].Height, PixelType.Gray32Float);
            outputs2d[1].Initialize(inputs2d[0].Width, inputs2d[0].Height, PixelType.Gray32Float);

            // execute
            primitive.ExecuteSite = ExecuteSite;
            // The input, Output1 and Output2 are passed in that order.
            primitive.Execute(inputs2d[0], outputs2d[0], outputs2d[1]);
            primitive.ExecuteSite = null;
        }

        /// <summary>
        /// Returns border size.
        /// </summary>
        protected override Image2dBorder GetBorder2d()
        {
            // The border comes from a primitive carrying the current StepSize.
            return Get2dPrimitive().GetBorder2d();
        }

        #endregion

        #endregion

        #region Internal and private methods...

        /// <summary>
        /// Get two-dimensional image processing primitive with respect to parameter values.
        /// </summary>
        private HaarGradient2d Get2dPrimitive()
        {
            HaarGradient2d primitive = new HaarGradient2d();
            // Only StepSize is copied; a new primitive is built for each call.
            primitive.StepSize = StepSize;

            return primitive;
        }
        #endregion
    }

}
