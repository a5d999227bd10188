namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;

    using Zenlelio.Micro;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Document;
    using CyriTix;
    using CyriTix.View;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Processing.Numerics;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;


    [Function("DeconvolutionApplication", "Application frame object for running a complete deconvolution process")]
    public partial class DeconvolutionApplication : ImageProcessingFunction, IBatchableFunction, IXPersistable
    {
        #region Protectors
        /// <summary>
        /// Relative path that GetIpFunctionData combines with the core install folder to locate the
        /// XML read by LoadMetaDataFromStringResource.
        /// </summary>
        private const string DataFile = @"Resources\IpFunctionData\IpFunctionData.xml";
        /// <summary>
        /// Count of PSF input slots, matching the Psf1 to Psf8 properties that forward to the PSF
        /// provider.
        /// </summary>
        private const int MaxPsfInputChannels = 8;
        #endregion

        #region Fields

        /// <summary>
        /// Loaded once on the first access to Value and shared by every instance; Lazy's default
        /// mode is thread-safe, and a failure in GetIpFunctionData is cached and rethrown on each
        /// later access.
        /// </summary>
        private static readonly Lazy<IXStorage[]> IpFunctionData =
            new Lazy<IXStorage[]>(GetIpFunctionData);

        /// <summary>
        /// Created at the start of ExecuteCore and reset to null in its finally block, so it is
        /// non-null only while an execution runs; GetProgressInfo reads it through a local copy for
        /// that reason.
        /// </summary>
        private FunctionComposer composer;

        /// <summary>
        /// Supplies the PSF images and PSF parameters; its Psf1 to Psf8 metadata entries are added
        /// to this function's metadata in the constructor, and it can be swapped through the
        /// PsfProvider property.
        /// </summary>
        private PSFProvider psfProvider;
        /// <summary>
        /// Writes into InputImages[4], the subset slot that ProcessingInput returns whenever
        /// RoiBounds is set.
        /// </summary>
        private CreateSubsetFlat createSubset;
        private FuseSubset fuseSubset;

        /// <summary>
        /// Only one of these four deconvolution sub-functions is active at a time, chosen by
        /// GetFunctionObject from the algorithm field; the inverse filter's Gcv child supplies the
        /// regularization value when manual strength is off.
        /// </summary>
        private NearestNeighbour nearestNeighbour;
        private FastIterative fastIterative;
        private ConstrainedIterative constrainedIterative;
        private Convolution inverseFilter;

        /// <summary>
        /// Writes into InputImages[1]; PreProcessingOutput uses that slot only when UsingCorrection
        /// is true and neither the SIM nor the RI-scaling stage applies.
        /// </summary>
        private ImageCorrection imageCorrection;
        /// <summary>
        /// Backing field for Algorithm; the constructor writes it directly, and afterwards it
        /// changes only through the setter so that event listening follows the active sub-function.
        /// </summary>
        private Primitives.DcvAlgorithm algorithm;

        /// <summary>
        /// Set on the source function by CloneParameters to the clone it filled;
        /// RegularizationValue reads automatic strengths from this clone's Gcv when present.
        /// </summary>
        private DeconvolutionApplication previewFunction;
        /// <summary>
        /// Set on the clone by CloneParameters to point back at the source, so that SetIsBusy and
        /// strength changes can be mirrored to it on the UI thread.
        /// </summary>
        private DeconvolutionApplication hostFunction;

        // SIM
        private ApoTomeProcessing orderExtraction;

        // RI-Scaling
        private Resample resample;

        /// <summary>
        /// Raised by SetIsBusy around input replacement and execution; while it is true the Input
        /// setter rejects a new image.
        /// </summary>
        private bool isBusy;

        // Flag for indication a view model
        private bool hasViewModel;

        /// <summary>
        /// Per-channel restriction flags read by SetExecutionOption, where a true entry turns a
        /// requested Execute into Copy for that channel; when it is null, every option is stored
        /// unchanged.
        /// </summary>
        private bool[] isExecutionRestricted;
        #endregion

        #region Constructors

        /// <summary>
        /// Order matters here: the sub-functions must exist before their metadata and outputs are
        /// read, the image slots must exist before the sub-function outputs are wired to them, and
        /// the multichannel initialization must run after all entries are registered so that every
        /// channel gets a value.
        /// </summary>
        public DeconvolutionApplication()
        {
            AllowDelayedInvokation = false;
            RunCoreLoopOnIntersectedBounds = false;

            InitializeSubFunctions();

            // add all psf metadata items to metadata for bulk access
            for (int i = 0; i < 8; ++i)
            {
                // Builds the keys "Psf1" to "Psf8"; for example, i = 0 gives "Psf1", which must
                // match the provider's metadata key.
                string name = "Psf" + (i + 1);
                FunctionPropertyMetadata metaData = psfProvider.Metadata[name];
                Metadata.Add(metaData);

                // psfs shall allways be invisible...
                Metadata[name].Visibility = Visibility.Collapsed;
            }

            // Assigned to the field, not to the property, so that the setter's StopListening and
            // StartListening do not run before the constructor's own StartListening at its end.
            algorithm = Primitives.DcvAlgorithm.NearestNeighbour;
            Metadata.Add(new FunctionPropertyMetadata(
                nameof(Algorithm),
                new MetadataListItemCollection(new object[]
                {
                    Primitives.DcvAlgorithm.NearestNeighbour, "@DcvAlgorithm_NearestNeighbour|NearestNeighbour",
                    Primitives.DcvAlgorithm.RegularizedInverse, "@DcvAlgorithm_RegularizedInverse|RegularizedInverse",
                    Primitives.DcvAlgorithm.FastIterative, "@DcvAlgorithm_FastIterative|FastIterative",
                    Primitives.DcvAlgorithm.ConstrainedIterative, "@DcvAlgorithm_ConstrainedIterative|ConstrainedIterative"
                }),
                algorithm));

            // The default of LocalIntensity matches the CorrectionMode that InitializeSubFunctions
            // already gave the order extraction sub-function, which is where SimCorrectionMode
            // stores its value.
            Metadata.Add(new FunctionPropertyMetadata(
                nameof(SimCorrectionMode),
                new MetadataListItemCollection(new object[]
                {
                    Primitives.SimCorrectionMode.None, "@SimCorrectionMode_None|None",
                    Primitives.SimCorrectionMode.LocalIntensity, "@SimCorrectionMode_LocalIntensity|LocalIntensity",
                    Primitives.SimCorrectionMode.GlobalIntensity, "@SimCorrectionMode_GlobalIntensity|GlobalIntensity",
                    Primitives.SimCorrectionMode.GlobalPhase, "@SimCorrectionMode_GlobalPhase|GlobalPhase",
                    Primitives.SimCorrectionMode.GlobalPhaseAndIntensity, "@SimCorrectionMode_GlobalPhaseAndIntensity|GlobalPhaseAndIntensity",
                    Primitives.SimCorrectionMode.GlobalPhaseAndLocalIntensity, "@SimCorrectionMode_GlobalPhaseAndLocalIntensity|GlobalPhaseAndLocalIntensity"
                }),
                Primitives.SimCorrectionMode.LocalIntensity
                ));

            // With NearestNeighbour active, this assignment reaches no sub-function; the metadata
            // below limits the value to the range 0 to 10.
            SaveAfterNIterations = 0;
            Metadata.Add(new FunctionPropertyMetadata(
                nameof(SaveAfterNIterations),
                new RangeMetadata(0, 10),
                SaveAfterNIterations));

            // Limited to 1 to 100 iterations; the getter's fallback of 40 for non-iterative
            // algorithms matches this default.
            MaximumNumberOfIterations = 40;
            Metadata.Add(new FunctionPropertyMetadata(
                nameof(MaximumNumberOfIterations),
                new RangeMetadata(1, 100),
                MaximumNumberOfIterations));

            // Limited to 0 to 20 in steps of 0.001; like the other iteration settings it is kept
            // separately in each iterative sub-function.
            AutoStopPercentage = 0.1d;
            Metadata.Add(new FunctionPropertyMetadata(
                nameof(AutoStopPercentage),
                new RangeMetadata(0d, 20d, 0.001),
                AutoStopPercentage));

            // The Algorithm setter later rewrites this entry's DefaultValue, to None for
            // FastIterative and to Analytical for every other algorithm.
            Optimization = Primitives.DcvOptimization.Analytical;
            Metadata.Add(new FunctionPropertyMetadata(
                nameof(Optimization),
                new MetadataListItemCollection(new object[]
                {
                    Primitives.DcvOptimization.None, "@DcvOptimization_None|None",
                    Primitives.DcvOptimization.LineSearch, "@DcvOptimization_LineSearch|LineSearch",
                    Primitives.DcvOptimization.Analytical, "@DcvOptimization_Analytical|Analytical",
                    Primitives.DcvOptimization.NumericalGradient, "@DcvOptimization_NumericalGradient|NumericalGradient",
                }),
                Optimization));

            Metadata.Add(new ImageProcessingFunctionPropertyMetadata(nameof(UseExternalPsf), null, false));
            // Registered with a default of true; the getter and setter below use this per-channel
            // entry only for RegularizedInverse and ConstrainedIterative.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata(nameof(UseManualStrength), null, true));
            UseManualStrength = true;

            FirstEstimate = Primitives.EstimatePrecondition.Input;
            // This entry object is later placed into the sub-functions' metadata by
            // SetMetaDataItemReferenceTo, so they read the same per-channel value.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata(
                nameof(FirstEstimate),
                new MetadataListItemCollection(new object[]
                {
                    Primitives.EstimatePrecondition.Input, "@EstimatePrecondition_Input|Input",
                    Primitives.EstimatePrecondition.Last, "@EstimatePrecondition_Last|Last",
                    Primitives.EstimatePrecondition.Zero, "@EstimatePrecondition_Zero|Zero",
                    Primitives.EstimatePrecondition.Mean, "@EstimatePrecondition_Mean|Mean",
                    Primitives.EstimatePrecondition.InverseFilter, "@EstimatePrecondition_InverseFilter|InverseFilter"
                }),
                Primitives.EstimatePrecondition.Input));

            ExecutionOption = Primitives.DcvExecutionOption.Execute;

            // Per-channel choice of Copy, Execute or Skip; PostExecuteOverride removes the output
            // of skipped channels, and SetExecutionOption turns Execute into Copy for restricted
            // channels.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata(
                nameof(ExecutionOption),
                new MetadataListItemCollection(new object[]
                {
                    Primitives.DcvExecutionOption.Copy, "@DcvExecutionOption_Copy|Copy",
                    Primitives.DcvExecutionOption.Execute, "@DcvExecutionOption_Execute|Execute",
                    Primitives.DcvExecutionOption.Skip, "@DcvExecutionOption_Skip|Skip"
                }),
                Primitives.DcvExecutionOption.Execute));

            // Registered without a value list; InitializeMultiChannelParameters fills each channel
            // with a DeconvolutionDiagnostics object and shares the entry with the iterative
            // sub-functions.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata(nameof(Diagnostics), null));

            // These slot indices are fixed and are used by number in PreProcessingOutput,
            // ProcessingInput and the output wiring below, so inserting a slot would shift every
            // stage.
            InputImages.Add(new ImageDocument());   // 0 original input
            InputImages.Add(new ImageDocument());   // 1 result of image corretion
            InputImages.Add(new ImageDocument());   // 2 result of SIM
            InputImages.Add(new ImageDocument());   // 3 result of RI-scaling
            InputImages.Add(new ImageDocument());   // 4 subset of intermediate result

            // ProcessingOutput chooses slot 1 when RoiBounds is set and slot 0 otherwise.
            OutputImages.Add(new ImageDocument());  // 0 full output
            OutputImages.Add(new ImageDocument());  // 1 subset of output

            // Each preprocessing sub-function writes straight into its own InputImages slot, so
            // its result becomes visible without copying.
            imageCorrection.Output = InputImages[1];
            orderExtraction.Output = InputImages[2];
            resample.Output = InputImages[3];
            createSubset.Output = InputImages[4];

            // Called here, after all multichannel entries exist, so that each channel receives
            // values, including the Diagnostics objects and the shared ExecutionOption and
            // FirstEstimate entries.
            InitializeMultiChannelParameters(InputImages);

            // No regularization for fast iterative to prevent ringing artifacts
            fastIterative.Regularization = Primitives.Regularization.None;

            // Subscribes to the active deconvolution sub-function and to the PSF parameters so
            // that their property changes reach OnObservedObjectPropertyChanged.
            StartListening(GetFunctionObject());
            StartListening(psfProvider.PsfParameter);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Original input image
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            get => InputImages[0];

            set
            {
                // Assigning the image that is already set does nothing, so it neither triggers
                // reprocessing nor fails while busy.
                if (!ReferenceEquals(InputImages[0], value))
                {
                    if (isBusy)
                    {
                        throw new InvalidOperationException("The input cannot be changed while the deconvolution is running!");
                    }

                    try
                    {
                        // The busy flag is held while OnInputChanged runs, and the finally block
                        // clears it even if that call throws.
                        SetIsBusy(true);

                        OnInputChanged(value as ImageDocument);
                    }
                    finally
                    {
                        SetIsBusy(false);
                    }
                }
            }
        }

        /// <summary>
        /// In this and the following PSF setters, writes are dropped while a BatchContext is set,
        /// so a batch run keeps the provider's PSFs; the getters always forward to the provider.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Psf1
        {
            get => psfProvider.Psf1;
            set
            {
                if (!UsesBatching)
                {
                    psfProvider.Psf1 = value;
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Psf2
        {
            get => psfProvider.Psf2;
            set
            {
                if (!UsesBatching)
                {
                    psfProvider.Psf2 = value;
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Psf3
        {
            get => psfProvider.Psf3;
            set
            {
                if (!UsesBatching)
                {
                    psfProvider.Psf3 = value;
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Psf4
        {
            get => psfProvider.Psf4;
            set
            {
                if (!UsesBatching)
                {
                    psfProvider.Psf4 = value;
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Psf5
        {
            get => psfProvider.Psf5;
            set
            {
                if (!UsesBatching)
                {
                    psfProvider.Psf5 = value;
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Psf6
        {
            get => psfProvider.Psf6;
            set
            {
                if (!UsesBatching)
                {
                    psfProvider.Psf6 = value;
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Psf7
        {
            get => psfProvider.Psf7;
            set
            {
                if (!UsesBatching)
                {
                    psfProvider.Psf7 = value;
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Psf8
        {
            get => psfProvider.Psf8;
            set
            {
                if (!UsesBatching)
                {
                    psfProvider.Psf8 = value;
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output
        {
            // Reads and writes slot 0, the full output; a change notification is raised only when
            // SetItemSafe reports that the slot changed.
            get => OutputImages.GetItemSafe(0);

            set
            {
                if (OutputImages.SetItemSafe(0, value))
                {
                    OnPropertyChanged(nameof(Output));
                }
            }
        }

        [FunctionProperty]
        public Primitives.DcvAlgorithm Algorithm
        {
            get => algorithm;
            set
            {
                if (algorithm != value)
                {
                    // Listening must stop before the field changes, because GetFunctionObject
                    // reads the field to find the sub-function it unsubscribes from.
                    StopListening(GetFunctionObject());
                    algorithm = value;

                    // Runs after the field change so that the value reaches the new sub-function:
                    // FastIterative gets None and ConstrainedIterative gets Analytical, while
                    // NearestNeighbour and RegularizedInverse store nothing and only the metadata
                    // default changes.
                    Optimization = value == Primitives.DcvAlgorithm.FastIterative
                        ? Zenlelio.Micro.Processing.Primitives.DcvOptimization.None
                        : Zenlelio.Micro.Processing.Primitives.DcvOptimization.Analytical;
                    Metadata[nameof(Optimization)].DefaultValue = Optimization;
                    StartListening(GetFunctionObject());
                    OnPropertyChanged(nameof(Algorithm));
                }
            }
        }

        [FunctionProperty]
        public Primitives.SimCorrectionMode SimCorrectionMode
        {
            // The value lives only in the order extraction sub-function, which is used when the
            // input document is of the SIM subtype.
            get => orderExtraction.CorrectionMode;
            set
            {
                if (orderExtraction.CorrectionMode != value)
                {
                    orderExtraction.CorrectionMode = value;
                    OnPropertyChanged(nameof(SimCorrectionMode));
                }
            }
        }

        [FunctionProperty]
        public int SaveAfterNIterations
        {
            get
            {
                // Forwards to the active iterative sub-function; non-iterative algorithms read 0
                // and ignore writes, and since each sub-function keeps its own value, switching
                // algorithm shows that sub-function's stored value.
                switch(algorithm)
                {
                    case Primitives.DcvAlgorithm.FastIterative:
                        return fastIterative.SaveAfterNIterations;

                    case Primitives.DcvAlgorithm.ConstrainedIterative:
                        return constrainedIterative.SaveAfterNIterations;

                    default:
                        return 0;
                }
            }
            set
            {
                switch (algorithm)
                {
                    case Primitives.DcvAlgorithm.FastIterative:
                        fastIterative.SaveAfterNIterations = value;
                        break;

                    case Primitives.DcvAlgorithm.ConstrainedIterative:
                        constrainedIterative.SaveAfterNIterations = value;
                        break;
                }
            }
        }

        [FunctionProperty]
        public int MaximumNumberOfIterations
        {
            get
            {
                // As with SaveAfterNIterations, NearestNeighbour and RegularizedInverse read the
                // fixed fallback of 40 and ignore writes.
                switch (algorithm)
                {
                    case Primitives.DcvAlgorithm.FastIterative:
                        return fastIterative.MaximumNumberOfIterations;

                    case Primitives.DcvAlgorithm.ConstrainedIterative:
                        return constrainedIterative.MaximumNumberOfIterations;

                    default:
                        return 40;
                }
            }
            set
            {
                switch (algorithm)
                {
                    case Primitives.DcvAlgorithm.FastIterative:
                        fastIterative.MaximumNumberOfIterations = value;
                        break;

                    case Primitives.DcvAlgorithm.ConstrainedIterative:
                        constrainedIterative.MaximumNumberOfIterations = value;
                        break;
                }
            }
        }

        [FunctionProperty]
        public double AutoStopPercentage
        {
            get
            {
                // Non-iterative algorithms read a fixed 1 and ignore writes.
                switch (algorithm)
                {
                    case Primitives.DcvAlgorithm.FastIterative:
                        return fastIterative.AutoStopPercentage;

                    case Primitives.DcvAlgorithm.ConstrainedIterative:
                        return constrainedIterative.AutoStopPercentage;

                    default:
                        return 1d;
                }
            }
            set
            {
                switch (algorithm)
                {
                    case Primitives.DcvAlgorithm.FastIterative:
                        fastIterative.AutoStopPercentage = value;
                        break;

                    case Primitives.DcvAlgorithm.ConstrainedIterative:
                        constrainedIterative.AutoStopPercentage = value;
                        break;
                }
            }
        }

        [FunctionProperty]
        public Primitives.DcvOptimization Optimization
        {
            get
            {
                // Non-iterative algorithms read None; the setter raises a notification only when
                // the active iterative sub-function's value actually changes.
                switch (algorithm)
                {
                    case Primitives.DcvAlgorithm.FastIterative:
                        return fastIterative.Optimization;

                    case Primitives.DcvAlgorithm.ConstrainedIterative:
                        return constrainedIterative.Optimization;

                    default:
                        return Primitives.DcvOptimization.None;
                }
            }
            set
            {
                switch (algorithm)
                {
                    case Primitives.DcvAlgorithm.FastIterative:
                        if (fastIterative.Optimization != value)
                        {
                            fastIterative.Optimization = value;
                            OnPropertyChanged(nameof(Optimization));
                        }
                        break;

                    case Primitives.DcvAlgorithm.ConstrainedIterative:
                        if (constrainedIterative.Optimization != value)
                        {
                            constrainedIterative.Optimization = value;
                            OnPropertyChanged(nameof(Optimization));
                        }
                        break;
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.MultiChannel)]
        public bool UseExternalPsf
        {
            get
            {
                // Points the provider at this function's current channel for the read and then
                // restores the provider's own index; for example, channel 2 here reads the
                // provider's channel 2 without leaving it switched.
                int nOld = psfProvider.MultiChannelParameterIndex;
                psfProvider.MultiChannelParameterIndex = MultiChannelParameterIndex;
                bool b = psfProvider.UseExternalPsf;
                psfProvider.MultiChannelParameterIndex = nOld;
                return b;
            }
            set
            {
                // Uses the same temporary index switch as the getter, so the provider's selected
                // channel is unchanged after the write.
                int nOld = psfProvider.MultiChannelParameterIndex;
                psfProvider.MultiChannelParameterIndex = MultiChannelParameterIndex;
                psfProvider.UseExternalPsf = value;
                psfProvider.MultiChannelParameterIndex = nOld;
            }
        }

        [FunctionProperty(FunctionPropertyCategories.MultiChannel)]
        public bool? UseManualStrength
        {
            get
            {
                // RegularizedInverse and ConstrainedIterative read the stored per-channel flag,
                // which is null if the stored object is not a bool. FastIterative derives it: true
                // only for PoissonMeinel likelihood or TotalVariation regularization.
                // NearestNeighbour always reports true.
                switch (algorithm)
                {
                    case Primitives.DcvAlgorithm.RegularizedInverse:
                    case Primitives.DcvAlgorithm.ConstrainedIterative:
                        return GetCurrentChannelParameterValue(nameof(UseManualStrength)) as bool?;
                    case Primitives.DcvAlgorithm.FastIterative:
                        bool manualEvaluation = Likelihood == Primitives.Likelihood.PoissonMeinel ||
                                                Regularization == Primitives.Regularization.TotalVariation;
                        return manualEvaluation;
                    default:
                        return true;
                }
            }
            set
            {
                switch(algorithm)
                {
                    case Primitives.DcvAlgorithm.RegularizedInverse:
                        if (SetCurrentChannelParameterValue(nameof(UseManualStrength), value))
                        {
                            OnPropertyChanged(nameof(UseManualStrength));
                        }
                        break;

                    // FastIterative derives its value from Likelihood and Regularization, so
                    // writes are ignored; NearestNeighbour has no case and also ignores them.
                    case Primitives.DcvAlgorithm.FastIterative:
                        break;

                    case Primitives.DcvAlgorithm.ConstrainedIterative:
                        if (SetCurrentChannelParameterValue(nameof(UseManualStrength), value))
                        {
                            OnPropertyChanged(nameof(UseManualStrength));
                        }
                        break;
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.MultiChannel)]
        public Primitives.DcvExecutionOption ExecutionOption
        {
            // Stored on this function's own per-channel entry, which SetMetaDataItemReferenceTo
            // also places in the sub-functions; the setter goes through SetExecutionOption so that
            // restrictions apply.
            get => (Primitives.DcvExecutionOption)GetCurrentChannelParameterValue(nameof(ExecutionOption));
            set
            {
                if (SetExecutionOption(value))
                {
                    OnPropertyChanged(nameof(ExecutionOption));
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.MultiChannel)]
        public double RegularizationValue
        {
            get
            {
                switch (algorithm)
                {
                    case Primitives.DcvAlgorithm.NearestNeighbour:
                        // Each algorithm keeps its strength in a different sub-function and under
                        // a different parameter name, always for the current channel index.
                        return (double)nearestNeighbour.GetChannelParameterValue(nameof(nearestNeighbour.Strength), MultiChannelParameterIndex);

                    case Primitives.DcvAlgorithm.FastIterative:
                        return (double)fastIterative.GetChannelParameterValue(nameof(fastIterative.Strength), MultiChannelParameterIndex);

                    case Primitives.DcvAlgorithm.RegularizedInverse:
                    case Primitives.DcvAlgorithm.ConstrainedIterative:
                        if (UseManualStrength == true)
                        {
                            if (algorithm == Primitives.DcvAlgorithm.ConstrainedIterative)
                            {
                                // ConstrainedIterative stores its manual strength under the
                                // inverse filter's parameter name RegularizationParameter.
                                return (double)constrainedIterative.
                                    GetChannelParameterValue(nameof(inverseFilter.RegularizationParameter), MultiChannelParameterIndex);
                            }
                            else
                            {
                                return (double)inverseFilter.GetChannelParameterValue(nameof(inverseFilter.RegularizationParameter), MultiChannelParameterIndex);
                            }
                        }
                        else
                        {
                            // With automatic strength, the value comes from a Gcv sub-function:
                            // the preview clone's when one is linked, otherwise this function's
                            // own.
                            if (previewFunction != null)
                            {
                                // Get the value from the preview function.
                                return (double)previewFunction.inverseFilter.Gcv.
                                    GetChannelParameterValue(nameof(inverseFilter.RegularizationParameter), MultiChannelParameterIndex);
                            }
                            else
                            {
                                // Special call from main function: (Model mode only)
                                return (double)inverseFilter.Gcv.
                                    GetChannelParameterValue(nameof(inverseFilter.RegularizationParameter), MultiChannelParameterIndex);
                            }
                        }

                    default:
                        return nearestNeighbour.Strength;
                }
            }
            set
            {
                // Writes are dropped unless UseManualStrength is true, which for FastIterative
                // means only with PoissonMeinel likelihood or TotalVariation regularization.
                if (UseManualStrength == true)
                {
                    switch (algorithm)
                    {
                        case Primitives.DcvAlgorithm.NearestNeighbour:
                            if (nearestNeighbour.SetChannelParameterValue(nameof(nearestNeighbour.Strength), value, MultiChannelParameterIndex))
                            {
                                OnPropertyChanged(nameof(nearestNeighbour.Strength));
                            }
                            break;

                        case Primitives.DcvAlgorithm.RegularizedInverse:
                            if (inverseFilter.SetChannelParameterValue(nameof(inverseFilter.RegularizationParameter), value, MultiChannelParameterIndex))
                            {
                                OnPropertyChanged(nameof(nearestNeighbour.Strength));
                            }
                            break;

                        case Primitives.DcvAlgorithm.FastIterative:
                            if (fastIterative.SetChannelParameterValue(nameof(fastIterative.Strength), value, MultiChannelParameterIndex))
                            {
                                OnPropertyChanged(nameof(nearestNeighbour.Strength));
                            }
                            break;

                        case Primitives.DcvAlgorithm.ConstrainedIterative:
                            if (constrainedIterative.SetChannelParameterValue(nameof(inverseFilter.RegularizationParameter), value, MultiChannelParameterIndex))
                            {
                                OnPropertyChanged(nameof(inverseFilter.RegularizationParameter));
                                OnPropertyChanged(nameof(nearestNeighbour.Strength));
                            }
                            break;
                    }
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.MultiChannel)]
        public NormalizeMode Normalization
        {
            // Read only from the nearest-neighbour sub-function, while the setter writes all four
            // deconvolution sub-functions so that they stay equal.
            get => (NormalizeMode)nearestNeighbour.GetChannelParameterValue(nameof(nearestNeighbour.Normalization), MultiChannelParameterIndex);
            set
            {
                // The non-short-circuit |= makes every one of the four writes run, and the
                // notification fires if any of them changed.
                bool changed = nearestNeighbour.SetChannelParameterValue(nameof(nearestNeighbour.Normalization), value, MultiChannelParameterIndex);
                changed |= fastIterative.SetChannelParameterValue(nameof(fastIterative.Normalization), value, MultiChannelParameterIndex);
                changed |= constrainedIterative.SetChannelParameterValue(nameof(constrainedIterative.Normalization), value, MultiChannelParameterIndex);
                changed |= inverseFilter.SetChannelParameterValue(nameof(inverseFilter.Normalization), value, MultiChannelParameterIndex);

                if (changed)
                {
                    OnPropertyChanged(nameof(Normalization));
                }
            }
        }

        /// <summary>
        /// Noise or measurement data distribution model.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Reviewed. Suppression is OK here.")]
        [FunctionProperty(FunctionPropertyCategories.MultiChannel)]
        public Primitives.Likelihood Likelihood
        {
            get
            {
                // RegularizedInverse and NearestNeighbour always report Gauss and ignore writes;
                // the iterative sub-functions keep their own per-channel value.
                switch (algorithm)
                {
                    case Primitives.DcvAlgorithm.RegularizedInverse:
                        return Primitives.Likelihood.Gauss;

                    case Primitives.DcvAlgorithm.FastIterative:
                        return (Primitives.Likelihood)fastIterative.GetChannelParameterValue(nameof(fastIterative.Likelihood), MultiChannelParameterIndex);

                    case Primitives.DcvAlgorithm.ConstrainedIterative:
                        return (Primitives.Likelihood)constrainedIterative.GetChannelParameterValue(nameof(constrainedIterative.Likelihood), MultiChannelParameterIndex);

                    default:
                        return Primitives.Likelihood.Gauss;
                }
            }
            set
            {
                switch (algorithm)
                {
                    case Primitives.DcvAlgorithm.FastIterative:
                        if (fastIterative.SetChannelParameterValue(nameof(fastIterative.Likelihood), value, MultiChannelParameterIndex))
                        {
                            // deal with side effects
                            OnPropertyChanged(nameof(Likelihood));

                            // Keeps FastIterative's regularization compatible with the new
                            // likelihood: RichardsonLucy allows only TotalVariation or None, and
                            // Meinel allows only None or ZeroOrder. For example, ZeroOrder
                            // followed by a switch to RichardsonLucy becomes None.
                            switch (value)
                            {
                                case Primitives.Likelihood.PoissonRichardsonLucy:
                                    switch (fastIterative.Regularization)
                                    {
                                        case Primitives.Regularization.TotalVariation:
                                        case Primitives.Regularization.None:
                                            // ok - keep it
                                            break;

                                        default:
                                            fastIterative.Regularization = Primitives.Regularization.None;
                                            break;
                                    }
                                    break;

                                case Primitives.Likelihood.PoissonMeinel:
                                    switch (fastIterative.Regularization)
                                    {
                                        case Primitives.Regularization.None:
                                        case Primitives.Regularization.ZeroOrder:
                                            // ok - keep it
                                            break;

                                        default:
                                            fastIterative.Regularization = Primitives.Regularization.None;
                                            break;
                                    }
                                    break;
                            }
                        }
                        break;

                    case Primitives.DcvAlgorithm.ConstrainedIterative:
                        if (constrainedIterative.SetChannelParameterValue(nameof(constrainedIterative.Likelihood), value, MultiChannelParameterIndex))
                        {
                            OnPropertyChanged(nameof(Likelihood));
                        }
                        break;
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.MultiChannel)]
        public Primitives.Regularization Regularization
        {
            get
            {
                // NearestNeighbour reports FirstOrder and ignores writes; each other algorithm
                // keeps its value in its own sub-function per channel.
                switch (algorithm)
                {
                    case Primitives.DcvAlgorithm.RegularizedInverse:
                        return (Primitives.Regularization)inverseFilter.GetChannelParameterValue(nameof(inverseFilter.Regularization), MultiChannelParameterIndex);

                    case Primitives.DcvAlgorithm.FastIterative:
                        return (Primitives.Regularization)fastIterative.GetChannelParameterValue(nameof(fastIterative.Regularization), MultiChannelParameterIndex);

                    case Primitives.DcvAlgorithm.ConstrainedIterative:
                        return (Primitives.Regularization)constrainedIterative.GetChannelParameterValue(nameof(constrainedIterative.Regularization), MultiChannelParameterIndex);

                    default:
                        return (Primitives.Regularization.FirstOrder);
                }
            }
            set
            {
                switch (algorithm)
                {
                    case Primitives.DcvAlgorithm.RegularizedInverse:
                        if (inverseFilter.SetChannelParameterValue(nameof(inverseFilter.Regularization), value, MultiChannelParameterIndex))
                        {
                            OnPropertyChanged(nameof(Regularization));
                        }
                        break;

                    case Primitives.DcvAlgorithm.FastIterative:
                        if (fastIterative.SetChannelParameterValue(nameof(fastIterative.Regularization), value, MultiChannelParameterIndex))
                        {
                            OnPropertyChanged(nameof(Regularization));
                        }
                        break;

                    case Primitives.DcvAlgorithm.ConstrainedIterative:
                        if (constrainedIterative.SetChannelParameterValue(nameof(constrainedIterative.Regularization), value, MultiChannelParameterIndex))
                        {
                            OnPropertyChanged(nameof(Regularization));
                        }
                        break;
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.MultiChannel)]
        public Primitives.EstimatePrecondition FirstEstimate
        {
            // Kept on this function's per-channel entry, which is shared with the sub-functions
            // through SetMetaDataItemReferenceTo.
            get => (Primitives.EstimatePrecondition)GetCurrentChannelParameterValue(nameof(FirstEstimate));
            set
            {
                if (SetCurrentChannelParameterValue(nameof(FirstEstimate), value))
                {
                    OnPropertyChanged(nameof(FirstEstimate));
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.MultiChannel)]
        public Primitives.ImageCorrectionModes CorrectionMode
        {
            // Stored per channel on the image correction sub-function; any channel other than None
            // turns on UsingCorrection for stacks with at least three planes.
            get => (Primitives.ImageCorrectionModes)imageCorrection.GetChannelParameterValue(nameof(imageCorrection.CorrectionMode), MultiChannelParameterIndex);
            set
            {
                if (imageCorrection.SetChannelParameterValue(nameof(imageCorrection.CorrectionMode), value, MultiChannelParameterIndex))
                {
                    OnPropertyChanged(nameof(CorrectionMode));
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.MultiChannel)]
        public DeconvolutionDiagnostics Diagnostics
        {
            // Read-only; the per-channel objects are created in InitializeMultiChannelParameters,
            // and the same entry is held by the iterative sub-functions.
            get => (DeconvolutionDiagnostics)GetCurrentChannelParameterValue(nameof(Diagnostics));
        }

        public PSFProvider PsfProvider
        {
            get => psfProvider;
            set
            {
                // Moves the subscription from the old provider's PSF parameters to the new one's
                // and connects the new provider's execute site to this function.
                if (!ReferenceEquals(psfProvider, value))
                {
                    StopListening(psfProvider.PsfParameter);
                    psfProvider = value;
                    psfProvider.ConnectExecuteSiteTo(this);
                    StartListening(psfProvider.PsfParameter);
                }
            }
        }

        public bool IsBusy => isBusy;

        /// <summary>
        /// When true, WriteToEventLog passes only Internal and Success messages.
        /// </summary>
        public bool AvoidLocalEventLog { get; set; }

        public bool[] IsExecutionRestricted => isExecutionRestricted;

        #endregion

        #region Overridables

        #region Replacements for base Input/Output

        protected IImage ProcessingInput
        {
            get
            {
                // Without a region of interest, deconvolution reads the preprocessed image
                // directly; with one, it reads the subset in slot 4.
                if (RoiBounds == null)
                {
                    return PreProcessingOutput;
                }

                return InputImages[4];
            }
        }

        protected IImage PreProcessingOutput
        {
            get
            {
                // Priority is SIM, then RI scaling, then correction, then the original; for
                // example, a SIM document that also needs RI scaling returns slot 2.
                if (IsSim)
                {
                    return InputImages[2];
                }

                if (IsRICorrected)
                {
                    return InputImages[3];
                }

                if (UsingCorrection)
                {
                    return InputImages[1];
                }

                return Input;
            }
        }

        protected IImage ProcessingOutput
        {
            get
            {
                if (RoiBounds != null)
                {
                    return OutputImages[1];
                }
                return OutputImages[0];
            }
        }

        #endregion

        #endregion

        #region State properties

        private bool UsingGCVinAnyChannel
        {
            get
            {
                bool usingGcv = false;
                int oldMptIndex = MultiChannelParameterIndex;
                // Visits every channel and temporarily changes the shared channel index, restoring
                // it afterwards.
                for (int i = 0; i < MultiChannelCount; i++)
                {
                    MultiChannelParameterIndex = i;
                    // Only likelihoods other than RichardsonLucy, Meinel and JansonVanCittert
                    // count; such a channel uses automatic strength when UseManualStrength is
                    // false, as with RegularizedInverse and Gauss.
                    if (Likelihood != Primitives.Likelihood.PoissonRichardsonLucy &&
                        Likelihood != Primitives.Likelihood.PoissonMeinel &&
                        Likelihood != Primitives.Likelihood.GaussJansonVanCittert)
                    {
                        usingGcv |= UseManualStrength == false;
                    }
                }
                MultiChannelParameterIndex = oldMptIndex;
                return usingGcv;
            }
        }

        private bool UsingCorrection
        {
            get
            {
                ImageDocument inputDoc = Input as ImageDocument;
                // Correction is considered only for an ImageDocument with at least three Z planes;
                // a two-plane stack always yields false, whatever the channel settings.
                if (inputDoc == null || inputDoc.Bounds.SizeZ < 3)
                {
                    return false;
                }

                bool usingCorrection = false;
                int oldMptIndex = MultiChannelParameterIndex;
                // Stops at the first channel whose correction mode is not None, after which the
                // saved index is restored.
                for (int i = 0; i < MultiChannelCount; i++)
                {
                    MultiChannelParameterIndex = i;
                    if (CorrectionMode != Primitives.ImageCorrectionModes.None)
                    {
                        usingCorrection = true;
                        break;
                    }
                }
                MultiChannelParameterIndex = oldMptIndex;
                return usingCorrection;
            }
        }

        /// <summary>
        /// True only when the original input is an ImageDocument whose DocumentSubType is exactly
        /// "SIM".
        /// </summary>
        private bool IsSim => DocumentSubType == "SIM";

        /// <summary>
        /// NearestNeighbour never uses RI scaling, even when the correction factor lies outside the
        /// dead band.
        /// </summary>
        private bool IsRICorrected => RICorrection != 1d && Algorithm != Primitives.DcvAlgorithm.NearestNeighbour;

        private double RICorrection
        {
            get
            {
                double correction = psfProvider.GetRIScalingCorrection();
                // Factors within 0.95 to 1.05 are treated as exactly 1; for example, 1.03 gives 1
                // and 1.08 is returned unchanged.
                if (correction < 0.95 || correction > 1.05)
                {
                    return correction;
                }

                return 1d;
            }
        }

        /// <summary>
        /// Null when the input is not an ImageDocument, which makes IsSim false.
        /// </summary>
        private string DocumentSubType => InputImages[0] is ImageDocument document ? document.DocumentSubType : null;

        #endregion

        #region Methods

        /// <summary>
        /// Builds a list from the first XML element whose Key attribute equals category, with one
        /// item per child element; an empty collection is returned when no element matches.
        /// </summary>
        public static MetadataListItemCollection LoadMetaDataFromStringResource(
            string category, string valueName, object defaultValue)
        {
            var retVal = new MetadataListItemCollection();

            var lstResourceContent = IpFunctionData.Value;
            foreach (var restemp in lstResourceContent)
            {
                if (restemp.GetAttributeValue("Key", "??") == category)
                {
                    var lstItems = restemp.GetElements(null);
                    foreach (var lstitemtemp in lstItems)
                    {
                        var strItemKey = lstitemtemp.GetAttributeValue("Key", "??");
                        // The description is localized by category and key, and the item tag has
                        // the form category_key.
                        var localizedDesc = Localizer.Instance.GetGroupedString(category, strItemKey);
                        // The runtime type of defaultValue decides how the valueName attribute is
                        // read, as double, int or string, with defaultValue as the fallback; any
                        // other type stores the child's key string as the item value.
                        if (defaultValue is double)
                        {
                            retVal.Add(new MetadataListItem(
                                lstitemtemp.GetAttributeValue(valueName, (double)defaultValue), localizedDesc, category + "_" + strItemKey));
                        }
                        else if (defaultValue is int)
                        {
                            retVal.Add(new MetadataListItem(
                                lstitemtemp.GetAttributeValue(valueName, (int)defaultValue), localizedDesc, category + "_" + strItemKey));
                        }
                        else if (defaultValue is string)
                        {
                            retVal.Add(new MetadataListItem(
                                lstitemtemp.GetAttributeValue(valueName, (string)defaultValue), localizedDesc, category + "_" + strItemKey));
                        }
                        // Not supported: all others:
                        else
                        {
                            retVal.Add(new MetadataListItem(strItemKey, localizedDesc, category + "_" + strItemKey));
                        }
                    }
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Lists every value of the enum type with its raw name as the text and "TypeName_Value" as
        /// the tag.
        /// </summary>
        public static MetadataListItemCollection GetMetaDataFromEnumeration<T>(T defaultValue) where T : struct
        {
            var retVal = new MetadataListItemCollection();
            var categoryName = defaultValue.GetType().Name;
            foreach (var value in Enum.GetValues(defaultValue.GetType()))
            {
                var strValue = value.ToString();
                // These empty branches leave out Other and Annular for PupilGeometry and Other and
                // ThreeDimensional for PsfDimension, so those values never appear in the list.
                if (categoryName == "PupilGeometry" && (strValue == "Other" || strValue == "Annular"))
                { 
                }
                else if (categoryName == "PsfDimension" && (strValue == "Other" || strValue == "ThreeDimensional"))
                { 
                }
                else
                {
                    retVal.Add(new MetadataListItem(value, strValue, categoryName + "_" + strValue));
                }
            }
            return retVal;
        }

        private bool IsMosaic
        {
            get
            {
                var imgA = ImageProcessingFunction.GetObjectAsImageAccessor(InputImages[0]);
                // True only when the original input's accessor reports more than one M position.
                if (imgA != null && imgA.Bounds.SizeM > 1)
                {
                    return true;
                }

                return false;
            }
        }

        #region Overrides

        public void SetHasViewModel()
        {
            this.hasViewModel = true;
        }

        /// <summary>
        /// Expects toFunction to be a DeconvolutionApplication; otherwise typedToFunction is null
        /// and the dereferences below throw NullReferenceException.
        /// </summary>
        public override void CloneParameters(ImageProcessingFunction toFunction, bool copyInputImagesReference, bool copyOutputImagesReference)
        {
            // The Diagnostics entry is captured before the base copy runs, so that afterwards the
            // target and its iterative sub-functions can be given this exact entry object.
            ImageProcessingFunctionPropertyMetadata diagnosticsMetaData = null;
            if (Metadata.ContainsKey(nameof(Diagnostics)))
            {
                diagnosticsMetaData = Metadata[nameof(Diagnostics)] as ImageProcessingFunctionPropertyMetadata;
            }

            base.CloneParameters(toFunction, copyInputImagesReference, copyOutputImagesReference);

            DeconvolutionApplication typedToFunction = toFunction as DeconvolutionApplication;

            // update informative functions...
            if (diagnosticsMetaData != null && toFunction.Metadata.ContainsKey(nameof(Diagnostics)))
            {
                // After this, diagnostics that the clone's iterative sub-functions write are
                // visible through this function's Diagnostics property.
                toFunction.Metadata[nameof(Diagnostics)] = diagnosticsMetaData;
                if (typedToFunction.fastIterative.Metadata.ContainsKey(nameof(Diagnostics)))
                {
                    typedToFunction.fastIterative.Metadata[nameof(Diagnostics)] = diagnosticsMetaData;
                }
                else
                {
                    typedToFunction.fastIterative.Metadata.Add(diagnosticsMetaData);
                }

                if (typedToFunction.constrainedIterative.Metadata.ContainsKey(nameof(Diagnostics)))
                {
                    typedToFunction.constrainedIterative.Metadata[nameof(Diagnostics)] = diagnosticsMetaData;
                }
                else
                {
                    typedToFunction.constrainedIterative.Metadata.Add(diagnosticsMetaData);
                }
            }

            // Places this function's ExecutionOption and FirstEstimate entries into the clone's
            // sub-functions, so they follow the host's per-channel choices.
            SetMetaDataItemReferenceTo(nameof(ExecutionOption), typedToFunction);
            SetMetaDataItemReferenceTo(nameof(FirstEstimate), typedToFunction);

            // Links the source and clone in both directions; RegularizationValue, SetIsBusy and
            // OnObservedObjectPropertyChanged use these links.
            previewFunction = typedToFunction;
            typedToFunction.hostFunction = this;
        }

        public override ProgressInfo GetProgressInfo()
        {
            // Copied to a local first, because ExecuteCore's finally block can reset the field to
            // null on another thread between the check and the call.
            FunctionComposer fc = composer;
            ProgressInfo parentInfo = base.GetProgressInfo();
            return (fc != null) ? fc.GetProgressInfo(parentInfo) : parentInfo;
        }

        public override bool HasMultiChannelPropertiesOverride() => true;

        protected override void InitializeMultiChannelParameters(ObservableCollection<IImage> newInputImages)
        {
            base.InitializeMultiChannelParameters(newInputImages);

            // Init diagnostics, e.g. psf support calcualted flag
            ImageProcessingFunctionPropertyMetadata diagnosticsMetaData = 
                Metadata[nameof(Diagnostics)] as ImageProcessingFunctionPropertyMetadata;
            // Without a Diagnostics entry, the diagnostics filling and the metadata sharing below
            // are all skipped.
            if (diagnosticsMetaData == null)
            {
                return;
            }
            // Only empty channel slots get a new DeconvolutionDiagnostics, so existing per-channel
            // diagnostics survive reinitialization.
            for (int i = 0; i < MultiChannelCount; i++)
            {
                if (diagnosticsMetaData.MultiChannelValues[i] == null)
                {
                    diagnosticsMetaData.MultiChannelValues[i] = new DeconvolutionDiagnostics();
                }
            }

            // Any older entry is removed first so that Add can insert this function's current
            // entry into the iterative sub-functions.
            if (fastIterative.Metadata.ContainsKey(nameof(Diagnostics)))
            {
                fastIterative.Metadata.Remove(nameof(Diagnostics));
            }
            fastIterative.Metadata.Add(Metadata[nameof(Diagnostics)]);
            if (constrainedIterative.Metadata.ContainsKey(nameof(Diagnostics)))
            {
                constrainedIterative.Metadata.Remove(nameof(Diagnostics));
            }
            constrainedIterative.Metadata.Add(Metadata[nameof(Diagnostics)]);

            // Passing this shares the entries with this function's own sub-functions, as
            // CloneParameters does for a clone.
            SetMetaDataItemReferenceTo(nameof(ExecutionOption), this);
            SetMetaDataItemReferenceTo(nameof(FirstEstimate), this);
        }

        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnObservedObjectPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                // These properties are notfications, that the corresponding object changed.
                // Don't copy it to parent function cause parent function will exist only as a thin wrapper.
                case nameof(Input):
                // These notifications are dropped and not re-raised on this function.
                case nameof(InputImages):
                case nameof(Output):
                case nameof(OutputImages):
                case "PSF":
                case nameof(Elapsed):
                case nameof(CompletionStatus):
                case nameof(StartTime):
                case nameof(LastError):
                case nameof(ModificationId):
                    return;

                case "Dimension":
                    // Keeps the inverse filter's dimension equal to the PSF dimension whenever the
                    // PSF parameters report a change.
                    inverseFilter.Dimension = psfProvider.PsfParameter.Dimension;
                    break;

                case "RegularizationParameter":
                    if (sender is Convolution)
                    {
                        // On a clone, the strength change is raised on the host through the UI
                        // dispatcher; otherwise it is raised directly on this function.
                        if (null != this.hostFunction)
                        {
                            // The property "@Strength" change must be rised within the main thread, because of binding.
                            // Bindings never update their target if the change notification is raised on a background thread.
                            Application.Current.Dispatcher.Invoke(
                                System.Windows.Threading.DispatcherPriority.SystemIdle,
                                (ThreadStart)(() =>
                            {
                                hostFunction.RaisePropertyChanged("@Strength");
                            }));
                        }
                        else
                        {
                            OnPropertyChanged("@Strength");
                        }
                    }
                    break;

                default:
                    // When deconvolution reads an intermediate image instead of the original,
                    // changed PSF parameters are written into that image through a
                    // PSFParameterConnector, with permission for aberration values only when
                    // ForceToNonAberrated is off.
                    if (sender is PSFParameter && !ReferenceEquals(Input, ProcessingInput))
                    {
                        // Update aberration marker if psfParameter was changed (for PSF Otf mask calculation).
                        XStorage psfXml = new XStorage("PSF");
                        psfProvider.PsfParameter.SaveToXml(psfXml);
                        new PSFParameterConnector(ProcessingInput as ImageDocument)
                        {
                            WritePermissionForAberrationSpecificValues = !psfProvider.PsfParameter.ForceToNonAberrated
                        }.LoadFromXml(psfXml);
                    }

                    // Copy PSF parameter changed to the preview function
                    if ((sender is PSFParameter) && previewFunction != null)
                    {
                        // Only ForceToNonAberrated is copied to the preview's PSF parameters here.
                        previewFunction.psfProvider.PsfParameter.ForceToNonAberrated = psfProvider.PsfParameter.ForceToNonAberrated;
                    }

                    break;
            }

            // Every case that did not return above is forwarded as this function's own change
            // notification.
            OnPropertyChanged(e);
        }

        protected override void ExecuteCore()
        {
            // Created before execution so that GetProgressInfo can report composed progress while
            // ExecuteDcvCore runs.
            composer = new FunctionComposer(this);

            try
            {
                SetIsBusy(true);

                // The current function path distincts according to the deconvolution steps.
                // Call the processing depending on the current state.
                ExecuteDcvCore();
                SetIsBusy(false);
            }
            catch (Exception exc)
            {
                // On failure the busy flag is cleared, and when the visible output is the full
                // output, EndUpdate is called so the document is not left in an open update state.
                SetIsBusy(false);
                if (Output is ImageDocument outputDoc)
                {
                    if (ReferenceEquals(Output, ProcessingOutput))
                    {
                        // Restore update state due to possible EndUpdate is missing
                        outputDoc.EndUpdate(this);
                    }
                }
                // The original exception is kept as the inner exception, and its message is reused
                // for the new one.
                throw new Exception(exc.Message, exc);
            }
            finally
            {
                composer = null;
            }
        }

        protected override void PostExecuteOverride()
        {
            SetDisplaySetting();

            // First pass: records whether at least one channel, and whether every channel, has
            // ExecutionOption set to Skip.
            bool allChannelsSkip = true;
            bool oneChannelSkip = false;
            int oldMptIndex = MultiChannelParameterIndex;
            for (int i = 0; i < MultiChannelCount; i++)
            {
                MultiChannelParameterIndex = i;
                if (ExecutionOption == Primitives.DcvExecutionOption.Skip)
                {
                    oneChannelSkip = true;
                }
                else
                {
                    allChannelsSkip = false;
                }
            }
            MultiChannelParameterIndex = oldMptIndex;

            ImageDocument output = Output as ImageDocument;
            if (output != null)
            {
                if (oneChannelSkip)
                {
                    DisplaySetting ds = new DisplaySetting();
                    // When every channel is skipped, all blocks are removed and the display
                    // setting set below is empty.
                    if (allChannelsSkip)
                    {
                        output.SubBlocks.Clear();
                    }
                    else
                    {
                        SubsetBounds bounds = output.Bounds.Clone();
                        // Removes every block that intersects a skipped channel's C range.
                        for (int c = 0; c < MultiChannelCount; c++)
                        {
                            MultiChannelParameterIndex = c;
                            if (ExecutionOption == Primitives.DcvExecutionOption.Skip)
                            {
                                bounds.StartC = c;
                                bounds.SizeC = 1;
                                output.SubBlocks.Remove(b => b.Bounds.IntersectsWith(bounds));
                            }
                        }
                        ImageSubBlockCollection subBlocks = output.SubBlocks;
                        int newC = 0;
                        int oldC = 0;
                        // Renumbers the remaining channels so they are contiguous. For example,
                        // with three channels and channel 1 skipped, channel 0 stays at C = 0,
                        // channel 2 moves to C = 1, and the display setting gets clones of input
                        // channels 0 and 2.
                        for (; oldC < MultiChannelCount; oldC++)
                        {
                            MultiChannelParameterIndex = oldC;
                            bounds.StartC = oldC;
                            bounds.SizeC = 1;
                            bool existsC = false;
                            for (int i = 0; i < subBlocks.Count; i++)
                            {
                                if (subBlocks[i].Bounds.IntersectsWith(bounds))
                                {
                                    existsC = true;
                                    break;
                                }
                            }
                            if (existsC)
                            {
                                for (int i = 0; i < subBlocks.Count; i++)
                                {
                                    if (subBlocks[i].Bounds.IntersectsWith(bounds))
                                    {
                                        subBlocks[i].Bounds.StartC = newC;
                                    }
                                }
                                ds.Channels.Add(((ImageDocument)Input).Metadata.DisplaySetting.Channels[oldC].Clone());
                                ++newC;
                            }
                        }
                    }
                    MultiChannelParameterIndex = oldMptIndex;
                    // Bounds are recalculated after the C indices change, and DataChanged is
                    // raised once the new display setting is in place.
                    output.RecalculateBounds();

                    output.Metadata.DisplaySetting = ds;
                    output.RaiseDataChanged();
                }
            }

            base.PostExecuteOverride();

            if (output != null && ReferenceEquals(Output, ProcessingOutput))
            {
                // When cancelled and the output is the full output, EndUpdate is called to close
                // the update state that the run left open.
                if (ExecuteSite.CancellationPending)
                {
                    // restore update state
                    output.EndUpdate(this); 
                }
            }
        }

        protected override string[] GetParameterValues()
        {
            string[] parameterValues = base.GetParameterValues();

            int fullLength = parameterValues.Length;

            // assume that every valid psf parameter is valid as a value and append as needed
            foreach (string s in psfProvider.CurrentParameters)
            {
                // When the PSF is forced to be non-aberrated, EmbeddingThickness parameters are
                // left out of the list.
                if (s.StartsWith("EmbeddingThickness") && psfProvider.ForceToNonAberrated)
                {
                    continue;
                }

                // The array grows by one element per appended parameter, copying the existing
                // entries each time.
                var newArray = new string[fullLength + 1];
                parameterValues.CopyTo(newArray, 0);
                parameterValues = newArray;
                parameterValues[fullLength++] = s;
            }

            // Sorting makes the result independent of the order in which the base and the provider
            // supplied the values; for example, base ["b"] plus provider ["a"] gives ["a", "b"].
            Array.Sort(parameterValues);

            return parameterValues;
        }

        #region Helpers

        private static IXStorage[] GetIpFunctionData()
        {
            var co = ApplicationEnvironment.Instance;

            var path = co.GetFolderPath(SpecialFolder.ApplicationData);
            string fullPath = Path.Combine(path, DataFile);

            var lstXmlResources = new XStorage();

            // The stream is disposed after loading, and only the top-level XML elements are
            // returned for lookup by category key.
            using (Stream resource = ProcessingGlobals.GetResource(new FileInfo(fullPath), typeof(DeconvolutionApplication).Assembly, null))
            {
                lstXmlResources.Load(resource);
            }

            return lstXmlResources.GetElements(null);
        }

        private FunctionBase GetFunctionObject()
        {
            // Returns null for an algorithm value without a case.
            switch (algorithm)
            {
                case Primitives.DcvAlgorithm.NearestNeighbour:
                    return nearestNeighbour;

                case Primitives.DcvAlgorithm.FastIterative:
                    return fastIterative;

                case Primitives.DcvAlgorithm.ConstrainedIterative:
                    return constrainedIterative;

                case Primitives.DcvAlgorithm.RegularizedInverse:
                    return inverseFilter;

                default:
                    return null;
            }
        }

        private void SetMetaDataItemReferenceTo(string key, DeconvolutionApplication otherDcvFunction)
        {
            // Replaces the entry in the other function's five processing sub-functions with this
            // function's own entry object, so all of them read and write one shared per-channel
            // value; the PSF provider, order extraction and resample are not included.
            if (Metadata.ContainsKey(key))
            {
                ImageProcessingFunction[] functions = new ImageProcessingFunction[]
                {
                    otherDcvFunction.nearestNeighbour,
                    otherDcvFunction.inverseFilter,
                    otherDcvFunction.fastIterative,
                    otherDcvFunction.imageCorrection,
                    otherDcvFunction.constrainedIterative
                };

                foreach (ImageProcessingFunction function in functions)
                {
                    if (function.Metadata.ContainsKey(key))
                    {
                        function.Metadata.Remove(key);
                    }
                    function.Metadata.Add(Metadata[key]);
                }
            }
        }

        private SubsetBounds GetRoiBounds()
        {
            SubsetBounds imageBounds = Input.Bounds;
            // Works on a clone so that RoiBounds itself is not changed.
            SubsetBounds roiBounds = RoiBounds.Clone();
            switch (algorithm)
            {
                case Primitives.DcvAlgorithm.NearestNeighbour:
                    if (roiBounds.ValidZ)
                    {
                        // NearestNeighbour needs 2N+1 planes around the ROI start, clamped to the
                        // stack. For example, with 20 planes and N = 2, StartZ = 1 gives start 0
                        // and size 5, and StartZ = 19 gives start 15.
                        roiBounds.SizeZ = 2 * nearestNeighbour.NumberOfNeighbours + 1;
                        roiBounds.StartZ = Math.Min(imageBounds.SizeZ - roiBounds.SizeZ, Math.Max(0, roiBounds.StartZ - nearestNeighbour.NumberOfNeighbours));
                    }
                    else
                    {
                        // Without a valid Z range, the ROI covers all Z planes of the input.
                        roiBounds.SizeZ = imageBounds.SizeZ;
                    }
                    break;

                case Primitives.DcvAlgorithm.RegularizedInverse:
                case Primitives.DcvAlgorithm.FastIterative:
                case Primitives.DcvAlgorithm.ConstrainedIterative:
                    // The full-stack algorithms always use every Z plane of the preprocessed
                    // image, starting at 0.
                    roiBounds.StartZ = 0;
                    roiBounds.SizeZ = PreProcessingOutput.Bounds.SizeZ;
                    break;
            }
            return roiBounds;
        }

        /// <summary>
        /// Make a description text for a specified conflicting element.
        /// </summary>
        private string ConflictingElementDescription(ConflictingElement ce)
        {
            // Produces text such as "Name (a vs. b) ", whose trailing space allows descriptions to
            // be joined.
            return ce.Name + " (" + ce.ConflictingValueA + " vs. " + ce.ConflictingValueB + ") ";
        }

        private void SetIsBusy(bool isBusy)
        {
            // The parameter shadows the field, so "this." is required to write the field.
            this.isBusy = isBusy;
            OnPropertyChanged(nameof(IsBusy));
            if (hostFunction != null)
            {
                // The property "IsBusy" change must be rised within the main thread, because of binding.
                // Bindings never update their target if the change notification is raised on a background thread.
                Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.SystemIdle,
                    (ThreadStart)(() =>
                {
                    hostFunction.isBusy = isBusy;
                    hostFunction.RaisePropertyChanged($"@{nameof(IsBusy)}");
                }));
            }
        }

        private void SetSubsetSplitting(ImageSubsetSplitMode splitMode)
        {
            // Applies one split mode to every processing sub-function, including the inverse
            // filter's Gcv; resample, the PSF provider and the subset functions are not changed.
            imageCorrection.ImageAccessorSplitMode = splitMode;
            nearestNeighbour.ImageAccessorSplitMode = splitMode;
            inverseFilter.ImageAccessorSplitMode = splitMode;
            inverseFilter.Gcv.ImageAccessorSplitMode = splitMode;
            fastIterative.ImageAccessorSplitMode = splitMode;
            constrainedIterative.ImageAccessorSplitMode = splitMode;
            orderExtraction.ImageAccessorSplitMode = splitMode;
        }

        /// <summary>
        /// Invoked by the Input setter with the new input: it becomes the input of the
        /// deconvolution frame. ApoTomeDeconvolution overrides this to turn away non-SIM images.
        /// </summary>
        protected virtual void OnInputChanged(ImageDocument newInput)
        {
            SetNewInputImage(newInput);
            OnPropertyChanged(nameof(Input));
        }

        private void SetNewInputImage(IImage newImage)
        {
            CheckForSimMetadata(newImage);

            // The old channel count separates existing channels, which keep their values, from
            // newly added ones, which receive copies.
            int oldMultiChannelCount = MultiChannelCount;

            // store old mpt index
            int oldMptIndex = MultiChannelParameterIndex;

            // set to last mpt index (startup mpt index of num channels properties...)
            MultiChannelParameterIndex = oldMultiChannelCount - 1;

            // buffer all mpt properties
            bool? useManualStrength = UseManualStrength;
            Primitives.DcvExecutionOption executionOption = ExecutionOption;
            double regularizationValue = RegularizationValue;
            NormalizeMode normalization = Normalization;
            Primitives.Likelihood likelihood = Likelihood;
            Primitives.Regularization regularization = Regularization;
            Primitives.EstimatePrecondition firstEstimate = FirstEstimate;
            Primitives.ImageCorrectionModes correctionMode = CorrectionMode;

            // replace input image
            InputImages[0] = newImage;

            // reinitialize all mpt properties (was resetted by initializemultichannelparameters...)
            for (int i = oldMultiChannelCount; i < MultiChannelCount; i++)
            {
                // Only channels beyond the old count are written. For example, going from 2 to 4
                // channels copies channel 1's values into channels 2 and 3, and a smaller new
                // count writes nothing.
                MultiChannelParameterIndex = i;

                UseManualStrength = useManualStrength;
                ExecutionOption = executionOption;
                RegularizationValue = regularizationValue;
                Normalization = normalization;
                Likelihood = likelihood;
                Regularization = regularization;
                FirstEstimate = firstEstimate;
                CorrectionMode = correctionMode;
            }

            // restore mpt index
            MultiChannelParameterIndex = oldMptIndex;
        }

        private void InitializeSubFunctions()
        {
            // Every sub-function is hidden from the job manager, including the inverse filter's
            // PsfAdapter and Gcv children.
            psfProvider = new PSFProvider()
            {
                IsJobmanagerVisible = false,

                Output = new ImageDocument()
            };

            nearestNeighbour = new NearestNeighbour()
            {
                IsJobmanagerVisible = false
            };

            inverseFilter = new Convolution()
            {
                IsJobmanagerVisible = false,

                Operand = Primitives.ConvolutionOperand.PsfInverse
            };
            inverseFilter.PsfAdapter.IsJobmanagerVisible = false;
            inverseFilter.Gcv.IsJobmanagerVisible = false;

            // Both iterative sub-functions are created with RefreshOutput on; FastIterative's
            // regularization is then set to None in the constructor.
            fastIterative = new FastIterative()
            {
                IsJobmanagerVisible = false,
                RefreshOutput = true
            };

            constrainedIterative = new ConstrainedIterative()
            {
                IsJobmanagerVisible = false,
                RefreshOutput = true
            };

            createSubset = new CreateSubsetFlat
            {
                IsJobmanagerVisible = false
            };

            fuseSubset = new FuseSubset
            {
                IsJobmanagerVisible = false
            };

            imageCorrection = new ImageCorrection()
            {
                IsJobmanagerVisible = false,

                CorrectionMode = Primitives.ImageCorrectionModes.None,
                Dimension3rd = ThirdProcessingDimension.Z
            };

            // LocalIntensity here matches the default registered for SimCorrectionMode in the
            // constructor.
            orderExtraction = new ApoTomeProcessing()
            {
                IsJobmanagerVisible = false,

                ProcessingMode = Primitives.ApoTomeProcessingMode.Complex,
                CorrectionMode = Primitives.SimCorrectionMode.LocalIntensity,
                SABCEpsilon = 0.03
            };

            // X and Y scale are fixed at 1 with forced sizes, and the third dimension is the Z
            // stack.
            resample = new Resample()
            {
                IsJobmanagerVisible = false,
                ForceSizes = true,

                ScaleX = 1d,
                ScaleY = 1d,
                Interpolation = Interpolation.Linear,
                Dimension3rd = ThirdProcessingDimension.Z
            };
            // Of all the sub-functions, only the constrained iterative one shares this function's
            // execute site here.
            constrainedIterative.ConnectExecuteSiteTo(this);
        }

        private void WriteToEventLog(UserInformationType infoType, string text)
        {
            // When AvoidLocalEventLog is set, only Internal and Success messages are logged.
            if (!AvoidLocalEventLog || infoType == UserInformationType.Internal || infoType == UserInformationType.Success)
            {
                LocalEventLog.Instance.Add(new UserInformation(infoType, text));
            }
        }

        private bool SetExecutionOption(Primitives.DcvExecutionOption option)
        {
            if (isExecutionRestricted == null)
                return SetCurrentChannelParameterValue(nameof(ExecutionOption), option);

            // A negative channel index applies the option to every channel and returns true if any
            // channel changed. For example, restrictions [false, true] with Execute give channel 0
            // Execute and channel 1 Copy.
            if (MultiChannelParameterIndex < 0)
            {
                bool ret = false;
                int oldMptIndex = MultiChannelParameterIndex;
                for (int i = 0; i < MultiChannelCount; i++)
                {
                    MultiChannelParameterIndex = i;
                    if (isExecutionRestricted[i] && option == Primitives.DcvExecutionOption.Execute)
                    {
                        ret |= SetCurrentChannelParameterValue(nameof(ExecutionOption), Primitives.DcvExecutionOption.Copy);
                    }
                    else
                    {
                        ret |= SetCurrentChannelParameterValue(nameof(ExecutionOption), option);
                    }
                }
                MultiChannelParameterIndex = oldMptIndex;
                return ret;
            }

            // A single restricted channel stores Copy in place of Execute; Copy and Skip are
            // stored as given.
            if (isExecutionRestricted[MultiChannelParameterIndex] && option == Primitives.DcvExecutionOption.Execute)
            {
                return SetCurrentChannelParameterValue(nameof(ExecutionOption), Primitives.DcvExecutionOption.Copy);
            }

            return SetCurrentChannelParameterValue(nameof(ExecutionOption), option);
        }

        private string GetChannelName(PSFChannelParameter par)
        {
            if (!String.IsNullOrEmpty(par.ChannelName))
            {
                return par.ChannelName;
            }
            else
            {
                // Falls back to the one-based index, so channel index 0 is named "1".
                return (par.ChannelIndex + 1).ToString();
            }
        }

        #endregion

        #region Processing

        private Double GetProgressweight()
        {
            // The progress shall always show at least two functions (NN/PsfProvider or inverse filter..)
            double steps = 2;
            // Starts from two steps and adds one each for correction, GCV, SIM and RI scaling, and
            // two for a ROI. For example, correction plus a ROI gives 5 steps and a weight of 0.2.
            if (UsingCorrection)
            {
                steps++;
            }
            if (RoiBounds != null)
            {
                steps += 2;
            }
            if (UsingGCVinAnyChannel)
            {
                steps += 1;
            }
            if (IsSim)
            {
                steps += 1;
            }
            if (IsRICorrected)
            {
                steps += 1;
            }

            return 1d / steps;
        }
        #endregion
        #endregion
        #endregion

        #region IBatchableFunction

        /// <summary>
        /// A non-null value marks a batch run, and the PSF setters then ignore writes.
        /// </summary>
        public IBatchInfoBlock BatchContext
        {
            get;

            set;
        }

        public IConsistencyInfo ConsistencyInfo
        {
            get;

            set;
        }

        public bool UsesBatching => (BatchContext != null);

        public IConsistencyInfo CheckConsistency()
        {
            // Refreshes the PSF parameters from the current input before ConsistencyCheck
            // evaluates them.
            psfProvider.PsfParameter.ConnectorUpdateNow(Input);
            return ConsistencyCheck();
        }

        public bool MergeAndApplyParameters(IXStorage other)
        {
            // The current parameters are saved first, both to compare against and to restore if
            // the merge fails.
            XStorage lOldParams = new XStorage();
            this.SaveToXml(lOldParams);

            var res = XPersistableComparer.CompareElements(lOldParams, other, null);
            // Identical parameters return true without reloading anything.
            if (res == CompareResults.AllEqual)
            {
                return true;
            }

            LoadFromXmlCore(other);
            // update PsfParameterConnector to validate pupiltype again!
            psfProvider.PsfParameter.ConnectorUpdateNow(null);

            // An inconsistent result restores the saved parameters and returns false, so a failed
            // merge leaves the previous settings in effect.
            if (!CheckConsistency().IsConsistent)
            {
                this.LoadFromXmlCore(lOldParams);
                return false;
            }

            return true;
        }

        #endregion
    }
}
