/*
 * Computes a Gaussian derivative in two separable passes. Pass 0 smooths with Gauss1d across the
 * chosen direction. Pass 1 applies the recursive derivative primitive along Dimension to that
 * smoothed result. The pass counter is reset in pre-execute and raised after each core execution,
 * and the base class repeats while it is below 2. The getDerivativePrimitive field decides which
 * primitive Get2dPrimitive builds, and Execute2d sets it before each build.
 */
#region Using directives

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

#endregion

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Function for the gaussian derivatives using recursive filters.
    /// </summary>
    [Function("GaussianDerivativeIIR")]
    public class GaussianDerivativeIIR : MultiDimensionalIPFunction1In1Out
    {
        /// <summary>
        /// Current pass.
        /// </summary>
        private int pass;

        /// <summary>
        /// Number of passes (2D IIR can separated into pairs of 1D).
        /// </summary>
        private int nPasses;

        /// <summary>
        /// Indicates if derivative should be taken.
        /// </summary>
        private bool getDerivativePrimitive = true;
        /// <summary>
        /// Initializes a new instance of the GaussianDerivative class.
        /// </summary>
        public GaussianDerivativeIIR()
        {
            // Sigma defaults to 2.5 and the derivative direction to X. Metadata limits sigma to
            // 0.5 through 128 and Dimension to X or Y.
            SigmaValue = 2.5f;
            Dimension = ProcessingDimensions.X;

            Metadata.Add(new FunctionPropertyMetadata("SigmaValue", new RangeMetadata(0.5, 128.0, 0.1)));

            MetadataListItemCollection dimensionList = new MetadataListItemCollection();
            dimensionList.Add(new MetadataListItem(ProcessingDimensions.X, "X"));
            dimensionList.Add(new MetadataListItem(ProcessingDimensions.Y, "Y"));
            Metadata.Add(new FunctionPropertyMetadata("Dimension", dimensionList));

            // One input slot and one output slot are registered for the single-input,
            // single-output base class.
            InputImages.Add(null);
            OutputImages.Add(null);
        }

        #region Function properties...

        /// <summary>
        /// Gets or sets the process dimension.
        /// </summary>
        [FunctionProperty]
        public ProcessingDimensions Dimension { get; set; }

        /// <summary>
        /// Gets or sets the GaussianSigma.
        /// </summary>
        [FunctionProperty]
        public float SigmaValue { get; set; }

        #endregion

        #region Public methods...

        /// <summary>
        /// Determines whether this instance can process the specified pixel type.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Pixel support is checked against the non-recursive GaussianDerivativePrimitive.
            return new GaussianDerivativePrimitive().SupportsInputPixelType(pixelType);
        }

        #region MultiDimensionalIPFunction Overrides...

        /// <summary>
        /// Executes onetime operation before execution.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();

            // Resetting the counter makes each run start with the smoothing pass; nPasses fixes
            // every run at two passes.
            pass = 0;
            nPasses = 2;
        }

        /// <summary>
        /// Executes onetime operation after each execution.
        /// </summary>
        protected override void PostExecuteCoreOverride()
        {
            base.PostExecuteCoreOverride();

            // Advances after every core execution, moving from smoothing to the derivative.
            pass++;
        }

        /// <summary>
        /// Determines whether processing has to be repeated.
        /// </summary>
        protected override bool MustRepeatExecuteCoreOverride()
        {
            // Example: after pass 0, pass is 1 and processing repeats. After pass 1, pass is 2 and
            // processing stops.
            return pass < nPasses;
        }

        /// <summary>
        /// Executes the image accessor2d.
        /// </summary>
        /// <param name="inputImageAccessor">Input accessor.</param>
        /// <param name="outputImageAccessor">Output accessor.</param>
        protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            // From pass 1 on, the output accessor is read as input, so the derivative works on the
            // smoothed image instead of the original.
            ImageAccessor inputAccessor = pass > 0 ? outputImageAccessor : inputImageAccessor;
            base.ExecuteImageAccessor2d(inputAccessor, outputImageAccessor);
        }

        /// <summary>
        /// Executes two-dimensionally.
        /// </summary>
        protected override void Execute2d(CyriTix.Primitives.Image2d input, Image2d output, TileContext tileContext)
        {
            // Each pass sets the output to the input's size as 32-bit float, the only type Gauss1d
            // accepts.
            output.Initialize(input.Width, input.Height, PixelType.Gray32Float);
            ProcessingDimensions pass2ndDirection = ProcessingDimensions.Y;

            // Smoothing runs along the direction not being differentiated. Example: Dimension X
            // smooths along Y first, and Dimension Y smooths along X.
            if (Dimension == ProcessingDimensions.Y)
            {
                pass2ndDirection = ProcessingDimensions.X;
            }

            if (pass == 0)
            {
                // The flag must be set before Get2dPrimitive is called, because that method
                // chooses the type from it and the cast depends on the choice.
                getDerivativePrimitive = false;
                Gauss1d primitive = (Gauss1d)Get2dPrimitive();
                // Replaces the Dimension that Get2dPrimitive copied from this function with the
                // perpendicular direction.
                primitive.Dimension = pass2ndDirection;

                // execute
                primitive.ExecuteSite = ExecuteSite;
                primitive.Execute(input, output);
                primitive.ExecuteSite = null;
            }
            else
            {
                // Switches back to the recursive derivative primitive, which differentiates along
                // Dimension.
                getDerivativePrimitive = true;
                GaussianDerivativeIIRPrimitive primitive = (GaussianDerivativeIIRPrimitive)Get2dPrimitive();
                primitive.Direction = Dimension;

                // execute
                primitive.ExecuteSite = ExecuteSite;
                primitive.Execute(input, output);
                primitive.ExecuteSite = null;
            }
        }
        #region FunctionBase Override...

        /// <summary>
        /// Returns primitive.
        /// </summary>
        /// <returns></returns>
        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // Returns whichever primitive the current flag selects. The flag starts true, so
            // before any pass this is the derivative primitive.
            return Get2dPrimitive();
        }

        #endregion

        #endregion

        #endregion

        #region Internal and private methods...

        /// <summary>
        ///Get two-dimensional image processing primitive with respect to parameter values.
        /// </summary>
        /// <returns></returns>
        private ImageProcessingPrimitive Get2dPrimitive()
        {
            // Both primitives get this function's sigma and Dimension; Execute2d adjusts the
            // direction for the smoothing pass.
            if (getDerivativePrimitive)
            {
                return new GaussianDerivativeIIRPrimitive
                {
                    SigmaValue = SigmaValue,
                    Direction = Dimension
                };
            }
            return new Gauss1d()
                                  {
                                      Sigma = SigmaValue,
                                      Dimension = Dimension
                                  };
        }
        #endregion
    }
}
