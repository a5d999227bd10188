/*
 * Runs a derived class's processing function over complete scans of incoming 2D items and passes
 * each result downstream. The lifecycle must run in order. PrepareStartCore creates the grouper
 * and the cancellation source, and StartCore starts a consumer task that feeds each complete group
 * to StartProcessing. AddProcessingItem is accepted only while Started, and PrepareStopCore shuts
 * it off. StopCore then drains or cancels and waits for the consumer and every processing task.
 * Each processing run is a task plus a continuation, and the continuations are tracked in
 * runningTasks, which drives IsOverLoaded and ProposedWaitTime. State changes and the grouper are
 * guarded by stateLock.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
	using Diagnostics;
	using Processing;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
    using CyriTix;
    using Zenlelio.Micro.Reflection;

    /// <summary>
	/// A base class for <see cref="ITransformProcessingFilter"/> that executes a
	/// processing algorithm as defined by a <see cref="IProcessingFunctionTransform"/>
	/// provided by the derived class.
	/// </summary>
	public abstract class ProcessingFunctionTransformFilterBase : SourceProcessingFilterBase, ITransformProcessingFilter
	{
        /// <summary>
        /// Used whenever no logger has been assigned through Logger.
        /// </summary>
        private static readonly ILog2 DefaultLogger = Log4NetWrapper.GetLogger(typeof(ProcessingFunctionTransformFilterBase));
        
        /// <summary>
        /// With this default of 2, IsOverLoaded becomes true from the third tracked task on.
        /// </summary>
        private const int DefaultMaxNumberOfProcessingTasks = 2;
        /// <summary>
        /// Used by both LoadFromXmlCore and SaveToXmlCore. If this name changes, settings stored
        /// under the old name are no longer found.
        /// </summary>
        private const string ExpectedBoundsXmlElementName = "ExpectedBounds";
        private const string FunctionParametersXmlElementName = "FunctionParameters";

	    /// <summary>
	    /// The <see cref="ILog2"/> implementation to be used for logging the filter's activities.
	    /// </summary>
	    protected ILog2 logger;

        /// <summary>
        /// Holds the continuation of each processing run, not the processing task itself. Each
        /// continuation removes itself through RemoveTask when it finishes. IsOverLoaded reads its
        /// count without stateLock.
        /// </summary>
        private readonly SynchronizedCollection<Task> runningTasks = new SynchronizedCollection<Task>();
        /// <summary>
        /// Guards SafeState, expectedBounds, groupByBounds and the start and stop transitions.
        /// </summary>
        private readonly object stateLock = new object();

        /// <summary>
        /// Created fresh for every start and set to null at stop. Its token is shared by the
        /// consumer and by all processing tasks of that run.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// The task running GroupByBounds.ConsumeItems. It exists only between StartCore and
        /// StopCore.
        /// </summary>
        private Task consumer;
        private SubsetBounds expectedBounds;
        /// <summary>
        /// Built per start from expectedBounds and InnerDimensions, so changes to either take
        /// effect only at the next start.
        /// </summary>
        private IGroupProcessingItems groupByBounds;

	    /// <summary>
        /// Initializes a new instance of the <see cref="ProcessingFunctionTransformFilterBase"/> class.
		/// </summary>
		/// <param name="filterName"> The user-defined name for the filter instance. </param>
		internal ProcessingFunctionTransformFilterBase(string filterName) : base(filterName)
		{
			// A new filter begins Stopped, so ExpectedBounds can be set before the first start.
			SafeState = ProcessingFilterState.Stopped;
		}

        /// <summary>
        /// Gets the inner dimensions. The values of these dimensions are available
        /// within the output blocks of the function transform.
        /// </summary>
        /// <value>An array of <see cref="ImageDimension"/> values.</value>
	    protected abstract ImageDimension[] InnerDimensions
	    {
	        get;
	    }

        /// <summary>
        /// Gets the logger to use, if none was set.
        /// </summary>
        internal ILog2 Logger
        {
            [NotNull]
            get
            {
                // Falls back to the class-wide logger, so callers get a logger even when none was
                // assigned.
                return this.logger ?? DefaultLogger;
            }

            set
            {
                this.logger = value;
            }
        }

        /// <summary>
        /// Gets or sets the expected extension of one acquisition scan.
        /// </summary>
        /// <value>The expected extension.</value>
        /// <remarks>
        /// If this property is <see langword="null"/>, the filter cannot be started.
        /// The value can be updated as long as the filter is in <see cref="ProcessingFilterState.Stopped"/>.
        /// </remarks>
        /// <exception cref="InvalidOperationException">The filter is not in state <see cref="ProcessingFilterState.Stopped"/>.</exception>
	    public SubsetBounds ExpectedBounds
	    {
	        internal get
	        {
	            return this.expectedBounds;
	        }

	        set
	        {
				// Logged before the state check, so a rejected change is logged as well.
				this.Logger.Debug("SetExpectedRange: " + value);
	            lock (this.stateLock)
	            {
	                // Throws unless SafeState is Stopped, so the bounds cannot change while a
	                // grouper built from them is in use.
	                this.VerifyAccess();
	                this.expectedBounds = value;
	            }
	        }
	    }

        /// <summary>
        /// Gets or sets the parameters to be used for creating a value for the <see cref="ProcessingFunction"/> property.
        /// </summary>
        /// <remarks>
        /// If this property is changed while the filter is processing, the running processing tasks will
        /// not be affected. Tasks that are started after the change, however, will use a processing function
        /// that has been created with then new value.
        /// </remarks>
	    public IXStorage FunctionParameters
	    {
	        // Not guarded by stateLock or by the state check, so it can be replaced at any time.
	        get;
            set;
	    }

        /// <summary>
        /// Gets a value that proposes the time to wait before sending more items to this filter.
        /// </summary>
        /// <value>The requested waiting time in milliseconds.</value>
        /// <remarks>
        /// The return value is <c>100</c> if the number of running tasks is higher than <see cref="MaxNumberOfProcessingTasks"/>, <c>0</c>
        /// otherwise.
        /// </remarks>
	    public int ProposedWaitTime
	    {
	        get
	        {
                // Example: with the default limit of 2, three tracked tasks give 100 and two give
                // 0.
                if (IsOverLoaded)
                {
                    return 100;
                }

	            return 0;
	        }
	    }

        /// <summary>
        /// Gets a value indicating whether the filter expects one or more invocations of the <see cref="SourceProcessingFilterBase.StartProcessing"/> method
        /// to wait for results.
        /// </summary>
        /// <value>
        ///     <c>true</c> if the idealized processor element has more elements scheduled than element should have to get the maximum possible throughput / efficiency; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// Returns <c>true</c> if the number of running tasks is higher than <see cref="MaxNumberOfProcessingTasks"/>, <c>false</c>
        /// otherwise.
        /// </remarks>
		public override bool IsOverLoaded
		{
			get
            {
                // The comparison is strictly greater than, so reaching the limit itself does not
                // count as overloaded. The count is read without stateLock and may already be
                // stale.
                return this.runningTasks.Count > this.MaxNumberOfProcessingTasks;
            }
        }

	    /// <summary>
        /// Gets the safe <see cref="ProcessingFilterState"/> state.
	    /// </summary>
	    private ProcessingFilterState SafeState
	    {
	        get;
            set;
	    }

        /// <summary>
        /// Gets the maximum number of processing tasks that may be running before
        /// <see cref="IsOverLoaded"/> returns <c>true</c>..
        /// </summary>
        /// <value>A positive <see cref="int"/>.</value>
        /// <remarks>
        /// The default implementation returns <c>2</c>.
        /// </remarks>
        protected virtual int MaxNumberOfProcessingTasks
        {
            get
            {
                return DefaultMaxNumberOfProcessingTasks;
            }
        }

	    /// <summary>
        /// Used by a client to push information to this filter.
        /// </summary>
        /// <param name="dataItem">The information.</param>
        /// <remarks>
        /// <para>
        /// Each <see cref="IProcessingItem"/> pushed to this method will be collected in
        /// an expected bounds (<see cref="ExpectedBounds"/>) transaction. The filter will start
        /// processing once it has received an collection of items presenting a complete expected
        /// bounds.
        /// </para>
        /// </remarks>
		public virtual void AddProcessingItem(IProcessingItem dataItem)
		{
		    this.Logger.DebugFormat("{0} receives {1}.", this, dataItem);

            lock (this.stateLock)
            {
                // Refuses items during Starting, Stopping and Stopped. After PrepareStopCore,
                // items are therefore rejected here before StopCore completes the grouper's queue.
                if (this.SafeState != ProcessingFilterState.Started)
                {
                    throw new InvalidOperationException("The filter has not been started.");
                }

                // Only enqueues the item. Grouping and processing happen on the consumer task, and
                // items with more than two dimensions throw in the grouper.
                this.groupByBounds.AddProcessingItem(dataItem);
            }
		}

        /// <summary>
        /// Called by <see cref="PrepareStart"/>.
        /// </summary>
        /// <param name="innerDimensions">The inner dimensions.</param>
        /// <returns>An instance of a class implementing <see cref="IGroupProcessingItems"/>.</returns>
        internal virtual IGroupProcessingItems CreateGroupByBounds(ImageDimension[] innerDimensions)
        {
            // Passes the field rather than Logger, so when no logger was set, GroupByBounds uses
            // its own default logger.
            return new GroupByBounds(this.logger, this.expectedBounds, innerDimensions);
        }

		/// <summary>
        /// Loads this instance from the given <see cref="IXStorage"/> object.
		/// </summary>
        /// <param name="st">The storage.</param>
        [SuppressMessage("Microsoft.Usage", "CA2215:DisposeMethodsShouldCallBaseClassDispose")]
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            var expectedRangeXmlElement = st.GetElement(ExpectedBoundsXmlElementName);
            if (expectedRangeXmlElement != null)
            {
                var expectedRange = new SubsetBounds();
                expectedRange.LoadFromXml(expectedRangeXmlElement);
                // Written to the field directly, which bypasses the Stopped check of the
                // ExpectedBounds setter. If the element is absent, the previous bounds are kept.
                this.expectedBounds = expectedRange;
            }

            var functionParametersXmlElement = st.GetElement(FunctionParametersXmlElementName);
            // A missing element clears the parameters. If the element is present, the filter keeps
            // a clone of it instead of the element owned by st.
            this.FunctionParameters = functionParametersXmlElement == null ? null : functionParametersXmlElement.Clone();
		}

        /// <summary>
        /// Called when this filter transitions from state <see cref="ProcessingFilterState.Stopped"/> to
        /// <see cref="ProcessingFilterState.Starting"/>.
        /// </summary>
        protected override void PrepareStartCore()
        {
            base.PrepareStartCore();
            
            lock (this.stateLock)
            {
                // A start without bounds fails here, before the state leaves Stopped and before
                // any grouper or cancellation source is created.
                if (this.expectedBounds == null)
				{
                    throw new InvalidOperationException("No expected range.");
				}

                this.SafeState = ProcessingFilterState.Starting;

                // Read once per start, so the derived class's value is fixed into the grouper for
                // the whole run.
                var innerDimensions = this.InnerDimensions;

                this.groupByBounds = this.CreateGroupByBounds(innerDimensions);
                this.cancellationTokenSource = new CancellationTokenSource();
                // Drops task references left from a previous run so IsOverLoaded starts from zero.
                this.runningTasks.Clear();
            }
        }

        /// <summary>
        /// Called when this filter transitions from state <see cref="ProcessingFilterState.Started"/> to
        /// <see cref="ProcessingFilterState.Stopping"/>.
        /// </summary>
        protected override void PrepareStopCore()
        {
            base.PrepareStopCore();

            lock (this.stateLock)
            {
                this.SafeState = ProcessingFilterState.Stopping;
            }
        }

        /// <summary>
        /// Saves this instance to the given <see cref="IXStorage"/> object.
        /// </summary>
        /// <param name="st">The storage.</param>
        [SuppressMessage("Microsoft.Usage", "CA2215:DisposeMethodsShouldCallBaseClassDispose")]
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            
            // Called with the current value, which may be null.
            st.SaveAddElementData(ExpectedBoundsXmlElementName, this.ExpectedBounds);

            var functionParameters = this.FunctionParameters;
            if (functionParameters != null)
            {
                // LoadFromXmlCore looks the parameters up by FunctionParametersXmlElementName, so
                // they are read back only if their element carries that name.
                st.AddElement(functionParameters.Clone());
            }
        }

        /// <summary>
        /// Called when this filter transitions from state <see cref="ProcessingFilterState.Starting"/> to
        /// <see cref="ProcessingFilterState.Started"/>.
        /// </summary>
        protected override void StartCore()
        {
			base.StartCore();
						
			this.Logger.Info("Start...");

            lock (this.stateLock)
            {
                // From here on, AddProcessingItem accepts items.
                this.SafeState = ProcessingFilterState.Started;
                // The token and grouper are captured in locals, so the consumer keeps using this
                // run's instances after StopCore sets the fields to null.
                var token = this.cancellationTokenSource.Token;
                var groupProcessingItems = this.groupByBounds;
                this.consumer = Task.Factory.StartNew(() =>
                    {
                        // Blocks the consumer task until the queue is completed and drained or the
                        // token is cancelled. Each complete group is handed to StartProcessing on
                        // this task.
                        groupProcessingItems.ConsumeItems(token, this.StartProcessing);
                    }, 
                    token);
            }
        }

        /// <summary>
        /// Called when this filter transitions from state <see cref="ProcessingFilterState.Stopping"/> to
        /// <see cref="ProcessingFilterState.Stopped"/>.
        /// </summary>
        /// <param name="cancelPending">
        /// If <c>true</c>, all unfinished tasks have been cancelled. If <c>false</c>, the filter is dropping
        /// data and waits for all running tasks to be finished.
        /// </param>
        protected override void StopCore(bool cancelPending)
        {
			base.StopCore(cancelPending);
			
			Task[] tasksToWaitFor;
			
            lock (this.stateLock)
            {
                this.SafeState = ProcessingFilterState.Stopped;

                // After this, the consumer processes the items still queued and then leaves
                // ConsumeItems. Groups that are still incomplete are dropped.
                this.groupByBounds.CompleteAdding();

                if (cancelPending)
                {
                    // Cancelling ends the consumer at once, and running processing functions see
                    // the token. Without cancelling, StopCore waits for all queued work to finish.
                    this.cancellationTokenSource.Cancel();
                }

                // Waiting for the consumer first means no new processing task can be added to
                // runningTasks after the snapshot below.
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

				// Takes a snapshot, because finishing tasks remove themselves from runningTasks
				// while they are being waited on.
				tasksToWaitFor = this.runningTasks.ToArray();
				try
				{
				    Task.WaitAll(tasksToWaitFor);
				}
				catch (AggregateException ex)
				{
				    // Cancellations are ignored. Any other exception is rethrown in a new
				    // AggregateException.
				    ex.Handle(x => x is OperationCanceledException);
				}

                // Cleared so the next PrepareStartCore builds fresh instances.
                this.groupByBounds = null;
                this.cancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Adds the specified task to <see cref="runningTasks"/>.
        /// </summary>
        /// <param name="task">The task to add.</param>
        private void AddTask(Task task)
        {
            this.runningTasks.Add(task);
            // The continuation runs however the task ends, so every tracked task is eventually
            // removed and disposed, including cancelled and faulted ones.
            task.ContinueWith(this.RemoveTask);
        }

        /// <summary>
        /// Handles the exception.
        /// </summary>
        /// <param name="obj">The exception to handle or <c>null</c>.</param>
        private void HandleException(Exception obj)
        {
            // Logs null, an OperationCanceledException or an aggregate of only such exceptions at
            // info level, and any other value as an error.
            var aggregateException = obj as AggregateException;
            bool canceled = obj == null
                || obj is OperationCanceledException
                || (aggregateException != null && aggregateException.Flatten().InnerExceptions.All(x => x is OperationCanceledException));
            if (!canceled)
            {
                this.Logger.Error(obj);
            }
            else
            {
				this.Logger.Info("Cancelled.");
            }
        }

        /// <summary>
        /// Called when the task that processes work is done.
        /// </summary>
        /// <param name="t">The <see cref="Task"/>.</param>
        private void OnProcessingDone(Task<IProcessingItem[]> t)
        {
            // A faulted or cancelled processing run delivers nothing. Only a successful run passes
            // its result items downstream, in array order.
            if (t.IsCanceled || t.IsFaulted)
            {
                this.HandleException(t.Exception);
            }
            else
            {
                foreach (var result in t.Result)
                {
					this.DeliverDownStream(result);
                }
            }
			// Disposes the processing task. Its continuation is disposed separately by RemoveTask.
			t.Dispose();
        }

        /// <summary>
        /// Removes the specified task from <see cref="runningTasks"/>.
        /// </summary>
        /// <param name="task">The task to remove.</param>
        private void RemoveTask(Task task)
        {
            lock (this.stateLock)
            {
                if (task.IsCanceled || task.IsFaulted)
                {
                    this.HandleException(task.Exception);
                }

                this.runningTasks.Remove(task);
                task.Dispose();
            }
        }

        /// <summary>
        /// Called by the grouper on the consumer task for each complete group. It only schedules
        /// work and returns, so the consumer can keep reading input.
        /// </summary>
        private void StartProcessing(IProcessingItem[] image, CancellationToken token)
        {
            if (!token.IsCancellationRequested)
            {
                // A new processing function is created per run, in line with the rule that each
                // instance is used once by one task.
                var task1 = Task.Factory.StartNew(() => this.CreateProcessingFunction().Process(image, token), token);
                // The continuation always waits for the processing task to end, so tracking it
                // also covers the processing task; a cancelled run delivers nothing.
                var task2 = task1.ContinueWith(this.OnProcessingDone, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
                // Only the continuation is tracked, so a run counts as running until its results
                // have been delivered.
                this.AddTask(task2);
            }
        }

        private void VerifyAccess()
        {
            if (this.SafeState != ProcessingFilterState.Stopped)
            {
				throw new InvalidOperationException("This operation is only allowed when the filter is in the Stopped state.");
            }
        }

        /// <summary>
        /// Creates a new instance of the processing function this filter applies to its input.
        /// </summary>
        /// <returns>An instance of a class implementing <see cref="IProcessingFunctionTransform"/>.</returns>
        /// <remarks>
        /// The returned instance will only be used by one task, and it will only be invoked once.
        /// </remarks>
        internal abstract IProcessingFunctionTransform CreateProcessingFunction();
    }
}
