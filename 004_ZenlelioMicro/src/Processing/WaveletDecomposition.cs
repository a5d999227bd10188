/*
 * Splits an image into wavelet sub-bands over the chosen axes for a set number of levels, handing
 * each pass to a freshly built 2d or 3d primitive. ExecuteCore creates a FunctionComposer that
 * reports progress. ExecuteImageAccessorArray then splits the work into tiles or a single subset
 * and reaches ExecuteImageAccessor2d or ExecuteImageAccessor3d, which loop over levels and axes.
 * Before each composer call they set the shared fields currentLevel, tilingDimension, filter,
 * paddingBorder and pass. The tiling callbacks (GetTilingReference, PreExecute, Execute) read
 * those fields back through Get2dPrimitive and Get3dPrimitive, so the fields must be set before
 * every call. Wavelets at or after DualTreeComplex10 in enum order add a pre-pass and per-level
 * sub-band reduction passes, and the UpdateUI helpers keep the settings in step with the input.
 */
using System;
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
	[Function("WaveletDecomposition", "Performs a fast 1-3 dimensional discrete decomposition of various wavelet types and decomposition methods including dual tree complex and undecimated schemes.")]
	public class WaveletDecomposition : MultiDimensionalIPFunction1In1Out
    {
        #region Members

        /// <summary>
        /// Axis or pass kind (X, Y, Z, XY, YZ, Complex, or Dimension itself) of the composer pass
        /// now running; it is copied into every primitive and read by GetPreviousLevel and
        /// PreExecute2d.
        /// </summary>
        private ProcessingDimensions tilingDimension;
        /// <summary>
        /// Non-null only while ExecuteCore runs; GetProgressInfo reads it into a local so its null
        /// check and its call see the same value.
        /// </summary>
        private ImageProcessingFunction.FunctionComposer composer;
        /// <summary>
        /// Coordinate lookups captured from the primitive in GetTilingReference2d/3d and handed to
        /// the primitives built for the tiles that follow.
        /// </summary>
        private CoordinateLookup coordLookupX;
        private CoordinateLookup coordLookupY;
        private CoordinateLookup coordLookup3rd;
        /// <summary>
        /// Holds Dimension3rd from PreExecuteOverride until PostExecuteOverride restores it.
        /// </summary>
        private ThirdProcessingDimension old3rdDim;
        /// <summary>
        /// Recomputed from the current input bounds before each pass; it starts as Empty so
        /// Get2dPrimitive can read BorderSlice before any pass has run.
        /// </summary>
        private Image3dBorder paddingBorder;

        /// <summary>
        /// Taken from the primitive once per level and passed on to later primitives; the
        /// DownSample helpers clear it to null before their passes.
        /// </summary>
        private object filter;
        /// <summary>
        /// Loop counter of the level loops, kept as a field because the tile callbacks and the
        /// primitive builders read it while the composer runs.
        /// </summary>
        private int currentLevel;
        /// <summary>
        /// Set to 2 during the sub-band reduction passes of ExecuteImageAccessor3d so the 3d tiling
        /// callbacks fall back to base behaviour, and back to 1 afterwards.
        /// </summary>
        private int pass;
        private Wavelet wavelet;
        private bool stationary;
        /// <summary>
        /// Progress share of one ExecuteImageAccessorArray call, later divided by the step count of
        /// the 2d or 3d path.
        /// </summary>
        private double globalWeights;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Registers the property metadata: ProcessTiles is never shown in show-all mode, Levels is
        /// a 1-10 slider defaulting to 1, and Dimension is a list of X, Y and XY defaulting to XY.
        /// It then applies defaults and syncs the UI.
        /// </summary>
        public WaveletDecomposition()
        {
            // Metadata for ProcessingDimension enum as a ListBox
			MetadataListItemCollection processingDimensionListMetadata = new MetadataListItemCollection
			{
				new MetadataListItem(ProcessingDimensions.X, "@ProcessingDimension_X|X"),
				new MetadataListItem(ProcessingDimensions.Y, "@ProcessingDimension_Y|Y"),
				new MetadataListItem(ProcessingDimensions.XY, "@ProcessingDimension_XY|XY"),
			};

			// Set first so the padding border has a value if UpdateUI below builds a primitive,
			// which reads BorderSlice.
			paddingBorder = Image3dBorder.Empty;
			Metadata.Add(new FunctionPropertyMetadata("ProcessTiles", null, false, ShowAllMode.ShowNever));
            Metadata.Add(new FunctionPropertyMetadata("Wavelet"));
            Metadata.Add(new FunctionPropertyMetadata("Levels", new RangeMetadata(1, 10, 1), 1));
            Metadata.Add(new FunctionPropertyMetadata("Dimension", processingDimensionListMetadata, ProcessingDimensions.XY));
            Metadata["Dimension"].Text = "Wavelet dimension";
            Metadata.Add(new FunctionPropertyMetadata("Stationary"));

            // Default property values
            Levels = Metadata["Levels"].GetDefaultValue<int>();
            Dimension = Metadata["Dimension"].GetDefaultValue<ProcessingDimensions>();
			// Unknown makes UpdateLevelsMetadata take the 2d primitive until the input supplies a
			// third dimension.
			Dimension3rd = ThirdProcessingDimension.None;

			old3rdDim = ThirdProcessingDimension.None;


			// Runs last because it reads the metadata entries and default values set above.
			UpdateUI();
        }

        #endregion Constructors

        #region Properties	

		[FunctionProperty]
		public Wavelet Wavelet
		{
			get
			{
				return wavelet;
			}
			// Rejects wavelets at or after DualTreeComplex10 while Stationary is true, so when
			// setting both, Stationary must be switched off before such a wavelet is chosen.
			set
			{
				if (value >= Wavelet.DualTreeComplex10 && Stationary)
				{
					throw new ImageProcessingException("Stationary must be set to false for using this wavelet");
				}
				wavelet = value;
			}
		}

        [FunctionProperty]
        public int Levels { get; set; }

        [FunctionProperty]
        public ProcessingDimensions Dimension { get; set; }

        [FunctionProperty]
        public bool Stationary
        {
            get
            {
                return stationary;
            }
            // Mirror of the Wavelet setter's rule: turning Stationary on fails while such a
            // wavelet is selected, and turning it off always succeeds.
            set
            {
                if ((wavelet >= Wavelet.DualTreeComplex10) && (value == true))
                {
                    throw new ImageProcessingException("The current wavelet property requires stationary to be false");
                }
                stationary = value;
            }
        }

        /// <summary>
        /// Has no field of its own: true maps to ByTiles and false to Single in
        /// ImageAccessorSplitMode.
        /// </summary>
        [FunctionProperty]
        public bool ProcessTiles
        {
            get
            {
                return ImageAccessorSplitMode == ImageSubsetSplitMode.ByTiles;
            }
            set
            {
                ImageAccessorSplitMode = value ? ImageSubsetSplitMode.ByTiles : ImageSubsetSplitMode.Single;
            }
        }
        #endregion Properties	

        #region Methods

        /// <summary>
        /// The base update runs first so UpdateUI works on the refreshed metadata.
        /// </summary>
        public override void UpdateMetadata()
        {
            base.UpdateMetadata();
            UpdateUI();
        }

        /// <summary>
        /// During execution the composer refines the base progress; otherwise the base value is
        /// returned unchanged.
        /// </summary>
        public override ProgressInfo GetProgressInfo()
        {
            ImageProcessingFunction.FunctionComposer composer = this.composer;
            ProgressInfo progressInfo = base.GetProgressInfo();
            if (composer != null)
            {
                return composer.GetProgressInfo(progressInfo);
            }
            else
            {
                return progressInfo;
            }
        }

		/// <summary>
		/// For the 2d choices X, Y and XY, Dimension3rd is cleared before the base step runs, so
		/// that step sees no third axis even if the input has one; PostExecuteOverride restores the
		/// saved value.
		/// </summary>
		protected override void PreExecuteOverride()
		{
			old3rdDim = Dimension3rd;
			switch (Dimension)
			{
				case ProcessingDimensions.X:
				case ProcessingDimensions.Y:
				case ProcessingDimensions.XY:
					Dimension3rd = ThirdProcessingDimension.None;
					break;
			}
			base.PreExecuteOverride();
		}

		protected override void PostExecuteOverride()
		{
			base.PostExecuteOverride();
			// Assigns only when the value changed, so the setter is not called needlessly.
			if (Dimension3rd != old3rdDim) Dimension3rd = old3rdDim;
		}

        /// <summary>
        /// The composer exists only for this run; the finally clears it even when execution throws,
        /// so GetProgressInfo falls back to base progress.
        /// </summary>
        protected override void ExecuteCore()
        {
            composer = new ImageProcessingFunction.FunctionComposer(this);
            try
            {
                base.ExecuteCore();
            }
            finally
            {
                composer = null;
            }
        }

        /// <summary>
        /// Always asks the base for a single subset; any tile splitting is done later in
        /// ExecuteImageAccessorArray.
        /// </summary>
        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.Single);
        }

        protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.Single);
        }

        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // A region of interest forces single-subset processing; otherwise the user's split
            // mode is used.
            ImageSubsetSplitMode splitMode = RoiBounds == null ? ImageAccessorSplitMode : ImageSubsetSplitMode.Single;

            // Divides one unit of progress over loop count and tile count, for example
            // TotalLoopCount 2 with ByTiles and SizeM 4 gives 1/(2*4) = 0.125 per tile.
            this.globalWeights = 1D / (this.TotalLoopCount * (splitMode == ImageSubsetSplitMode.ByTiles ? inputImageAccessorArray[0].Bounds.SizeM : 1));

            ImageAccessorCollection inputs = inputImageAccessorArray[0].GetImageAccessorCollection(splitMode, ProcessingDimension);
            ImageAccessorCollection outputs = outputImageAccessorArray[0].GetImageAccessorCollection(splitMode, ProcessingDimension);
            // Each input subset is paired with its output subset and run through the base array
            // execution, which leads into the 2d or 3d path.
            inputs.ExecuteImageAccessorCollection(outputs, base.ExecuteImageAccessorArray);
        }

        /// <summary>
        /// For ImageDocument references, builds the output with the wavelet's output pixel type and
        /// the primitive's bounds, either as one block or as one tile per full-scale input tile.
        /// Other reference types go to the base.
        /// </summary>
        protected override void InitializeOutputImageOverride(object referenceImage, object outputImage)
        {
            if (referenceImage is ImageDocument)
            {
                SkipChannelsOutsideWrappedRegion(referenceImage as ImageDocumentWrapper, outputImage);

                ImageDocument refImg = referenceImage as ImageDocument;
                ImageDocument outImg = outputImage as ImageDocument;
                ImageProcessingPrimitive primitive = GetPrimitive();

                PixelType outputPixelType = WaveletHelper.GetOutputPixelType(refImg.PixelType, this.Wavelet, false);

                SubsetBounds refBounds = primitive.GetBounds(refImg);

                // Single mode needs only one output block covering the primitive's bounds.
                if (ImageAccessorSplitMode == ImageSubsetSplitMode.Single)
                {
                    outImg.Initialize(outputPixelType, refBounds);
                }
                else
                {
                    outImg.SubBlocks.Clear();

                    int outSize = refBounds.GetSize(ProcessingDimension);
                    foreach (ImageSubBlock tile in refImg.SubBlocks)
                    {
                        // Only tiles whose Scale compares equal to 1.0 within 0.01 get an output
                        // tile.
                        if (Zenlelio.Micro.Processing.Numerics.IpMath.Compare(tile.Scale, 1.0D, 0.01D))
                        {
                            SubsetBounds outputTileBounds = primitive.GetBounds(tile.Bounds);
                            // Tiles whose start along the processing axis lies past the output
                            // size produce no output tile.
                            if (outputTileBounds.GetStart(ProcessingDimension) < outSize)
                            {
                                outImg.SubBlocks.Add(new ImageSubBlock(outputPixelType, outputTileBounds));
                            }
                        }
                    }


                    outImg.RecalculateBounds();

                    // If the tiles fall short of outSize along the processing axis, each missing
                    // start index gets a copy of every existing block. For example, outSize 3 with
                    // extent 2 adds a copy of each block at start 2. Copies are gathered in a
                    // separate collection so SubBlocks is not changed while it is being
                    // enumerated.
                    int tempBoundsSize = outImg.Bounds.GetSize(ProcessingDimension);
                    if (outSize > tempBoundsSize)
                    {//fill out blocks with same bounds which do not exist due to odd tile count in wavelet dimension
                        ImageSubBlockCollection fillOutBlocks = new ImageSubBlockCollection();
                        for (int start = tempBoundsSize; start < outSize; start++)
                        {
                            foreach (ImageSubBlock block in outImg.SubBlocks)
                            {
                                SubsetBounds fillOutBounds = block.Bounds.Clone();
                                fillOutBounds.SetStart(ProcessingDimension, start);

                                fillOutBlocks.Add(new ImageSubBlock(outputPixelType, fillOutBounds));
                            }

                        }
                        outImg.SubBlocks.Add(fillOutBlocks);
                        outImg.RecalculateBounds();
                    }
                }
                // Metadata is cloned from the reference, then scaling and display setting are
                // replaced by the primitive's values for the decomposed layout.
                outImg.SetMetadata(refImg.Metadata.Clone());
                outImg.Metadata.Scaling = primitive.GetScaling(refImg.Metadata.Scaling);
                outImg.Metadata.DisplaySetting = primitive.GetDisplaySetting(refImg);
            }
            else
            {
                base.InitializeOutputImageOverride(referenceImage, outputImage);
            }
        }

        /// <summary>
        /// Picks the 3d primitive when the function runs multi-dimensionally, otherwise the 2d one.
        /// </summary>
        protected override ImageProcessingPrimitive GetPrimitive()
        {
			if (IsMultiDimensional)
			{
				return Get3dPrimitive();
			}
			else
			{
				return Get2dPrimitive();
			}
		}

		protected override void OnInputChanged()
		{
			base.OnInputChanged();
			// Only the ProcessTiles visibility is refreshed on input change; the other UI parts
			// update through UpdateMetadata.
			UpdateProcessingTilesUI();
		}

        /// <summary>
        /// Every pass writes into the same output accessor, and the output of each pass becomes the
        /// input of the next. That includes the optional Complex pre-pass, each axis pass, and each
        /// following level.
        /// </summary>
        protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            double weight = GetProgressWeight2d();

            ImageAccessor inputAccessorLevel = inputImageAccessor;
            // With Dimension Y alone and a wavelet at or after DualTreeComplex10, a Complex
            // pre-pass tiled along X runs first; PreExecute2d gives it double-width input.
            if ((Dimension == ProcessingDimensions.Y) && (Wavelet >= Wavelet.DualTreeComplex10))
            {
                TileMode = Image2dTileMode.X;
                tilingDimension = ProcessingDimensions.Complex;

                composer.ExecuteImageAccessor2dArray(new ImageAccessor[] { inputAccessorLevel }, new ImageAccessor[] { outputImageAccessor }, weight);
                inputAccessorLevel = outputImageAccessor;
            }

            for (currentLevel = 0; currentLevel < Levels; currentLevel++)
            {
                // A fresh primitive gives the padding for the current input bounds and this
                // level's filter, which the tile primitives then reuse.
                var primitive = Get2dPrimitive();
                paddingBorder = primitive.GetPaddingBorder(inputAccessorLevel.Bounds);
                filter = primitive.GetFilter();
                if (UseTiling)
                {
                    if ((Dimension & ProcessingDimensions.X) != 0)
                    {
                        TileMode = Image2dTileMode.X;
                        tilingDimension = ProcessingDimensions.X;

                        composer.ExecuteImageAccessor2dArray(new ImageAccessor[] { inputAccessorLevel }, new ImageAccessor[] { outputImageAccessor }, weight);
                        // The X result feeds the Y pass of the same level.
                        inputAccessorLevel = outputImageAccessor;
                    }
                    if ((Dimension & ProcessingDimensions.Y) != 0)
                    {
                        TileMode = Image2dTileMode.Y;
                        tilingDimension = ProcessingDimensions.Y;

                        composer.ExecuteImageAccessor2dArray(new ImageAccessor[] { inputAccessorLevel }, new ImageAccessor[] { outputImageAccessor }, weight);
                    }
                }
                else
                {
                    // Without tiling, a single composer call handles the whole level.
                    tilingDimension = ProcessingDimensions.XY;
                    composer.ExecuteImageAccessor2dArray(new ImageAccessor[] { inputAccessorLevel }, new ImageAccessor[] { outputImageAccessor }, weight);
                }
                inputAccessorLevel = outputImageAccessor;
            }
        }

        /// <summary>
        /// The primitive computes the tiling rectangle; its coordinate lookups are kept so the
        /// primitives built in Execute2d carry them.
        /// </summary>
        protected override Int32Rect GetTilingReference2d(Int32Rect inputBoundingRectangle, Int32Rect outputBoundingRectangle)
        {
            var primitive = Get2dPrimitive();

            Int32Rect boundingRect = primitive.GetTilingReference(inputBoundingRectangle, outputBoundingRectangle);

            coordLookupX = primitive.CoordLookupX;
            coordLookupY = primitive.CoordLookupY;
            return boundingRect;
        }

        /// <summary>
        /// In stationary mode, bands of later levels sit below one another in Y, each
        /// OutputRect.Height / Levels high. For example, height 300 with Levels 3 gives 100. At
        /// currentLevel 2 an X pass of XY reads at Y+100 (level 1) and writes at Y+200, while the
        /// following Y pass reads and writes at Y+200.
        /// </summary>
        protected override void PreExecute2d(TileContext tileContext)
        {
            if (Stationary && currentLevel > 0)
            { //correct tile to process
                Int32Rect outputBoundingRect = tileContext.OutputBoundingRect;
                int nextStepHeight = outputBoundingRect.Height / Levels;
                int currLevel = GetPreviousLevel();

                int prevLevelToProcess = nextStepHeight * currLevel;
                int currLevelToProcess = nextStepHeight * currentLevel;

				Int32Rect rect = tileContext.InputRect;
                rect.Y += prevLevelToProcess;
                tileContext.InputRect = rect;

                rect = tileContext.OutputRect;
                rect.Y += currLevelToProcess;
                tileContext.OutputRect = rect;
            }

            // The Complex pre-pass reads twice the output width, for example output width 64 gives
            // input width 128.
            if (tilingDimension == ProcessingDimensions.Complex)
            {
				Int32Rect input = tileContext.InputRect;
                input.Width = tileContext.OutputRect.Width * 2;
                tileContext.InputRect = input;
            }

            base.PreExecute2d(tileContext);
        }

        /// <summary>
        /// Builds a primitive from the current shared fields for each tile, sizes the output to the
        /// tile's OutputRect, and attaches ExecuteSite only for the duration of the call.
        /// </summary>
        protected override void Execute2d(Image2d input2d, Image2d output2d, TileContext tileContext)
        {
            WaveletDecomposition2d p = Get2dPrimitive();
            output2d.Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, p.GetOutputPixelType(input2d.PixelType));
            p.TileContext = tileContext;
            p.ExecuteSite = ExecuteSite;

            p.Execute(input2d, output2d);

            p.ExecuteSite = null;
        }

        protected override void ExecuteImageAccessor3d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            double weight = GetProgressWeight3d();

            if (inputImageAccessor.PixelType.GetIsColor() && (Wavelet >= Wavelet.DualTreeComplex10) && ((Dimension & ProcessingDimensions.Z) != 0))
            {
                throw new NotImplementedException();
            }

            // TileSize is temporarily replaced by the primitive's optimal size and restored at the
            // end. The size comes from the combined input and output byte count, but is never
            // below 10000.
            int tempTileSize = TileSize;
            double imageSize = (inputImageAccessor.Bounds.GetTotalSize() * inputImageAccessor.PixelType.GetBytesPerPixel());
            imageSize += (outputImageAccessor.Bounds.GetTotalSize() * outputImageAccessor.PixelType.GetBytesPerPixel());
            TileSize = Math.Max(10000, Get3dPrimitive().GetOptimalTileSize(imageSize, MaxThreadCount));
            try
            {

            ImageAccessor inputAccessorLevel = inputImageAccessor;
            // These dimension choices get the Complex pre-pass for wavelets at or after
            // DualTreeComplex10, mirrored in GetProgressWeight3d.
            if ((Dimension == ProcessingDimensions.Y)
                || (Dimension == ProcessingDimensions.Z)
                || (Dimension == ProcessingDimensions.XZ)
                || (Dimension == ProcessingDimensions.YZ))
            {
                if (Wavelet >= Wavelet.DualTreeComplex10)
                {
                    BlockMode = Image3dTileMode.X;
                    tilingDimension = ProcessingDimensions.Complex;

                    composer.ExecuteImageAccessor3dArray(new ImageAccessor[] { inputAccessorLevel }, new ImageAccessor[] { outputImageAccessor }, weight);
                    inputAccessorLevel = outputImageAccessor;
                }
            }

            // Each level takes its filter from a fresh primitive. With tiling it runs one pass per
            // selected axis in X, Y, Z order, recomputing the padding from that pass's input
            // bounds. Without tiling it runs one pass with tilingDimension equal to Dimension.
            for (currentLevel = 0; currentLevel < Levels; currentLevel++)
            {
                Zenlelio.Micro.Processing.Primitives.WaveletDecomposition3d p = Get3dPrimitive();
                filter = p.GetFilter();

                if (UseTiling)
                {
                    if ((Dimension & ProcessingDimensions.X) != 0)
                    {
                        BlockMode = Image3dTileMode.X;
                        tilingDimension = ProcessingDimensions.X;
                        paddingBorder = p.GetPaddingBorder(inputAccessorLevel.Bounds);

                        composer.ExecuteImageAccessor3dArray(new ImageAccessor[] { inputAccessorLevel }, new ImageAccessor[] { outputImageAccessor }, weight);
                        inputAccessorLevel = outputImageAccessor;
                    }
                    if ((Dimension & ProcessingDimensions.Y) != 0)
                    {
                        BlockMode = Image3dTileMode.Y;
                        tilingDimension = ProcessingDimensions.Y;
                        paddingBorder = p.GetPaddingBorder(inputAccessorLevel.Bounds);

                        composer.ExecuteImageAccessor3dArray(new ImageAccessor[] { inputAccessorLevel }, new ImageAccessor[] { outputImageAccessor }, weight);
                        inputAccessorLevel = outputImageAccessor;
                    }
                    if ((Dimension & ProcessingDimensions.Z) != 0)
                    {
                        BlockMode = Image3dTileMode.Z;
                        tilingDimension = ProcessingDimensions.Z;
                        paddingBorder = p.GetPaddingBorder(inputAccessorLevel.Bounds);

                        composer.ExecuteImageAccessor3dArray(new ImageAccessor[] { inputAccessorLevel }, new ImageAccessor[] { outputImageAccessor }, weight);
                    }
                }
                else
                {
                    tilingDimension = Dimension;

                    paddingBorder = p.GetPaddingBorder(inputAccessorLevel.Bounds);

                    composer.ExecuteImageAccessor3dArray(new ImageAccessor[] { inputAccessorLevel }, new ImageAccessor[] { outputImageAccessor }, weight);
                }
                inputAccessorLevel = outputImageAccessor;

                // For these wavelets each level is followed by reduction passes over the non-first
                // sub-bands. Extents along selected axes are shifted right by currentLevel and
                // then halved. For example, SizeX 256 at currentLevel 1 gives boundsSizeX 128 and
                // sizeX 64, while SizeY 256 gives sizeY 64 and sizeHalfY 32.
                if (Wavelet >= Wavelet.DualTreeComplex10)
                {
                    SubsetBounds dimensionReduceBounds = outputImageAccessor.Bounds.Clone();

                    int startX = dimensionReduceBounds.StartX;
                    int startY = dimensionReduceBounds.StartY;
                    int startZ = dimensionReduceBounds.GetStart(UsedImageDimension);

                    int boundsSizeX = ((Dimension & ProcessingDimensions.X) != 0) ? dimensionReduceBounds.SizeX >> currentLevel : dimensionReduceBounds.SizeX;
                    int boundsSizeY = ((Dimension & ProcessingDimensions.Y) != 0) ? dimensionReduceBounds.SizeY >> currentLevel : dimensionReduceBounds.SizeY;
                    int boundsSizeZ = ((Dimension & ProcessingDimensions.Z) != 0) ? dimensionReduceBounds.GetSize(UsedImageDimension) >> currentLevel : dimensionReduceBounds.GetSize(UsedImageDimension);

                    int sizeX = boundsSizeX >> 1;
                    int sizeY = boundsSizeY >> 1;
                    int sizeHalfY = sizeY >> 1;
                    int sizeZ = boundsSizeZ >> 1;
                    int sizeHalfZ = sizeZ >> 1;

                    dimensionReduceBounds.SizeX = sizeX;
                    dimensionReduceBounds.SizeY = sizeHalfY;
                    dimensionReduceBounds.SetSize(UsedImageDimension, sizeHalfZ);
                    // Pass 2 makes GetTilingReference3d and PreExecute3d use base behaviour for
                    // the reduction passes below.
                    pass = 2;

                    switch (Dimension)
                    {
                        // Visits the 2x2x2 octants, offset by sizeX, sizeY and sizeZ, skipping the
                        // first. Each of the seven is downsampled, then combined in place through
                        // Execute3d's multi-input branch.
                        case ProcessingDimensions.XYZ:
                            {
                                for (int k = 0; k < 2; k++)
                                {
                                    dimensionReduceBounds.SetStart(UsedImageDimension, (k * sizeZ) + startZ);
                                    for (int j = 0; j < 2; j++)
                                    {
                                        dimensionReduceBounds.StartY = (j * sizeY) + startY;
                                        for (int i = 0; i < 2; i++)
                                        {
                                            if ((i == 0) && (j == 0) && (k == 0))
                                            {
                                                continue;
                                            }

                                            dimensionReduceBounds.StartX = (i * sizeX) + startX;
                                            ImageAccessor[] quadArray = WaveletHelper.GetQuadSubbandArray(outputImageAccessor, dimensionReduceBounds, UsedImageDimension);
                                            this.DownSampleQuad3d(quadArray, weight);

                                            BlockMode = Image3dTileMode.X;
                                            composer.ExecuteImageAccessor3dArray(quadArray, quadArray, weight);
                                        }
                                    }
                                }
                            }
                            break;
                        // X keeps its full extent; the three Y/Z quadrants other than the first
                        // are processed.
                        case ProcessingDimensions.YZ:
                            {
                                dimensionReduceBounds.SizeX = boundsSizeX;

                                for (int j = 0; j < 2; j++)
                                {
                                    dimensionReduceBounds.SetStart(UsedImageDimension, (j * sizeZ) + startZ);
                                    for (int i = 0; i < 2; i++)
                                    {
                                        dimensionReduceBounds.StartY = (i * sizeY) + startY;
                                        if ((i == 0) && (j == 0))
                                        {
                                            continue;
                                        }

                                        ImageAccessor[] duoArray = WaveletHelper.GetDuoSubbandArray(outputImageAccessor, dimensionReduceBounds, Dimension, UsedImageDimension);
                                        this.DownSampleDuo2d(duoArray, weight);

                                        BlockMode = Image3dTileMode.X;
                                        composer.ExecuteImageAccessor3dArray(duoArray, duoArray, weight);
                                    }
                                }
                            }

                            break;
                        // Y keeps its full extent; the three X/Z quadrants other than the first
                        // are processed.
                        case ProcessingDimensions.XZ:
                            {
                                dimensionReduceBounds.SizeY = boundsSizeY;

                                for (int j = 0; j < 2; j++)
                                {
                                    dimensionReduceBounds.SetStart(UsedImageDimension, (j * sizeZ) + startZ);
                                    for (int i = 0; i < 2; i++)
                                    {
                                        dimensionReduceBounds.StartX = (i * sizeX) + startX;

                                        if ((i == 0) && (j == 0))
                                        {
                                            continue;
                                        }

                                        ImageAccessor[] duoArray = WaveletHelper.GetDuoSubbandArray(outputImageAccessor, dimensionReduceBounds, Dimension, UsedImageDimension);
                                        this.DownSampleDuo2d(duoArray, weight);

                                        BlockMode = Image3dTileMode.X;
                                        composer.ExecuteImageAccessor3dArray(duoArray, duoArray, weight);
                                    }
                                }
                            }
                            break;
                        // The third axis keeps its full extent; the three X/Y quadrants other than
                        // the first are processed.
                        case ProcessingDimensions.XY:
                            {
                                dimensionReduceBounds.SetSize(UsedImageDimension, boundsSizeZ);
                                for (int j = 0; j < 2; j++)
                                {
                                    dimensionReduceBounds.StartY = (j * sizeY) + startY;
                                    for (int i = 0; i < 2; i++)
                                    {
                                        if ((i == 0) && (j == 0))
                                        {
                                            continue;
                                        }

                                        dimensionReduceBounds.StartX = (i * sizeX) + startX;
                                        ImageAccessor[] duoArray = WaveletHelper.GetDuoSubbandArray(outputImageAccessor, dimensionReduceBounds, Dimension, UsedImageDimension);
                                        this.DownSampleDuo2d(duoArray, weight);

                                        BlockMode = Image3dTileMode.X;
                                        composer.ExecuteImageAccessor3dArray(duoArray, duoArray, weight);
                                    }
                                }
                            }
                            break;
                    }

                    pass = 1;
                }
            }

            }
            finally
            {
                pass = 1;
                TileSize = tempTileSize;
            }
        }

        /// <summary>
        /// Normal passes take the primitive's bounding box and capture all three lookups. Reduction
        /// passes (pass 2) use the base tiling and leave the lookups from the last normal pass in
        /// place.
        /// </summary>
        protected override Int32Box GetTilingReference3d(Int32Box inputBoundingBox, Int32Box outputBoundingBox)
        {
            if (pass < 2)
            {
                var primitive = Get3dPrimitive();

                Int32Box boundingBox = primitive.GetTilingReference(inputBoundingBox, outputBoundingBox);

                coordLookupX = primitive.CoordLookupX;
                coordLookupY = primitive.CoordLookupY;
                coordLookup3rd = primitive.CoordLookupZ;
                return boundingBox;
            }

            return base.GetTilingReference3d(inputBoundingBox, outputBoundingBox);
        }

        /// <summary>
        /// Normal passes reuse the 2d stationary and Complex rectangle adjustments through a
        /// TileContext view, whose changes are merged back into the block context.
        /// </summary>
        protected override void PreExecute3d(BlockContext blockContext)
        {
            if (pass < 2)
            {
                TileContext tileContext = blockContext.GetTileContext();
                this.PreExecute2d(tileContext);
                blockContext.Merge(tileContext);
            }

            base.PreExecute3d(blockContext);
        }

        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext tileContext)
        {
            // More than one input only happens for the sub-band arrays of the reduction passes,
            // which MakeComplex combines; a single input goes to the base overload.
            if (inputs3d.Length > 1)
            {
                Zenlelio.Micro.Processing.Primitives.WaveletDecomposition3d.MakeComplex(inputs3d, outputs3d);
            }
            else
            {
                base.Execute3d(inputs3d, outputs3d, tileContext);
            }
        }

        /// <summary>
        /// 3d counterpart of Execute2d: the output is sized to OutputBox with an empty border, and
        /// ExecuteSite is attached only for the call.
        /// </summary>
        protected override void Execute3d(Image3d input3d, Image3d output3d, BlockContext blockContext)
        {
            Zenlelio.Micro.Processing.Primitives.WaveletDecomposition3d p = Get3dPrimitive();
            output3d.Initialize(blockContext.OutputBox.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth, p.GetOutputPixelType(input3d.PixelType), Image3dBorder.Empty);
            p.BlockContext = blockContext;
            p.ExecuteSite = ExecuteSite;

            p.Execute(input3d, output3d);

            p.ExecuteSite = null;
        }

        #region Helpers

        /// <summary>
        /// Tells which level's band a stationary pass reads from. The first axis pass of a level
        /// reads the previous level's output, while later axis passes read the current level, which
        /// the earlier axis just wrote. For example, XYZ at currentLevel 2 gives 1 for X and 2 for
        /// Y and Z.
        /// </summary>
        private int GetPreviousLevel()
        {
            int currLevel = currentLevel - 1;
            switch (Dimension)
            {
                case ProcessingDimensions.XY:
                    return tilingDimension == ProcessingDimensions.Y ? currentLevel : currLevel;
                case ProcessingDimensions.XZ:
                case ProcessingDimensions.YZ:
                    return tilingDimension == ProcessingDimensions.Z ? currentLevel : currLevel;
                case ProcessingDimensions.XYZ:
                    return tilingDimension == ProcessingDimensions.Y || tilingDimension == ProcessingDimensions.Z ? currentLevel : currLevel;
                default:
                    return currLevel;
            }
        }

        /// <summary>
        /// Clears the filter and processes one sub-band of the quad array in place along Y and Z,
        /// but only when Dimension is XYZ. With tiling these are two passes at half weight each, so
        /// together they count as one progress step.
        /// </summary>
        private void DownSampleQuad3d(ImageAccessor[] quadArray, double weight)
        {
            filter = null;

            ImageAccessor accessor = WaveletHelper.GetSubband(quadArray);

            if (this.Dimension == ProcessingDimensions.XYZ)
            {
                if (UseTiling)
                {
                    weight = 0.5 * weight;

                    BlockMode = Image3dTileMode.Y;
                    tilingDimension = ProcessingDimensions.Y;
                    composer.ExecuteImageAccessor3dArray(new ImageAccessor[] { accessor }, new ImageAccessor[] { accessor }, weight);

                    BlockMode = Image3dTileMode.Z;
                    tilingDimension = ProcessingDimensions.Z;
                    composer.ExecuteImageAccessor3dArray(new ImageAccessor[] { accessor }, new ImageAccessor[] { accessor }, weight);

                }
                else
                {
                    tilingDimension = ProcessingDimensions.YZ;
                    composer.ExecuteImageAccessor3dArray(new ImageAccessor[] { accessor }, new ImageAccessor[] { accessor }, weight);
                }
            }
        }

        /// <summary>
        /// Clears the filter and processes one sub-band of the duo array in place along its second
        /// axis: Z for XZ and YZ, Y for XY.
        /// </summary>
        private void DownSampleDuo2d(ImageAccessor[] duoArray, double weight)
        {
            filter = null;

            ImageAccessor accessor = WaveletHelper.GetSubband(duoArray);

            switch (Dimension)
            {
                case ProcessingDimensions.XZ:
                case ProcessingDimensions.YZ:
                    BlockMode = Image3dTileMode.Z;
                    tilingDimension = ProcessingDimensions.Z;
                    composer.ExecuteImageAccessor3dArray(new ImageAccessor[] { accessor }, new ImageAccessor[] { accessor }, weight);
                    break;
                case ProcessingDimensions.XY:
                    BlockMode = Image3dTileMode.Y;
                    tilingDimension = ProcessingDimensions.Y;
                    composer.ExecuteImageAccessor3dArray(new ImageAccessor[] { accessor }, new ImageAccessor[] { accessor }, weight);
                    break;
            }
        }

        /// <summary>
        /// Counts the composer calls ExecuteImageAccessor2d makes and must stay in step with it.
        /// For example, XY with tiling and Levels 3 gives 6 steps, each weighted globalWeights/6.
        /// </summary>
        private double GetProgressWeight2d()
        {
            double numberOfSteps = 0;

            if ((Dimension == ProcessingDimensions.Y) && (Wavelet >= Wavelet.DualTreeComplex10))
            {
                numberOfSteps++;
            }

            for (int i = 0; i < this.Levels; i++)
            {
                if (UseTiling)
                {
                    if ((Dimension & ProcessingDimensions.X) != 0)
                    {
                        numberOfSteps++;
                    }

                    if ((Dimension & ProcessingDimensions.Y) != 0)
                    {
                        numberOfSteps++;
                    }
                }
                else
                {
                    numberOfSteps++;
                }
            }

            return globalWeights / numberOfSteps;
        }

        /// <summary>
        /// Counts the composer calls of ExecuteImageAccessor3d. For wavelets at or after
        /// DualTreeComplex10 each level adds 14 for XYZ (seven octants, each a downsample plus a
        /// combine) or 6 for the two-axis cases. For example, XYZ with tiling and Levels 2 gives
        /// 2*(3+14) = 34 steps.
        /// </summary>
        private double GetProgressWeight3d()
        {
            double numberOfSteps = 0;

            if ((Dimension == ProcessingDimensions.Y)
                || (Dimension == ProcessingDimensions.Z)
                || (Dimension == ProcessingDimensions.XZ)
                || (Dimension == ProcessingDimensions.YZ))
            {
                if (Wavelet >= Wavelet.DualTreeComplex10)
                {
                    numberOfSteps++;
                }
            }

            for (int i = 0; i < this.Levels; i++)
            {
                if (UseTiling)
                {
                    if ((Dimension & ProcessingDimensions.X) != 0)
                    {
                        numberOfSteps++;
                    }
                    if ((Dimension & ProcessingDimensions.Y) != 0)
                    {
                        numberOfSteps++;
                    }
                    if ((Dimension & ProcessingDimensions.Z) != 0)
                    {
                        numberOfSteps++;
                    }
                }
                else
                {
                    numberOfSteps++;
                }

                if (Wavelet >= Wavelet.DualTreeComplex10)
                {
                    switch (Dimension)
                    {
                        case ProcessingDimensions.XYZ:
                            numberOfSteps += 14;
                            break;
                        case ProcessingDimensions.XY:
                        case ProcessingDimensions.XZ:
                        case ProcessingDimensions.YZ:
                            numberOfSteps += 6;
                            break;
                    }
                }
            }

            return globalWeights / numberOfSteps;
        }
        /// <summary>
        /// Builds a new primitive on every call from the current shared fields; the 2d primitive
        /// takes only the padding border's BorderSlice.
        /// </summary>
        private Zenlelio.Micro.Processing.Primitives.WaveletDecomposition2d Get2dPrimitive()
        {
            return new Zenlelio.Micro.Processing.Primitives.WaveletDecomposition2d
            {
                Wavelet = this.Wavelet,
                ProcessingDimension = Dimension,
                TilingDimension = tilingDimension,
                Level = currentLevel,
                AllLevels = Levels,
                Stationary = Stationary,
                CoordLookupX = coordLookupX,
                CoordLookupY = coordLookupY,
                PaddingBorder = paddingBorder.BorderSlice,
                Filter = filter
            };
        }

        /// <summary>
        /// Like Get2dPrimitive, but it also carries the third-axis lookup, the full padding border
        /// and the used third image dimension.
        /// </summary>
        private Zenlelio.Micro.Processing.Primitives.WaveletDecomposition3d Get3dPrimitive()
        {
            return new Zenlelio.Micro.Processing.Primitives.WaveletDecomposition3d()
            {
                Wavelet = Wavelet,
                ProcessingDimension = Dimension,
                TilingDimension = tilingDimension,
                Level = currentLevel,
                AllLevels = Levels,
                Stationary = Stationary,
                CoordLookupX = coordLookupX,
                CoordLookupY = coordLookupY,
                CoordLookupZ = coordLookup3rd,
                PaddingBorder = paddingBorder,
                Filter = this.filter,
                ThirdDimension = UsedImageDimension,
            };        
        }

	    #endregion Helpers
        
        #region UpdateUI

        /// <summary>
        /// Levels is updated last because its maximum comes from a primitive built from the
        /// Stationary and Dimension values settled just before.
        /// </summary>
        private void UpdateUI()
        {
			UpdateProcessingTilesUI();
			UpdateStationaryMetadata();
			UpdateDimensionMetadata();
			UpdateLevelsMetadata();
		}

		/// <summary>
		/// The ProcessTiles option is shown only when the input is an ImageDocument with tiled
		/// bounds.
		/// </summary>
		private void UpdateProcessingTilesUI()
		{
			var imgDoc = this.Input as ImageDocument;
			if (imgDoc != null && imgDoc.Bounds.IsTiles)
			{
				Metadata["ProcessTiles"].Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				Metadata["ProcessTiles"].Visibility = System.Windows.Visibility.Collapsed;
			}
		}

		private void UpdateDimensionMetadata()
		{
			var dimensionListItems = Metadata.GetValueMetadata<MetadataListItemCollection>("Dimension");
			if (dimensionListItems != null)
			{
				// The list helper adjusts the offered choices for Dimension3rd and returns the
				// Dimension value to keep.
				Dimension = dimensionListItems.ManageDimensionListItems(Dimension, Dimension3rd);
			}
		}

		private void UpdateStationaryMetadata()
		{
			// For wavelets at or after DualTreeComplex10 the option is forced off and hidden;
			// setting false never throws in the setter.
			if (wavelet >= Wavelet.DualTreeComplex10)
			{
				Stationary = false;
				Metadata["Stationary"].Visibility = System.Windows.Visibility.Collapsed;
			}
			else
			{
				Metadata["Stationary"].Visibility = System.Windows.Visibility.Visible;
			}
		}

		/// <summary>
		/// Without an ImageDocument input, the constructor's 1-10 range stays in place. With one,
		/// the maximum is the primitive's maximum decimation level for the input bounds (2d when
		/// there is no third axis), and Levels is clamped down to it.
		/// </summary>
		private void UpdateLevelsMetadata()
		{
			var imgDoc = this.Input as ImageDocument;

			if (imgDoc != null)
			{
				SubsetBounds bounds = imgDoc.Bounds;

				int maxLevel;
				maxLevel = Dimension3rd == ThirdProcessingDimension.None ? Get2dPrimitive().GetMaxDecimationLevel(bounds) : Get3dPrimitive().GetMaxDecimationLevel(bounds);
				SetSlider("Levels", 1, maxLevel, 1);
				Levels = Math.Min(Levels, maxLevel);
			}
		}

        /// <summary>
        /// Updates the named item's RangeMetadata in place and expects that item to carry range
        /// metadata.
        /// </summary>
        private void SetSlider(string item, double setValLow, double setValHigh, double setChange)
        {
            RangeMetadata slider = Metadata.GetValueMetadata<RangeMetadata>(item);
            slider.Maximum = setValHigh;
            slider.Minimum = setValLow;
            slider.SmallChange = setChange;
        }

        #endregion UpdateUI

        #endregion Methods
    }
}
