/*
 * Pairs images that arrive through AddProcessingItem and turns each pair into one phase-gradient
 * contrast image, which is passed downstream. PrepareStartCore must run before StartCore, because
 * StartCore needs the token source and queue it creates; StartCore then launches a single consumer
 * task that drains the queue and groups items by every image dimension except X, Y and H. Once a
 * group holds two items, a separate task computes the output, and a continuation delivers it or
 * logs the failure; these continuations are tracked in runningTasks, which IsOverLoaded reads.
 * StopCore closes the queue, optionally cancels, and waits for the consumer and all tracked tasks
 * before releasing the queue.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Processing.Primitives;

    /// <summary>
    /// Filter for phase gradient calculation for no phase contrast acquisition.
    /// So useful for R3 and GFP.
    /// </summary>
    [PlugIn(typeof(IProcessingFilter))]
    public class PhaseGradientCalculationFilter : SourceProcessingFilterBase, ITransformProcessingFilter, IFunctionExecuteSite
    {
        #region Fields (4) 

        /// <summary>
        /// Task to consume the queue.
        /// </summary>
        private Task consumer;

        /// <summary>
        /// Used to cancel the consumer task. And also the other processing subtasks.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Collection to take in the units to be processed.
        /// </summary>
        private BlockingCollection<IProcessingItem> inputQueue;

        /// <summary>
        /// Object used for locking.
        /// </summary>
        private readonly object stateLock = new object();

        #endregion Fields 

        #region Constructors (2) 

        /// <summary>
        /// Initializes a new instance of the <see cref="PhaseGradientCalculationFilter"/> class.
        /// </summary>
        /// <param name="name">Filter name</param>
        public PhaseGradientCalculationFilter(string name)
            : base(name)
        {
        }

        #endregion Constructors 

        #region Properties (4) 

        /// <summary>
        /// Gets a value indicating whether the filter is overloaded, see IProcessingFilter
        /// </summary>
        public override bool IsOverLoaded
        {
            // Counts the tracked delivery continuations, one per pair in flight; with
            // MaxNumberOfTasks at 2, a third pending pair makes the filter report overload.
            get { return this.runningTasks.Count > MaxNumberOfTasks; }
        }

        /// <summary>
        /// Gets a value indicating the proposed wait time to reduce the load for the filter, see IProcessingFilter
        /// </summary>
        public int ProposedWaitTime
        {
            get
            {
                if (this.IsOverLoaded)
                {
                    // A fixed 100 is proposed only while overloaded; otherwise the proposal is 0.
                    return 100;
                }
                return 0;
            }
        }

        #endregion Properties 

        #region Methods (18) 

        #region Public Methods (4)

        /// <summary>
        /// See IProcessingFilter.
        /// </summary>
        /// <param name="dataItem">dataItem</param>
        public void AddProcessingItem(IProcessingItem dataItem)
        {
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("AddProcessingItem(): Processing dataItem = {0}", dataItem);
            }

            // StopCore completes, disposes and nulls the queue under the same lock, so items may
            // only be added between PrepareStartCore and StopCore.
            lock (this.stateLock)
            {
                this.inputQueue.Add(dataItem);
            }
        }

        /// <summary>
        /// See IProcessingFilter.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="maximum"></param>
        /// <param name="message"></param>
        public void SetProgress(double current, double maximum, string message)
        {
            // Nothing to do.
        }

        /// <summary>
        /// See IProcessingFilter.
        /// </summary>
        public void Cancel()
        {
        }

        /// <summary>
        /// Gets a value indicating whether a cancel is pending.
        /// </summary>
        public bool CancellationPending { get { return false; } }

        #endregion Public Methods 
        #region Protected Methods (3)

        /// <summary>
        /// See SourceProcessingFilterBase.
        /// </summary>
        protected override void PrepareStartCore()
        {
            base.PrepareStartCore();

            lock (this.stateLock)
            {
                // Each run gets a fresh token source and queue, because the previous queue was
                // completed in StopCore and a completed BlockingCollection accepts no further
                // items.
                this.cancellationTokenSource = new CancellationTokenSource();
                this.inputQueue = new BlockingCollection<IProcessingItem>();
                // References left over from a previous run are dropped, so IsOverLoaded starts
                // again from zero.
                this.runningTasks.Clear();
            }
        }

        /// <summary>
        /// See SourceProcessingFilterBase.
        /// </summary>
        protected override void StartCore()
        {
            Log.Debug("StartCore()");
            base.StartCore();

            lock (this.stateLock)
            {
                // The token is copied to a local, so the consumer keeps this run's token even
                // after StopCore sets the source field to null.
                CancellationToken token = this.cancellationTokenSource.Token;
                // Only one consumer runs, so a single collector sees all items in their arrival
                // order.
                this.consumer = Task.Factory.StartNew(() => this.ConsumeItems(token), token);
            }
        }

        /// <summary>
        /// See SourceProcessingFilterBase.
        /// </summary>
        protected override void StopCore(bool cancelPending)
        {
            base.StopCore(cancelPending);

            lock (this.stateLock)
            {
                // Completing the queue lets GetConsumingEnumerable finish once the remaining items
                // are handed out, so without a cancel the consumer drains the queue and exits on
                // its own.
                this.inputQueue.CompleteAdding();
                if (cancelPending)
                {
                    // Cancelling makes the consumer's enumeration throw OperationCanceledException
                    // and stops new pairs from being scheduled; pairs already running see the same
                    // token.
                    this.cancellationTokenSource.Cancel();
                }

                // Wait for and then dispose the consumer.
                try
                {
                    this.consumer.Wait();
                }
                catch (AggregateException e)
                {
                    e.Handle(x => x is OperationCanceledException);
                }

                // Disposal comes only after Wait, because a Task must be completed before it can
                // be disposed.
                this.consumer.Dispose();
                this.consumer = null;

                // Wait for the still running tasks to be done and then dispose them.
                Task[] tasks = this.runningTasks.ToArray();
                try
                {
                    // Waits on a snapshot of the tracked continuations; waiting for the consumer
                    // first ensures no new continuation is added after the snapshot.
                    Task.WaitAll(tasks);
                }
                catch (AggregateException ex)
                {
                    // Handle ignores cancellations and rethrows any other exception in the
                    // aggregate.
                    ex.Handle(x => x is OperationCanceledException);
                }

                // We have finally to empty and dispose the list.
                this.inputQueue.Dispose();
                // The fields are nulled, so a new run has to go through PrepareStartCore again.
                this.inputQueue = null;

                // Release the cancellation source.
                this.cancellationTokenSource = null;
            }
        }

        #endregion Protected Methods 
        #region Private Methods (11)

        /// <summary>
        /// Gets the dimensions to be compared.
        /// </summary>
        /// <returns>Dimensions to be compared</returns>
        private static ImageDimension[] GetCompareDimensions()
        {
            List<ImageDimension> temp = new List<ImageDimension>();

            // Every enumeration value except Unset and the inner X, Y and H dimensions becomes a
            // grouping key, so two items share a bucket only when they agree on all of these keys.
            Array values = Enum.GetValues(typeof(ImageDimension));
            foreach (ImageDimension d in values)
            {
                if (d == ImageDimension.None)
                {
                    continue;
                }

                // InnerDimensions must already be set here; static initializers run in textual
                // order and it is declared before CompareDimensions, so moving it below that field
                // would leave it null during this call.
                if (InnerDimensions.Contains(d))
                {
                    continue;
                }

                temp.Add(d);
            }

            return temp.ToArray();
        }

        /// <summary>
        /// Creates a new ProcessingItem from a reference ProcessingItem.
        /// </summary>
        /// <param name="referenceItem">Reference item for creation</param>
        /// <returns>Created ProcessingItem</returns>
        private static IProcessingItem CreateProcessingItemFromReference(IProcessingItem referenceItem)
        {
            // Create ImageSubBlock to be the DataBlock of the new ProcessingItem.
            ImageSubBlock subBlock = new ImageSubBlock();
            // Copies everything from the reference block except its pixel data and view, and keeps
            // its pixel type, so the output matches the input image in shape and type.
            subBlock.InitializeFrom(
                referenceItem.DataBlock,
                ImageSubBlockInitializeModes.AllExceptDataAndView,
                referenceItem.DataBlock.PixelType);

            // The H extent is zeroed and marked invalid because the result combines both H
            // positions of the pair rather than belonging to one of them.
            subBlock.Bounds.SizeH = 0;
            subBlock.Bounds.ValidH = false;

            // Create ProcessingItem based on this DataBlock.
            IProcessingItem outputItem = new ProcessingItem()
            {
                DataBlock = subBlock
            };

            return outputItem;
        }

        /// <summary>
        /// Consumes the items in the queue.
        /// </summary>
        /// <param name="token">Token to signal cancellation</param>
        private void ConsumeItems(CancellationToken token)
        {
            try
            {
                // The collector is local to the consumer task, so a bucket still holding one item
                // is dropped when the consumer returns.
                ProcessingItemCollector collector = new ProcessingItemCollector(CompareDimensions);
                foreach (IProcessingItem item in this.inputQueue.GetConsumingEnumerable(token))
                {
                    ReadOnlyCollection<IProcessingItem> bucketCollection = collector.AddItem(item);
                    // A bucket is processed as soon as it holds ExpectedSizeH (2) items and is
                    // then removed from the collector, so it is never processed twice.
                    if (bucketCollection.Count >= ExpectedSizeH)
                    {
                        // ToArray gives the processing task its own array, independent of the
                        // collector's bucket.
                        this.StartProcessing(bucketCollection.ToArray(), token);
                        collector.RemoveBucket(bucketCollection);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Reached when StopCore cancels the token; the consumer then ends quietly instead
                // of faulting.
                Log.Debug("ConsumeItems(): The consumer was stopped.");
            }
            finally
            {
                Log.Debug("ConsumeItems(): Returning from ConsumeItems().");
            }
        }

        /// <summary>
        /// Starts the processing with the items.
        /// </summary>
        /// <param name="items">Items to be processed</param>
        /// <param name="token">Token to signal cancellation</param>
        private void StartProcessing(IProcessingItem[] items, CancellationToken token)
        {
            // No new pair is scheduled once a stop with cancellation has begun.
            if (token.IsCancellationRequested)
            {
                return;
            }

            Task<IProcessingItem> task = Task.Factory.StartNew(() => this.ProcessItems(items, token), token);
            // The continuation runs on the default scheduler and always waits for the processing
            // task to end, so tracking only the continuation also covers the processing task.
            Task afterTask = task.ContinueWith(this.OnProcessingDone, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
            this.AddTask(afterTask);
        }

        /// <summary>
        /// Process the items and generates the output.
        /// </summary>
        /// <param name="items">Items to be processed</param>
        /// <param name="token">Token to signal cancellation</param>
        /// <returns>Generated output item</returns>
        private IProcessingItem ProcessItems(IProcessingItem[] items, CancellationToken token)
        {
            if (items.Length != ExpectedSizeH)
            {
                throw new ArgumentException("The count of items to be processed has to be 2.", "items");
            }

            IProcessingItem itemLeft = items[0];
            IProcessingItem itemRight = items[1];

            Image2d imageLeft;
            Image2d imageRight;

            // Depending, which item is at left or right we have to generate two input images.
            if (itemLeft.Bounds.StartH < itemRight.Bounds.StartH)
            {
                // The item with the smaller StartH always becomes the left input, whatever the
                // arrival order; for StartH values 1 and 0, the second item in the bucket is used
                // as left.
                imageLeft = ProcessingItemUtils.Image2dFromProcessingItem(itemLeft);
                imageRight = ProcessingItemUtils.Image2dFromProcessingItem(itemRight);
            }
            else
            {
                imageLeft = ProcessingItemUtils.Image2dFromProcessingItem(itemRight);
                imageRight = ProcessingItemUtils.Image2dFromProcessingItem(itemLeft);
            }

            // Generate the phase gradient.
            PhaseGradientContrast2d filter = new PhaseGradientContrast2d();
            // The contrast filter reports back through this instance as its execute site.
            filter.ExecuteSite = this;
            filter.UseIpp = true;
            // Integer pixels get Offset 1 and a Factor of half the type's maximum for the valid
            // bits, for example 2047.5 when GetMaxValue yields 4095. Floating-point images use
            // Offset 0 and Factor 1.
            if (PixelHelper.GetIsInteger(imageLeft.PixelType))
            {
                filter.Offset = 1.0f;
                filter.Factor = (float)(0.5 * PixelHelper.GetMaxValue(imageLeft.PixelType, itemLeft.DataBlock.ValidBitsPerPixel));
            }
            else
            {
                filter.Offset = 0.0f;
                filter.Factor = 1.0F;
            }

            filter.InputLeft = imageLeft;
            filter.InputRight = imageRight;

            IProcessingItem outputItem = CreateProcessingItemFromReference(itemLeft);
            // The filter's Output image is built from the new item, and that item is returned for
            // delivery after Execute.
            filter.Output = ProcessingItemUtils.Image2dFromProcessingItem(outputItem);

            filter.Execute();
            return outputItem;
        }

        /// <summary>
        /// Will be called when a single task of the processing is done.
        /// </summary>
        /// <param name="task">Task to finish</param>
        private void OnProcessingDone(Task<IProcessingItem> task)
        {
            // A failed or cancelled pair is only logged, and nothing is delivered for it.
            if (task.IsCanceled || task.IsFaulted)
            {
                this.HandleException("OnProcessingDone()", task.Exception);
            }
            else
            {
                this.DeliverDownStream(task.Result);
            }

            // The processing task has finished by the time its continuation runs, so it can be
            // disposed here.
            task.Dispose();
        }

        /// <summary>
        /// Adds a new task and installs its continuation.
        /// </summary>
        /// <param name="task">Task to be added</param>
        /// <remarks>
        /// Assuming the implicit locking of the SynchronizedCollection.
        /// </remarks>
        private void AddTask(Task task)
        {
            // No lock is taken here because the SynchronizedCollection locks each Add itself.
            this.runningTasks.Add(task);
            // The removal continuation is not tracked and runs however the task ended, so it also
            // logs faults.
            task.ContinueWith(this.RemoveTask);
        }

        /// <summary>
        /// Removes a Task from the list and disposes of it.
        /// </summary>
        /// <param name="task">Task to be removed</param>
        private void RemoveTask(Task task)
        {
            // Removal uses the same lock as StopCore, so removals wait while StopCore holds the
            // lock, takes its snapshot and waits.
            lock (this.stateLock)
            {
                if (task.IsCanceled || task.IsFaulted)
                {
                    HandleException("RemoveTask()", task.Exception);
                }

                this.runningTasks.Remove(task);
                task.Dispose();
            }
        }

        /// <summary>
        /// Handles a possible Exception.
        /// </summary>
        /// <param name="methodName">Name of the calling method</param>
        /// <param name="exception">Exception to be handled</param>
        private void HandleException(string methodName, Exception exception)
        {
            AggregateException aggregate = exception as AggregateException;
            bool canceled = exception == null
                || exception is OperationCanceledException
                || (aggregate != null && aggregate.Flatten().InnerExceptions.All(x => x is OperationCanceledException));
            // Cancellation is logged at debug level and every other exception as an error.
            if (!canceled)
            {
                Log.ErrorFormat("{0}: Exception: {1}", methodName, exception);
            }
            else
            {
                Log.DebugFormat("{0}: The processing was canceled.", methodName);
            }
        }

        #endregion Private Methods 

        #endregion Methods 

        #region Fields (4) 

        /// <summary>
        /// Logger to be used.
        /// </summary>
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(PhaseGradientCalculationFilter));

        /// <summary>
        /// Maximum number of tasks to be run in parallel.
        /// </summary>
        private const int MaxNumberOfTasks = 2;

        /// <summary>
        /// Dimensions not to be compared. Tile dimensions are managed outside.
        /// </summary>
        private static readonly ImageDimension[] InnerDimensions = new ImageDimension[] { ImageDimension.X, ImageDimension.Y, ImageDimension.H };

        /// <summary>
        /// Expected size in H dimension.
        /// </summary>
        private const int ExpectedSizeH = 2;

        /// <summary>
        /// Dimensions to be compared.
        /// </summary>
        private static readonly ImageDimension[] CompareDimensions = GetCompareDimensions();

        /// <summary>
        /// Tasks, running in the filter.
        /// </summary>
        /// <remarks>
        /// This is, of course, a candidate to remove if one uses the TPL features but is
        /// useful to take a look at what is running. Note, that SynchronizedCollection is used for
        /// this, so access has not to be locked.
        /// </remarks>
        private readonly SynchronizedCollection<Task> runningTasks = new SynchronizedCollection<Task>();

        #endregion Fields 
    }
}
