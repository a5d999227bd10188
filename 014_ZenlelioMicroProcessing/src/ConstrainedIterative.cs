/*
 * Deconvolves a microscopy image against a PSF image with a constrained iterative scheme, and
 * exposes its settings as function properties, some global and some stored per channel. Execution
 * runs inside a FunctionComposer that exists only while ExecuteCore runs. PreExecuteOverride fixes
 * the processing dimension, the working pixel type and the split mode, and the base class then
 * calls back into the accessor, 2D and 3D hooks defined here. A shared ConjugateGradients object,
 * wired to a private Convolution, is reconfigured with the current channel's likelihood and
 * regularization before each iterative run. The firstGlobalIteration flag starts true, is set
 * again whenever the input changes, and is cleared after each execution.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using CyriTix;
using Zenlelio.Micro.Helper;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using CyriTix.Primitives;


using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Processing
{
    [Function("ConstrainedIterative")]
    public partial class ConstrainedIterative : ImageProcessingFunction
    {
        /// <summary>
        /// Default for the per-channel RegularizationParameter; it lies inside that parameter's
        /// metadata range of 0 to 0.1.
        /// </summary>
        const double DefaultBeta = 0.00178;
        /// <summary>
        /// Non-null only while ExecuteCore runs, so GetImageCopy and BaseExecuteImageAccessorArray,
        /// which dereference it, may only be called during execution.
        /// </summary>
        FunctionComposer composer = null;

        /// <summary>
        /// Operand and operation handed to ScalarArithmetic2d in Execute2d; the operand is boxed as
        /// a double.
        /// </summary>
        object scalarOperand = (double)0;
        ConjugateGradients conjGradients;
        Convolution convolution;
        /// <summary>
        /// One adapter slot per image channel, sized in PreExecuteOverride.
        /// </summary>
        PSFAdaptation[] psfChannelAdapters;

        /// <summary>
        /// Working pixel type chosen in PreExecuteOverride: RGB48 for color inputs, Gray32Float
        /// otherwise.
        /// </summary>
        PixelType pixelType;

        Operation operation;

        /// <summary>
        /// Prefix shared by document identifier strings: the text of a fresh ImageDocument with its
        /// trailing digits and colons trimmed. GetParameterValues uses it to recognize parameter
        /// values that name a document.
        /// </summary>
        string docString = new ImageDocument().ToString().TrimEnd('0','1','2','3','4','5','6','7','8','9',':');

        public ConstrainedIterative()
        {
            // The convolution runs as a hidden sub-step without dirty handling and may use up to
            // 95 percent of memory.
            convolution = new Convolution();
            convolution.IsJobmanagerVisible = false;
            convolution.UseDirtyHandling = false;
            convolution.MaxMemoryLoadPercentage = 95;

            // Input slot 0 holds the image and slot 1 the PSF; the Input and PSF properties and
            // InternalExecute rely on these fixed positions.
            this.InputImages.Add(new ImageDocument());
            this.InputImages.Add(new ImageDocument());
            this.OutputImages.Add(new ImageDocument());

            // The solver shares this very convolution instance, so settings made on convolution in
            // PreExecuteOverride also reach the solver's convolutions.
            conjGradients = new ConjugateGradients();
            conjGradients.ConvolutionObject = convolution;

            this.RunCoreLoopOnIntersectedBounds = false;
            this.CanRoiProcessing = false;

            lockObject = new object();

            // Makes the first run count as a fresh start; PostExecuteOverride clears the flag, and
            // Input changes or CompareParameterValues set it again.
            firstGlobalIteration = true;

            // metadata initialization for single valued function parameters
            {
                MetadataListItemCollection optimizationList = new MetadataListItemCollection(DcvOptimization.LineSearch, "@DcvOptimization_LineSearch|LineSearch", DcvOptimization.Analytical, "@DcvOptimization_Analytical|Analytical");
                Metadata.Add(new FunctionPropertyMetadata("Optimization", optimizationList, DcvOptimization.Analytical));

                // Iterations range from 0 to 10000 with default 40; SaveAfterNIterations ranges
                // from 0 to 50; AutoStopPercentage ranges from 0 to 10 in steps of 0.0001 with
                // default 1.
                Metadata.Add(new FunctionPropertyMetadata("MaximumNumberOfIterations", new RangeMetadata(0, 10000, 1), 40));
                Metadata.Add(new FunctionPropertyMetadata("SaveAfterNIterations", new RangeMetadata(0, 50, 1), 0));
                Metadata.Add(new FunctionPropertyMetadata("AutoStopPercentage", new RangeMetadata(0.0, 10.0, 0.0001), 1.0));
                Metadata.Add(new FunctionPropertyMetadata("UseVolumeExpansion", true));
            }
            // metadata initialization for multi-channel function parameters
            {
                // Parameters added in this block are stored per channel and read through
                // GetCurrentChannelParameterValue, so their getters depend on
                // MultiChannelParameterIndex.
                var normality = new MetadataListItemCollection(NormalizeMode.Clip, "@Normalization_Clip|Clip", NormalizeMode.Auto, "@Normalization_Auto|Auto");
                this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Normalization", normality, NormalizeMode.Clip));

                this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("RegularizationParameter", new RangeMetadata(0.0, 0.1, 0.0001), DefaultBeta));

                var regularizationList = new MetadataListItemCollection(
                        Regularization.None, "@Regularization_None|None",
                        Regularization.ZeroOrder, "@Regularization_ZeroOrder|G-difference",
                        Regularization.FirstOrder, "@Regularization_FirstOrder|Goods roughness",
                        Regularization.SecondOrder, "@Regularization_SecondOrder|Tikhonov Miller Phillips");
                this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Regularization", regularizationList, Regularization.ZeroOrder));

                MetadataListItemCollection likelihoodList = new MetadataListItemCollection(Likelihood.Poisson, "@Likelihood_Poisson|Poisson", Likelihood.Gauss, "@Likelihood_Gauss|Gauss");
                this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Likelihood", likelihoodList, Likelihood.Poisson));

                var executionOptionList = new MetadataListItemCollection(DcvExecutionOption.Copy, "@DcvExecutionOption_Copy|Copy", DcvExecutionOption.Execute, "@DcvExecutionOption_Execute|Execute", DcvExecutionOption.Skip, "@DcvExecutionOption_Skip|Skip");
                this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("ExecutionOption", executionOptionList, DcvExecutionOption.Execute));

                // ExecutionOption stays a parameter but is hidden from the property display.
                Metadata["ExecutionOption"].Visibility = System.Windows.Visibility.Collapsed;

                // The list offers five first estimates; TheoreticalPsf, which
                // GetInputSubsetImageAccessors handles, is not among them.
                var firstEstimateList = new MetadataListItemCollection(
                    EstimatePrecondition.Input, "@EstimatePrecondition_Input|Input",
                    EstimatePrecondition.Last, "@EstimatePrecondition_Last|Last",
                    EstimatePrecondition.Zero, "@EstimatePrecondition_Zero|Zero",
                    EstimatePrecondition.Mean, "@EstimatePrecondition_Mean|Mean",
                    EstimatePrecondition.InverseFilter, "@EstimatePrecondition_InverseFilter|InverseFilter"
                    );
                this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("FirstEstimate", firstEstimateList, EstimatePrecondition.Input));
            }

            // Copies the metadata defaults into the backing fields of the global properties, so
            // fields and metadata start out in agreement; changing a default above is enough to
            // change the initial value.
            maxIterations = Metadata["MaximumNumberOfIterations"].GetDefaultValue<int>();
            autoStopPercentage = Metadata["AutoStopPercentage"].GetDefaultValue<double>();
            saveAfterNIterations = Metadata["SaveAfterNIterations"].GetDefaultValue<int>();
            optimization = Metadata["Optimization"].GetDefaultValue<DcvOptimization>();
            useVolumeExpansion = Metadata["UseVolumeExpansion"].GetDefaultValue<bool>();

            // Runs after all metadata is registered, so the per-channel parameters exist for every
            // channel of the input images.
            this.InitializeMultiChannelParameters(InputImages);
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            get
            {
                return InputImages[0];
            }
            set
            {
                if (InputImages[0] != value)
                {
                    InputImages[0] = value;
                    // A new input invalidates state carried over from an earlier run, so the next
                    // run starts as a first global iteration.
                    firstGlobalIteration = true;
                    OnPropertyChanged("Input");
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage PSF
        {
            get
            {
                return InputImages[1];
            }
            set
            {
                if (InputImages[1] != value)
                {
                    InputImages[1] = value;
                    OnPropertyChanged("PSF");
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output
        {
            get
            {
                return OutputImages.GetItemSafe(0);
            }
            set
            {
                if (OutputImages.SetItemSafe(0, value))
                {
                    OnPropertyChanged("Output");
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public NormalizeMode Normalization
        {
            get
            {
                return (NormalizeMode)GetCurrentChannelParameterValue("Normalization");
            }
            set
            {
                if (SetCurrentChannelParameterValue("Normalization", value))
                {
                    OnPropertyChanged("Normalization");
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double RegularizationParameter
        {
            get
            {
                return (double)GetCurrentChannelParameterValue("RegularizationParameter");
            }
            set
            {
                if (SetCurrentChannelParameterValue("RegularizationParameter", value))
                {
                    OnPropertyChanged("RegularizationParameter");
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public Likelihood Likelihood
        {
            get
            {
                return (Likelihood)GetCurrentChannelParameterValue("Likelihood");
            }
            set
            {
                // Rejects any value other than the two implemented likelihoods before storing it
                // for the current channel; the change event fires only when the store reports a
                // change.
                if ((value != Likelihood.Gauss) && (value != Likelihood.Poisson))
                {
                    throw new ArgumentException("Only Gauss and Poisson likelihood are implemented!");
                }

                if (SetCurrentChannelParameterValue("Likelihood", value))
                {
                    OnPropertyChanged("Likelihood");
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public Regularization Regularization
        {
            get
            {
                return (Regularization)GetCurrentChannelParameterValue("Regularization");
            }
            set
            {
                if (SetCurrentChannelParameterValue("Regularization", value))
                {
                    OnPropertyChanged("Regularization");
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public DeconvolutionDiagnostics Diagnostics
        {
            get
            {
                // Read-only here; the value comes from the Diagnostics metadata, which
                // InitializeMultiChannelParameters keeps across re-initialization.
                return (DeconvolutionDiagnostics)GetCurrentChannelParameterValue("Diagnostics");
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public DcvExecutionOption ExecutionOption
        {
            get
            {
                return (DcvExecutionOption)GetCurrentChannelParameterValue("ExecutionOption");
            }
            set
            {
                if (SetCurrentChannelParameterValue("ExecutionOption", value))
                {
                    OnPropertyChanged("ExecutionOption");
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public EstimatePrecondition FirstEstimate
        {
            get
            {
                return (EstimatePrecondition)GetCurrentChannelParameterValue("FirstEstimate");
            }
            set
            {
                if (SetCurrentChannelParameterValue("FirstEstimate", value))
                {
                    OnPropertyChanged("FirstEstimate");
                }
            }
        }

        DcvOptimization optimization;
        [FunctionProperty]
        public DcvOptimization Optimization
        {
            get
            {
                return optimization;
            }
            set
            {
                // Only LineSearch and Analytical are accepted; any other value throws
                // NotSupportedException.
                if ((value == DcvOptimization.LineSearch) || (value == DcvOptimization.Analytical))
                {
                    if (optimization != value)
                    {
                        optimization = value;
                        OnPropertyChanged("Optimization");
                    }
                }
                else
                {
                    throw new NotSupportedException("Only line search or analytical is supported!");
                }
            }
        }

        int maxIterations;
        [FunctionProperty]
        public int MaximumNumberOfIterations
        {
            get
            {
                return maxIterations;
            }
            set
            {
                if (maxIterations != value)
                {
                    maxIterations = value;
                    OnPropertyChanged("MaximumNumberOfIterations");
                }
            }
        }

        int saveAfterNIterations;
        [FunctionProperty]
        public int SaveAfterNIterations
        {
            get
            {
                return saveAfterNIterations;
            }
            set
            {
                if (saveAfterNIterations != value)
                {
                    saveAfterNIterations = value;
                    OnPropertyChanged("SaveAfterNIterations");
                }
            }
        }

        double autoStopPercentage;
        [FunctionProperty]
        public double AutoStopPercentage
        {
            get
            {
                return autoStopPercentage;
            }
            set
            {
                if (autoStopPercentage != value)
                {
                    autoStopPercentage = value;
                    OnPropertyChanged("AutoStopPercentage");
                }
            }
        }

        bool refreshOutput;
        [FunctionProperty]
        public bool RefreshOutput
        {
            get
            {
                return refreshOutput;
            }
            set
            {
                if (refreshOutput != value)
                {
                    refreshOutput = value;
                    OnPropertyChanged("RefreshOutput");
                }
            }
        }

        bool useVolumeExpansion;
        [FunctionProperty]
        public bool UseVolumeExpansion
        {
            get
            {
                return useVolumeExpansion;
            }
            set
            {
                if (useVolumeExpansion != value)
                {
                    useVolumeExpansion = value;
                    OnPropertyChanged("UseVolumeExpansion");
                }
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Only 8-bit, 16-bit and 32-bit float grayscale inputs are accepted.
            if ((pixelType == PixelType.Gray8) || (pixelType == PixelType.Gray16) || (pixelType == PixelType.Gray32Float))
            {
                return true;
            }

            return false;
        }

        public override bool HasMultiChannelPropertiesOverride()
        {
            // Reports that this function keeps parameters per channel.
            return true;
        }

        public override ProgressInfo GetProgressInfo()
        {
            // Copies the field to a local first, so a reset by ExecuteCore's finally block cannot
            // null it between the check and the call.
            FunctionComposer composer = this.composer;
            ProgressInfo progressInfo = base.GetProgressInfo();
            if (composer != null)
            {
                return composer.GetProgressInfo(progressInfo);
            }
            return progressInfo;
        }

        protected override void ChangeDisplaySetting(Imaging.View.DisplaySetting displaySetting)
        {
            base.ChangeDisplaySetting(displaySetting);

            int p = MultiChannelParameterIndex;

            // to setup ExtremeValueRange
            for (int index = 0; index < displaySetting.Channels.Count; index++)
            {
                // Selecting the channel index makes the per-channel Normalization and
                // ExecutionOption getters return this channel's values.
                MultiChannelParameterIndex = index;

                if ((Normalization == NormalizeMode.Auto) && (ExecutionOption == DcvExecutionOption.Execute))
                {
                    // Auto-normalized channels that are actually deconvolved are displayed over
                    // the range 0 to 1.
                    displaySetting.Channels[index].Reset(0, 1);
                }
            }

            // Puts the index back to the channel selected before the loop, so later getters are
            // not left bound to the last channel.
            MultiChannelParameterIndex = p;
        }

        protected override void ExecuteCore()
        {
            ProgressMessage = Localizer.Instance.GetString("DcvAlgorithm_ConstrainedIterative", "Constrained iterative...");
            // The composer exists only around the base execution and is released in finally, even
            // when execution throws.
            composer = new FunctionComposer(this);
            try
            {
                base.ExecuteCore();
            }
            finally
            {
                composer = null;
                ProgressMessage = null;
            }
        }

        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors()
        {
            ImageAccessorCollection[] splittedGroup = base.GetInputSubsetImageAccessors();
            // For the TheoreticalPsf first estimate, one extra accessor group holding the estimate
            // image is appended after the regular groups.
            if (FirstEstimate == EstimatePrecondition.TheoreticalPsf)
            {
                ImageAccessorCollection[] extendedGroup = new ImageAccessorCollection[splittedGroup.Length + 1];
                for (int i = 0; i < splittedGroup.Length; ++i)
                {
                    extendedGroup[i] = splittedGroup[i];
                }

                // Generates a widefield intensity PSF over the input's bounds, using the input's
                // metadata.
                PSFGenerator psfGenerator = new PSFGenerator();
                psfGenerator.IsJobmanagerVisible = false;
                psfGenerator.Input = Input;
                psfGenerator.Output = new ImageDocument();
                psfGenerator.Type = PsfTypes.WideField | PsfTypes.Intensity;
                psfGenerator.Bounds = Input.Bounds;

                // Without enough metadata the first input group is reused as the estimate, so the
                // returned array still has its extra entry.
                if (!psfGenerator.ValidInputMetadata)
                {
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, "Not enough information from image to create PSF estimage, using image instead."));
                    extendedGroup[splittedGroup.Length] = splittedGroup[0];
                    return extendedGroup;
                }

                RunSubFunction(psfGenerator);
                // Held in a field until PostExecuteOverride, so the converted estimate document
                // outlives this method while its accessors are in use.
                firstEstimageAsPsf = new ImageDocument();

                PSFConverter psfConverter = new PSFConverter();
                psfConverter.IsJobmanagerVisible = false;
                psfConverter.Input = psfGenerator.Output;
                psfConverter.Output = firstEstimageAsPsf;
                psfConverter.DestinationType = PsfTypes.Intensity;
                RunSubFunction(psfConverter);

                ImageDocument estimateDoc = psfConverter.Output as ImageDocument;
                estimateDoc.DocumentSubType = string.Empty;
                // Split into sub-blocks along the same processing dimension as the other inputs.
                extendedGroup[splittedGroup.Length] = estimateDoc.CreateAccessor().Split3dBySubBlocks(ProcessingDimension);
                splittedGroup = extendedGroup;
            }
            return splittedGroup;
        }

        protected override void InitializeMultiChannelParameters(ObservableCollection<IImage> newInputImages)
        {
            // The Diagnostics entry is taken out while the base rebuilds the per-channel
            // parameters and is put back afterwards, so the same metadata object, with its state,
            // survives re-initialization.
            if (Metadata.ContainsKey("Diagnostics"))
            {
                var diagnostics = Metadata["Diagnostics"] as ImageProcessingFunctionPropertyMetadata;
                Metadata.Remove("Diagnostics");
                base.InitializeMultiChannelParameters(newInputImages);
                Metadata.Add(diagnostics);
            }
            else
            {
                base.InitializeMultiChannelParameters(newInputImages);
            }
        }

        protected override void PreExecuteOverride()
        {
            convolution.ConnectExecuteSiteTo(this);

            TileMode = Image2dTileMode.InputOutput;
            BlockMode = Image3dTileMode.InputOutput;

            ImageDocument container = Input as ImageDocument;
            // Input must be an ImageDocument; any other IImage throws a missing-input error.
            if (null == container)
            {
                throw ProcessingExceptionHelper.MissingInput(Name);
            }

            // For example, a run on a three-channel image after a two-channel one allocates a new
            // array of three; with equal counts the existing adapters are kept.
            if ((null == psfChannelAdapters) || (psfChannelAdapters.Length != container.Bounds.SizeC))
            {
                psfChannelAdapters = new PSFAdaptation[container.Bounds.SizeC];
            }

            // Z stacks are processed as volumes and single planes as 2D. For 2D, volume expansion
            // is switched off directly on the field, without a property-changed notification, and
            // stays off for later runs until it is set again.
            if (container.Bounds.IsZStack)
            {
                ProcessingDimension = ImageDimension.Z;
            }
            else
            {
                ProcessingDimension = ImageDimension.None;
                useVolumeExpansion = false;
            }

            if (PixelHelper.GetIsColor(container.PixelType))
            {
                pixelType = PixelType.Bgr48;
            }
            else
            {
                pixelType = PixelType.Gray32Float;
            }


            // The conjugate-gradient solver receives the input document as its container.
            conjGradients.ContainerDocument = container;

            // The base setup runs with splitting disabled for this function, while the convolution
            // receives the caller's split mode; the saved mode is then restored, so the property
            // keeps its value.
            ImageSubsetSplitMode saveMode = this.ImageAccessorSplitMode;
            this.ImageAccessorSplitMode = ImageSubsetSplitMode.ByDimensionality;
            convolution.ImageAccessorSplitMode = saveMode;
            base.PreExecuteOverride();
            this.ImageAccessorSplitMode = saveMode;
        }

        protected override void PostExecuteOverride()
        {
            base.PostExecuteOverride();

            // After a completed run, later runs are not first global iterations until the input
            // changes; the generated estimate is dropped.
            firstGlobalIteration = false;
            firstEstimageAsPsf = null;
        }

        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            // Applies the scalar operation and operand fields to the tiles; the execute site is
            // attached only for the call and detached afterwards.
            ScalarArithmetic2d scalarArithmetic2d = new ScalarArithmetic2d();
            scalarArithmetic2d.Operation = operation;
            scalarArithmetic2d.ScalarOperand = scalarOperand;
            scalarArithmetic2d.ExecuteSite = ExecuteSite;

            scalarArithmetic2d.Execute(inputs2d, outputs2d);
            scalarArithmetic2d.ExecuteSite = null;
        }

        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
        {
            // Outputs without depth are first shaped like the first input, so their slices can be
            // indexed below.
            foreach (Image3d image3d in outputs3d)
            {
                if (image3d.Depth == 0)
                {
                    image3d.InitializeFrom(inputs3d[0], Image3dInitializeModes.AdjustToInput);
                }
            }

            ExecutionSiteHelper siteHelper = new ExecutionSiteHelper(ExecuteSite, "Constrained Iterative ...", inputs3d[0].Depth);

            // Slices are split into contiguous strata, one per processor, and the last stratum
            // takes the remainder. Depth 10 on 4 processors gives stratumSize 2: strata 0 to 2
            // cover slices 0-1, 2-3 and 4-5, and stratum 3 covers 6-9. With fewer slices than
            // processors, stratumSize is 0 and the last stratum does every slice.
            int threadCount = Environment.ProcessorCount;
            int stratumSize = inputs3d[0].Depth / threadCount;
            System.Threading.Tasks.Parallel.For(0, threadCount, (j, loopState) =>
            {
                int start = j * stratumSize;
                int end = (j == (threadCount - 1)) ? inputs3d[0].Depth : start + stratumSize;
                for (int i = start; i < end; ++i)
                {
                    // Checked once per slice. Break stops strata with higher indices that have not
                    // yet started, while strata already running continue until their own check.
                    if (siteHelper.SetProgress_CheckCancel())
                    {
                        loopState.Break();
                        return;
                    }

                    // Slice i of every input and output forms one 2D call, so every image must
                    // have at least the first input's depth.
                    Image2d[] inputs2d = new Image2d[inputs3d.Length];
                    for (int j2 = 0; j2 < inputs3d.Length; ++j2)
                    {
                        inputs2d[j2] = inputs3d[j2][i];
                    }

                    Image2d[] outputs2d = new Image2d[outputs3d.Length];
                    for (int j2 = 0; j2 < outputs3d.Length; ++j2)
                    {
                        outputs2d[j2] = outputs3d[j2][i];
                    }

                    // Each 2D call gets a fresh tile context from the block context.
                    Execute2d(inputs2d, outputs2d, blockContext.GetTileContext());
                }
            });
        }

        protected override string[] GetParameterValues()
        {
            string[] parameterValues = base.GetParameterValues();

            for (int i = 0; i < parameterValues.Length; ++i)
            {
                // Values that begin with the document prefix are rewritten from document identity
                // to role and bounds. The part before the first '@' is matched against each input
                // and output document's string, then replaced by PSF, Input or Output plus that
                // document's bounds, keeping the suffix from the '@' on.
                if (parameterValues[i].StartsWith(docString))
                {
                    string docIdent = string.Empty;
                    int at = parameterValues[i].IndexOfAny(new char[] { '@' });
                    if (at > 0)
                    {
                        docIdent = parameterValues[i].Substring(0, at);

                    }

                    foreach (var item in InputImages)
                    {
                        var doc = item as ImageDocument;
                        if ((null != doc) && (docIdent == doc.ToString()))
                        {
                            string end = parameterValues[i].Substring(at);

                            if (doc.DocumentSubType == "PSF")
                            {
                                parameterValues[i] = "PSF " + doc.Bounds.ToString() + end;
                            }
                            else
                            {
                                parameterValues[i] = "Input " + doc.Bounds.ToString() + end;
                            }
                        }
                    }

                    foreach (var item in OutputImages)
                    {
                        var doc = item as ImageDocument;
                        if ((null != doc) && (docIdent == doc.ToString()))
                        {
                            string end = parameterValues[i].Substring(at);

                            parameterValues[i] = "Output " + doc.Bounds.ToString() + end;
                        }
                    }
                }
            }
            // Sorting makes the array independent of parameter order when the arrays are compared.
            Array.Sort(parameterValues);
            return parameterValues;
        }

        protected override bool CompareParameterValues(string[] par1, string[] par2)
        {
            // After a completed run, the first value in par1 that starts with "Input X(" is
            // compared with the Input entries of par2, and any difference starts a new first
            // global iteration.
            if (!this.firstGlobalIteration)
            {
                foreach (string item in par1)
                {
                    if (item.StartsWith("Input X("))
                    {
                        foreach (string item2 in par2)
                        {
                            if (item2.StartsWith("Input") && (item != item2))
                            {
                                this.firstGlobalIteration = true;
                                break;
                            }
                        }
                        break;
                    }
                }
            }

            // The flag update does not affect the result, which comes only from the base
            // comparison.
            return base.CompareParameterValues(par1, par2);
        }

        ImageAccessor GetImageCopy(ImageAccessor image, PixelType pixelType, double weight)
        {
            // Creates a standalone image of the requested pixel type and fills it by running
            // ChangePixelType through the composer, with weight handed over alongside the
            // sub-function.
            var imageCopy = ImageAccessor.CreateStandaloneInstance(image, pixelType);
            ChangePixelType conversionFunction = new ChangePixelType();
            conversionFunction.IsJobmanagerVisible = false;
            conversionFunction.ImageAccessorSplitMode = ImageSubsetSplitMode.Adjacent;
            conversionFunction.Input = image;
            conversionFunction.Output = imageCopy;
            conversionFunction.PixelType = pixelType;
            composer.ExecuteSubFunction(conversionFunction, weight);

            return imageCopy;
        }

        ImageDocument CreateDocument(ImageAccessor imageAccessor)
        {
            // New documents are created with the Input document as their reference.
            ImageDocument referenceDoc = Input as ImageDocument;
            return ImageDocumentHelpers.CreateDocument(imageAccessor, referenceDoc);
        }

        void RefreshDisplay()
        {
            ImageDocument doc = Output as ImageDocument;

            if (doc != null)
            {
                // Events are unfrozen only long enough to raise DataChanged and then refrozen, so
                // the display learns of the new data while the document's frozen state is
                // preserved.
                var savedEvents = doc.AreEventsFrozen;
                if (savedEvents)
                {
                    doc.FreezeEvents(false);
                }
                doc.RaiseDataChanged();
                if (savedEvents)
                {
                    doc.FreezeEvents(true);
                }
                var displaySetting = doc.Metadata.DisplaySetting;

                // For a valid current channel, that channel's display is pointed at its middle Z
                // plane (plane 10 of 21, or plane 0 without a valid Z), and its min and max are
                // recomputed.
                if ((MultiChannelParameterIndex < displaySetting.Channels.Count) && (MultiChannelParameterIndex >= 0))
                {
                    var ch = displaySetting.Channels[MultiChannelParameterIndex];
                    var accessor = doc.CreateAccessor(new SubsetBounds
                                            {
                                                StartC = MultiChannelParameterIndex,
                                                StartZ = doc.Bounds.ValidZ ? (doc.Bounds.SizeZ / 2) : 0
                                            });
                    ch.SetCurrentImageAccessor(accessor);
                    ch.SetMinMax();
                }
            }
        }

        private void InternalExecute(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Before each run the shared solver's cache is cleared, and it is configured with the
            // current channel's likelihood and regularization and with the global optimization.
            conjGradients.ClearCache();
            conjGradients.Likelihood = this.Likelihood;
            conjGradients.Regularization = Regularization;
            conjGradients.Optimization = this.optimization;
            {
                double weight = currentWeight;
                // Accessor 0 is the image, 1 the PSF and output 0 the result, matching the slot
                // order set in the constructor.
                ExecuteConstrainedIterative(inputImageAccessorArray[0], inputImageAccessorArray[1], outputImageAccessorArray[0], weight);
                currentWeight = weight;
            }
        }

        /// <summary>
        /// Form passed to composer.ExecuteDelegateFunction, which hands the input and output
        /// accessor arrays back as list[0] and list[1].
        /// </summary>
        void BaseExecuteImageAccessorArray(params object[] list)
        {
            base.ExecuteImageAccessorArray(list[0] as ImageAccessor[], list[1] as ImageAccessor[]);
        }

        void BaseExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Resets progress, then runs the base accessor-array processing through the composer
            // with currentWeight.
            ProgressPercentage = 0;
            composer.ExecuteDelegateFunction(BaseExecuteImageAccessorArray, currentWeight, inputImageAccessorArray, outputImageAccessorArray);
        }

        /// <summary>
        /// Weight handed to the composer with delegated and iterative steps.
        /// </summary>
        private double currentWeight;
        /// <summary>
        /// True before the first run and whenever the input changes; cleared in
        /// PostExecuteOverride.
        /// </summary>
        private bool firstGlobalIteration;
        /// <summary>
        /// Theoretical-PSF estimate document generated in GetInputSubsetImageAccessors and released
        /// in PostExecuteOverride.
        /// </summary>
        private IImage firstEstimageAsPsf;
        object lockObject;
        float maxOutput;
    }
}
