/*
 * Computes a Gaussian derivative with one primitive run twice. Pass 0 smooths across the chosen
 * direction with the derivative off, and pass 1 differentiates along Dimension with it on. A pass
 * counter, reset in pre-execute and advanced after each core execution, makes the base class
 * repeat until two passes are done. From the second pass on, the output accessor is read as input,
 * so the derivative sees the smoothed image. UpdateMetadata widens the sigma range beyond its
 * constructor limits.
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
    /// Function for the calculation of gaussian derivatives.
    /// </summary>
    [Function("GaussianDerivative")]
    public class GaussianDerivative : MultiDimensionalIPFunction1In1Out
    {
        /// <summary>
        /// Current pass.
        /// </summary>
        private int pass;

        /// <summary>
        /// Number of passes (2D GD can separated into pairs of 1D).
        /// </summary>
        private int nPasses;

        /// <summary>
        /// Initializes a new instance of the GaussianDerivative class.
        /// </summary>
        public GaussianDerivative()
        {
            // Defaults are Resolution 1, sigma 2.5 and a derivative along X.
            Resolution = 1;
            SigmaValue = 2.5f;
            Dimension = ProcessingDimensions.X;

            // Sigma starts limited to 0.5 through 128; UpdateSigmaUI later raises the maximum.
            Metadata.Add(new FunctionPropertyMetadata("SigmaValue", new RangeMetadata(0.5, 128.0, 0.1)));
            Metadata.Add(new FunctionPropertyMetadata("Resolution", new RangeMetadata(0.1, 100.0, 0.1)));

            MetadataListItemCollection dimensionList = new MetadataListItemCollection();
            dimensionList.Add(new MetadataListItem(ProcessingDimensions.X, "X"));
            dimensionList.Add(new MetadataListItem(ProcessingDimensions.Y, "Y"));
            Metadata.Add(new FunctionPropertyMetadata("Dimension", dimensionList));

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

        /// <summary>
        /// Gets or sets the Resolution.
        /// </summary>
        [FunctionProperty]
        public float Resolution { get; set; }
        #endregion

        #region Public methods...

        /// <summary>
        /// Determines whether this instance can process the specified pixel type.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Pixel support comes from the same primitive type that Execute2d runs.
            return new GaussianDerivativePrimitive().SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Updates the metadata, including the range of the sigma parameter.
        /// </summary>
        public override void UpdateMetadata()
        {
            base.UpdateMetadata();
            // Runs after the base update, so its sigma settings are the last ones applied.
            UpdateSigmaUI();
        }

        #region MultiDimensionalIPFunction Overrides...

        /// <summary>
        /// Executes onetime operation before execution.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();

            // Resetting the counter makes each run start with the smoothing pass, and every run
            // has exactly two passes.
            pass = 0;
            nPasses = 2;
        }

        /// <summary>
        /// Executes onetime operation after each execution.
        /// </summary>
        protected override void PostExecuteCoreOverride()
        {
            base.PostExecuteCoreOverride();

            // Advances after every core execution, so the next Execute2d runs the derivative pass.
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
            // From pass 1 on, the output accessor serves as input, so the derivative reads the
            // smoothed result of pass 0.
            ImageAccessor inputAccessor = pass > 0 ? outputImageAccessor : inputImageAccessor;
            base.ExecuteImageAccessor2d(inputAccessor, outputImageAccessor);
        }

        /// <summary>
        /// Executes two-dimensionally.
        /// </summary>
        protected override void Execute2d(CyriTix.Primitives.Image2d input, Image2d output, TileContext tileContext)
        {
            // Each pass sets the output to the input's size as 32-bit float.
            output.Initialize(input.Width, input.Height, PixelType.Gray32Float);
            ProcessingDimensions pass2ndDirection = ProcessingDimensions.Y;

            // The smoothing direction is perpendicular to Dimension. Example: Dimension Y makes
            // pass 0 smooth along X.
            if (Dimension == ProcessingDimensions.Y)
            {
                pass2ndDirection = ProcessingDimensions.X;
            }

            // A new primitive carries sigma, Resolution and Dimension. The branch below changes
            // only its direction and derivative flag.
            GaussianDerivativePrimitive primitive = Get2dPrimitive();

            if (pass == 0)
            {
                // Pass 0 is pure smoothing across the derivative direction.
                primitive.Dimension = pass2ndDirection;
                primitive.UseDerivative = false;
            }
            else
            {
                // Pass 1 takes the derivative along the requested direction.
                primitive.Dimension = Dimension;
                primitive.UseDerivative = true;
            }

            primitive.ExecuteSite = ExecuteSite;
            primitive.Execute(input, output);
            primitive.ExecuteSite = null;
        }
        #region FunctionBase Override...

        /// <summary>
        /// Returns primitive.
        /// </summary>
        /// <returns></returns>
        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // Returns a primitive with this function's Dimension, without the per-pass changes
            // that Execute2d makes.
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
        private GaussianDerivativePrimitive Get2dPrimitive()
        {
            return new GaussianDerivativePrimitive
                    {
                        SigmaValue = SigmaValue,
                        Resolution = Resolution,
                        Dimension = Dimension
                    };
        }

        /// <summary>
        /// Updates the UI of sigma parameter;
        /// </summary>
        private void UpdateSigmaUI()
        {
            RangeMetadata metadata = Metadata.GetValueMetadata<RangeMetadata>("SigmaValue");
            // Raises the sigma maximum from 128 to 100000 with a step of 0.1; the minimum of 0.5
            // stays.
            metadata.SmallChange = 0.1;
            metadata.Maximum = 100000; 
        }
        #endregion
    }
}
