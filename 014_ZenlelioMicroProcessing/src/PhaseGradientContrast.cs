/*
 * Computes a phase gradient contrast over whole images by cutting the left input, or its region of
 * interest, into 2D tiles and processing each tile in parallel with a fresh
 * PhaseGradientContrast2d. Each tile's results are assembled into Output. The right input is read
 * at the tile's bounds shifted by the global offset between the two inputs' bounds. Whenever a new
 * left image is assigned, UpdateMetadata re-derives the Factor and Offset defaults from its pixel
 * type. ExecuteCore dereferences InputLeft, InputRight and Output, so all three must be set before
 * it runs.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Calculates a phase gradient contrast image from a left and a right input image.
    /// </summary>
    [Function("PhaseGradientContrast")]
    [ImageProcessing(2, 1, AffectedImageParts.Pixels, CanProcessMultiBlockImages = true, CanProcessRois = true)]
    [PreviewProvider(typeof(RoiBoundsPreviewProvider))]
    public class PhaseGradientContrast : FunctionBase, IDynamicMetadata
    {
        private IImage inputLeft;
        /// <summary>
        /// Set only when a different, non-null left image is assigned, and cleared by
        /// UpdateMetadata, so the defaults are recomputed once per new image rather than on every
        /// metadata refresh.
        /// </summary>
        private bool imageChanged;

        public PhaseGradientContrast()
        {
            // Offset keeps the double default of 0.0, so a fresh instance starts with the same
            // pair that UpdateMetadata picks for float images.
            this.Factor = 1.0;       
        }

        /// <summary>
        /// Gets or sets the input image left object.
        /// </summary>
        /// <value>The input.</value>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage InputLeft
        {
            get { return this.inputLeft; }
            set 
            {
                // Reassigning the same image leaves the flag untouched, and assigning null clears
                // it, so UpdateMetadata never reads PixelType from a null image.
                if (value != this.inputLeft)
                {
                    this.imageChanged = value != null;
                    this.inputLeft = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the input image right object.
        /// </summary>
        /// <value>The input2.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage InputRight { get; set; }

        /// <summary>
        /// Gets or sets the output image object.
        /// </summary>
        /// <value>The output.</value>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output { get; set; }

        /// <summary>
        /// Multiplication factor. Default 1.0, range is 0 ... 65535.
        /// </summary>
        /// <value>The multiplication factor.</value>
        /// <encodable>
        /// Default: 1.0
        /// Range: 0 ... 65535
        /// </encodable>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        [ValueRange(MinInclusive = 0, MaxInclusive = 65535, LargeStep = 64, SmallStep = 1)]
        public double Factor { get; set; }

        /// <summary>
        /// Offset factor. Default 0.0, range is -2.0 ... 2.0.
        /// </summary>
        /// <value>The offset factor.</value>
        /// <encodable>
        /// Default: 0.0
        /// Range: -2.0 ... 2.0
        /// </encodable>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        [ValueRange(MinInclusive = -2.0, MaxInclusive = 2.0, LargeStep = 0.2, SmallStep = 0.1)]
        public double Offset { get; set; }

        /// <summary>
        /// Runs the default derivation at most once per left-image change and also overwrites the
        /// user's current Factor and Offset with the new defaults.
        /// </summary>
        void IDynamicMetadata.UpdateMetadata()
        {
            if (this.imageChanged)
            {
                this.imageChanged = false;

                // determine the default factor and offset
                if (PixelHelper.GetIsInteger(this.InputLeft.PixelType))
                {
                    // For integer pixels the ratio (right-left)/(right+left) lies in -1..1, so
                    // Offset 1 shifts it to 0..2 and a Factor of half the maximum value M maps
                    // ratios of -1, 0 and 1 to 0, M/2 and M.
                    this.Offset = 1.0;
                    this.Factor = 0.5 * PixelHelper.GetMaxValue(this.InputLeft.PixelType);
                }
                else
                {
                    // Float output keeps the raw ratio in -1..1, unshifted and unscaled.
                    this.Offset = 0.0;
                    this.Factor = 1.0;
                }
                // Publishes the chosen values as the metadata defaults so that resetting a
                // parameter returns to the type-dependent value.
                this.Metadata["Offset"].DefaultValue = this.Offset;
                this.Metadata["Factor"].DefaultValue = this.Factor;
            }
        }

        private void CheckData()
        {
            if (this.InputLeft == null)
            {
                throw ProcessingExceptionHelper.MissingInput(this.Name);
            }
            if (this.InputRight == null)
            {
                throw ProcessingExceptionHelper.MissingInput(this.Name, 1);
            }
            if (this.Output == null)
            {
                throw ProcessingExceptionHelper.MissingOutput(this.Name);
            }
        }

        /// <summary>
        /// Returns the region of interest used for processing.
        /// </summary>
        /// <value>The region of interest used for processing.</value>
        public SubsetBounds RoiBounds { get; set; }

        protected override void ExecuteCore()
        {
            this.CheckData();
            ISplittingStrategy splity = SplittingStrategyFactory.Default.GetSubblockSplittingStrategy2d().WithAutoCropping();
            // One recycling factory serves all tiles; released images go back to it for reuse, and
            // Clear at the end discards what is left.
            var factory = new Image2dFactory(new RecyclingImageXdManager());
           
            BoundsTransform boundsTransformInputRight = new BoundsTransform(ThirdProcessingDimension.ImageIndex);
            // The right image's tile bounds are taken from the left tile's bounds moved by the
            // offset between the two inputs' global bounds.
            boundsTransformInputRight.SetGlobalOffset(this.InputLeft.Bounds, this.InputRight.Bounds);

            BoundsTransform boundsTransformOutput = new BoundsTransform(ThirdProcessingDimension.ImageIndex);
            boundsTransformOutput.SetGlobalOffset(this.InputLeft.Bounds, this.Output.Bounds);

            var outputAssembler = CopyPixelsOutputAssembler.GetOutputAssembler(this.Output.CreateAccessor(), !factory.IsRecycling);
            // ToArray fixes the tile count for progress weighting and lets Parallel.For index
            // tiles directly.
            ImageAccessor[] accessors = splity.Split(this.InputLeft.CreateAccessor(this.RoiBounds ?? this.InputLeft.Bounds)).ToArray();

            int countAccessors = accessors.Length;

            // Each finished tile adds this share of the percentage; for example, four tiles give
            // 25 each, so progress reaches 100 only when all tiles complete.
            double weight = 100.0 / countAccessors;
            int progress = 0;

            Parallel.For(0, countAccessors, (index) =>
            {
                // A new primitive per tile keeps parallel tiles from sharing inputs or outputs;
                // UseIpp is not set here, so it stays false and the primitive takes its managed
                // path.
                var primitive = new PhaseGradientContrast2d()
                {
                    Factor = (float)this.Factor,
                    Offset = (float)this.Offset,
                    ExecuteSite = this,
                };

                var acc = accessors[index];

                // A tile skipped on cancellation never reaches the output assembler, so its area
                // of Output is left unwritten.
                if (this.CancellationPending) { return; }

                SubsetBounds bounds = acc.Bounds;
                var accessorInputRight = this.InputRight.CreateAccessor(boundsTransformInputRight.Transform(bounds));
               
                // The left and right lists are indexed together below, so both accessors must
                // yield the same number of images.
                var inputsLeft = factory.CreateInputImages(acc, primitive.SupportsInputPixelType, Image2dBorder.Empty).ToArray();
                var inputsRight = factory.CreateInputImages(accessorInputRight, primitive.SupportsInputPixelType, Image2dBorder.Empty).ToArray();
                var outputs = factory.CreateOutputImages(inputsLeft, Image2dInitializeModes.Extent).ToArray();

                // Cancellation can stop this loop part way, and the partly filled outputs are
                // still handed to the assembler.
                for (int i = 0; i < inputsLeft.Length && !this.CancellationPending; ++i)
                {
                    primitive.InputLeft = inputsLeft[i];
                    primitive.InputRight = inputsRight[i];
                    primitive.Output = outputs[i];

                    primitive.Execute();

                    // Inputs are returned to the recycler right after their plane is processed, so
                    // later tiles can reuse the buffers.
                    factory.Release(inputsLeft[i]);
                    factory.Release(inputsRight[i]);
                }

                // copy the output
                outputAssembler.Add(outputs, boundsTransformOutput.Transform(bounds));

                // Outputs can be released only here, after the assembler has received them.
                factory.Release(outputs);

                Interlocked.Increment(ref progress);

                this.ProgressPercentage = (int)(progress * weight);
            });

            // Runs after Parallel.For returns, so no tile is still using factory images.
            factory.Clear();
        }
    }
}
