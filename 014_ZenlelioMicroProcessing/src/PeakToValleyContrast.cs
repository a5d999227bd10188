/*
 * Computes a peak-to-valley contrast image from a z range of the input stack and records the
 * lowest and highest values produced across a whole run. The function only holds settings: each
 * block, and each pixel-type or border query, builds a fresh PeakToValleyContrast3d from the
 * current property values through GetPrimitive. A run starts in PreExecuteOverride, which resets
 * the min/max trackers. It then passes through ExecuteImageAccessorArray, which sends both 2D and
 * 3D input down the same 3D path, where the block shape follows ViewDirection. It ends in
 * Execute3d, once per block, which writes a Double output block and folds that block's extremes
 * into minimumValue and maximumValue. UpdateMetadata keeps the z range limits in step with the
 * depth of the current input.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// This function is used to compute the peak to valley contrast. It further performs normalization, as per
    /// the normalization mode that has been set (see the PeakToValleyContrastNormalization enum).
    /// </summary>
    [Function("PeakToValleyContrast", "Runs the peak to valley contrast algorithm.")]
    public class PeakToValleyContrast : ImageProcessingFunction1In1Out, Components.IDynamicMetadata
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PeakToValleyContrast"/> class.
        /// </summary>
        public PeakToValleyContrast()
        {
            // Exactly one input and one output document are kept, and the execute paths read and
            // write only index 0.
            this.InputImages.Clear();
            this.InputImages.Add(new ImageDocument());

            this.OutputImages.Clear();
            this.OutputImages.Add(new ImageDocument());

            // These 4096-slice upper limits hold until UpdateMetadata replaces them with the real
            // depth of the input.
            this.Metadata.Add(new FunctionPropertyMetadata("StartZ", new RangeMetadata(0, 4096, 1)));
            this.Metadata.Add(new FunctionPropertyMetadata("SizeZ", new RangeMetadata(1, 4096, 1)));
            this.Metadata.Add(new FunctionPropertyMetadata("KernelSize", new RangeMetadata(1, 11, 5)));

            this.ViewDirection = Primitives.ViewDirection.ZView;
            this.StartZ = 0;
            this.SizeZ = 1;
            this.KernelSize = 5;

            // NaN marks that no run has happened yet; PreExecuteOverride replaces these with
            // sentinel values before any block is processed.
            this.minimumValue = float.NaN;
            this.maximumValue = float.NaN;

            // The BlockMode set here is only a starting value, because ExecuteImageAccessor3dArray
            // sets it again from ViewDirection on every run.
            this.TileMode = Image2dTileMode.YLines3x3;
            this.BlockMode = Image3dTileMode.Full3x3x3;
            this.UseTiling = true;

            this.CanRoiProcessing = true;
        }
        #region Public IPPrimitive properties

        /// <summary>
        /// This property sets and returns for the orientation of the viewing direction whether it is
        /// ZView(x-y plane) or YView (x-z plane) or XView (y-z plane).
        /// </summary>
        [FunctionProperty]
        public Primitives.ViewDirection ViewDirection { get; set; }

        /// <summary>
        /// This property sets and returns the index of the z-slice from
        /// where the peak to valley contrast calculation is supposed to start.
        /// </summary>
        [FunctionProperty]
        public int StartZ { get; set; }

        /// <summary>
        /// This property sets and returns for the number of z-slices over which
        /// the Peak to valley contrast needs to be calculated.
        /// </summary>
        [FunctionProperty]
        public int SizeZ { get; set; }

        /// <summary>
        /// This property sets and returns the kernel size of h varying between 1 x 1 x 1 i.e. 1
        /// and 11 x 11 x 11 i.e. 11.
        /// </summary>
        [FunctionProperty]
        public int KernelSize { get; set; }

        /// <summary>
        /// This property sets and returns the nature of normalization to be performed, the default meaning that
        /// the normalization has to be performed with respect to old min and mold max pixels computed after
        /// the peak-to-valley computation i.e. SumOfPeaks and SumOfValleys.
        /// </summary>
        public PeakToValleyContrast3d.PeakToValleyContrastNormalization Normalization { get; set; }

        /// <summary>
        /// This property sets and returns the Calculation mode for Peak to Valley contrast i.e.
        /// whether it has to be local or global.
        /// </summary>
        public PeakToValleyContrast3d.PeakToValleyMode CalculationMode { get; set; }

        /// <summary>
        /// This property sets and returns the dimension.
        /// </summary>
        public ImageDimension FrontalDimension
        {
            // PreExecuteOverride sets ProcessingDimension to XYZMapping at the start of every run,
            // so a value written here is replaced during execution.
            get { return base.ProcessingDimension; }
            set { base.ProcessingDimension = value; }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// These hold the extremes over all blocks of the latest run and are written only by
        /// PreExecuteOverride and Execute3d.
        /// </summary>
        private float minimumValue;
        private float maximumValue;

        /// <summary>
        /// Gets the minimum value.
        /// </summary>
        /// <value>The minimum value.</value>
        public float MinimumValue
        {
            get { return minimumValue; }
        }

        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        /// <value>The maximum value.</value>
        public float MaximumValue
        {
            get { return maximumValue; }
        }

        #endregion

        /// <summary>
        /// Checks the support of input images of certain pixel type.
        /// </summary>
        /// <param name="pixelType">The pixel type to be checked.</param>
        /// <returns>Retruns true for supported pixel types else returns false.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // A new primitive is built with the current settings, and the answer comes from that
            // primitive's own pixel-type rules.
            return GetPrimitive().SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// defines the border to be used in 3d tiling.
        /// </summary>
        /// <returns>Returns the border defined.</returns>
        protected override Image3dBorder GetBorder3d()
        {
            // The border comes from a primitive built with the current property values, so tiling
            // uses whatever border that primitive requests.
            return GetPrimitive().GetBorder3d();
        }

        /// <summary>
        /// Updates the metadata of the function based on a changed input.
        /// </summary>
        public virtual void UpdateMetadata()
        {
            // When there is no input, neither the metadata nor SizeZ is changed.
            SubsetBounds newBounds = (Input != null) ? Input.Bounds.Clone() : null;
            if (newBounds != null)
            {
                int maxSizeZ = GetMaxSizeZ(newBounds);

                // Update z-range
                RangeMetadata zRangeInputMetadata = Metadata.GetValueMetadata<RangeMetadata>("StartZ");
                // Example: an input 30 slices deep gives StartZ a range of 0 to 29 and gives SizeZ
                // a maximum of 30.
                zRangeInputMetadata.Maximum = maxSizeZ - 1;

                RangeMetadata zRangeOutputMetadata = Metadata.GetValueMetadata<RangeMetadata>("SizeZ");
                int oldMaximum = (int)zRangeOutputMetadata.Maximum;
                zRangeOutputMetadata.Maximum = maxSizeZ;

                // SizeZ is reset to the full depth only when the limit actually changes, so
                // repeated calls with the same input keep the chosen SizeZ. Example: on the first
                // call after construction the limit moves from 4096 to 30, so SizeZ becomes 30.
                if (oldMaximum != maxSizeZ)
                {
                    this.SizeZ = maxSizeZ;
                }
            }

        }

        /// <summary>
        /// Gets the maximum size in z of the specified bounds.
        /// </summary>
        /// <param name="newBounds">The bounds.</param>
        /// <returns>Returns the maximum size in z of the bounds.</returns>
        public int GetMaxSizeZ(SubsetBounds newBounds)
        {
            // Only the z size of the bounds is used, and ViewDirection is not consulted.
            return newBounds.SizeZ;
        }

        /// <summary>
        /// Called before <see cref="ExecuteOverride" /> is called.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            // Starting from the opposite extremes lets the first block's values replace them in
            // Execute3d. If no block runs, MinimumValue stays float.MaxValue and MaximumValue
            // stays float.MinValue.
            minimumValue = float.MaxValue;
            maximumValue = float.MinValue;
            ProcessingDimension = ImageDimension.Z;

            base.PreExecuteOverride();
        }

        /// <summary>
        /// When overridden initializes the output image documents.
        /// </summary>
        /// <param name="referenceImageDocument">The inputImageDocument.</param>
        /// <param name="outputImageDocument">The output image document.</param>
        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            // The as-cast yields null when the reference is not a wrapper. The output is always
            // Double with the reference bounds, whatever the input pixel type.
            SkipChannelsOutsideWrappedRegion(referenceImageDocument as ImageDocumentWrapper, outputImageDocument);
            outputImageDocument.Initialize(PixelType.Gray32Float, referenceImageDocument.Bounds);
        }

        /// <summary>
        /// Executes the <see cref="ImageAccessor">ImageAccessor</see>[] of this function.
        /// </summary>
        /// <param name="inputImageAccessorArray">The input image accessor array.</param>
        /// <param name="outputImageAccessorArray">The output image accessor array.</param>
        protected override void ExecuteImageAccessorArray(
        ImageAccessor[] inputImageAccessorArray,
        ImageAccessor[] outputImageAccessorArray)
        {
            // When no valid accessor is found, or the data has fewer than two dimensions, nothing
            // is executed and the trackers keep their reset values.
            ImageAccessor referenceImageAccessor = ImageProcessingFunction.FindValidImageAccessor(inputImageAccessorArray, outputImageAccessorArray);

            if (referenceImageAccessor != null)
            {
                if (referenceImageAccessor.Bounds.Dimensionality > 2)
                {
                    ExecuteImageAccessor3dArray(inputImageAccessorArray, outputImageAccessorArray);
                }
                else if (referenceImageAccessor.Bounds.Dimensionality == 2)
                {
                    ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
                }
            }
        }

        /// <summary>
        /// Executes an 2D <see cref="ImageAccessor">ImageAccessor</see> array.
        /// </summary>
        /// <param name="inputImageAccessor">The array of input <see cref="ImageAccessor">ImageAccessor</see>[].</param>
        /// <param name="outputImageAccessor">The array of output <see cref="ImageAccessor">ImageAccessor</see>[].</param>
        protected override void ExecuteImageAccessor2dArray(
            ImageAccessor[] inputImageAccessor,
            ImageAccessor[] outputImageAccessor)
        {
            // 2D data is sent down the 3D path so that it shares the view-dependent block mode and
            // the per-block primitive.
            ExecuteImageAccessor3dArray(inputImageAccessor, outputImageAccessor);
        }

        /// <summary>
        /// Executes a 3D <see cref="ImageAccessor">ImageAccessor</see> array.
        /// </summary>
        /// <param name="inputImageAccessor">The input image accessor.</param>
        /// <param name="outputImageAccessor">The output image accessor.</param>
        protected override void ExecuteImageAccessor3dArray(
            ImageAccessor[] inputImageAccessor,
            ImageAccessor[] outputImageAccessor)
        {
            // The block shape follows the view: full 3x3x3 neighbourhoods for ZView, Pencil3 for
            // YView and Pole3 for XView. Any other value keeps the previous BlockMode. This must
            // happen before the base call, which does the tiling.
            switch (ViewDirection)
            {
                case Primitives.ViewDirection.ZView:
                    BlockMode = Image3dTileMode.Full3x3x3;
                    break;
                case Primitives.ViewDirection.YView:
                    BlockMode = Image3dTileMode.Pencil3;
                    break;
                case Primitives.ViewDirection.XView:
                    BlockMode = Image3dTileMode.Pole3;
                    break;
            }

            base.ExecuteImageAccessor3dArray(inputImageAccessor, outputImageAccessor);
        }

        /// <summary>
        /// Executes the 3d image processing.
        /// </summary>
        /// <param name="input3d">The 3d input.</param>
        /// <param name="output3d">The 3d output.</param>
        /// <param name="blockContext">The tile context which contains block data used for tiling.</param>
        protected override void Execute3d(Image3d[] input3d, Image3d[] output3d, BlockContext blockContext)
        {
            // The output block takes the size of OutputBox and has no border, so it matches the
            // output region rather than the bordered input block.
            output3d[0].Initialize(blockContext.OutputBox.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth,
                PixelType.Gray32Float, Image3dBorder.Empty);

            // A fresh primitive is built per block, so its MinimumValue and MaximumValue cover
            // only this block and must be merged below.
            PeakToValleyContrast3d primitive = GetPrimitive();

            ExecuteSite.SetProgress(0, 100, "PeakToValleyContrast");
            primitive.Execute(input3d[0], output3d[0]);

            // Example: blocks reporting minima of 0.2 and then 0.1 leave minimumValue at 0.1. A
            // NaN from the primitive fails both comparisons and is ignored.
            if (primitive.MinimumValue < minimumValue)
            {
                minimumValue = primitive.MinimumValue;
            }
            if (primitive.MaximumValue > maximumValue)
            {
                maximumValue = primitive.MaximumValue;
            }
        }

        /// <summary>
        /// Gets the primitive.
        /// </summary>
        /// <returns>Returns the primitive.</returns>
        private Primitives.PeakToValleyContrast3d GetPrimitive()
        {
            // Every setting is copied onto a new instance on each call, so no primitive state
            // carries over between blocks or queries; StartZ and SizeZ become Start and Size.
            return new Primitives.PeakToValleyContrast3d
            {
                CalculationMode = CalculationMode,
                Normalization = Normalization,
                ExecuteSite = this.ExecuteSite,
                ViewDirection = ViewDirection,
                Start = StartZ,
                Size = SizeZ,
                KernelSize = KernelSize
            };
        }
    }
}
