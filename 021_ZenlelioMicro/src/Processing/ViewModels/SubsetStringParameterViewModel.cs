/*
 * Edits a subset-string parameter through an inner SubsetStringViewModel and, for CreateSubset
 * functions, checks in the background whether the resulting image would be empty. The string flows
 * both ways: changes in the inner view model come in through OnInnerViewModelPropertyChanged and
 * the SubsetString setter, while Update pushes the parameter value and the function's input image
 * into it. Any real change of either restarts the background check. A restart clears the result to
 * null, runs CreateSubset.IsOutputEmpty on a thread-pool task with a cancellation token, and
 * delivers the answer on the UI thread, where the message, colour and flag are derived from it.
 * The view model must be built on a thread with a synchronization context, because the worker
 * captures one.
 */
using System;
using System.Threading;
using System.Windows;
using CyriTix;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// This is the view model for the view <see cref="SubsetStringParameterView"/>.
    /// </summary>
    public class SubsetStringParameterViewModel : SingleFunctionParameterViewModel
    {
        // This is the field with the subset string parameter.
        private readonly SubsetStringViewModel innerViewModel = new SubsetStringViewModel(true);

        // This is the worker that calculates the result of IsOutputEmpty in the background.
        private readonly InterruptableBackgroundWorker<bool?> calculateIsOutputEmpty;

        // These are the possible texts with which IsOutputEmptyMessage returns.
        private readonly string[] isOutputEmptyMessages = new[] { Localizer.Instance.GetString("SubsetStringParameterViewModel_IsOutputEmptyMessageCalculating", "Calculating..."), string.Empty, Localizer.Instance.GetString("SubsetStringParameterViewModel_IsOutputEmptyMessageYes", "Output will be empty!") };

        // This is the result, whether the output image will be empty (i.e., if every pixel of the
        // output image is black), or not. The type must be nullable. Null means the result has not
        // been calculated yet.
        private bool? isOutputEmpty = false;

        // This is the stored value of the visibility IsOutputEmptyMessageVisibility property.
        private Visibility isOutputEmptyMessageVisibility;

        #region Constructors and Destructor
        /// <summary>
        /// This constructor is used by <see cref="GetFactory"/>.
        /// </summary>
        /// <param name="functionProperty">This is the function property whose value is to be exposed.
        /// <paramref name="functionProperty"/>.<see cref="IFunctionProperty.PropertyType">PropertyType</see>
        /// must be assignable to <see cref="String"/>.</param>
        public SubsetStringParameterViewModel([NotNull]IFunctionProperty functionProperty)
            : base(functionProperty)
        {
            // Set fields, properties, and other variables.
            this.innerViewModel.Image = this.Input;
            // This runs before the handler is attached, so the initial copy does not call back
            // into SubsetString.
            this.innerViewModel.SubsetString = functionProperty.Value as string;
            this.innerViewModel.PropertyChanged += this.OnInnerViewModelPropertyChanged;

            // If this is a CreateSubset function, then we calculate a message on whether
            // the result of this function would be empty.
            var createSubset = functionProperty.FunctionInstance as CreateSubset;
            // For all other functions the worker stays null and StartCalculateOutputTask does
            // nothing, so IsOutputEmpty keeps its initial false.
            if (!(createSubset is null))
            {
                this.IsOutputEmptyMessageVisibility = Visibility.Visible;
                // The worker is built here on the constructing thread. That thread becomes the
                // only one allowed to restart it and the one the result is delivered on. The work
                // lambda gets the worker's current token, and the completion lambda goes through
                // the IsOutputEmpty setter so that the change notifications are raised.
                this.calculateIsOutputEmpty = new InterruptableBackgroundWorker<bool?>(
                    ct => createSubset.IsOutputEmpty(ct),
                    result => this.IsOutputEmpty = result);
                this.StartCalculateOutputTask();
            }
        }
        #endregion
        #region Input Related
        /// <summary>
        /// Gets the input image document of the function that is to be parameterized, or null.
        /// </summary>
        private ImageDocument Input
        {
            get
            {
                // Null when the function is not a one-input, one-output image function or its
                // input is not an ImageDocument; the inner view model then gets a null image.
                var function = this.FunctionInstance as ImageProcessingFunction1In1Out;
                return function is null ? null : function.Input as ImageDocument;
            }
        }
        #endregion
        #region SubsetString Related
        /// <summary>
        /// Gets the inner view model that represents the parameter 'SubsetString'.
        /// </summary>
        public SubsetStringViewModel InnerViewModel
        {
            get { return this.innerViewModel; }
        }

        /// <summary>
        /// Gets and sets the subset string value of this view model.
        /// </summary>
        public string SubsetString
        {
            get { return this.Value as string; }

            set
            {
                // This comparison ends the round trip with the inner view model: once the value it
                // sent is stored, a second pass sees equal strings and neither writes nor
                // restarts.
                if (this.SubsetString != value)
                {
                    this.Value = value;
                    this.StartCalculateOutputTask();
                }
            }
        }
        #endregion
        #region IsOutputEmpty and IsOutputEmptyMessage Related
        /// <summary>
        /// Gets the bool value whether the output image will be empty (i.e., if every pixel of the
        /// output image is black), or not. The result of this property can hold the value null. That
        /// means, the result has not been calculated yet.
        /// </summary>
        public bool? IsOutputEmpty
        {
            get { return this.isOutputEmpty; }

            set
            {
                // Equal values raise nothing, so delivering the same value again is silent.
                if (value != this.isOutputEmpty)
                {
                    this.isOutputEmpty = value;
                    this.OnPropertyChanged("IsOutputEmpty");
                    this.OnPropertyChanged("IsOutputEmptyMessage");
                    this.OnPropertyChanged("IsOutputEmptyMessageColor");
                }
            }
        }

        /// <summary>
        /// Gets a message whether the output image will be empty (i.e., if every pixel of the output
        /// image is black).
        /// </summary>
        public string IsOutputEmptyMessage
        {
            get
            {
                // Maps null to 0 ("Calculating..."), false to 1 (empty text) and true to 2
                // ("Output will be empty!").
                var result = this.isOutputEmpty.HasValue ? (this.isOutputEmpty.Value ? 2 : 1) : 0;
                return this.isOutputEmptyMessages[result];
            }
        }

        /// <summary>
        /// Gets and returns a color with which the message is to be displayed.
        /// </summary>
        public object IsOutputEmptyMessageColor
        {
            get
            {
                // Red for any finished result, which shows only with the true message because
                // false has empty text. While the check is calculating, UnsetValue makes the
                // binding use its FallbackValue or the target's default.
                return this.isOutputEmpty.HasValue ? System.Windows.Media.Brushes.Red : DependencyProperty.UnsetValue;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the message for 'IsOutputEmpty' is visible or not.
        /// </summary>
        public Visibility IsOutputEmptyMessageVisibility
        {
            get { return this.isOutputEmptyMessageVisibility; }

            set
            {
                if (value != this.isOutputEmptyMessageVisibility)
                {
                    this.isOutputEmptyMessageVisibility = value;
                    this.OnPropertyChanged("IsOutputEmptyMessageVisibility");
                }
            }
        }
        #endregion
        #region public static IFunctionPropertyViewModelFactory GetFactory()
        /// <summary>
        /// Gets an <see cref="IFunctionPropertyViewModelFactory"/> which can create
        /// instances of the type <see cref="SubsetStringParameterViewModel"/> from
        /// an <see cref="IFunctionProperty"/>.
        /// </summary>
        /// <returns>Returns an <see cref="IFunctionPropertyViewModelFactory"/> which can create
        /// instances of the type <see cref="SubsetStringParameterViewModel"/> from
        /// an <see cref="IFunctionProperty"/>.</returns>
        public static IFunctionPropertyViewModelFactory GetFactory()
        {
            return factory.Value;
        }

        /// <summary>
        /// This static lazily initialized variable holds the factory that is returned by the method
        /// <see cref="GetFactory"/>.
        /// </summary>
        private static readonly Lazy<Factory> factory = new Lazy<Factory>();

        /// <summary>
        /// This class is used by the static method <see cref="GetFactory"/>.
        /// </summary>
        [UsedImplicitly]
        private sealed class Factory : IFunctionPropertyViewModelFactory
        {
            #region IFunctionPropertyViewModelFactory Members
            /// <summary>
            /// Determines whether the specified function property can be exposed by a new instance of
            /// <see cref="SubsetStringParameterViewModel"/>.
            /// </summary>
            /// <param name="functionProperty">This is the function property that is checked.</param>
            /// <returns>Returns *true*, if the specified function property can be exposed by a new
            /// instance of <see cref="SubsetStringParameterViewModel"/>; otherwise, *false*.</returns>
            public bool CanCreateViewModel(IFunctionProperty functionProperty)
            {
                // All three must hold: a name containing "SubsetString", a parameter, and exactly
                // string as the type.
                return functionProperty.Name.Contains("SubsetString") && functionProperty.IsParameter() && functionProperty.PropertyType == typeof(string);
            }

            /// <summary>
            /// Creates a new instance of <see cref="SubsetStringParameterViewModel"/> which exposes the
            /// specified function property.
            /// </summary>
            /// <param name="functionProperty">This is the function property that is checked.</param>
            /// <returns>If <paramref name="functionProperty"/> can be exposed by a new instance of
            /// <see cref="SubsetStringParameterViewModel"/>, then this method returns a new instance of
            /// <see cref="SubsetStringParameterViewModel"/> which exposes <paramref
            /// name="functionProperty"/>; otherwise, *null* is returned.</returns>
            public FunctionPropertyViewModel TryCreateViewModel(IFunctionProperty functionProperty)
            {
                return this.CanCreateViewModel(functionProperty) ? new SubsetStringParameterViewModel(functionProperty) : null;
            }
            #endregion
        }
        #endregion
        #region public void GetCurrentPosition(object parameter)
        /// <summary>
        /// Passes the call on to the inner view model.
        /// </summary>
        /// <param name="parameter">This parameter is passed on.</param>
        public void GetCurrentPosition(object parameter)
        {
            this.innerViewModel.GetCurrentPosition(parameter);
        }
        #endregion
        #region SingleFunctionParameterViewModel Members
        /// <summary>
        /// Updates the value of the property <see cref="FunctionPropertyViewModel.Value"/> from the property <see
        /// cref="IFunctionProperty.Value"/>.
        /// </summary>
        public override void Update()
        {
            var calculateIsOutputEmptyMessage = false;
            var innerViewModelImage = this.innerViewModel.Image;
            // Reference comparison, so a different ImageDocument instance counts as a change even
            // if it holds the same data.
            if (innerViewModelImage != this.Input)
            {
                this.innerViewModel.Image = this.Input;
                calculateIsOutputEmptyMessage = true;
            }

            if (this.innerViewModel.SubsetString != this.SubsetString)
            {
                this.innerViewModel.SubsetString = this.SubsetString;
                calculateIsOutputEmptyMessage = true;
            }

            // Restarts at most once, even when both the image and the string changed.
            if (calculateIsOutputEmptyMessage)
            {
                this.StartCalculateOutputTask();
            }

            base.Update();
        }
        #endregion
        #region Other Methods
        /// <summary>
        /// Resets the result and restarts the task that calculates, if the output image is empty.
        /// </summary>
        private void StartCalculateOutputTask()
        {
            // The worker only exists for CreateSubset functions.
            if (!(this.calculateIsOutputEmpty is null))
            {
                // Goes through the property, so the view shows the calculating state. Because
                // the field is now null, the finished result always differs from it: a true result
                // following an earlier true still makes the setter raise its three notifications.
                this.IsOutputEmpty = null;
                this.calculateIsOutputEmpty.Restart();
            }
        }

        /// <summary>
        /// This method is called when a property of <see cref="innerViewModel"/> was changed.
        /// </summary>
        /// <param name="sender">This is <see cref="innerViewModel"/>.</param>
        /// <param name="e">Contains 'SubsetString'.</param>
        private void OnInnerViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // An empty or null property name means all properties changed, so the string is
            // re-read in that case too.
            if (e.PropertyName == "SubsetString" || string.IsNullOrEmpty(e.PropertyName))
            {
                // Goes through the setter, so an unchanged string neither writes Value nor
                // restarts the check.
                this.SubsetString = this.innerViewModel.SubsetString;
            }
        }
        #endregion
        // This class is used for starting and interupting the operations given by its constructor.
        private sealed class InterruptableBackgroundWorker<TResult> : System.Windows.Threading.DispatcherObject
        {
            #region Fields
            // These are the callbacks of the constructor.
            private readonly Func<CancellationToken, TResult> doWork;

            private readonly Action<TResult> onCompleted;

            // This task scheduler is used for calling back the finish method.
            private readonly System.Threading.Tasks.TaskScheduler fromCurrentSynchronizationContext = System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();

            // This is the interruption mechanism. It's created on each restart.
            private CancellationTokenSource cts;
            #endregion
            #region Constructors and Destructor
            /// <summary>
            /// Initializes a new instance of the <see cref="SubsetStringParameterViewModel.InterruptableBackgroundWorker{TResult}"/> class.
            /// </summary>
            /// <param name="doWork">This is the work that is performed outside of the UI thread.</param>
            /// <param name="onCompleted">This is the work that is performed on the UI thread when
            /// <paramref name="doWork"/> is run through.</param>
            public InterruptableBackgroundWorker(Func<CancellationToken, TResult> doWork, Action<TResult> onCompleted)
            {
                this.doWork = doWork;
                this.onCompleted = onCompleted;
            }
            #endregion
            #region Restart and Interrupt and Finish Methods
            /// <summary>
            /// Cancles and restarts the background worker thread.
            /// </summary>
            public void Restart()
            {
                // VerifyAccess throws InvalidOperationException unless it is called on the thread
                // that created the worker, so the cts field is only touched from that thread.
                this.VerifyAccess();

                // Cancels the work if it is already running.
                this.Interrupt();
                // A fresh source for each run. The previous one was cancelled in Interrupt, so the
                // earlier run's token stays cancelled after this replacement.
                this.cts = new CancellationTokenSource();
                var token = this.cts.Token;
                // Passing the token to StartNew marks the task cancelled if the token fires before
                // the work starts; a doWork that throws OperationCanceledException for its token
                // also ends as Canceled.
                var task = System.Threading.Tasks.Task.Factory.StartNew(() => this.doWork(token), token);
                // The continuation runs for every outcome, including cancellation and faults, and
                // always on the captured UI scheduler, which is why Finish passes VerifyAccess. A
                // run that a later Restart has cancelled never reaches Finish.
                task.ContinueWith(t => { if (!token.IsCancellationRequested) { this.Finish(t); } }, this.fromCurrentSynchronizationContext);
            }

            /// <summary>
            /// Evaluates the result of the work done.
            /// </summary>
            private void Finish(System.Threading.Tasks.Task<TResult> t)
            {
                this.VerifyAccess();
                // Cancelled or faulted runs are dropped without calling onCompleted, so
                // IsOutputEmpty stays null after them until a later run succeeds. Reading
                // t.Exception also marks a fault as observed.
                if (t.Exception is null && !t.IsCanceled && !t.IsFaulted)
                {
                    this.onCompleted(t.Result);
                }

                t.Dispose();
            }

            /// <summary>
            /// Interrupts the background worker thread.
            /// </summary>
            private void Interrupt()
            {
                this.VerifyAccess();
                if (this.cts != null)
                {
                    // Only signals the token; the running work stops early only if doWork checks
                    // it.
                    this.cts.Cancel();
                    this.cts = null;
                }
            }
            #endregion
        }
    }
}
