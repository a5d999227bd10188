/*
 * Deconvolves an image against a point-spread image, one whole channel at a time, by running a
 * fixed-point loop whose per-pixel updates go through FastIterative2d or FastIterative3d
 * primitives. Each Execute* driver copies the estimate to a float buffer, then repeats one
 * fix-point step per iteration. Each step convolves the estimate with the PSF and then runs a
 * pixel pass whose Execute2d/Execute3d calls add up merit, minimum and maximum under a lock. The
 * loop stops early when the merit change stalls and writes the estimate to the output through a
 * normalization pass. All steps share mutable fields: operation, factor, offset and the merit
 * totals. Each step must set them before starting a pixel pass, because GetPrimitive reads them
 * when it builds a primitive.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using Zenlelio.Micro;
    using Zenlelio.Micro.Document;
    using CyriTix;
    using CyriTix.Primitives;
    using CyriTix.View;
    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.Processing.Ipp;
    using Zenlelio.Micro.Processing.Primitives;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    [Function("FastIterative")]
    public partial class FastIterative : ImageProcessingFunction
    {
        /// <summary>
        /// Default for the per-channel Strength parameter, which the metadata limits to the range 0
        /// to 1 in steps of 0.0001.
        /// </summary>
        private const double DefaultBeta = 0.00178;
        /// <summary>
        /// Text form of a fresh document with trailing digits and colons trimmed;
        /// GetParameterValues uses it as a prefix to find parameter entries that came from image
        /// documents.
        /// </summary>
        private readonly string docString = new ImageDocument().ToString().TrimEnd(
            '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', ':');

        /// <summary>
        /// Created per run in ExecuteCore and cleared afterwards; it splits progress weight among
        /// sub-functions, so it is only valid while ExecuteCore is running.
        /// </summary>
        private FunctionComposer composer;
        private Convolution convolution;
        /// <summary>
        /// One slot per input channel, reallocated in PreExecuteOverride whenever the channel count
        /// changes.
        /// </summary>
        private PSFAdaptation[] psfChannelAdapters;
        /// <summary>
        /// Float working type for all intermediate buffers: Bgr96Float for color input, Gray32Float
        /// otherwise.
        /// </summary>
        private PixelType pixelType;

        private int maxIterations;
        private int saveAfterNIterations;

        /// <summary>
        /// Selects which update GetPrimitive and Execute3d run on the next pixel pass; each
        /// fix-point step and UpdateOutput sets it just before that pass.
        /// </summary>
        private FastIterativeOperation operation;

        private DcvOptimization optimization;

        private object lockObject;
        private double autoStopPercentage;

        /// <summary>
        /// Merit and range totals from the latest pixel pass; the fix-point steps reset them, and
        /// Execute2d/Execute3d add to them under lockObject.
        /// </summary>
        private double meritValue;
        private float minimumValue;
        private float maximumValue;
        /// <summary>
        /// Normalization scale and shift handed to the 2D primitive; UpdateOutput sets them before
        /// the normalization pass.
        /// </summary>
        private float factor;
        private float offset;
        private bool refreshOutput;
        private bool useVolumeExpansion;
        /// <summary>
        /// Set when Input is replaced or an input parameter entry changes, and cleared after each
        /// completed run.
        /// </summary>
        private bool firstGlobalIteration;

        /// <summary>
        /// Progress weight used by the array-based BaseExecuteImageAccessorArray overload when it
        /// hands work to the composer.
        /// </summary>
        private double currentWeight;

        public FastIterative()
        {
            this.convolution = new Convolution() { IsJobmanagerVisible = false, UseDirtyHandling = false };

            // Input slot 0 holds the image and slot 1 the PSF; the Input and PSF properties depend
            // on this order.
            this.InputImages.Add(new ImageDocument());
            this.InputImages.Add(new ImageDocument());
            this.OutputImages.Add(new ImageDocument());

            this.RunCoreLoopOnIntersectedBounds = false;
            this.CanRoiProcessing = false;

            this.maxIterations = 40;
            this.autoStopPercentage = 1;
            this.saveAfterNIterations = 0;
            this.optimization = DcvOptimization.None;
            this.useVolumeExpansion = true;
            this.lockObject = new object();
            this.firstGlobalIteration = true;

            this.Metadata.Add(new FunctionPropertyMetadata("Optimization"));
            this.Metadata.Add(new FunctionPropertyMetadata("MaximumNumberOfIterations"));
            this.Metadata.Add(new FunctionPropertyMetadata("AutoStopPercentage"));
            this.Metadata.Add(new FunctionPropertyMetadata("UseVolumeExpansion"));

            var normalizeValues = new MetadataListItemCollection(
                NormalizeMode.Clip, "@Normalization_Clip|Clip",
                NormalizeMode.Auto, "@Normalization_Auto|Auto");

            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata(
                "Normalization", normalizeValues, NormalizeMode.Clip, ShowAllMode.ShowNever));

            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata(
                "Strength", new RangeMetadata(0, 1, 0.0001), DefaultBeta, ShowAllMode.ShowNever));

            var values = new MetadataListItemCollection(
                Regularization.None, "@Regularization_None|None",
                Regularization.ZeroOrder, "@Regularization_ZeroOrder|G-difference",
                Regularization.TotalVariation, "@Regularization_TotalVariation|Total Variation");

            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata(
                "Regularization", values, Regularization.None, ShowAllMode.ShowNever));

            values = new MetadataListItemCollection(
                Likelihood.PoissonMeinel, "@Likelihood_PoissonM|Poisson (Meinel)",
                Likelihood.PoissonRichardsonLucy, "@Likelihood_PoissonRL|Poisson (Richardson Lucy)");

            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata(
                "Likelihood", values, Likelihood.PoissonMeinel, ShowAllMode.ShowNever));

            values = new MetadataListItemCollection(
                DcvExecutionOption.Copy, "@DcvExecutionOption_Copy|Copy",
                DcvExecutionOption.Execute, "@DcvExecutionOption_Execute|Execute",
                DcvExecutionOption.Skip, "@DcvExecutionOption_Skip|Skip");

            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata(
                "ExecutionOption", values, DcvExecutionOption.Execute, ShowAllMode.ShowNever));

            // Execution option and first-estimate settings stay registered per channel but are
            // hidden from the user.
            this.Metadata["ExecutionOption"].Visibility = Visibility.Collapsed;

            values = new MetadataListItemCollection(
                EstimatePrecondition.Input, "@EstimatePrecondition_Input|Input",
                EstimatePrecondition.Last, "@EstimatePrecondition_Last|Last",
                EstimatePrecondition.Mean, "@EstimatePrecondition_Mean|Mean",
                EstimatePrecondition.InverseFilter, "@EstimatePrecondition_InverseFilter|InverseFilter");

            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata(
                "FirstEstimate", values, EstimatePrecondition.Input, ShowAllMode.ShowNever));
            this.Metadata["FirstEstimate"].Visibility = Visibility.Collapsed;

            // Runs after every metadata entry is added so that each channel gets its own copy of
            // the per-channel parameters.
            this.InitializeMultiChannelParameters(this.InputImages);
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            get
            {
                return this.InputImages.GetItemSafe(0);
            }

            set
            {
                if (this.InputImages.SetItemSafe(0, value))
                {
                    // A new input image marks the next run as a first global iteration again.
                    this.firstGlobalIteration = true;

                    this.OnPropertyChanged("Input");
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage PSF
        {
            get
            {
                return this.InputImages.GetItemSafe(1);
            }

            set
            {
                if (this.InputImages.SetItemSafe(1, value))
                {
                    this.OnPropertyChanged("PSF");
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output
        {
            get
            {
                return this.OutputImages.GetItemSafe(0);
            }

            set
            {
                if (this.OutputImages.SetItemSafe(0, value))
                {
                    this.OnPropertyChanged("Output");
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public NormalizeMode Normalization
        {
            get
            {
                // Per-channel values are read for the channel selected by
                // MultiChannelParameterIndex.
                return (NormalizeMode)this.GetCurrentChannelParameterValue("Normalization");
            }

            set
            {
                if (this.SetCurrentChannelParameterValue("Normalization", value))
                {
                    this.OnPropertyChanged("Normalization");
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double Strength
        {
            get
            {
                return (double)this.GetCurrentChannelParameterValue("Strength");
            }

            set
            {
                if (this.SetCurrentChannelParameterValue("Strength", value))
                {
                    this.OnPropertyChanged("Strength");
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public Likelihood Likelihood
        {
            get
            {
                return (Likelihood)this.GetCurrentChannelParameterValue("Likelihood");
            }

            set
            {
                // Only the two Poisson variants are accepted; any other value throws before the
                // per-channel value changes.
                if (value != Likelihood.PoissonMeinel && value != Likelihood.PoissonRichardsonLucy)
                {
                    throw new ArgumentException("Only Poisson is supported.", "value");
                }

                if (this.SetCurrentChannelParameterValue("Likelihood", value))
                {
                    this.OnPropertyChanged("Likelihood");
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public Regularization Regularization
        {
            get
            {
                return (Regularization)this.GetCurrentChannelParameterValue("Regularization");
            }

            set
            {
                if (this.SetCurrentChannelParameterValue("Regularization", value))
                {
                    this.OnPropertyChanged("Regularization");
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public DeconvolutionDiagnostics Diagnostics
        {
            get
            {
                // Read-only and possibly null; every writer of chart values checks for null first.
                return (DeconvolutionDiagnostics)this.GetCurrentChannelParameterValue("Diagnostics");
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public DcvExecutionOption ExecutionOption
        {
            get
            {
                return (DcvExecutionOption)this.GetCurrentChannelParameterValue("ExecutionOption");
            }

            set
            {
                if (this.SetCurrentChannelParameterValue("ExecutionOption", value))
                {
                    this.OnPropertyChanged("ExecutionOption");
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public EstimatePrecondition FirstEstimate
        {
            get
            {
                return (EstimatePrecondition)this.GetCurrentChannelParameterValue("FirstEstimate");
            }

            set
            {
                if (this.SetCurrentChannelParameterValue("FirstEstimate", value))
                {
                    this.OnPropertyChanged("FirstEstimate");
                }
            }
        }

        [FunctionProperty]
        public DcvOptimization Optimization
        {
            get
            {
                return this.optimization;
            }

            set
            {
                // Any optimization other than None or NumericalGradient throws, and the stored
                // value stays as it was.
                if (value == DcvOptimization.None || value == DcvOptimization.NumericalGradient)
                {
                    if (this.optimization != value)
                    {
                        this.optimization = value;
                        this.OnPropertyChanged("Optimization");
                    }
                }
                else
                {
                    throw new ArgumentException("Only numerical gradient or no optimization is supported!", "value");
                }
            }
        }

        [FunctionProperty]
        public int MaximumNumberOfIterations
        {
            get
            {
                return this.maxIterations;
            }

            set
            {
                if (this.maxIterations != value)
                {
                    this.maxIterations = value;
                    this.OnPropertyChanged("MaximumNumberOfIterations");
                }
            }
        }

        [FunctionProperty]
        public int SaveAfterNIterations
        {
            get
            {
                return this.saveAfterNIterations;
            }

            set
            {
                if (this.saveAfterNIterations != value)
                {
                    this.saveAfterNIterations = value;
                    this.OnPropertyChanged("SaveAfterNIterations");
                }
            }
        }

        [FunctionProperty]
        public double AutoStopPercentage
        {
            get
            {
                return this.autoStopPercentage;
            }

            set
            {
                if (this.autoStopPercentage != value)
                {
                    this.autoStopPercentage = value;
                    this.OnPropertyChanged("AutoStopPercentage");
                }
            }
        }

        [FunctionProperty]
        public bool RefreshOutput
        {
            get
            {
                return this.refreshOutput;
            }

            set
            {
                if (this.refreshOutput != value)
                {
                    this.refreshOutput = value;
                    this.OnPropertyChanged("RefreshOutput");
                }
            }
        }

        [FunctionProperty]
        public bool UseVolumeExpansion
        {
            get
            {
                return this.useVolumeExpansion;
            }

            set
            {
                if (this.useVolumeExpansion != value)
                {
                    this.useVolumeExpansion = value;
                    this.OnPropertyChanged("UseVolumeExpansion");
                }
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // A throwaway 2D primitive decides which input pixel types are accepted.
            var prim = new FastIterative2d();
            return prim.SupportsInputPixelType(pixelType);
        }

        public override bool HasMultiChannelPropertiesOverride()
        {
            return true;
        }

        public override ProgressInfo GetProgressInfo()
        {
            // Copied to a local because ExecuteCore sets the field to null when a run ends, which
            // could happen between the null check and the call.
            var composer = this.composer;
            var progressInfo = base.GetProgressInfo();
            if (composer != null)
            {
                return composer.GetProgressInfo(progressInfo);
            }

            return progressInfo;
        }

        protected override Image3dBorder GetBorder3d()
        {
            // Only the total-variation updates need the border reported by the 3D primitive; the
            // other operations use the base border.
            if (this.operation == FastIterativeOperation.RlTvUpdate || this.operation == FastIterativeOperation.MeinelTvUpdate)
            {
                var prim = new FastIterative3d { Operation = this.operation };
                return prim.GetBorder3d();
            }

            return base.GetBorder3d();
        }

        protected override void ChangeDisplaySetting(DisplaySetting displaySetting)
        {
            base.ChangeDisplaySetting(displaySetting);
            int p = this.MultiChannelParameterIndex;
            for (int i = 0; i < displaySetting.Channels.Count; i++)
            {
                // Selecting each channel in turn makes the per-channel Normalization and
                // ExecutionOption getters return that channel's values; the index is set back to
                // the channel selected before the loop afterwards.
                this.MultiChannelParameterIndex = i;
                if (this.Normalization == NormalizeMode.Auto && this.ExecutionOption == DcvExecutionOption.Execute)
                {
                    // Auto-normalized channels that are actually executed get their display range
                    // reset to 0 to 1.
                    displaySetting.Channels[i].Reset(0.0, 1.0);
                }
            }

            this.MultiChannelParameterIndex = p;
        }

        protected override void InitializeMultiChannelParameters(ObservableCollection<IImage> newInputImages)
        {
            // Diagnostics metadata is taken out while the base initializes per-channel parameters
            // and the same object is added back afterwards, so the base never sees it.
            if (this.Metadata.ContainsKey("Diagnostics"))
            {
                var newmeta = this.Metadata["Diagnostics"] as ImageProcessingFunctionPropertyMetadata;
                this.Metadata.Remove("Diagnostics");
                base.InitializeMultiChannelParameters(newInputImages);
                this.Metadata.Add(newmeta);
            }
            else
            {
                base.InitializeMultiChannelParameters(newInputImages);
            }
        }

        protected override void PreExecuteOverride()
        {
            // Every pass gets an entire channel in one piece, because the convolution and the
            // merit totals cover the whole channel.
            this.TileMode = Image2dTileMode.EntireChannel;
            this.BlockMode = Image3dTileMode.EntireChannel;

            var inputDocument = this.Input as ImageDocument;
            if (inputDocument == null)
            {
                throw ProcessingExceptionHelper.MissingInput(this.Name);
            }

            if (this.psfChannelAdapters == null || this.psfChannelAdapters.Length != inputDocument.Bounds.SizeC)
            {
                // Replacing the array discards any adapters kept from a run with a different
                // channel count.
                this.psfChannelAdapters = new PSFAdaptation[inputDocument.Bounds.SizeC];
            }

            if (inputDocument.Bounds.IsZStack)
            {
                this.ProcessingDimension = ImageDimension.Z;
            }
            else
            {
                this.ProcessingDimension = ImageDimension.None;
                // Plain 2D input turns volume expansion off; the field stays off for later runs
                // until it is set again.
                this.useVolumeExpansion = false;
            }

            if (inputDocument.PixelType.GetIsColor())
            {
                this.pixelType = PixelType.Bgr96Float;
            }
            else
            {
                this.pixelType = PixelType.Gray32Float;
            }

            var oldMode = this.ImageAccessorSplitMode;
            // The base pre-execution runs with channel-only splitting, the convolution keeps the
            // caller's split mode, and the old mode is restored afterwards.
            this.ImageAccessorSplitMode = ImageSubsetSplitMode.ChannelOnly;

            this.convolution.ImageAccessorSplitMode = oldMode;

            base.PreExecuteOverride();

            this.ImageAccessorSplitMode = oldMode;
        }

        protected override void ExecuteCore()
        {
            this.ProgressMessage = Localizer.Instance.GetString("DcvAlgorithm_FastIterative", "Fast iterative...");
            this.composer = new FunctionComposer(this);

            try
            {
                // The composer exists only for the length of this call; the finally block clears
                // it even if the run throws.
                base.ExecuteCore();
            }
            finally
            {
                this.composer = null;
                this.ProgressMessage = null;
            }
        }

        protected override void PostExecuteOverride()
        {
            base.PostExecuteOverride();

            this.firstGlobalIteration = false;
        }

        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            // Total-variation updates are only implemented by the 3D primitive.
            if (this.operation == FastIterativeOperation.RlTvUpdate || this.operation == FastIterativeOperation.MeinelTvUpdate)
            {
                throw new ArgumentException("Tv is not yet supported for 2d.");
            }

            var prim = this.GetPrimitive() as FastIterative2d;
            // The execute site is attached only for this call so the primitive can report progress
            // and see cancellation.
            prim.ExecuteSite = this.ExecuteSite;
            prim.Execute(inputs2d, outputs2d);
            prim.ExecuteSite = null;

            // The 2D pass adds to the totals only when total variation is not selected.
            if (this.Regularization != Regularization.TotalVariation)
            {
                lock (this.lockObject)
                {
                    this.meritValue += prim.MeritValue;
                    this.minimumValue = Math.Min(this.minimumValue, prim.MinimumValue);
                    this.maximumValue = Math.Max(this.maximumValue, prim.MaximumValue);
                }
            }
        }

        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
        {
            if (this.operation == FastIterativeOperation.RlTvUpdate || this.operation == FastIterativeOperation.MeinelTvUpdate)
            {
                // Total-variation settings depend on the variant: Meinel runs 10 sub-iterations
                // with step 0.005, Richardson-Lucy runs 3 with step 0.02, and Strength is used as
                // the weight.
                var prim = new FastIterative3d
                {
                    TvSubIterations = this.operation == FastIterativeOperation.MeinelTvUpdate ? 10 : 3,
                    Operation = this.operation,
                    Weight = this.Strength,
                    Dt = this.operation == FastIterativeOperation.MeinelTvUpdate ? 0.005 : 0.02
                };

                prim.ExecuteSite = this.ExecuteSite;
                prim.Execute(inputs3d, outputs3d);
                prim.ExecuteSite = null;

                lock (this.lockObject)
                {
                    this.meritValue += prim.MeritValue;
                    this.minimumValue = Math.Min(this.minimumValue, prim.MinimumValue);
                    this.maximumValue = Math.Max(this.maximumValue, prim.MaximumValue);
                }

                return;
            }

            // Other operations process the volume one z plane at a time with the 2D path, and stop
            // at the first plane that finds cancellation pending.
            TileContext tileContext = blockContext.GetTileContext();

            for (int i = 0; i < inputs3d[0].Depth; i++)
            {
                Image2d[] input2d = new Image2d[inputs3d.Length];
                Image2d[] output2d = new Image2d[outputs3d.Length];
                for (var j = 0; j < inputs3d.Length; j++)
                {
                    input2d[j] = inputs3d[j][i];
                }

                for (var j = 0; j < outputs3d.Length; j++)
                {
                    output2d[j] = outputs3d[j][i];
                }

                if (!this.ExecuteSite.CancellationPending)
                {
                    this.Execute2d(input2d, output2d, tileContext);
                }
                else
                {
                    break;
                }
            }
        }

        protected override string[] GetParameterValues()
        {
            var result = base.GetParameterValues();

            // the guid of the input image contiains special characters and might
            // get sorted differently.
            for (int i = 0; i < result.Length; i++)
            {
                // Entries that start with the document prefix carry a document identity before the
                // '@' character; when that identity matches one of the documents, the prefix
                // becomes "PSF", "Input" or "Output" plus the bounds.
                if (result[i].StartsWith(this.docString))
                {
                    var guid = string.Empty;
                    var index = result[i].IndexOfAny(new[] { '@' });
                    if (index > 0)
                    {
                        guid = result[i].Substring(0, index);
                    }

                    // prepend a descriptive name
                    foreach (var input in base.InputImages)
                    {
                        var inputDocument = input as ImageDocument;
                        if (inputDocument != null && guid == inputDocument.ToString())
                        {
                            var rest = result[i].Substring(index);
                            // The PSF is recognized by its document subtype, since it sits in the
                            // same input list as the image.
                            if (inputDocument.DocumentSubType == "PSF")
                            {
                                result[i] = "PSF " + inputDocument.Bounds + rest;
                            }
                            else
                            {
                                result[i] = "Input " + inputDocument.Bounds + rest;
                            }
                        }
                    }

                    foreach (var output in base.OutputImages)
                    {
                        var outDocument = output as ImageDocument;
                        if (outDocument != null && guid == outDocument.ToString())
                        {
                            var rest = result[i].Substring(index);
                            result[i] = "Output " + outDocument.Bounds + rest;
                        }
                    }
                }
            }

            // Sorting makes later comparisons independent of entry order.
            Array.Sort(result);
            return result;
        }

        protected override bool CompareParameterValues(string[] par1, string[] par2)
        {
            // After the first run, the first entry that starts with "Input X(" is compared with
            // the new entries; any new "Input" entry that differs marks a first global iteration
            // again.
            if (!this.firstGlobalIteration)
            {
                // if there are multiple inputs and some of them change,
                // we have to repeat first global iteration.
                foreach (var p1 in par1)
                {
                    // check if input changed, not output
                    if (p1.StartsWith("Input X("))
                    {
                        foreach (var p2 in par2)
                        {
                            if (p2.StartsWith("Input") && p1 != p2)
                            {
                                this.firstGlobalIteration = true;
                                break;
                            }
                        }

                        // Only the first matching input entry is checked.
                        break;
                    }
                }
            }

            return base.CompareParameterValues(par1, par2);
        }

        /// <summary>
        /// Maps Strength to an iteration measure, -(log10(r) + 0.5) / 4.5 - 0.5. For example, the
        /// default 0.00178 gives log10 ≈ -2.7496, then -(-2.2496) / 4.5 - 0.5 ≈ -0.0001, and r = 1
        /// gives -0.611.
        /// </summary>
        private static double GetStrength(double regularizationValue)
        {
            return -((Math.Log(regularizationValue) / Math.Log(10)) + 0.5) / 4.5 - 0.5;
        }

        /// <summary>
        /// Returns a standalone copy of image in the requested pixel type, converted through the
        /// composer with the given weight; the caller must dispose it.
        /// </summary>
        private ImageAccessor GetImageCopy(ImageAccessor image, PixelType pixelType, double weight)
        {
            var copy = ImageAccessor.CreateStandaloneInstance(image, pixelType);
            var func = new ChangePixelType()
            {
                IsJobmanagerVisible = false,
                ImageAccessorSplitMode = ImageSubsetSplitMode.SubBlock,
                Input = image,
                Output = copy,
                PixelType = pixelType
            };

            this.composer.ExecuteSubFunction(func, weight);
            return copy;
        }

        /// <summary>
        /// Strength sets the iteration count. The default 0.00178 gives (int)(10 × 0.6999) = 6,
        /// Strength 0.0001 gives 9, and Strength 1 gives 0, which is raised to 1; the count is also
        /// capped by MaximumNumberOfIterations.
        /// </summary>
        private void ExecuteMeinel(ImageAccessor input, ImageAccessor estimate, ImageAccessor output, double weight)
        {
            var iterations = Math.Max(
                Math.Min((int)(10 * (GetStrength(this.Strength) + .7)), this.maxIterations), 1);

            // Progress weight is split into equal shares. Without refresh there is one share per
            // iteration plus the copy and the final update; with refresh there are two shares per
            // iteration (step and output update) plus the copy. For example, 6 iterations without
            // refresh give weight / 8, and with refresh weight / 13.
            var weightFactor = this.refreshOutput ? 2 : 1;
            var weightAdd = this.refreshOutput ? 1 : 2;

            weight /= (weightFactor * iterations) + weightAdd;

            // orig is a float buffer that receives the convolution output; tmp holds the estimate,
            // and each fix-point step updates it in place.
            using (var orig = ImageAccessor.CreateStandaloneInstance(input, this.pixelType))
            {
                using (var tmp = this.GetImageCopy(estimate, this.pixelType, weight))
                {
                    this.convolution.Input = this.CreateDocument(tmp);
                    this.convolution.Dimension = PSFAdaptationHelper.DetectDimension(this.convolution.Input);
                    this.convolution.Output = this.CreateDocument(orig);
                    this.convolution.Operand = ConvolutionOperand.Psf;

                    double oldMeritValue = 0;
                    double maxDiff = 0;
                    for (int i = 0; i < iterations; i++)
                    {
                        this.FixPointIterationMeinel(input, tmp, tmp, weight);
                        if (this.refreshOutput)
                        {
                            this.UpdateOutput(tmp, output, true, weight);
                        }

                        // The first iteration only records the merit, because there is nothing to
                        // compare it with yet.
                        if (i > 0)
                        {
                            double diff = Math.Abs(oldMeritValue - this.meritValue);
                            maxDiff = Math.Max(maxDiff, diff);
                            // The latest merit change is measured against the largest change so
                            // far. For example, changes of 100, 50 and then 0.5 give 0.5% at the
                            // third, which is below the default 1 and stops. If the merit has not
                            // changed so far, the percentage equals the threshold and does not
                            // trigger a stop.
                            double percentage = maxDiff > 0 ? (diff / maxDiff) * 100 : this.AutoStopPercentage;
                            // A merit more than double the previous one also stops the loop.
                            if (percentage < this.AutoStopPercentage || this.meritValue > 2 * oldMeritValue)
                            {
                                var deltaIterations = iterations - i - 1;
                                // Progress for the skipped iterations is credited at once. For
                                // example, stopping at i = 9 of 40 skips 30 iterations, which are
                                // credited as weightFactor × 30 shares.
                                this.composer.IncrementProgress(weightFactor * deltaIterations * weight);
                                break;
                            }
                        }

                        oldMeritValue = this.meritValue;
                    }

                    // Without refresh the output is written once here; with refresh it already
                    // holds the last estimate unless the run was cancelled.
                    if (!this.refreshOutput || this.ExecuteSite.CancellationPending)
                    {
                        this.UpdateOutput(tmp, output, false, weight);
                    }
                }
            }
        }

        private void ExecuteMeinelTv(ImageAccessor input, ImageAccessor estimate, ImageAccessor output, double weight)
        {
            // At least 3 iterations count toward the progress weight, and the loop below runs up
            // to MaximumNumberOfIterations.
            var iterations = Math.Max(this.maxIterations, 3);
            var weightFactor = this.refreshOutput ? 2 : 1;
            var weightAdd = this.refreshOutput ? 1 : 2;
            weight /= (weightFactor * iterations) + weightAdd;

            using (var orig = ImageAccessor.CreateStandaloneInstance(input, this.pixelType))
            {
                using (var tmp = this.GetImageCopy(estimate, this.pixelType, weight))
                {
                    this.convolution.Input = this.CreateDocument(tmp);
                    this.convolution.Dimension = PSFAdaptationHelper.DetectDimension(this.convolution.Input);
                    this.convolution.Output = this.CreateDocument(orig);
                    this.convolution.Operand = ConvolutionOperand.Psf;

                    double oldMeritValue = 0;
                    double maxDiff = 0;
                    for (int i = 0; i < this.maxIterations; i++)
                    {
                        this.FixPointIterationMeinelTv(input, tmp, tmp, weight);
                        if (this.refreshOutput)
                        {
                            this.UpdateOutput(tmp, output, true, weight);
                        }

                        if (i > 0)
                        {
                            double diff = Math.Abs(oldMeritValue - this.meritValue);
                            maxDiff = Math.Max(maxDiff, diff);
                            double percentage = maxDiff > 0 ? (diff / maxDiff) * 100 : this.AutoStopPercentage;
                            if (percentage < this.AutoStopPercentage || this.meritValue > 2 * oldMeritValue)
                            {
                                var deltaIterations = iterations - i - 1;
                                this.composer.IncrementProgress(weightFactor * deltaIterations * weight);
                                break;
                            }
                        }

                        oldMeritValue = this.meritValue;
                    }

                    if (!this.refreshOutput || this.ExecuteSite.CancellationPending)
                    {
                        this.UpdateOutput(tmp, output, false, weight);
                    }
                }
            }
        }

        private void ExecuteRichardsonLucy(ImageAccessor input, ImageAccessor estimate, ImageAccessor output, double weight)
        {
            var iterations = Math.Max(this.maxIterations, 1);
            var weightFactor = this.refreshOutput ? 2 : 1;
            var weightAdd = this.refreshOutput ? 1 : 2;
            weight /= (weightFactor * iterations) + weightAdd;

            using (var orig = ImageAccessor.CreateStandaloneInstance(input, this.pixelType))
            {
                using (var tmp = this.GetImageCopy(estimate, this.pixelType, weight))
                {
                    this.convolution.Input = this.CreateDocument(tmp);
                    this.convolution.Dimension = PSFAdaptationHelper.DetectDimension(this.convolution.Input);
                    this.convolution.Output = this.CreateDocument(orig);
                    this.convolution.Operand = ConvolutionOperand.Psf;

                    double oldMeritValue = 0;
                    double maxDiff = 0;
                    for (int i = 0; i < iterations; i++)
                    {
                        this.FixPointIterationRichardsonLucy(input, tmp, tmp, weight);
                        if (this.refreshOutput)
                        {
                            this.UpdateOutput(tmp, output, true, weight);
                        }

                        if (i > 0)
                        {
                            double diff = Math.Abs(oldMeritValue - this.meritValue);
                            maxDiff = Math.Max(maxDiff, diff);
                            double percentage = maxDiff > 0 ? (diff / maxDiff) * 100 : this.AutoStopPercentage;
                            if (percentage < this.AutoStopPercentage || this.meritValue > 2 * oldMeritValue)
                            {
                                var deltaIterations = iterations - i - 1;
                                this.composer.IncrementProgress(weightFactor * deltaIterations * weight);
                                break;
                            }
                        }

                        oldMeritValue = this.meritValue;
                    }

                    if (!this.refreshOutput || this.ExecuteSite.CancellationPending)
                    {
                        this.UpdateOutput(tmp, output, false, weight);
                    }
                }
            }
        }

        private void ExecuteRichardsonLucyTv(ImageAccessor input, ImageAccessor estimate, ImageAccessor output, double weight)
        {
            var iterations = Math.Max(this.maxIterations, 1);
            var weightFactor = this.refreshOutput ? 2 : 1;
            var weightAdd = this.refreshOutput ? 1 : 2;
            weight /= (weightFactor * iterations) + weightAdd;

            using (var orig = ImageAccessor.CreateStandaloneInstance(input, this.pixelType))
            {
                using (var tmp = this.GetImageCopy(estimate, this.pixelType, weight))
                {
                    this.convolution.Input = this.CreateDocument(tmp);
                    this.convolution.Dimension = PSFAdaptationHelper.DetectDimension(this.convolution.Input);
                    this.convolution.Output = this.CreateDocument(orig);
                    this.convolution.Operand = ConvolutionOperand.Psf;

                    double oldMeritValue = 0;
                    double maxDiff = 0;
                    for (int i = 0; i < iterations; i++)
                    {
                        this.FixPointIterationRichardsonLucyTv(input, tmp, tmp, weight);
                        if (this.refreshOutput)
                        {
                            this.UpdateOutput(tmp, output, true, weight);
                        }

                        if (i > 0)
                        {
                            double diff = Math.Abs(oldMeritValue - this.meritValue);
                            maxDiff = Math.Max(maxDiff, diff);
                            double percentage = maxDiff > 0 ? (diff / maxDiff) * 100 : this.AutoStopPercentage;
                            if (percentage < this.AutoStopPercentage || this.meritValue > 2 * oldMeritValue)
                            {
                                var deltaIterations = iterations - i - 1;
                                this.composer.IncrementProgress(weightFactor * deltaIterations * weight);
                                break;
                            }
                        }

                        oldMeritValue = this.meritValue;
                    }

                    if (!this.refreshOutput || this.ExecuteSite.CancellationPending)
                    {
                        this.UpdateOutput(tmp, output, false, weight);
                    }
                }
            }
        }

        /// <summary>
        /// Computes one Meinel step from the observed image g and the estimate fk into fkp1. Half
        /// the weight goes to the PSF convolution and half to the pixel pass.
        /// </summary>
        private void FixPointIterationMeinel(ImageAccessor g, ImageAccessor fk, ImageAccessor fkp1, double weight)
        {
            weight /= 2;
            if (fk.PixelType != this.pixelType)
            {
                // When the estimate is not in the working type, the convolution is told to produce
                // the working float type.
                this.convolution.SetOutputPixelType(this.pixelType);
            }

            this.convolution.Input = this.CreateDocument(fk);
            this.convolution.Dimension = PSFAdaptationHelper.DetectDimension(this.convolution.Input);
            this.convolution.Operand = ConvolutionOperand.Psf;

            this.composer.ExecuteSubFunction(this.convolution, weight);

            var result = this.convolution.Output as ImageDocument;

            // Totals are reset just before the pass so the merit reflects only this step.
            this.meritValue = 0;
            this.minimumValue = float.MaxValue;
            this.maximumValue = float.MinValue;
            this.operation = FastIterativeOperation.MeinelUpdate;
            using (var image3 = new ImageAccessor(result.SubBlocks, result.Bounds))
            {
                // The pixel pass gets the observed image, the current estimate and the blurred
                // estimate, in that order.
                this.InternalExecuteImageAccessorArray(new[] { g, fk, image3 }, new[] { fkp1 }, weight);
            }

            // Only update diagnostics for simple Meinel case
            if (this.Diagnostics != null && this.Regularization != Regularization.TotalVariation)
            {
                this.Diagnostics.AddChartValue("MeritValues", this.meritValue);
            }
        }

        /// <summary>
        /// First runs a plain Meinel step into a temporary buffer, then runs a total-variation pass
        /// that combines that result, the previous estimate and the last convolution output into
        /// fkp1. Each half gets half the weight.
        /// </summary>
        private void FixPointIterationMeinelTv(ImageAccessor g, ImageAccessor fk, ImageAccessor fkp1, double weight)
        {
            weight /= 2;
            this.meritValue = 0;
            using (var tmp = ImageAccessor.CreateStandaloneInstance(fk))
            {
                this.FixPointIterationMeinel(g, fk, tmp, weight);
                this.operation = FastIterativeOperation.MeinelTvUpdate;
                var document = (ImageDocument)this.convolution.Output;
                using (var blurred = document.CreateAccessor())
                {
                    this.InternalExecuteImageAccessorArray(new[] { tmp, fk, blurred }, new[] { fkp1 }, weight);
                }
            }

            if (this.Diagnostics != null)
            {
                this.Diagnostics.AddChartValue("MeritValues", this.meritValue);
            }
        }

        /// <summary>
        /// Works like the Meinel step, but convolves with the PSF autocorrelation, and the pixel
        /// pass takes the estimate first and hg second.
        /// </summary>
        private void FixPointIterationMeinelRegularized(ImageAccessor hg, ImageAccessor fk, ImageAccessor fkp1, double weight)
        {
            weight /= 2;
            if (fk.PixelType != this.pixelType)
            {
                this.convolution.SetOutputPixelType(this.pixelType);
            }

            this.convolution.Input = this.CreateDocument(fk);
            this.convolution.Dimension = PSFAdaptationHelper.DetectDimension(this.convolution.Input);
            this.convolution.Operand = ConvolutionOperand.PsfAutoCorrelation;

            this.composer.ExecuteSubFunction(this.convolution, weight);

            var result = this.convolution.Output as ImageDocument;

            this.meritValue = 0;
            this.minimumValue = float.MaxValue;
            this.maximumValue = float.MinValue;
            this.operation = FastIterativeOperation.RegularizedMeinelUpdate;

            using (var image3 = new ImageAccessor(result.SubBlocks, result.Bounds))
            {
                this.InternalExecuteImageAccessorArray(new[] { fk, hg, image3 }, new[] { fkp1 }, weight);
            }

            if (this.Diagnostics != null)
            {
                this.Diagnostics.AddChartValue("MeritValues", this.meritValue);
            }
        }

        /// <summary>
        /// Object-array form handed to the composer as a delegate; it unpacks the input and output
        /// arrays and calls the base executor.
        /// </summary>
        private void BaseExecuteImageAccessorArray(params object[] list)
        {
            base.ExecuteImageAccessorArray(list[0] as ImageAccessor[], list[1] as ImageAccessor[]);
        }

        private void BaseExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Progress restarts at zero for each pass, and the composer scales it by
            // currentWeight.
            this.ProgressPercentage = 0;
            this.composer.ExecuteDelegateFunction(
                this.BaseExecuteImageAccessorArray,
                this.currentWeight,
                new object[] { inputImageAccessorArray, outputImageAccessorArray });
        }

        /// <summary>
        /// Writes the estimate into output through a normalization pass and optionally refreshes
        /// the display.
        /// </summary>
        private void UpdateOutput(ImageAccessor estimate, ImageAccessor output, bool refreshDisplay, double weight)
        {
            // A pending cancellation is cleared for this pass so the output still gets written,
            // and it is set again at the end.
            var isCancellationPending = this.ExecuteSite.CancellationPending;
            if (isCancellationPending)
            {
                ((IGetJobHandles)this).GetCancelHandle().Reset();
            }

            var outputMaxValue = (float)output.PixelType.GetMaxValue();
            if (this.Normalization == NormalizeMode.Auto)
            {
                // Auto mode maps the last pass's range onto the output's full range. For example,
                // min -0.2 and max 1.8 with an output maximum of 255 give offset 0.2 and factor
                // 127.5. A flat image (diff 0) uses diff 2 and offset 1.
                var diff = this.maximumValue - this.minimumValue;
                this.offset = -this.minimumValue;

                if (diff == 0)
                {
                    diff = 2;
                    this.offset = 1;
                }

                this.factor = outputMaxValue / diff;
            }
            else
            {
                // Clip mode passes values through with factor 1 and offset 0.
                this.factor = 1.0f;
                this.offset = 0.0f;
            }

            this.operation = FastIterativeOperation.Normalization;
            if (this.useVolumeExpansion)
            {
                // With volume expansion on, the estimate is first reduced to match the output
                // before it is written.
                estimate = IterativeHelpers.RemoveVolumeExpansion(estimate, output);
            }

            this.InternalExecuteImageAccessorArray(new[] { estimate }, new[] { output }, weight);

            if (refreshDisplay)
            {
                this.RefreshDisplay();
            }

            if (isCancellationPending)
            {
                ((IGetJobHandles)this).GetCancelHandle().Set();
            }
        }

        /// <summary>
        /// Uses the input document as the fallback source of metadata.
        /// </summary>
        private ImageDocument CreateDocument(ImageAccessor imageAccessor)
        {
            var container = this.Input as ImageDocument;
            return this.CreateDocument(imageAccessor, container);
        }

        private ImageDocument CreateDocument(ImageAccessor imageAccessor, ImageDocument container)
        {
            // Returns null for a missing accessor or one whose bounds hold a single element.
            if (imageAccessor == null || imageAccessor.Bounds.GetTotalSize() == 1)
            {
                return null;
            }

            var document = new ImageDocument();
            ImageSubBlockCollection subBlocks = imageAccessor.GetSubBlocks(imageAccessor.Bounds);
            document.SubBlocks.Add(subBlocks);
            document.SetMetadata(imageAccessor.Metadata.Clone(true));

            // override metadata with container metadata if it exists
            if (imageAccessor.Container != null)
            {
                document.Metadata.Scaling = imageAccessor.Container.Metadata.Scaling.Clone();
                document.SetMetadata(imageAccessor.Container.Metadata.Clone(true));
                document.DocumentSubType = imageAccessor.Container.Metadata.Information.Document.SubType;
            }
            else if (container != null)
            {
                document.Metadata.Scaling = container.Metadata.Scaling.Clone();
                document.SetMetadata(container.Metadata.Clone(true));
                document.Metadata.Information.Document.SubType = container.Metadata.Information.Document.SubType;
            }
            else
            {
                throw new ArgumentException("Needs container!");
            }

            // Bounds are recalculated from the added sub-blocks before the document is returned.
            document.RecalculateBounds();

            return document;
        }

        private ImageProcessingPrimitive2d GetPrimitive()
        {
            // A new primitive is built on every call from the current Strength, operation, factor
            // and offset, so these fields must be set before each pass.
            return new FastIterative2d { Constant = this.Strength, Operation = this.operation, Factor = this.factor, Offset = this.offset };
        }

        private void RefreshDisplay()
        {
            var outputDocument = this.Output as ImageDocument;
            if (outputDocument != null)
            {
                // RaiseDataChanged() is only called when events are not frozen
                var freeze = outputDocument.AreEventsFrozen;
                if (freeze)
                {
                    // Events are unfrozen only for the duration of the call and frozen again, so
                    // the frozen state is unchanged afterwards.
                    outputDocument.FreezeEvents(false);
                }

                outputDocument.RaiseDataChanged();

                if (freeze)
                {
                    outputDocument.FreezeEvents(true);
                }

                // Display minimum and maximum for the current channel are recomputed from the
                // middle z plane. For example, SizeZ 21 uses plane 10, and a document without a
                // valid z uses plane 0.
                var ds = outputDocument.Metadata.DisplaySetting;
                if (this.MultiChannelParameterIndex < ds.Channels.Count && this.MultiChannelParameterIndex >= 0)
                {
                    var cs = ds.Channels[this.MultiChannelParameterIndex];
                    var ia = outputDocument.CreateAccessor(new SubsetBounds
                    {
                        StartC = this.MultiChannelParameterIndex,
                        StartZ = outputDocument.Bounds.ValidZ ? outputDocument.Bounds.SizeZ / 2 : 0
                    });
                    cs.SetCurrentImageAccessor(ia);
                    cs.SetMinMax();
                }
            }
        }
    }
}
