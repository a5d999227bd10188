/*
 * Corrects uneven illumination in the first input using a shading reference. The reference is
 * Input2, or one simulated from the input by the nested SimulateShading function when Auto is set
 * or Input2 is absent. ExecuteCore builds the simulated reference once per run and clears it
 * afterwards. ExecuteImageAccessor2d picks and checks the reference for each accessor, sets the
 * histogram passed on as statistics, and hands over to the base, which calls Execute2d per tile to
 * run ShadingCorrection2d. SimulateShading sums all planes into one, scales the sum by the
 * reciprocal plane count, converts it back to the input pixel type and smooths it with a large
 * lowpass. UpdateMetadata adjusts the offset range and which inputs are shown.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Linq;

    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Components;
    using Zenlelio.Micro.Processing.Primitives;
    using Zenlelio.Micro.Reflection;

    [Function("TraditionalShadingCorrection", "Corrects shading using a shading reference image. ")]
    public class ShadingCorrection : ImageProcessingFunction2In1Out, IDynamicMetadata
    {
        #region fields

        /// <summary>
        /// Statistics handed to ShadingCorrection2d; set per accessor in ExecuteImageAccessor2d and
        /// reset to null after each one.
        /// </summary>
        private Zenlelio.Micro.Processing.Primitives.HistogramCollection histogram;
        /// <summary>
        /// When set, used instead of the reference's own histogram for every accessor.
        /// </summary>
        private Zenlelio.Micro.Processing.Primitives.HistogramCollection globalHistogram;
        /// <summary>
        /// Simulated reference for the current run; ExecuteCore reuses a value already present and
        /// clears it when the run ends.
        /// </summary>
        private object simulatedShadingImage;

        #endregion

        #region constructor
        public ShadingCorrection()
        {
            // Each default must be registered before the property assignment below reads it back.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Mode", Zenlelio.Micro.MetadataListItemCollection.ForEnum(typeof(ShadingCorrectionMode)), ShadingCorrectionMode.Multiplicative));
            // UpdateOffsetMetadata later resets this range according to the input pixel type. The
            // default is written as 0.0 so it is a boxed double, which the Offset getter's
            // unboxing cast needs; a boxed int would throw InvalidCastException.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Offset", new RangeMetadata(-255, 255, 1), 0.0));

            Mode = this.Metadata["Mode"].GetDefaultValue<ShadingCorrectionMode>();

            this.Metadata.Add(new FunctionPropertyMetadata("Auto", false));
            Auto = this.Metadata["Auto"].GetDefaultValue<bool>();

            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("TilesShadingMode", Zenlelio.Micro.MetadataListItemCollection.ForEnum(typeof(TilesShadingModeType)), TilesShadingModeType.Camera));
            TilesShadingMode = this.Metadata["TilesShadingMode"].GetDefaultValue<TilesShadingModeType>();

            this.Metadata.Add(new FunctionPropertyMetadata("Input"));
            // Input2 gets its own text key; its visibility is switched by UpdateInput2Metadata and
            // UpdateOnTilesModeMetadata.
            this.Metadata.Add(new FunctionPropertyMetadata("Input2", "FunctionProperty_ShadingReferenceImage"));

            RunCoreLoopOnIntersectedBounds = false;
        }

        #endregion 
        #region Properties

        #region Mode

        /// <summary>
        /// Gets or sets the mode for the shading correction.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public ShadingCorrectionMode Mode
        {
            get
            {
                // Stored per channel, matching HasMultiChannelPropertiesOverride returning true;
                // the stored object is cast back to the enum.
                return (ShadingCorrectionMode)GetCurrentChannelParameterValue("Mode");
            }

            set
            {
                SetCurrentChannelParameterValue("Mode", value);
            }
        }

        #endregion Mode
        #region Offset

        /// <summary>
        /// Gets or sets the offset used by the shading correction.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double Offset
        {
            get
            {
                // Unboxing to double requires the stored value to be a boxed double.
                return (double)GetCurrentChannelParameterValue("Offset");
            }

            set
            {
                SetCurrentChannelParameterValue("Offset", value);
            }
        }
        #endregion Offset
        #region Auto
        /// <summary>
        /// Gets or sets a value indicating whether the shading reference is simulated from the input image.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 1)]
        public bool Auto
        {
            // Read by ExecuteCore and ExecuteImageAccessor2d; when true, a supplied Input2 is
            // ignored. UpdateOnTilesModeMetadata forces it to false outside Camera mode.
            get;
            set;
        }
        #endregion Auto

        #region TilesShadingMode
        /// <summary>
        /// Auto stays available only in Camera mode; see UpdateOnTilesModeMetadata.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 0)]
        public TilesShadingModeType TilesShadingMode { get; set; }
        #endregion TilesShadingMode

        #region shading pipeline stuff

        public bool CameraShadingOn { get; set; }
        #endregion
        #endregion Properties

        #region Methods

        #region Public
        /// <summary>
        /// Order matters: UpdateInput2Metadata sets Input2's visibility from Auto, then
        /// UpdateOnTilesModeMetadata may turn Auto off and show Input2 outside Camera mode,
        /// overriding that.
        /// </summary>
        public virtual void UpdateMetadata()
        {
            this.UpdateOffsetMetadata();
            this.UpdateInput2Metadata();
            this.UpdateOnTilesModeMetadata();
        }
        #endregion Public

        #region Non-Public

        /// <summary>
        /// Determine whether the function has multichannel properties or not.
        /// </summary>
        /// <returns>True if the function has multichannel properties, otherwise false.</returns>
        public override bool HasMultiChannelPropertiesOverride()
        {
            return true;
        }

        /// <summary>
        /// Checks whether the function can process a certain PixelType.
        /// </summary>
        /// <param name="pixelType">Tested PixelType.</param>
        /// <returns>True if the functino can process a certain pixel type.</returns>
        public override bool SupportsInputPixelType(CyriTix.PixelType pixelType)
        {
            // Delegates to a new per-tile worker so the accepted types match what Execute2d can
            // process.
            return new ShadingCorrection2d().SupportsInputPixelType(pixelType);
        }

        protected void SetShadingReferenceHistogram(ImageAccessor image)
        {
            // ExecuteImageAccessor2d reassigns histogram on each call, so a value set here is
            // replaced there; only globalHistogram persists across accessors.
            this.histogram = image.GetHistogram(StatisticsEvaluationMode.Auto);
        }
        protected void SetGlobalShadingReferenceHistogram(ImageAccessor image)
        {
            this.globalHistogram = image.GetHistogram(StatisticsEvaluationMode.Auto);
        }
        protected void SetSimulatedShadingReference(object image)
        {
            // ExecuteCore's ?? keeps an image set here instead of simulating one, and its finally
            // block clears it after the run.
            this.simulatedShadingImage = image;
            this.histogram = GetObjectAsImageAccessor(image).GetHistogram(StatisticsEvaluationMode.Auto);
        }

        protected IImage SimulateShadingReference(IImage image, ImageSubsetSplitMode splitMode)
        {
            var simulateShading = new SimulateShading
            {
                ImageAccessorSplitMode = splitMode,
                Input = image,
                Output = new ImageDocument(),
            };
            // Runs as a sub-function into a fresh document, whose result is returned to the
            // caller.
            this.RunSubFunction(simulateShading);
            return simulateShading.Output;
        }

        protected override void ExecuteCore()
        {
            try
            {
                // Auto takes priority over a supplied reference; when neither is set, the
                // reference is simulated.
                if (this.Auto || this.Input2 == null)
                {
                    // Simulated only if none is present yet, one plane at a time.
                    this.simulatedShadingImage = this.simulatedShadingImage ??
                                                        this.SimulateShadingReference(
                                                            Input, ImageSubsetSplitMode.OnePlaneAtATime);
                }

                base.ExecuteCore();
            }
            finally
            {
                // Cleared even on failure so the next run does not reuse a reference built from an
                // earlier input.
                this.simulatedShadingImage = null;
            }
        }

        /// <summary>
        /// Implementation of the actual shading correction functionality.
        /// </summary>
        /// <param name="inputImageAccessor">First input image.</param>
        /// <param name="inputImageAccessor2">Second input image.</param>
        /// <param name="outputImageAccessor">Output image.</param>
        protected override void ExecuteImageAccessor2d(
            ImageAccessor inputImageAccessor,
            ImageAccessor inputImageAccessor2,
            ImageAccessor outputImageAccessor)
        {
            var localInputImage2 = inputImageAccessor2;

            // The same rule as in ExecuteCore, so the simulated image built there is the one used
            // here.
            if (this.Auto || localInputImage2 == null)
            {
                localInputImage2 = GetObjectAsImageAccessor(this.simulatedShadingImage);
            }

            if (localInputImage2 == null)
            {
                throw ProcessingExceptionHelper.AlgorithmicProblem(this.Name, "No shading image available.");
            }

            // A reference with no sub-blocks has no pixels to correct against, so it is rejected
            // as an input error naming Input2.
            if (localInputImage2.GetSubBlocks().Count == 0)
            {
                throw new ImageProcessingInputException(1, this.Name,
                    string.Format("Shading reference for imageAccessor {0} contains no data.", localInputImage2));
            }
            
            // A reference with a single sub-block is replaced by the first accessor from splitting
            // it over its full bounds.
            if (localInputImage2.GetSubBlocks().Count == 1)
            {
                var accessors = localInputImage2.Split2dBySubBlocks(localInputImage2.Bounds);
                localInputImage2 = accessors[0];
            }

            // globalHistogram takes precedence when set; otherwise the statistics come from this
            // accessor's reference.
            if (this.globalHistogram == null)
            {
                this.histogram = localInputImage2.GetHistogram(StatisticsEvaluationMode.Auto);
            }
            else
            {
                this.histogram = globalHistogram;
            }

            base.ExecuteImageAccessor2d(inputImageAccessor, localInputImage2, outputImageAccessor);

            // Reset so the next accessor computes or takes its own statistics.
            histogram = null;
        }

        protected override void Execute2d(Image2d input2d, Image2d input2d2, Image2d output2d, TileContext tileContext)
        {
            // A new worker per tile; Mode and Offset return the current channel's values, and the
            // site is detached after the call.
            var sc = new ShadingCorrection2d();
            sc.Mode = this.Mode;
            sc.Offset = this.Offset;
            sc.Statistics = histogram;
            sc.ExecuteSite = ExecuteSite;
            sc.Execute(input2d, input2d2, output2d);
            sc.ExecuteSite = null;
        }

        private void UpdateOffsetMetadata()
        {
            var metadata = this.Metadata.GetValueMetadata<RangeMetadata>("Offset");
            if (Input != null)
            {
                // The offset limit follows the pixel range: a type whose maximum is 255 gets -127
                // to 127, and one whose maximum is 4095 gets -32767 to 32767.
                metadata.Maximum = Input.PixelType.GetMaxValue() > 255 ? short.MaxValue : sbyte.MaxValue;
                metadata.Minimum = -metadata.Maximum;
            }
        }

        private void UpdateInput2Metadata()
        {
            // Input2 is hidden while Auto is on, because it is then ignored.
            this.Metadata["Input2"].Visibility = Auto ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        private void UpdateOnTilesModeMetadata()
        {
            // For now we disable automatic shading correction in TilesMode.
            if (this.TilesShadingMode == TilesShadingModeType.Camera)
            {
                this.Metadata["Auto"].Visibility = System.Windows.Visibility.Visible;
                return;
            }

            // Outside Camera mode Auto is switched off, so the next run uses Input2 when present,
            // and Input2 must therefore be shown.
            this.Auto = false;
            this.Metadata["Auto"].Visibility = System.Windows.Visibility.Collapsed;
            this.Metadata["Input2"].Visibility = System.Windows.Visibility.Visible;
        }
        #region  SimulateShading

        internal class SimulateShading : ImageProcessingFunction2In1Out
        {
            /// <summary>
            /// Set in PreExecuteOverride and read by InitializeOutputImageDocumentOverride and
            /// PostExecuteOverride.
            /// </summary>
            SubsetBounds inputBounds;
            PixelType inputPixelType;
            /// <summary>
            /// Fraction of planes added so far, from 0 to 1.
            /// </summary>
            double accumulatedSubfunctionProgress;
            /// <summary>
            /// Reciprocal of the plane count; it stays 1.0 for a single plane, which ExecuteCore
            /// and PostExecuteOverride treat as the case with no summing.
            /// </summary>
            double accumulationFactor = 1.0;

            /// <summary>
            /// Initializes a new instance of the SimulateShading class.
            /// </summary>
            public SimulateShading()
            {
                TileMode = Image2dTileMode.Tile2dFixedSize;
                UseTiling = true;
            }

            #region Public
            public override bool SupportsInputPixelType(PixelType pixelType)
            {
                // Accepts the pixel types DyadicArithmetic2d accepts, since every plane passes
                // through its addition.
                return new DyadicArithmetic2d().SupportsInputPixelType(pixelType);
            }

            public override ProgressInfo GetProgressInfo()
            {
                return ProgressInfo.GetProgressInfo((int)(this.accumulatedSubfunctionProgress * 100), base.GetProgressInfo());
            }
            #endregion Public

            #region Non-Public
            protected override void PreExecuteOverride()
            {
                var accessor = GetObjectAsImageAccessor(Input);
                if (accessor != null)
                {
                    this.inputBounds = accessor.Bounds;
                    this.inputPixelType = accessor.PixelType;
                    // The product of all sizes other than X and Y gives the plane count: 2
                    // channels by 5 z-planes give 10 planes and a factor of 0.1. Without an
                    // accessor, the fields keep their previous values.
                    this.accumulationFactor = 1.0 / (this.inputBounds.SizeS * this.inputBounds.SizeI * this.inputBounds.SizeR * this.inputBounds.SizeC * this.inputBounds.SizeZ * this.inputBounds.SizeT);
                }

                base.PreExecuteOverride();
            }

            protected override void ExecuteCore()
            {
                this.accumulatedSubfunctionProgress = 0.0;
                // A single plane needs no summing; PostExecuteOverride then smooths Input
                // directly.
                if (this.accumulationFactor == 1.0)
                    return;

                var inputImageAccessors = GetInputSubsetImageAccessors();
                var outputImageAccessors = GetOutputSubsetImageAccessors();

                // Planes of the first input subset, each added in turn into the single output
                // plane.
                var inputImageDepth = inputImageAccessors[0].Count;
                if (inputImageDepth == 0)
                    throw new System.ArgumentException("No Images present");

                for (int i = 0; i < inputImageDepth; i++)
                {
                    if (ExecuteSite.CancellationPending)
                        return;

                    // The output plane is both the second input and the output, so each call adds
                    // plane i to the running sum.
                    this.ExecuteImageAccessorArray(new[] { inputImageAccessors[0][i], outputImageAccessors[0][0] }, new[] { outputImageAccessors[0][0] });
                    // Stops early on cancellation or error; the partial sum stays in the output.
                    if (LastError != null)
                        return;

                    // With 10 planes, each pass adds 0.1.
                    this.accumulatedSubfunctionProgress += 1.0 / inputImageDepth;
                }
            }

            /// <summary>
            /// Converts an integer input plane to the output pixel type and adds it to the accumulated image.
            /// </summary>
            /// <param name="inputImageAccessor">Input image.</param>
            /// <param name="inputImageAccessor2">Accumulated image.</param>
            /// <param name="outputImageAccessor">Output image.</param>
            protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor inputImageAccessor2, ImageAccessor outputImageAccessor)
            {
                ImageAccessor localInputImageAccessor = inputImageAccessor;

                // Integer planes are first converted to the accumulator's pixel type so the
                // addition happens in that type; other types go straight to the addition.
                if (localInputImageAccessor.PixelType.GetIsInteger())
                {
                    ChangePixelType changePixelType = new ChangePixelType();
                    changePixelType.Input = localInputImageAccessor;
                    changePixelType.Output = ImageAccessor.CreateStandaloneInstance(outputImageAccessor);
                    changePixelType.PixelType = outputImageAccessor.PixelType;
                    this.RunSubFunction(changePixelType);

                    localInputImageAccessor = changePixelType.Output as ImageAccessor;
                }

                base.ExecuteImageAccessor2d(localInputImageAccessor, inputImageAccessor2, outputImageAccessor);
            }

            protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
            {
                // The accumulator has only X and Y extent: one plane for the whole stack.
                SubsetBounds newBounds = new SubsetBounds(referenceImageDocument.Bounds.SizeX, referenceImageDocument.Bounds.SizeY);
                PixelType newPixelType = this.inputPixelType;

                // Integer input with several planes is summed in a float type, color or gray to
                // match the input, and PostExecuteOverride converts the result back to
                // inputPixelType; single-plane or non-integer input keeps its own type.
                if (this.accumulationFactor < 1.0 && this.inputPixelType.GetIsInteger())
                {
                    newPixelType = this.inputPixelType.GetIsColor() ? PixelType.Bgr96Float : PixelType.Gray32Float;
                }

                // In AllPlanes mode the reference's M range is kept and the document is
                // initialized from it; otherwise a bare document with the new type and bounds is
                // made.
                if (ImageAccessorSplitMode == ImageSubsetSplitMode.AllPlanes)
                {
                    newBounds.StartM = referenceImageDocument.Bounds.StartM;
                    newBounds.SizeM = referenceImageDocument.Bounds.SizeM;
                    outputImageDocument.InitializeFrom(referenceImageDocument, newPixelType, newBounds, false);
                }
                else
                {
                    outputImageDocument.Initialize(newPixelType, newBounds);
                }
            }

            protected override void Execute2d(Image2d input2d, Image2d input2d2, Image2d output2d, TileContext tileContext)
            {
                // The output tile takes the input tile's layout before the sum is written into it.
                output2d.InitializeFrom(input2d);

                var add = new DyadicArithmetic2d();
                add.Operation = DyadicArithmeticMode.Addition;
                // No normalization, so values stay raw sums until PostExecuteOverride scales them.
                add.Normalization = NormalizeMode.NoNormalization;
                add.ExecuteSite = ExecuteSite;
                add.Execute(input2d, input2d2, output2d);
                add.ExecuteSite = null;
            }

            protected override void PostExecuteOverride()
            {
                Zenlelio.Micro.Processing.Lowpass lowpass = new Processing.Lowpass();

                // With several planes, the sum is scaled by the factor to give the mean (a sum of
                // 10 planes times 0.1), converted back to the input pixel type in place, and then
                // smoothed; with one plane, Input is smoothed straight into Output.
                if (this.accumulationFactor < 1.0)
                {
                    MultiplyConstant mult = new MultiplyConstant();
                    mult.Input = Output;
                    mult.Output = Output;
                    mult.Operand = this.accumulationFactor;
                    RunSubFunction(mult);

                    ChangePixelType changePixelType = new ChangePixelType();
                    changePixelType.Input = Output;
                    changePixelType.Output = Output;
                    changePixelType.PixelType = this.inputPixelType;
                    this.RunSubFunction(changePixelType);

                    lowpass.Input = Output;
                }
                else
                {
                    lowpass.Input = Input;
                }

                lowpass.ImageAccessorSplitMode = ImageAccessorSplitMode;
                lowpass.Output = Output;

                lowpass.KernelSize3rd = 1;
                lowpass.Dimension3rd = ThirdProcessingDimension.Size;

                // The kernel is a quarter of the image: 1024 by 768 gives 256 by 192.
                lowpass.KernelSizeX = this.inputBounds.SizeX / 4;
                lowpass.KernelSizeY = this.inputBounds.SizeY / 4;

                // In AllPlanes mode the kernel is divided further by half the M count, truncated
                // and floored at 1: SizeM 8 divides by 4, giving 64 by 48 above, while SizeM 1 or
                // 3 leaves it unchanged.
                if (ImageAccessorSplitMode == ImageSubsetSplitMode.AllPlanes)
                {
                    lowpass.KernelSizeX = lowpass.KernelSizeX / (int)Math.Max(1, this.inputBounds.SizeM / 2.0);
                    lowpass.KernelSizeY = lowpass.KernelSizeY / (int)Math.Max(1, this.inputBounds.SizeM / 2.0);
                }

                lowpass.Count = 3;
                this.RunSubFunction(lowpass);
                base.PostExecuteOverride();
            }
            #endregion Non-Public
        }
        #endregion
        #endregion Non-Public

        #endregion Methods
    }
}
