/*
 * Turns a Fourier-transformed image into a viewable spectrum through the processing-function
 * framework. It checks the input's DFT metadata, sizes and types the output, then runs either the
 * Spectrum2d or the Spectrum3d primitive on the full image. With tiling on, the work runs in
 * consecutive passes, one per axis. The first pass reads the input and later passes rewrite the
 * output in place. The pass field tells Execute2d and Execute3d which axis the primitive handles.
 * The zero-frequency reference is computed from the whole input before any tile is processed.
 * Progress is shared out among loops, sub-blocks and passes through a composer that exists only
 * while ExecuteCore runs.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    [Function("Spectrum", "Calculates a visualizable 2d/3d spectrum image, organized with the origin (zero frequency) in the middle (SizeXYZ/2+1). If the input was a transform from a real valued image, conjugate complex redundant information is added.")]
    public class Spectrum : MultiDimensionalIPFunction1In1Out
    {
        /// <summary>
        /// Set only for the length of ExecuteCore, otherwise null.
        /// </summary>
        private ImageProcessingFunction.FunctionComposer composer;
        /// <summary>
        /// Chosen in InitializeOutputImageDocumentOverride and used to size every output tile.
        /// </summary>
        private PixelType outPixelType;
        /// <summary>
        /// Reference pixel read from the whole input. It is copied into each primitive created
        /// afterwards.
        /// </summary>
        private object zeroFrequencyPixel;
        /// <summary>
        /// Number of the current tiling pass, starting at 1. It picks the axis in Execute2d and
        /// Execute3d.
        /// </summary>
        private int pass;
        /// <summary>
        /// Share of total progress for one accessor array. It is divided again between tiling
        /// passes.
        /// </summary>
        private double progressWeight;

        public Spectrum()
        {
            // Starts with Raw tiling. The tiled paths switch these modes per pass.
            TileMode = Image2dTileMode.Raw;
            BlockMode = Image3dTileMode.Raw;
            CanRoiProcessing = false;
            // Adds SpectrumMode as a list of the SpectrumKind values, defaulting to LogMagnitude,
            // with a localized label.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("SpectrumMode", MetadataListItemCollection.ForEnum(typeof(SpectrumKind)), SpectrumKind.LogMagnitude, ShowAllMode.ShowNever));
            Metadata["SpectrumMode"].Text = Localizer.Instance.GetString("DFTViewerPlugin_SpectrumMode", "SpectrumMode");
            ImageAccessorSplitMode = ImageSubsetSplitMode.Full;
            SpectrumMode = SpectrumKind.LogMagnitude;
        }

        [FunctionProperty]
        public SpectrumKind SpectrumMode { get; set; }

        public override ProgressInfo GetProgressInfo()
        {
            // Reads the field once into a local, because ExecuteCore sets it to null in its
            // finally block.
            FunctionComposer functionComposer = composer;
            ProgressInfo progressInfo = base.GetProgressInfo();
            return functionComposer != null ? functionComposer.GetProgressInfo(progressInfo) : progressInfo;
        }

        protected override void PreExecuteOverride()
        {
            // Rejects inputs that are not valid transforms before any output is built.
            if (!FFTHelpers.IsValidFourierTransform(Input as ImageDocument))
                throw new ImageProcessingException(Localizer.Instance.GetString("DFT_InvalidInput", "Please provide a valid DFT input image."));
            ProcessingDFTMetadata dftParameter = FFTHelpers.GetDFTParameter(Input);
            if (dftParameter != null)
            {
                ThirdProcessingDimension? nullable = dftParameter.ThirdDimension;
                // Takes the third dimension and split mode from the DFT metadata, so the spectrum
                // follows the layout the transform used. When no split mode was recorded, it falls
                // back to Full.
                Dimension3rd = nullable.Value;
                ImageSubsetSplitMode? refSplitMode = dftParameter.RefSplitMode;
                ImageAccessorSplitMode = refSplitMode.HasValue ? refSplitMode.GetValueOrDefault() : ImageSubsetSplitMode.Full;
            }
            base.PreExecuteOverride();
        }

        protected override void ExecuteCore()
        {
            composer = new FunctionComposer(this);
            // Every run starts at pass 1, so the untiled paths also see pass 1.
            pass = 1;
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
        /// Always requests Full accessors, whatever split mode is asked for. The splitting happens
        /// later in ExecuteImageAccessorArray.
        /// </summary>
        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(
          ImageSubsetSplitMode splitMode) => base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.Full);

        protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(
          ImageSubsetSplitMode splitMode) => base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.Full);

        protected override void ExecuteImageAccessorArray(
          ImageAccessor[] inputImageAccessorArray,
          ImageAccessor[] outputImageAccessorArray)
        {
            // When a ROI is present, the image is processed whole. Otherwise the recorded split
            // mode applies.
            ImageSubsetSplitMode imageSubsetSplitMode = (RoiBounds != null ? ImageSubsetSplitMode.Full : ImageAccessorSplitMode);
            // Example: 2 loops with SubBlocks of SizeM 3 give 1/(2*3) = 1/6 per accessor array.
            progressWeight = 1.0 / (TotalLoopCount * (imageSubsetSplitMode == ImageSubsetSplitMode.BySubBlocks ? inputImageAccessorArray[0].Bounds.SizeM : 1));
            ImageAccessorCollection[] accessorCollection1 = inputImageAccessorArray.GetImageAccessorCollection(imageSubsetSplitMode, ProcessingDimension);
            ImageAccessorCollection[] accessorCollection2 = outputImageAccessorArray.GetImageAccessorCollection(imageSubsetSplitMode, ProcessingDimension);
            accessorCollection1.ExecuteImageAccessorCollections(accessorCollection2, base.ExecuteImageAccessorArray);
        }

        protected override void ExecuteImageAccessor2dArray(
          ImageAccessor[] inputImageAccessorArray,
          ImageAccessor[] outputImageAccessorArray)
        {
            ImageAccessor imageAccessor1 = inputImageAccessorArray[0];
            ImageAccessor imageAccessor2 = outputImageAccessorArray[0];
            // Computed from the whole input before any tiling, so that every tile and pass shares
            // one reference. It must run before the base call, because Get2dPrimitive copies the
            // field.
            zeroFrequencyPixel = Get2dPrimitive().GetZeroFrequency(imageAccessor1);
            if (!UseTiling)
            {
                composer.ExecuteDelegateFunction(new FunctionComposer.DelegateExecuteImageAccessorArray(base.ExecuteImageAccessor2dArray), new ImageAccessor[1]
                {
          imageAccessor1
                }, new ImageAccessor[1]
                {
          imageAccessor2
                }, progressWeight);
            }
            else
            {
                // The weight is split evenly between the two passes.
                double progressWeight = this.progressWeight / 2.0;
                pass = 1;
                // Pass 1 tiles along X, reading the input and writing the output.
                TileMode = Image2dTileMode.X;
                composer.ExecuteDelegateFunction(new FunctionComposer.DelegateExecuteImageAccessorArray(base.ExecuteImageAccessor2dArray), new ImageAccessor[1]
                {
          imageAccessor1
                }, new ImageAccessor[1]
                {
          imageAccessor2
                }, progressWeight);
                // Pass 2 tiles along Y and reads and writes the output in place. It depends on
                // pass 1 having filled the output.
                pass = 2;
                TileMode = Image2dTileMode.Y;
                composer.ExecuteDelegateFunction(new FunctionComposer.DelegateExecuteImageAccessorArray(base.ExecuteImageAccessor2dArray), new ImageAccessor[1]
                {
          imageAccessor2
                }, new ImageAccessor[1]
                {
          imageAccessor2
                }, progressWeight);
            }
        }

        protected override void ExecuteImageAccessor3dArray(
          ImageAccessor[] inputImageAccessorArray,
          ImageAccessor[] outputImageAccessorArray)
        {
            ImageAccessor imageAccessor1 = inputImageAccessorArray[0];
            ImageAccessor imageAccessor2 = outputImageAccessorArray[0];
            // The reference pixel is taken along the dimension chosen for this run.
            zeroFrequencyPixel = Get3dPrimitive().GetZeroFrequency(imageAccessor1, UsedImageDimension);
            if (!UseTiling)
            {
                composer.ExecuteDelegateFunction(new FunctionComposer.DelegateExecuteImageAccessorArray(base.ExecuteImageAccessor3dArray), new ImageAccessor[1]
                {
          imageAccessor1
                }, new ImageAccessor[1]
                {
          imageAccessor2
                }, progressWeight);
            }
            else
            {
                // Three passes each get a third of the weight, so 1/6 becomes 1/18 per pass.
                double progressWeight = this.progressWeight / 3.0;
                pass = 1;
                BlockMode = Image3dTileMode.X;
                composer.ExecuteDelegateFunction(new FunctionComposer.DelegateExecuteImageAccessorArray(base.ExecuteImageAccessor3dArray), new ImageAccessor[1]
                {
          imageAccessor1
                }, new ImageAccessor[1]
                {
          imageAccessor2
                }, progressWeight);
                // Passes 2 and 3 run in place on the output, so they must follow pass 1 in the
                // order X, Y, Z.
                pass = 2;
                BlockMode = Image3dTileMode.Y;
                composer.ExecuteDelegateFunction(new FunctionComposer.DelegateExecuteImageAccessorArray(base.ExecuteImageAccessor3dArray), new ImageAccessor[1]
                {
          imageAccessor2
                }, new ImageAccessor[1]
                {
          imageAccessor2
                }, progressWeight);
                pass = 3;
                BlockMode = Image3dTileMode.Z;
                composer.ExecuteDelegateFunction(new FunctionComposer.DelegateExecuteImageAccessorArray(base.ExecuteImageAccessor3dArray), new ImageAccessor[1]
                {
          imageAccessor2
                }, new ImageAccessor[1]
                {
          imageAccessor2
                }, progressWeight);
            }
        }

        /// <summary>
        /// Copies the input metadata, then replaces scaling and display settings with the
        /// primitive's values. The output pixel type and size follow the DFT reference data.
        /// </summary>
        protected override void InitializeOutputImageDocumentOverride(
          ImageDocument inputImageDocument,
          ImageDocument outputImageDocument)
        {
            ImageProcessingPrimitive primitive = GetPrimitive();
            outputImageDocument.SetMetadata(inputImageDocument.Metadata.Clone());
            outputImageDocument.Metadata.Scaling = primitive.GetScaling(inputImageDocument);
            ProcessingDFTMetadata dftParameter = FFTHelpers.GetDFTParameter(inputImageDocument);
            outputImageDocument.Metadata.DisplaySetting = primitive.GetDisplaySetting(inputImageDocument);
            // None keeps the input's own pixel type. Every other mode returns to the reference
            // image's pixel type.
            outPixelType = SpectrumMode != SpectrumKind.None ? dftParameter.RefPixelType.Value : inputImageDocument.PixelType;
            // Complex reference images give LogMagnitude, LogPower and Phase as real numbers. They
            // are stored as Bgr96Float for colour data and Gray32Float otherwise.
            if (PixelHelper.IsComplex(dftParameter.RefPixelType.Value) && (SpectrumMode == SpectrumKind.LogMagnitude || SpectrumMode == SpectrumKind.LogPower || SpectrumMode == SpectrumKind.Phase))
                outPixelType = PixelHelper.GetIsColor(inputImageDocument.PixelType) ? PixelType.Bgr96Float : PixelType.Gray32Float;
            // Valid non-DFT images always produce Gray8, overriding the choices above.
            if (FFTHelpers.IsValidNoneDFTImage(inputImageDocument))
                outPixelType = PixelType.Gray8;
            SubsetBounds outBounds = primitive.GetBounds(inputImageDocument);
            // A Full split gives one plain image. Any other split rebuilds the sub-block layout
            // from the input.
            if (ImageAccessorSplitMode == ImageSubsetSplitMode.Full)
            {
                outputImageDocument.Initialize(outPixelType, outBounds);
            }
            else
            {
                outputImageDocument.SubBlocks.Clear();
                outputImageDocument.InitializeFrom(inputImageDocument, outPixelType, outBounds, false);
            }
            outputImageDocument.Metadata.DisplaySetting = primitive.GetDisplaySetting(inputImageDocument);
        }

        protected override void PreExecute2d(TileContext tileContext)
        {
            base.PreExecute2d(tileContext);
            // Clips the input rectangle to the image's bounding rectangle, so that tiles never
            // read past the data.
            tileContext.InputRect = tileContext.InputRect.Intersect(tileContext.InputBoundingRect);
        }

        protected override void PreExecute3d(BlockContext blockContext)
        {
            base.PreExecute3d(blockContext);
            blockContext.InputBox = blockContext.InputBox.Intersect(blockContext.InputBoundingBox);
        }

        protected override void Execute2d(
          Image2d input,
          Image2d output,
          TileContext tileContext)
        {
            // Every tile is reinitialised at its output size with the chosen output type.
            output.Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, outPixelType);
            Zenlelio.Micro.Processing.Primitives.Spectrum2d primitive = Get2dPrimitive();
            // Untiled runs cover both planar axes at once. Tiled runs cover X in pass 1 and Y in
            // pass 2.
            primitive.TilingDimension = !UseTiling ? ProcessingDimensions.XY : (pass == 1 ? ProcessingDimensions.X : ProcessingDimensions.Y);
            primitive.TileContext = tileContext;
            primitive.ExecuteSite = ExecuteSite;
            primitive.Execute(input, output);
            primitive.ExecuteSite = null;
        }

        protected override void Execute3d(Image3d input, Image3d output, BlockContext blockContext)
        {
            output.Initialize(blockContext.OutputBox.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth, outPixelType, Image3dBorder.Empty);
            Zenlelio.Micro.Processing.Primitives.Spectrum3d primitive = Get3dPrimitive();
            // Untiled runs use X_Y_Z_, which also enables in-place Z expansion in Spectrum3d.
            // Tiled passes 1, 2 and 3 map to X, Y and Z.
            primitive.TilingDimension = !UseTiling ? ProcessingDimensions.XYZ : (pass == 1 ? ProcessingDimensions.X : (pass == 2 ? ProcessingDimensions.Y : ProcessingDimensions.Z));
            primitive.BlockContext = blockContext;
            primitive.ExecuteSite = ExecuteSite;
            primitive.Execute(input, output);
            primitive.ExecuteSite = null;
        }

        /// <summary>
        /// The chosen primitive also supplies scaling, bounds and display settings during output
        /// initialisation.
        /// </summary>
        protected override ImageProcessingPrimitive GetPrimitive() => IsMultiDimensional ? (ImageProcessingPrimitive)Get3dPrimitive() : Get2dPrimitive();

        private Zenlelio.Micro.Processing.Primitives.Spectrum2d Get2dPrimitive()
        {
            Zenlelio.Micro.Processing.Primitives.Spectrum2d primitive = new Zenlelio.Micro.Processing.Primitives.Spectrum2d();
            // Defaults to both planar axes. The recorded processing dimension overrides this when
            // present.
            primitive.ProcessingDimension = ProcessingDimensions.XY;
            ProcessingDFTMetadata dftParameter = FFTHelpers.GetDFTParameter(Input);
            if (dftParameter.HasProcessingDimension)
                primitive.ProcessingDimension = dftParameter.ProcessingDimension.Value;
            // IsComplexTransform is set only when a reference pixel type is recorded. It decides
            // whether mirrored data is restored.
            if (dftParameter.HasRefPixelType)
                primitive.IsComplexTransform = PixelHelper.IsComplex(dftParameter.RefPixelType.Value);
            primitive.ZeroFrequency = zeroFrequencyPixel;
            primitive.Mode = SpectrumMode;
            return primitive;
        }

        private Zenlelio.Micro.Processing.Primitives.Spectrum3d Get3dPrimitive()
        {
            Zenlelio.Micro.Processing.Primitives.Spectrum3d primitive = new Zenlelio.Micro.Processing.Primitives.Spectrum3d();
            // Defaults to all three axes unless the DFT metadata records a processing dimension.
            primitive.ProcessingDimension = ProcessingDimensions.XYZ;
            ProcessingDFTMetadata dftParameter = FFTHelpers.GetDFTParameter(Input);
            if (dftParameter.HasProcessingDimension)
                primitive.ProcessingDimension = dftParameter.ProcessingDimension.Value;
            if (dftParameter.HasRefPixelType)
                primitive.IsComplexTransform = PixelHelper.IsComplex(dftParameter.RefPixelType.Value);
            primitive.ZeroFrequency = zeroFrequencyPixel;
            primitive.Mode = SpectrumMode;
            return primitive;
        }
    }
}
