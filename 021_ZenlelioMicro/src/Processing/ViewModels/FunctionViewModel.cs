/*
 * Holds one processing function, wrapped as a GeneralizedFunction, and keeps three observable
 * lists of property view models (inputs, outputs, parameters) in step with it. The input, output,
 * parameter and preview view models are created lazily on first access. Any change to the function
 * or to a property value goes through Update, which rebuilds or refreshes the lists and then
 * raises ChildViewModelUpdateRequested. ExecuteFunction runs a separate copy of the function,
 * built with ROI bounds, auto outputs and other builder options; when it completes, edited
 * parameters are written back and the lists are refreshed. Settings are saved and loaded through
 * whichever IXPersistable is available: the parameter view model first, otherwise the function.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Document;
    using CyriTix;
    using Zenlelio.Micro.Interfaces;
    using Zenlelio.Micro.Processing.Components;
    using Zenlelio.Micro.Processing.Reflection;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// ViewModel which encapsulates both an image processing function and the source of its parameters.
    /// </summary>
    public class FunctionViewModel : INotifyPropertyChanged
    {
        #region private
        /// <summary>
        /// Both fields track the function copy from the last run so it can be reused. The flag is
        /// set when that copy is handed out or first stored, and cleared when that copy reports
        /// completion.
        /// </summary>
        private bool isLastInstanceRunning;
        /// <summary>
        /// Only reused when its runtime type equals the active function's type and it is not marked
        /// as running; see GetStandaloneFunction.
        /// </summary>
        private FunctionBase lastRunFunctionInstance;

        /// <summary>
        /// Mutable list behind Inputs. It is rebuilt by UpdateFunctionProperties, and each item's
        /// ValueChanged is subscribed while it is in the list.
        /// </summary>
        [NotNull]
        private readonly ObservableCollection<InputPropertyViewModel> inputs = new ObservableCollection<InputPropertyViewModel>();

        /// <summary>
        /// Mutable list behind Outputs, maintained the same way as inputs.
        /// </summary>
        [NotNull]
        private readonly ObservableCollection<OutputPropertyViewModel> outputs = new ObservableCollection<OutputPropertyViewModel>();

        /// <summary>
        /// Mutable list behind Parameters. It holds the included properties that are not input or
        /// output documents.
        /// </summary>
        [NotNull]
        private readonly ObservableCollection<SingleFunctionParameterViewModel> parameters = new ObservableCollection<SingleFunctionParameterViewModel>();

        /// <summary>
        /// The read-only wrappers are created once, in the parameterless constructor, over the
        /// mutable lists. Bindings to them therefore see every later Clear and Add without the
        /// wrapper ever being replaced.
        /// </summary>
        [NotNull]
        private readonly ReadOnlyObservableCollection<InputPropertyViewModel> inputsReadOnly;

        [NotNull]
        private readonly ReadOnlyObservableCollection<OutputPropertyViewModel> outputsReadOnly;

        [NotNull]
        private readonly ReadOnlyObservableCollection<SingleFunctionParameterViewModel> parametersReadOnly;

        /// <summary>
        /// May be null. In that case every property list is emptied on the next update.
        /// </summary>
        [CanBeNull]
        private GeneralizedFunction generalizedFunction;

        /// <summary>
        /// Typed as object so that callers can inject any view model. It holds the empty string
        /// only briefly during lazy creation, as a marker against re-entry.
        /// </summary>
        [CanBeNull]
        private object inputViewModel;

        [CanBeNull]
        private object outputViewModel;

        [CanBeNull]
        private object parameterViewModel;

        /// <summary>
        /// Created on first read of Preview and kept for the lifetime of this instance.
        /// </summary>
        private PreviewViewModel previewViewModel;
        
        /// <summary>
        /// Null means the default composite factory is built on next access. Reset sets it back to
        /// null.
        /// </summary>
        [CanBeNull]
        private IFunctionPropertyViewModelFactory propertyViewModelFactory;

        /// <summary>
        /// Set only while ResetParameters runs, so individual parameter resets do not each trigger
        /// a metadata update and full rebuild.
        /// </summary>
        private bool suspendOnValueChanged;

        /// <summary>
        /// Passed only to FunctionInputViewModel when it is lazily created.
        /// </summary>
        private readonly bool loadSettings;

        /// <summary>
        /// Handed to the builder in ExecuteFunction through WithCopyAttachments.
        /// </summary>
        private static readonly string[] attachmentsToCopy = new string[] { BinaryDataNames.SlidePreview, BinaryDataNames.Label, BinaryDataNames.Prescan };
        #endregion

        #region constructor
        /// <summary>
        /// Every other constructor chains to this one, so the read-only wrappers always exist
        /// before any property list is touched.
        /// </summary>
        public FunctionViewModel()
        {
            inputsReadOnly = new ReadOnlyObservableCollection<InputPropertyViewModel>(inputs);
            outputsReadOnly = new ReadOnlyObservableCollection<OutputPropertyViewModel>(outputs);
            parametersReadOnly = new ReadOnlyObservableCollection<SingleFunctionParameterViewModel>(parameters);
        }

        /// <summary>
        /// Only stores the flag; no function is set, so all lists stay empty until Function or
        /// GeneralizedFunction is assigned.
        /// </summary>
        public FunctionViewModel(bool loadSettings)
            : this()
        {
            this.loadSettings = loadSettings;
        }

        /// <summary>
        /// Initializes a new instance of the class for a specified generalized function.
        /// </summary>
        public FunctionViewModel(GeneralizedFunction function, bool loadSettings = false)
            : this(loadSettings)
        {
            // Assigning the field rather than the property avoids deactivating the preview and
            // raising change events during construction, while still filling the property lists
            // once.
            generalizedFunction = function;
            UpdateFunctionProperties();

            // Registration happens only when the observer is tracking UI elements.
            if (ObjectObserver.Instance.TrackUIElements)
                ObjectObserver.Instance.Register(this);
        }

        /// <summary>
        /// Wraps the plain function in a new GeneralizedFunction and then follows the same path as
        /// the generalized constructor.
        /// </summary>
        public FunctionViewModel(FunctionBase function, bool loadSettings = false)
            : this(new GeneralizedFunction(function), loadSettings)
        {
        }
        #endregion
        #region events

        /// <summary>
        /// Occurs when the current function or its inputs or outputs change.
        /// </summary>
        public event EventHandler ChildViewModelUpdateRequested;

        /// <summary>
        /// Occurs when the current function or its parameters change.
        /// </summary>
        public event EventHandler FunctionChanged;

        /// <summary>
        /// Occurs when a property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when the function properties have been loaded
        /// </summary>
        public event EventHandler FunctionPropertiesLoaded;

        /// <summary>
        /// Occurs when the function or the input image selection has changed.
        /// </summary>
        public event EventHandler<FunctionOrSelectedImageChangedEventArgs> FunctionOrSelectedImageChanged;

        /// <summary>
        /// Event arguments for raised FunctionOrSelectedImageChanged evens.
        /// </summary>
        public class FunctionOrSelectedImageChangedEventArgs : EventArgs
        {
            /// <summary>
            /// The name of the function that has changed.
            /// </summary>
            public readonly string FunctionName;

            /// <summary>
            /// The image in this document has been selected / deselected. 
            /// </summary>
            public readonly ImageDocument ImageDocument;

            /// <summary>
            /// True if only the function has changed, but not the image selection.
            /// </summary>
            public readonly bool OnlyFunctionHasChanged;

            /// <summary>
            /// Initializes a new instance of the <see cref="FunctionOrSelectedImageChangedEventArgs"/> class.
            /// </summary>
            public FunctionOrSelectedImageChangedEventArgs(string functionName, ImageDocument imageDocument, bool onlyFunctionHasChanged)
            {
                // All three values are fixed at construction; ImageDocument may be null when no
                // image input is selected.
                FunctionName = functionName;
                ImageDocument = imageDocument;
                OnlyFunctionHasChanged = onlyFunctionHasChanged;
            }
        }
        #endregion
        #region FunctionViewModel Properties

        /// <summary>
        /// Gets a value indicating whether the preview image is to be activated.
        /// </summary>
        protected bool ActivateOutputImage
        {
            get
            {
                // Reading InputViewModel may create the default input view model. The result is
                // false when an injected input view model is not a FunctionInputViewModel, as in
                // bare-bone instances.
                var functionInputViewModel = InputViewModel as FunctionInputViewModel;
                return functionInputViewModel != null && functionInputViewModel.ActivateOutputImage;
            }
        }

        /// <summary>
        /// Gets a collection of all function properties.
        /// </summary>
        public IEnumerable<FunctionPropertyViewModel> AllFunctionProperties
        {
            get
            {
                // The concatenation is lazy. Enumerating it later yields the lists' contents at
                // that time, in order: inputs, outputs, then parameters.
                IEnumerable<FunctionPropertyViewModel> functionProperties = inputs;
                functionProperties = functionProperties.Concat(outputs);
                functionProperties = functionProperties.Concat(parameters);
                return functionProperties;
            }
        }

        /// <summary>
        /// Gets or sets the generalized function which is managed by this <see cref="FunctionViewModel"/>.
        /// </summary>
        [CanBeNull]
        public GeneralizedFunction GeneralizedFunction
        {
            get
            {
                return generalizedFunction;
            }
            set
            {
                // The order of steps matters. The preview is deactivated before the swap, and the
                // lists are rebuilt before FunctionChanged and the property notifications, so
                // handlers already see the new function's properties.
                if (generalizedFunction != value)
                {
                    Preview.DeactivatePreview();
                    generalizedFunction = value;
                    Update();
                    if (FunctionChanged != null)
                        FunctionChanged(this, EventArgs.Empty);
                    // Raising "Function" also fires FunctionOrSelectedImageChanged from
                    // OnPropertyChanged, with the first input's document.
                    OnPropertyChanged("Function");
                    OnPropertyChanged("GeneralizedFunction");
                }
            }
        }

        /// <summary>
        /// Gets or sets the function which is managed by this <see cref="FunctionViewModel"/>.
        /// </summary>
        [CanBeNull]
        public FunctionBase Function
        {
            get
            {
                // Null both when no generalized function is set and when its core function is not
                // a FunctionBase.
                return GeneralizedFunction == null ? null : GeneralizedFunction.CoreFunction as FunctionBase;
            }
            set
            {
                // Comparison is against the current core function. Setting the same instance does
                // nothing, while a different one is wrapped in a fresh GeneralizedFunction and
                // goes through the full setter path.
                if (Function != value)
                    GeneralizedFunction = value == null ? null : new GeneralizedFunction(value);
            }
        }

        /// <summary>
        /// Gets or sets the view model for the inputs.
        /// </summary>
        /// <remarks>
        /// The type of the object returned by the getter is more specific than the return type.
        /// </remarks>
        public object InputViewModel
        {
            get
            {
                if (inputViewModel == null)
                {
                    // Assign a temporary result to avoid infinite recursions
                    // in case FunctionInputViewModel decides to access the same data like
                    // e.g. ActivateOutputImage.
                    inputViewModel = String.Empty;
                    // The existing comment covers the marker. The real view model receives this
                    // instance and the loadSettings flag given at construction.
                    inputViewModel = new FunctionInputViewModel(this,loadSettings);
                }
                
                return inputViewModel;
            }
            set
            {
                // An injected value is kept permanently, because the lazy getter only builds a
                // view model while the field is null.
                if (value != inputViewModel)
                {
                    inputViewModel = value;
                    OnPropertyChanged("InputViewModel");
                }
            }
        }

        /// <summary>
        /// Gets the function inputs.
        /// </summary>
        [NotNull]
        public ReadOnlyObservableCollection<InputPropertyViewModel> Inputs
        {
            get
            {
                // Reading Inputs forces creation of the input view model with the same re-entry
                // marker, so it exists whenever the input list is first used.
                if (inputViewModel == null)
                {
                    inputViewModel = String.Empty;
                    inputViewModel = new FunctionInputViewModel(this,loadSettings);
                }

                return inputsReadOnly;
            }
        }

        /// <summary>
        /// Gets or sets the view model for the outputs.
        /// </summary>
        /// <remarks>
        /// The type of the object returned by the getter is more specific than the return type.
        /// </remarks>
        public object OutputViewModel
        {
            get
            {
                if (outputViewModel == null)
                {
                    // Assign a temporary result to avoid infinite recursions
                    // in case FunctionOutputViewModel decides to access the same data.
                    outputViewModel = String.Empty;
                    // Unlike the input view model, this one receives no loadSettings flag.
                    outputViewModel = new FunctionOutputViewModel(this);
                }
                return outputViewModel;
            }
            set
            {
                if (outputViewModel != value)
                {
                    outputViewModel = value;
                    OnPropertyChanged("OutputViewModel");
                }
            }
        }

        /// <summary>
        /// Gets the function outputs.
        /// </summary>
        [NotNull]
        public ReadOnlyObservableCollection<OutputPropertyViewModel> Outputs
        {
            get
            {
                return outputsReadOnly;
            }
        }

        /// <summary>
        /// Gets or sets the view model for the parameters.
        /// </summary>
        /// <remarks>
        /// The type of the object returned by the getter is more specific than the return type.
        /// </remarks>
        [NotNull]
        public object ParameterViewModel
        {
            get
            {
                if (parameterViewModel == null)
                {
                    // Assign a temporary result to avoid infinite recursions
                    // in case FunctionParametersViewModel or MultiChannelParametersViewModel
                    // decides to access the same data like Function or similar.
                    parameterViewModel = String.Empty;
                    // The variant is chosen once, from the function current at first access. A
                    // later change to a multichannel function keeps the old type until Reset
                    // clears it.
                    parameterViewModel = IsMultiChannel ? new MultiChannelParametersViewModel(this) : new FunctionParametersViewModel(this);
                }

                return parameterViewModel;
            }
            set
            {
                if (parameterViewModel != value)
                {
                    parameterViewModel = value;
                    OnPropertyChanged("ParameterViewModel");
                }
            }
        }

        /// <summary>
        /// Gets the function parameters.
        /// </summary>
        [NotNull]
        public ReadOnlyObservableCollection<SingleFunctionParameterViewModel> Parameters
        {
            get
            {
                return parametersReadOnly;
            }
        }

        /// <summary>
        /// Gets the preview view model.
        /// </summary>
        [NotNull]
        public PreviewViewModel Preview
        {
            get
            {
                if (previewViewModel == null)
                {
                    // Requires no function; GeneralizedFunction's setter relies on this when it
                    // deactivates the preview.
                    previewViewModel = new PreviewViewModel(this);
                }
                return previewViewModel;
            }
        }

        /// <summary>
        /// Gets or sets the function property view model factory. By default a composite of the standard factories is used.
        /// </summary>
        [NotNull]
        public IFunctionPropertyViewModelFactory PropertyViewModelFactory
        {
            get
            {
                // Reading into a local lets a null assignment through the setter fall back to a
                // freshly built default composite on the next get.
                var factory = propertyViewModelFactory;
                if (factory == null)
                {
                    factory = GetDefaultPropertyViewModelFactory();
                    propertyViewModelFactory = factory;
                }
                return factory;
            }
            set
            {
                propertyViewModelFactory = value;
            }
        }

        //---------------------------------------------------------------------
        private bool IsMultiChannel
        {
            get
            {
                // True only for an image processing function that reports a multichannel
                // properties override; false when no function is set.
                var imageFunction = Function as ImageProcessingFunction;
                return imageFunction != null && imageFunction.HasMultiChannelPropertiesOverride();
            }
        }
        #endregion
        #region Execute Methods

        /// <summary>
        /// Executes a standalone copy of the current function.
        /// </summary>
        public virtual void ExecuteFunction()
        {
            // Failures are reported through ProcessingExceptionHandler and the method returns, so
            // callers never see an exception from a missing function or a failed copy.
            FunctionBase activeFunction = Function;
            if (activeFunction == null)
            {
                ProcessingExceptionHandler.HandleException(ProcessingExceptionHelper.MissingFunction(), null);
                return;
            }

            FunctionBase standaloneFunction;
            try
            {
                standaloneFunction = GetStandaloneFunction(activeFunction);
            }
            catch (Exception ex)
            {
                ProcessingExceptionHandler.HandleException(ex, null);
                return;
            }

            // The ROI is decided on the copy, not on the active function, so the active function's
            // own settings stay untouched.
            SetRoiBounds(standaloneFunction as ImageProcessingFunction);
            // Functions in the Utilities category get no automatic outputs and instead have their
            // outputs made visible when they finish without error. A function with no
            // FunctionAttribute yields the default enum value here.
            bool autoOutputs = GetFunctionCategory(standaloneFunction) != FunctionCategory.Utilities;

            GeneralizedFunctionBuilder builder = new GeneralizedFunctionBuilder(standaloneFunction)
                .WithShowInJobManager()
                .WithExplicitOutputInitialization()
                .WithCopyAttachments(attachmentsToCopy)
                .WithLockedDocuments();
            // The write-back step copies modified parameters into the active function when done
            // and notifies this view model, which then refreshes its lists.
            builder = GeneralizedFunctionBuilderExtensions.WithAutoOutputs(builder, Outputs, autoOutputs, false)
                .WithPyramid()
                .WithAuditTrail()
                .WithApplicationMetadata()
                .WithLocalEventLog()
                .WithWriteBackModifiedParametersWhenDone(activeFunction, OnFunctionPropertyValueChanged)
                .WithRefreshModifiedImagesWhenDone();
            if (!autoOutputs)
            {
                builder = GeneralizedFunctionBuilderExtensions.WithEnsureOutputsVisibleWhenNoError(builder);
            }

            // The lambda is evaluated when the builder invokes it, so the activation setting
            // current at that time is used rather than the value at build time.
            builder = GeneralizedFunctionBuilderExtensions.WithActivateOutputDocumentWhenDone(builder, () => ActivateOutputImage).WithInputCheck();
            builder = Zenlelio.Micro.Processing.Reflection.GeneralizedFunctionBuilderExtensions.WithLicenseCheck(builder);
            GeneralizedFunction function = GeneralizedFunctionBuilderExtensions.WithDefaultErrorHandler(builder).GetFunction();
            // The handler unsubscribes itself when it runs, so each run's wrapper is released
            // after completion.
            function.Completed += OnStandaloneFunctionCompleted;

            var imageFunction = standaloneFunction as ImageProcessingFunction;
            // Functions that can only run synchronously execute on the calling thread; all others
            // start asynchronously and this method returns at once.
            if (imageFunction != null && imageFunction.CanExecuteSyncOnly)
            {
                function.Execute();
            }
            else
            {
                function.ExecuteAsync();
            }

            SynchronizationContext context = SynchronizationContext.Current;
            // Recording is posted to the current synchronization context, so it runs after the
            // current message handling rather than inside this call.
            context.Post(state =>
            {
                if (Recorder.Instance.IsRecording)
                {
                    var multiChannelViewModel = ParameterViewModel as MultiChannelParametersViewModel;
                    // Recorded as multichannel only when the multichannel view model shows both
                    // the per-channel checkbox and the channel table.
                    bool isMultiChannel = multiChannelViewModel != null && multiChannelViewModel.ShowAdjustPerChannelCheckBox && multiChannelViewModel.ShowChannelTable;
                    RecordedAction action = new RecordedAction(standaloneFunction.Key, RecordedActionType.ProcessingFunctionExecution, standaloneFunction);
                    action.Parameters.Add(new Pair<string, object>("IsMultiChannel", isMultiChannel));

                    bool createNewDocument = false;
                    var parametersViewModel = ParameterViewModel as FunctionParametersViewModel;
                    if (parametersViewModel != null && parametersViewModel.FunctionViewModel != null)
                    {
                        var functionOutputViewModel = parametersViewModel.FunctionViewModel.OutputViewModel as FunctionOutputViewModel;
                        // The flag is taken from the first output of the output view model reached
                        // through the parameters view model. It stays false when there are no
                        // outputs or the view models are of other types.
                        createNewDocument = functionOutputViewModel != null && functionOutputViewModel.HasOutputs && functionOutputViewModel.Outputs[0].CreateNewDocument;
                    }

                    action.Parameters.Add(new Pair<string, object>("CreateNewDocument", createNewDocument));
                    Recorder.Instance.TryRecordAction(action);
                }
            }, null);
        }

        /// <summary>
        /// Gets a function instance which can be executed independently of the active function.
        /// </summary>
        protected FunctionBase GetStandaloneFunction([NotNull] FunctionBase activeFunction)
        {
            // Worked case: the first run clones and stores the copy as running. When it completes
            // the flag clears, and a second run of the same type reuses that copy after copying
            // the current parameters into it. A run started while the stored copy is still running
            // gets a fresh clone that is not stored here.
            FunctionBase standaloneFunction;
            var imageFunction = activeFunction as ImageProcessingFunction;
            if (imageFunction != null && !isLastInstanceRunning && lastRunFunctionInstance != null && activeFunction.GetType() == lastRunFunctionInstance.GetType())
            {
                standaloneFunction = lastRunFunctionInstance;
                // The reused instance gets the active function's parameter values copied into it
                // before it is marked as running again.
                imageFunction.CloneParameters((ImageProcessingFunction)standaloneFunction, true, true);
                isLastInstanceRunning = true;
            }
            else
            {
                standaloneFunction = FunctionCopyHelper.CloneFunction(activeFunction, true, true);
                // A fresh clone becomes the stored instance only when none is stored yet.
                // Otherwise it is adopted later by OnStandaloneFunctionCompleted.
                if (lastRunFunctionInstance == null)
                {
                    lastRunFunctionInstance = standaloneFunction;
                    isLastInstanceRunning = true;
                }
            }

            // Metadata is copied in both branches, so a reused instance also reflects the active
            // function's current metadata.
            FunctionCopyHelper.CopyMetadata(activeFunction.Metadata, standaloneFunction.Metadata);
            return standaloneFunction;
        }

        //---------------------------------------------------------------------
        private static FunctionCategory GetFunctionCategory(FunctionBase function)
        {
            Type functionType = function.GetType();
            // Reads only attributes declared directly on the runtime type, not inherited ones. The
            // first match wins, and with no attribute the enum's default value is returned.
            return functionType.GetCustomAttributes(typeof(FunctionAttribute), false)
                .Cast<FunctionAttribute>()
                .Select(fa => fa.Category)
                .FirstOrDefault();
        }

        //---------------------------------------------------------------------
        private void OnStandaloneFunctionCompleted(object sender, FunctionCompletedEventArgs e)
        {
            // Sender is the GeneralizedFunction built in ExecuteFunction, which is the only place
            // this handler is attached.
            var function = (GeneralizedFunction)sender;
            function.Completed -= OnStandaloneFunctionCompleted;

            FunctionBase completedFunction = e.Function;
            // The stored copy finishing clears the running flag. Any other finished copy replaces
            // the stored one, so the next run can reuse it.
            if (completedFunction == lastRunFunctionInstance)
            {
                isLastInstanceRunning = false;
            }
            else
            {
                lastRunFunctionInstance = completedFunction;
            }

            // A refresh happens only when the current function is an instance of the completed
            // function's type. If the user switched to an unrelated function meanwhile, or none is
            // set, nothing is refreshed.
            if (completedFunction.GetType().IsInstanceOfType(Function))
            {
                Update();
            }
        }

        //---------------------------------------------------------------------
        private void SetRoiBounds(ImageProcessingFunction standaloneFunction)
        {
            // Functions that are not image processing functions have no ROI and are left as they
            // are.
            if (standaloneFunction == null)
            {
                return;
            }

            SubsetBounds previewBounds = Preview.PreviewBounds;
            var functionInputViewModel = InputViewModel as FunctionInputViewModel;
            // All four conditions are needed: a FunctionInputViewModel, its ROI-only option, a
            // function that supports ROI processing, and existing preview bounds.
            if (functionInputViewModel != null && functionInputViewModel.ProcessROIOnly && standaloneFunction.CanRoiProcessing && previewBounds != null)
            {
                // A new SubsetBounds is built from the preview's values, so the running copy does
                // not hold the preview's own bounds object.
                standaloneFunction.RoiBounds = new SubsetBounds(previewBounds.StartX, previewBounds.StartY, previewBounds.SizeX, previewBounds.SizeY);
                standaloneFunction.RoiExterior = RoiExterior.KeepValues;
                return;
            }

            // Cleared whenever any condition fails. This includes a reused instance that had
            // bounds from an earlier run.
            standaloneFunction.RoiBounds = null;
        }
        #endregion
        #region Function

        /// <summary>
        /// Creates a view model for a specified function object.
        /// </summary>
        public static FunctionViewModel CreateViewModel(FunctionBase function, bool loadSettings = false)
        {
            // Looks up the function tree item through the processing view model currently returned
            // by the accessor.
            return CreateViewModel(function, ProcessingViewModelsAccessor.GetCurrent().ProcessingViewModel.FindFunctionTreeItem,loadSettings);
        }

        /// <summary>
        /// Creates a view model for a specified function object.
        /// </summary>
        internal static FunctionViewModel CreateViewModel(
            FunctionBase function,
            [NotNull] Func<string, FunctionTreeItem> findFunctionTreeItem,bool loadSettings)
        {
            if (function == null)
            {
                throw new ArgumentNullException("function");
            }

            // Get the function tree item including information about the parameters view.
            FunctionTreeItem functionItem = findFunctionTreeItem(function.Key);

            // The object initializer runs the Function setter, which deactivates the preview,
            // builds the property lists and raises change events before any tree item is
            // considered.
            FunctionViewModel functionViewModel = new FunctionViewModel(loadSettings){Function = function};

            // If a function tree item has been found, instantiate its view model
            // and apply the parameter view source.
            if (functionItem != null)
            {
                if (functionItem.DataContext != null)
                {
                    // The instantiator may replace the local view model through the ref argument.
                    // The returned tuple's second item then decides what is used below.
                    var tuple = ProcessingViewModel.Instantiator.InstantiateFunctionAndViewModel(
                        functionItem, ref functionViewModel);

                    // Get the view model from the tuple
                    object viewModel = tuple.Item2;

                    // In case if it is a FunctionViewModel, we override the function.
                    if (viewModel is FunctionViewModel)
                    {
                        // A FunctionViewModel returned by the instantiator replaces the one built
                        // above entirely.
                        functionViewModel = (FunctionViewModel)viewModel;
                    }
                    // Otherwise it can be an ICVSViewModel, IParametersViewModel,
                    // IFunctionPropertyViewModel or anything that supersedes ICVSViewModel (such as ICVSLViewModel).
                    // We only use this value if type is not a FunctionViewModel and not null.
                    else if (viewModel != null)
                    {
                        IParametersViewModel parametersViewModel = viewModel as IParametersViewModel;

                        if (parametersViewModel == null)
                        {
                            // Copy and paste comes from the view model itself when it supports it,
                            // otherwise from a CopyPasteParameters over this function view model.
                            // Persistence is passed only if the view model implements
                            // IXPersistable.
                            ICopyPaste copyPasteParameters = viewModel as ICopyPaste ?? new CopyPasteParameters(functionViewModel);
                            parametersViewModel = ViewModelAdapter.Create(viewModel, copyPasteParameters, viewModel as IXPersistable);
                        }

                        // Assigning through the setter keeps the injected view model permanently,
                        // because the lazy getter no longer builds a default one.
                        functionViewModel.ParameterViewModel = parametersViewModel;
                    }
                }

                string parameterViewSource = functionItem.Source;
                var parameters = functionViewModel.ParameterViewModel as IParametersViewModel;
                // The control source is applied only to an IParametersViewModel and only when the
                // tree item names a non-empty source.
                if (parameters != null && !String.IsNullOrEmpty(parameterViewSource))
                {
                    parameters.FunctionParametersControlSource = parameterViewSource;
                }
                // Ensures the view model that was finally chosen manages the given function. On
                // the original instance this changes nothing, because the setter ignores an
                // unchanged function.
                functionViewModel.Function = function;
            }
            return functionViewModel;
        }

        /// <summary>
        /// Creates a <see cref="FunctionViewModel"/> bare-bone instance which has
        /// *no* parameters with metadata or user interface elements which depend on the
        /// input image or the <see cref="Function"/>.
        /// </summary>
        internal static FunctionViewModel CreateBareBoneInstance(IFunctionPropertyViewModelFactory factory)
        {
            // The same placeholder object fills both slots. The lazy getters then never build the
            // default input or output view models, which depend on the input image.
            var dummyObject = new object();
            FunctionViewModel viewModel = new FunctionViewModel
                                          {
                                              InputViewModel = dummyObject,
                                              OutputViewModel = dummyObject,
                                              PropertyViewModelFactory = factory
                                          };
            return viewModel;
        }

        /// <summary>
        /// Creates a dummy instance of a <see cref="FunctionViewModel"/> which serves
        /// the needs of the batch processing framework.
        /// </summary>
        internal static FunctionViewModel CreateBatchFunctionViewModel()
        {
            // Only the input property factory is registered. Outputs and parameters can therefore
            // only hold view models that this factory produces and that pass the type filter in
            // UpdateFunctionProperties.
            var viewModel = CreateBareBoneInstance(new CompositeFunctionPropertyViewModelFactory
            {
                Factories = { InputPropertyViewModel.GetFactory() }
            });

            return viewModel;
        }
        #endregion
        #region FunctionViewModel Methods

        /// <summary>
        /// Notifies that a property value has changed.
        /// </summary>
        internal void OnFunctionPropertyValueChanged()
        {
            // While ResetParameters runs, the whole refresh is skipped, and it is performed once
            // at the end instead.
            if (!suspendOnValueChanged)
            {
                GeneralizedFunction function = GeneralizedFunction;
                if (function != null)
                {
                    // Metadata is refreshed before Update, so the rebuilt lists see metadata that
                    // matches the new values.
                    function.UpdateMetadata();
                }
                Update();
            }
        }

        /// <summary>
        /// Invoked to check whether the function property is to be included
        /// in the list of properties managed by this view model. The default is to
        /// include all function properties that are not hidden.
        /// </summary>
        protected virtual bool IncludeFunctionProperty(IFunctionProperty functionProperty)
        {
            // Override point for subclasses. The default drops only properties whose ShowAll mode
            // is Hide, and is applied before the factory check.
            bool include = functionProperty.Metadata.ShowAll != ShowAllMode.ShowNever;
            return include;
        }

        /// <summary>
        /// Notifies of a property change.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (propertyName == "Function" && FunctionOrSelectedImageChanged != null)
            {
                // Reading Inputs may create the input view model. The document is null when there
                // are no inputs or the first input's document is not an ImageDocument.
                ImageDocument imageDocument = (Inputs.Count < 1) ? null : Inputs[0].Document as ImageDocument;
                FunctionOrSelectedImageChanged(this, new FunctionOrSelectedImageChangedEventArgs((Function != null) ? Function.Name : String.Empty, imageDocument, true));
            }

            if (PropertyChanged != null)
            {
                // A null name is sent as an empty string, which WPF bindings treat as "all
                // properties changed".
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName ?? String.Empty);
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        protected virtual void Update()
        {
            // Lists are rebuilt before the event fires, so child view models handling it read the
            // current properties.
            UpdateFunctionProperties();
            if (ChildViewModelUpdateRequested != null)
            {
                ChildViewModelUpdateRequested(this, EventArgs.Empty);
            }
        }

        //---------------------------------------------------------------------
        [NotNull]
        private static CompositeFunctionPropertyViewModelFactory GetDefaultPropertyViewModelFactory()
        {
            // Built fresh on every call. Each FunctionViewModel with no injected factory therefore
            // gets its own composite.
            CompositeFunctionPropertyViewModelFactory factories = new CompositeFunctionPropertyViewModelFactory();
            IList<IFunctionPropertyViewModelFactory> baseFactories = factories.Factories;
            baseFactories.Add(RangeParameterViewModel.GetFactory());
            baseFactories.Add(CheckboxParameterViewModel.GetFactory());
            baseFactories.Add(SelectorParameterViewModel.GetFactory());
            baseFactories.Add(PixelParameterViewModel.GetFactory());
            baseFactories.Add(SubsetStringParameterViewModel.GetFactory());
            baseFactories.Add(FolderParameterViewModel.GetFactory());
            baseFactories.Add(InputPropertyViewModel.GetFactory());
            baseFactories.Add(OutputPropertyViewModel.GetFactory());
            baseFactories.Add(FileParameterViewModel.GetFactory());
            baseFactories.Add(TextParameterViewModel.GetFactory());
            return factories;
        }

        //---------------------------------------------------------------------
        private void OnFunctionPropertyValueChanged(object sender, EventArgs e)
        {
            // Runs the general refresh first. Input changes additionally raise
            // FunctionOrSelectedImageChanged with OnlyFunctionHasChanged false and the input's
            // document, which may be null.
            OnFunctionPropertyValueChanged();

            var propertyViewModel = sender as InputPropertyViewModel;
            if (propertyViewModel != null)
            {
                ImageDocument imageDocument = propertyViewModel.Document as ImageDocument;
                string functionName = Function == null ? string.Empty : Function.Name;
                if (FunctionOrSelectedImageChanged != null)
                    FunctionOrSelectedImageChanged(this, new FunctionOrSelectedImageChangedEventArgs(functionName, imageDocument, false));
            }
        }

        //---------------------------------------------------------------------
        private void UpdateFunctionProperties()
        {
            // With no function, all three lists are emptied through the same path. Hidden
            // properties are filtered out once here, before splitting.
            IFunctionProperty[] allProperties = generalizedFunction == null 
                ? Enumerable.Empty<IFunctionProperty>().ToArray()
                : generalizedFunction.FunctionProperties.Where(IncludeFunctionProperty).ToArray();

            UpdateFunctionProperties(allProperties.Where(p => p.IsInput()), inputs);
            UpdateFunctionProperties(allProperties.Where(p => p.IsOutput()), outputs);
            // Parameters are all included properties that are not input or output documents.
            UpdateFunctionProperties(allProperties.Where(p => !p.IsInputOrOutputDocument()), parameters);
        }

        //---------------------------------------------------------------------
        private void UpdateFunctionProperties<T>(
            [NotNull] IEnumerable<IFunctionProperty> properties,
            [NotNull] IList<T> viewModels)
            where T : FunctionPropertyViewModel
        {
            // Only properties the current factory can handle are considered. Reading
            // PropertyViewModelFactory here may build the default composite.
            IFunctionProperty[] functionProperties = (from fp in properties where PropertyViewModelFactory.CanCreateViewModel(fp) select fp).ToArray();
            // When the same properties appear in the same order, the existing view models are kept
            // and only refreshed, which preserves their instances and UI bindings. Example: three
            // unchanged properties lead to three Update calls and no Clear.
            if (functionProperties.Length == viewModels.Count && functionProperties.SequenceEqual(viewModels, FunctionProperty.EqualityComparer))
            {
                viewModels.ForEach(vm => vm.Update());
            }
            else
            {
                // Unregister old event handlers.
                foreach (T vm in viewModels)
                {
                    // Detaching the old view models first stops them from calling back into this
                    // instance after they leave the list.
                    vm.ValueChanged -= OnFunctionPropertyValueChanged;
                }

                // Clear raises a reset notification, which the read-only wrapper passes on to
                // bound views.
                viewModels.Clear();
                {
                    // OfType drops both null results and view models of another type, so a list
                    // can end up shorter than the filtered property array.
                    IEnumerable<T> additions =
                        (from fp in functionProperties select PropertyViewModelFactory.TryCreateViewModel(fp)).OfType
                            <T>();
                    foreach (T vm in additions)
                    {
                        vm.ValueChanged += OnFunctionPropertyValueChanged;
                        viewModels.Add(vm);
                    }
                }
            }
        }
        #endregion
        #region Persister Methods

        /// <summary>
        /// Sets the input and output documents and restores the parameters from <paramref name="functionParameters"/>.
        /// </summary>
        public virtual void RestoreFunctionProperties([CanBeNull]IEnumerable<DocumentBase> inputDocuments, [CanBeNull]IEnumerable<DocumentBase> outputDocuments, [CanBeNull]IXStorage functionParameters)
        {
            // Write input and output documents.
            if (inputDocuments != null)
            {
                // Zip pairs items by position and stops at the shorter sequence. For example, two
                // documents and one input assign only the first document.
                foreach (Tuple<DocumentBase, InputPropertyViewModel> document in inputDocuments.Zip(Inputs, Tuple.Create))
                {
                    document.Item2.MultiBlockDocument = document.Item1;
                }
            }

            if (outputDocuments != null)
            {
                foreach (Tuple<DocumentBase, OutputPropertyViewModel> document in outputDocuments.Zip(Outputs, Tuple.Create))
                {
                    // Inputs receive their document through MultiBlockDocument, while outputs use
                    // Document.
                    document.Item2.Document = document.Item1;
                }
            }
            
            // Write the parameters.
            IXPersistable persister = ParameterPersister;
            if (persister != null && functionParameters != null)
            {
                persister.LoadFromXml(functionParameters);
                // Loading straight into the function bypasses the property view models, so the
                // explicit refresh brings metadata and the lists up to date. A persisting
                // parameter view model is expected to handle its own updates.
                if (persister == Function)
                {
                    OnFunctionPropertyValueChanged();
                }
            }

            // Raised on every call, even when no documents or parameters were supplied.
            RaiseFunctionPropertiesLoaded();
        }

        /// <summary>
        /// Reads and gets the current state of the function properties. In
        /// addition the documents of both inputs and outputs are exposed.
        /// </summary>
        [NotNull]
        public IXStorage StoreFunctionProperties([CanBeNull] IXStorage functionParameters, out IEnumerable<DocumentBase> inputDocuments, out IEnumerable<DocumentBase> outputDocuments)
        {
            // Both selections are lazy LINQ queries, so documents are read when the caller
            // enumerates them, not at this call.
            inputDocuments = Inputs.Select(vm => vm.MultiBlockDocument);
            outputDocuments = Outputs.Select(vm => vm.Document);
            return StoreFunctionParameters(functionParameters);
        }

        /// <summary>
        /// Gets the current parameters.
        /// </summary>
        [NotNull]
        public virtual IXStorage StoreFunctionParameters([CanBeNull]IXStorage functionParameters = null)
        {
            FunctionBase function = Function;
            // The given storage is written into when supplied; otherwise a new root named
            // FunctionParameters is created.
            IXStorage storage = functionParameters ?? new XStorage("FunctionParameters");
            string functionKey = function == null ? null : function.Key;
            // The Function attribute is written only when a function with a non-empty key is set.
            if (!String.IsNullOrEmpty(functionKey))
            {
                storage.SetAttributeValue("Function", functionKey);
            }

            IXPersistable persister = ParameterPersister;
            if (persister != null)
            {
                persister.SaveToXml(storage);
            }

            return storage;
        }

        //---------------------------------------------------------------------
        private IXPersistable ParameterPersister
        {
            get
            {
                // Reading ParameterViewModel may create the default parameter view model first.
                // The function is used only when that view model does not implement IXPersistable.
                return ParameterViewModel as IXPersistable ?? Function as IXPersistable;
            }
        }

        //---------------------------------------------------------------------
        private void RaiseFunctionPropertiesLoaded()
        {
            if (FunctionPropertiesLoaded != null)
            {
                FunctionPropertiesLoaded(this, EventArgs.Empty);
            }
        }
        #endregion
        #region Reset Methods

        /// <summary>
        /// Resets the <see cref="FunctionViewModel"/> object.
        /// </summary>
        public void Reset()
        {
            // Cached view models whose type differs from the default are discarded, so the lazy
            // getters rebuild defaults. This drops, for example, the placeholder object of a
            // bare-bone instance or an adapter set by CreateViewModel.
            Type parameterType = IsMultiChannel ? typeof(MultiChannelParametersViewModel) : typeof(FunctionParametersViewModel);
            if (parameterViewModel != null && parameterViewModel.GetType() != parameterType)
            {
                parameterViewModel = null;
            }

            if (inputViewModel != null && inputViewModel.GetType() != typeof(FunctionInputViewModel))
            {
                inputViewModel = null;
            }

            if (outputViewModel != null && outputViewModel.GetType() != typeof(FunctionOutputViewModel))
            {
                outputViewModel = null;
            }

            // No change notifications are raised, and the property lists and preview are left as
            // they are; the factory is rebuilt on next access.
            propertyViewModelFactory = null;
        }

        /// <summary>
        /// Resets the values of all parameters.
        /// </summary>
        public void ResetParameters()
        {
            // Suppressing notifications makes all parameter resets count as one change, followed
            // by a single metadata update and rebuild.
            suspendOnValueChanged = true;
            foreach (SingleFunctionParameterViewModel param in Parameters)
            {
                param.Reset();
            }

            suspendOnValueChanged = false;
            OnFunctionPropertyValueChanged();
        }

        /// <summary>
        /// Returns the type name together with the function.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(GetType().Name);
            builder.Append(" { Function = ");
            // Produces, for example, "FunctionViewModel { Function = null }" when no function is
            // set; otherwise the function's own ToString is used.
            builder.Append(Function ?? (object)"null");
            builder.Append(" }");
            return builder.ToString();
        }
        #endregion
    }
}
