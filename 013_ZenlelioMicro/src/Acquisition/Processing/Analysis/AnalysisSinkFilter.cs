/*
 * Collects processing items into complete images, analyses each image on its own task and passes
 * the results to a reporter that raises ObservablesAvailable. Configuration (setting, channel
 * names, expected bounds, active observables) can only change while the filter is Stopped, and
 * every state change goes through stateLock. Calls must come in the order PrepareStart, Start,
 * optionally PrepareStop, then Stop. PrepareStart builds the per-run grouper, reporter, task list
 * and cancellation source. Start launches a consumer task that feeds each grouped image to
 * StartProcessing, and Stop drains or cancels the work before discarding the per-run objects. The
 * nested persister reads and writes IsActive, the name, the bounds and the channel names as XML.
 */
namespace Zenlelio.Micro.Acquisition.Processing.Analysis
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml.Serialization;

    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Represents an <see cref="IProcessingFilter" />.
    /// </summary>
    [PlugIn(typeof(IProcessingFilter))]
    public class AnalysisSinkFilter : IAnalysisFilter, ISinkProcessingFilter
    {
        /// <summary>
        /// Number of seconds WaitForAnalysis waits for outstanding analyses when Stop drains;
        /// analyses still running after that are not waited for.
        /// </summary>
        private const int StopAnalysisTimeout = 10;

        private static readonly ILog2 defaultLogger = Log4NetWrapper.GetLogger(typeof(AnalysisSinkFilter));

        /// <summary>
        /// Accumulated analysis tasks. <see cref="WaitForAnalysis"/>.
        /// </summary>
        private List<Task> analysisTasks;

        /// <summary>
        /// Represents the filter name.
        /// </summary>
        private readonly string filterName;

        /// <summary>
        /// Per-run grouper: it is created in PrepareStart from expectedBounds, read by the consumer
        /// task started in Start, and set to null at the end of Stop.
        /// </summary>
        private IGroupProcessingItems groupByBounds;

        /// <summary>
        /// Represents the observable reporting facility.
        /// </summary>
        private IObservableReporter reporter;

        /// <summary>
        /// One source per run, created in PrepareStart and dropped in Stop, because a cancelled
        /// source cannot be reset. Its token is shared by the consumer task and by every analysis
        /// and report task of that run.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Represents the global setting object.
        /// </summary>
        private ImageAnalysisSetting setting;

        /// <summary>
        /// Represents the value indicating whether the <see cref="AnalysisSinkFilter"/> is active or not.
        /// </summary>
        private bool isActive;

        /// <summary>
        /// Represents the filter state.
        /// </summary>
        private ProcessingFilterState state = ProcessingFilterState.Stopped;

        /// <summary>
        /// Represents the logger.
        /// </summary>
        private ILog2 logger;

        /// <summary>
        /// Represents the channel names to process.
        /// </summary>
        private string[] channelNames;

        /// <summary>
        /// The active observable.
        /// </summary>
        private AnalysisObservableName[] activeObservables;

        /// <summary>
        /// The expected image range.
        /// </summary>
        private SubsetBounds expectedBounds;

        /// <summary>
        /// Represents the consumer.
        /// </summary>
        private Task consumer;

        /// <summary>
        /// Represents the locker object.
        /// </summary>
        private readonly object stateLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisSinkFilter" /> class.
        /// </summary>
        /// <param name="filterName">Name of the filter.</param>
        public AnalysisSinkFilter(string filterName)
        {
            Logger.Debug("Creating analysis filter: " + filterName);
            this.filterName = filterName;
        }

        /// <summary>
        /// Notifies the availability of analysis results.
        /// </summary>
        public event EventHandler<ObservablesAvailableEventArgs> ObservablesAvailable;

        /// <summary>
        /// Not implemented.
        /// </summary>
        event EventHandler<EventArgs> IProcessingFilter.ActionTriggered
        {
            // Subscriptions are discarded, so handlers added through this interface event are
            // never called.
            add
            {
            }

            remove
            {
            }
        }

        /// <summary>
        /// Gets or sets the new analysis settings.
        /// </summary>
        [XmlIgnore]
        public ImageAnalysisSetting Setting 
        {
            get { return this.setting; }
            set
            {
                Logger.Debug("Setting set: " + value);

                // Assigning the instance already held skips the state check, so it succeeds in any
                // state; a different instance is accepted only while Stopped.
                if (!ReferenceEquals(setting, value))
                {
                    lock (this.stateLock)
                    {
                        this.VerifyAccess();
                        setting = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the filter is in use.
        /// </summary>
        public bool IsActive
        {
            get { return this.isActive; }
            set
            {
                // As with Setting, re-assigning the current value never throws, while a change
                // throws InvalidOperationException unless the filter is Stopped.
                if (this.IsActive != value)
                {
                    lock (this.stateLock)
                    {
                        this.VerifyAccess();
                        this.isActive = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        [XmlIgnore]
        public ProcessingFilterState State
        {
            get { return this.state; }
            private set
            {
                // Transition and the Start and Stop methods already hold stateLock; the Monitor
                // lock is reentrant, so this nested lock does not block them.
                lock (this.stateLock)
                {
                    this.state = value;
                }
            }
        }

        /// <summary>
        /// Sets the channel names for analysis.
        /// </summary>
        public string[] ChannelNames 
        {
            internal get { return this.channelNames; }
            set
            {
                if (this.Logger.IsDebugEnabled)
                {
                    this.Logger.Debug("SetChannelNames: " + string.Join(", ", value));
                }

                lock (this.stateLock)
                {
                    this.VerifyAccess();
                    this.channelNames = value;
                }
            } 
        }

        /// <summary>
        /// Gets or sets the expected range.
        /// </summary>
        public SubsetBounds ExpectedBounds 
        {
            internal get { return this.expectedBounds; }
            set
            {
                this.Logger.Debug("SetExpectedRange: " + value);

                lock (this.stateLock)
                {
                    this.VerifyAccess();
                    this.expectedBounds = value;
                }
            } 
        }

        /// <summary>
        /// Gets the filter name.
        /// </summary>
        string IProcessingFilter.Name
        {
            get { return filterName; }
        }

        /// <summary>
        /// Gets or sets the effective observables.
        /// </summary>
        /// <exception cref="InvalidOperationException">Observable setting is only allowed in the Stopped state.</exception>
        [XmlIgnore]
        public IEnumerable<AnalysisObservableName> ActiveObservables 
        {
            internal get { return this.activeObservables; }
            set 
            {
                // Null is rejected before the state check, so it throws ArgumentNullException even
                // outside the Stopped state.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (this.Logger.IsDebugEnabled)
                {
                    this.Logger.Debug("ActiveObservables set: " + string.Join(", ", value));
                }
                lock (this.stateLock)
                {
                    this.VerifyAccess();
                    // ToArray takes a snapshot, so later changes to the caller's sequence do not
                    // reach the reporter built in PrepareStart.
                    this.activeObservables = value.ToArray();
                }
            }
        }

        /// <summary>
        /// No proposal - we are a sink.
        /// </summary>
        public int ProposedWaitTime
        {
            get { return 0; }
        }

        /// <summary>
        /// We are never full.
        /// </summary>
        public bool IsOverLoaded
        {
            get { return false; }
        }

        /// <summary>
        /// Represents the logger.
        /// </summary>
        [NotNull]
        internal ILog2 Logger
        {
            // Falls back to the type's static logger while none is assigned; the Create methods
            // pass the raw field instead, which may be null.
            get { return this.logger ?? defaultLogger; }
            set { this.logger = value; }
        }

        /// <summary>
        /// Populates a list with available observable names.
        /// </summary>
        /// <returns>The list of available observable names.</returns>
        public AnalysisObservableName[] GetAvailableObservableNames()
        {
            var s = this.Setting;
            if (s != null)
            {
                return AnalysisObservableName.GetAvailableObservableNames(s);
            }
            // Without a setting there is nothing to derive names from, so callers get an empty
            // array rather than null.
            return new AnalysisObservableName[0];
        }

        /// <summary>
        /// Queues a new processing item.
        /// </summary>
        /// <param name="dataItem">The processing item.</param>
        public void AddProcessingItem(IProcessingItem dataItem)
        {
            this.Logger.DebugFormat("Received processing item: {0}", dataItem);

            lock (this.stateLock)
            {
                // Items are only accepted in Started. In Pending (between PrepareStart and Start),
                // Stopping or Stopped they are dropped with a warning, not queued.
                if (this.State == ProcessingFilterState.Started)
                {
                    this.groupByBounds.AddProcessingItem(dataItem);
                }
                else
                {
                    this.Logger.WarnFormat("Ignoring processing item {0} in state {1}.", dataItem, this.State);
                }
            }
        }

        /// <summary>
        /// Prepares the filter for start, see <see cref="Start" />.
        /// </summary>
        public void PrepareStart()
        {
            this.Logger.Info("Prepare Start...");

            lock (this.stateLock)
            {
                // All three inputs must be set while Stopped; a missing one throws before any
                // per-run object is built.
                if (this.Setting == null)
                {
                    throw new InvalidOperationException("No analysis setting!");
                }

                if (this.channelNames == null)
                {
                    throw new InvalidOperationException("No channel names.");
                }

                if (this.expectedBounds == null)
                {
                    throw new InvalidOperationException("No expected range.");
                }

                // These dimensions are handed to the grouper as the inner dimensions of one image.
                var innerDimensions = new[] { ImageDimension.X, ImageDimension.Y, ImageDimension.T, this.Setting.ImageAccessorDimension };
                this.analysisTasks = new List<Task>();
                this.reporter = this.CreateReporter();
                this.groupByBounds = this.CreateGroupByBounds(innerDimensions);
                // The state moves to Pending only after the per-run objects exist, so Start can
                // rely on them.
                this.Transition(ProcessingFilterState.Stopped, ProcessingFilterState.Pending);
                this.cancellationTokenSource = new CancellationTokenSource();
            }
        }

        /// <summary>
        /// Starts digesting the analysis filter. This filter will start processing data previously queued in
        /// <see cref="AddProcessingItem" />.
        /// </summary>
        /// <seealso cref="AddProcessingItem" />.
        /// <seealso cref="PrepareStart" />.
        public void Start()
        {
            this.Logger.Info("Start...");

            lock (this.stateLock)
            {
                // Throws unless PrepareStart has run since the last Stop, which also ensures that
                // cancellationTokenSource and groupByBounds are set.
                this.Transition(ProcessingFilterState.Pending, ProcessingFilterState.Started);
                var cancellationToken = this.cancellationTokenSource.Token;

                // The grouper is copied into a local, so the lambda keeps using this run's grouper
                // after Stop sets the field to null.
                var localGroupToMonitor = this.groupByBounds;
                this.consumer = Task.Factory.StartNew(() =>
                    localGroupToMonitor.ConsumeItems(cancellationToken, this.StartProcessing), cancellationToken);
                this.consumer.HandleExceptions(this.HandleException);
            }
        }

        /// <summary>
        /// Stops digesting the analysis filter after all queued data has been analyzed.
        /// </summary>
        /// <param name="cancelPending">if set to <c>true</c> [cancel pending].</param>
        public void Stop(bool cancelPending)
        {
            this.Logger.Info("Stop...");

            lock (this.stateLock)
            {
                // Stop works after PrepareStop (state already Stopping) or directly from Started;
                // from Pending or Stopped the following Transition throws.
                if (this.State == ProcessingFilterState.Started)
                {
                    this.State = ProcessingFilterState.Stopping;
                }

                // The state becomes Stopped before the consumer has drained, but stateLock is held
                // until Stop returns, so AddProcessingItem and the setters wait and then see
                // Stopped.
                this.Transition(ProcessingFilterState.Stopping, ProcessingFilterState.Stopped);

                // Adding is closed before waiting on the consumer, whose completion depends on
                // ConsumeItems returning.
                this.groupByBounds.CompleteAdding();
                
                if (cancelPending)
                {
                    // Cancelling first lets the consumer and the running analyses end early; the
                    // analysis tasks are then not awaited.
                    this.cancellationTokenSource.Cancel();
                }

                try
                {
                    this.consumer.Wait();
                }
                catch (AggregateException e)
                {
                    e.Handle(x => x is OperationCanceledException);
                }

                this.consumer.Dispose();
                this.consumer = null;

                if (!cancelPending)
                {
                    // Without cancelPending, outstanding analysis and report tasks get up to
                    // StopAnalysisTimeout seconds before the token is cancelled.
                    this.WaitForAnalysis();

                    // Delegate the final handling of dispose to the cancellation token whatever the value of cancelPending is.
                    this.cancellationTokenSource.Cancel();
                }

                // Clearing the per-run objects means PrepareStart must run again before the next
                // Start.
                this.groupByBounds = null;
                this.analysisTasks = null;
                this.reporter = null;
                this.cancellationTokenSource = null;
            }
        }

        void IProcessingFilter.PrepareStop()
        {
            this.Logger.Info("PrepareStop...");

            // The lock is taken inside Transition; this call is only valid from Started.
            this.Transition(ProcessingFilterState.Started, ProcessingFilterState.Stopping);
        }

        /// <summary>
        /// Updates the filter from the specified storage.
        /// </summary>
        /// <param name="storage">An XML element holding the filter settings.</param>
        void IProcessingFilter.RequestUpdate(IXStorage storage)
        {
            ((IXPersistable)this).LoadFromXml(storage);
        }

        /// <summary>
        /// Overridable factory for the per-run grouper, called once from PrepareStart.
        /// </summary>
        [NotNull]
        internal virtual IGroupProcessingItems CreateGroupByBounds([NotNull] ImageDimension[] innerDimensions)
        {
            return new GroupByBounds(this.logger, this.expectedBounds, innerDimensions);
        }

        /// <summary>
        /// Called once per grouped image from StartProcessing, so every image gets a fresh analyzer
        /// bound to the current Setting and channelNames.
        /// </summary>
        [NotNull]
        internal virtual IAnalyzer CreateAnalyzer()
        {
            return new Analyzer(this.logger, this.Setting, this.channelNames);
        }

        [NotNull]
        internal virtual IObservableReporter CreateReporter()
        {
            // An unset activeObservables yields a reporter with zero observables rather than a
            // null argument.
            var observables = this.activeObservables ?? new AnalysisObservableName[0];
            return new ObservableReporter(this.logger, this.Setting, observables, this.RaiseObservablesAvailable);
        }

        private void StartProcessing(IProcessingItem[] image, CancellationToken token)
        {
            // After cancellation, images the consumer still hands over start no analysis.
            if (token.IsCancellationRequested)
            {
                return;
            }

            // ReSharper disable once AccessToDisposedClosure
            var t1 = Task<IAnalyzerResult>.Factory.StartNew(() => this.CreateAnalyzer().Process(image, token), token);
            // Read into a local because Stop sets this.reporter to null; a continuation that runs
            // after a cancelling Stop still has the reporter of its own run.
            var r = this.reporter;
            // The continuation reports only a successful analysis. Because it gets the same token,
            // a cancelled token also cancels the continuation itself before it reports.
            var t2 = t1.ContinueWith(
                t =>
                    {
                        if (t.IsCanceled || t.IsFaulted)
                        {
                            return;
                        }

                        r.ReportResults(t.Result, token);
                    },
                token);

            t1.HandleExceptions(this.HandleException);
            t2.HandleExceptions(this.HandleException);

            // Only the continuation is stored, since it ends after the analysis it follows. The
            // list is written on the consumer thread and read by WaitForAnalysis after the
            // consumer has finished.
            this.analysisTasks.Add(t2);
        }

        /// <summary>
        /// Transitions from the old state into the new state.
        /// </summary>
        /// <param name="oldState">The old state.</param>
        /// <param name="newState">The new state.</param>
        private void Transition(ProcessingFilterState oldState, ProcessingFilterState newState)
        {
            try
            {
                lock (this.stateLock)
                {
                    // Example: Stop called while Pending finds Pending instead of Stopping, and
                    // throws an InvalidOperationException naming Pending and Stopped.
                    if (this.State != oldState)
                    {
                        string s = "Invalid state transition from " + this.State + " to " + newState;
                        throw new InvalidOperationException(s);
                    }

                    this.State = newState;
                }
            }
            catch (InvalidOperationException e)
            {
                // The failed transition is logged as an error before it is rethrown to the caller.
                this.HandleException(e);
                throw;
            }

            this.Logger.InfoFormat("Transitioned to the {0} state.", this.State);
        }

        private void HandleException(Exception obj)
        {
            // Cancellation, including TaskCanceledException, which derives from
            // OperationCanceledException, is logged at Info instead of as an error.
            var ex = obj as OperationCanceledException;
            if (ex == null)
            {
                this.Logger.Error(obj);
            }
            else
            {
                this.Logger.Info("Cancelled.");
            }
        }

        /// <summary>
        /// Verifies that the current access is allowed, i.e. only in the Stopped state.
        /// </summary>
        private void VerifyAccess()
        {
            // Every configuration setter calls this inside stateLock, so the check and the
            // assignment cannot interleave with a state change.
            if (this.State != ProcessingFilterState.Stopped)
            {
                throw new InvalidOperationException(
                    "This operation is only allowed when the filter is in the Stopped state.");
            }
        }

        private void RaiseObservablesAvailable(ObservablesAvailableEventArgs args)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot cause a NullReferenceException.
            var handler = this.ObservablesAvailable;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Waits for all pending analysis to complete.
        /// </summary>
        private void WaitForAnalysis()
        {
            // The barrier makes the tasks added on the consumer thread visible here before the
            // list is copied.
            Thread.MemoryBarrier();

            var array = this.analysisTasks.ToArray();
            this.analysisTasks.Clear();

            // The Boolean result is ignored, so after the timeout Stop continues with tasks still
            // running, and the caller then cancels their token.
            Task.WaitAll(array, TimeSpan.FromSeconds(StopAnalysisTimeout));
        }

        /// <summary>
        /// Loads the AnalysisSinkFilter from the specified XML.
        /// </summary>
        /// <param name="st">The XML reader.</param>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            AnalysisSinkPersister.LoadFromXml(st, this);
        }

        /// <summary>
        /// Saves the AnalysisSinkFilter to the specified XML.
        /// </summary>
        /// <param name="st">The XML writer.</param>
        void IXPersistable.SaveToXml(IXStorage st)
        {
            AnalysisSinkPersister.SaveToXml(st, this);
        }

        private static class AnalysisSinkPersister
        {
            /// <summary>
            /// Stores the XML element storing the channel names.
            /// </summary>
            private const string ChannelNamesXmlElementName = "ChannelNames";

            /// <summary>
            /// Stores the XML element storing the expected bounds.
            /// </summary>
            private const string ExpectedBoundsXmlElementName = "ExpectedBounds";

            /// <summary>
            /// Stores the element name for items.
            /// </summary>
            private const string ItemXmlElementName = "Item";

            /// <summary>
            /// Loads the <see cref="AnalysisSinkFilter"/> from the specified XML.
            /// </summary>
            /// <param name="st">The <see cref="IXStorage"/>.</param>
            /// <param name="filter">The filter.</param>
            public static void LoadFromXml(IXStorage st, AnalysisSinkFilter filter)
            {
                if (st == null)
                {
                    throw new ArgumentNullException("st");
                }

                // A missing IsActive attribute reads as false; the setter throws if this changes
                // the value outside Stopped.
                filter.IsActive = st.GetAttributeValue("IsActive", false);
                
                var expectedBoundsElement = st.GetElement(ExpectedBoundsXmlElementName);
                if (expectedBoundsElement != null)
                {
                    SubsetBounds bounds = new SubsetBounds();
                    
                    bounds.LoadFromXml(expectedBoundsElement);

                    // Goes through the property, so this throws outside Stopped; without the
                    // element the existing bounds are kept.
                    filter.ExpectedBounds = bounds;
                }

                var channels = st.GetElement(ChannelNamesXmlElementName);
                if (channels != null)
                {
                    // Goes through the property, so this throws outside Stopped; without the
                    // element the existing names are kept.
                    filter.ChannelNames = LoadItems(channels).ToArray();
                }
            }

            /// <summary>
            /// Saves the <see cref="AnalysisSinkFilter"/> to the specified XML.
            /// </summary>
            /// <param name="st">The <see cref="IXStorage"/>.</param>
            /// <param name="filter">The filter.</param>
            public static void SaveToXml(IXStorage st, AnalysisSinkFilter filter)
            {
                if (st == null)
                {
                    throw new ArgumentNullException("st");
                }

                // Existing child nodes are removed first, so a repeated save replaces the channel
                // and bounds elements rather than appending to them.
                st.RemoveNodes();
                st.SetAttributeValue("IsActive", filter.IsActive);
                var namedFilter = (IProcessingFilter)filter;
                // The name is written, but LoadFromXml never reads it, since filterName is fixed
                // at construction.
                st.SetAttributeValue("Name", namedFilter.Name);

                st.SaveAddElementData(ExpectedBoundsXmlElementName, filter.ExpectedBounds);
                SaveItems(st, ChannelNamesXmlElementName, filter.ChannelNames);
            }

            /// <summary>
            /// Loads the items from the <see cref="IXStorage"/>.
            /// </summary>
            /// <param name="element">The <see cref="IXStorage"/>.</param>
            /// <returns>A list of items.</returns>
            private static IEnumerable<string> LoadItems(IXStorage element)
            {
                // Item elements with a null Value are skipped, so the loaded array can be shorter
                // than the number of Item elements.
                return element.GetElements(ItemXmlElementName).Select(e => e.Value).WhereNotNull();
            }

            /// <summary>
            /// Saves the items to <see cref="IXStorage"/>.
            /// </summary>
            /// <param name="st">The <see cref="IXStorage"/>.</param>
            /// <param name="name">The name.</param>
            /// <param name="collection">The collection.</param>
            private static void SaveItems(IXStorage st, string name, IEnumerable<string> collection)
            {
                // Null channel names write no element at all, so loading that storage leaves the
                // current names unchanged.
                if (collection != null)
                {
                    var listElement = st.OpenElement(name);

                    foreach (string item in collection)
                    {
                        listElement.AddElementValue(ItemXmlElementName, item);
                    }
                }
            }
        }
    }
}
