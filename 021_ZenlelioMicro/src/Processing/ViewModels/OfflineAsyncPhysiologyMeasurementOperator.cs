/*
 * Runs region-of-interest measurements over a time range of an image series on thread-pool
 * threads, queuing the requests and merging them. Each request becomes an AsyncMeasurment held in
 * a queue. StartNextOperation starts the first entry that is not active, and its completion is
 * posted back to the synchronization context captured when the entry was created. There
 * OnMeasurementCompleted removes the entry and starts the next one, so normally only one entry
 * runs at a time. A new request with the same time range and callback as a queued one absorbs that
 * entry's ROIs and cancels it. While measuring, the worker raises chart updates about every tenth
 * time point and one table update at the end, and it reports progress through a job that can be
 * cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// Offline operator: every time point of the requested range is measured in a loop on a worker
    /// thread, and the queue, merging and completion handling are kept here.
    /// </summary>
    public class OfflineAsyncPhysiologyMeasurementOperator : PhysiologyMeasurementOperator
    {
        #region Member

        /// <summary>
        /// Upper bound on the number of chart updates one measurement run aims for; it only limits
        /// the divisor used when the update interval is derived.
        /// </summary>
        private const int MaxUpdateCount = 20;
        /// <summary>
        /// Lower bound on the number of measured time points between chart updates, unless the
        /// whole range is shorter.
        /// </summary>
        private const int MinUpdateInterval = 10;
        /// <summary>
        /// Queue of pending and running measurements; an entry leaves when its completion is
        /// handled or when a newer request merges it away.
        /// </summary>
        private List<AsyncMeasurment> asyncMeasurements = new List<AsyncMeasurment>();

        #endregion

        #region Override methods

        /// <summary>
        /// Only forwards; the queuing and merging happen in MakeOfflineMeasurementAsync.
        /// </summary>
        protected override void MakeMeasurementAsyncCore(IList<GraphicElement> referenceRois, ImageDimensionRange timeRange, AsyncCallback callback = null)
        {
            MakeOfflineMeasurementAsync(referenceRois, timeRange, callback);
        }

        protected override void UpdateMesurementDisplayAsyncCore()
        {
            // Creating the operation here captures the current synchronization context, so
            // OnDisplayCompleted later runs on the thread that asked for the update.
            AsyncOperation updateOperation = AsyncOperationManager.CreateOperation(null);
            var async = new AsyncUpdateMesurementDisplayDelegate(this.UpdateMesurementDisplayAsync);
            // The delegate's BeginInvoke runs UpdateMesurementDisplayAsync on a thread-pool
            // thread, with EndInvoke as its AsyncCallback and no state.
            async.BeginInvoke(updateOperation, async.EndInvoke, null);
        }

        protected override void OnRatioReferenceImageChanged()
        {
            // The old reference values are cleared before remeasuring, so values from the previous
            // reference image can't remain beside the new ones.
            base.OnRatioReferenceImageChanged();
            this.ClearRatioReferenceImageMeasurements();
            this.RemeasureRatioReferenceImage();
        }

        #endregion

        #region Private methods

        private void UpdateMesurementDisplayAsync(AsyncOperation asyncOperation)
        {
            try
            {
                // Set on the worker thread and cleared again only in OnDisplayCompleted, on the
                // captured context.
                IsUpdatePending = true;
                UpdateMesurementDisplay();
            }
            catch (Exception ex)
            {
                LocalEventLog.Instance.Add(LocalEventType.Error, ex);
            }
            finally
            {
                // In a finally block so that IsUpdatePending is reset even when
                // UpdateMesurementDisplay throws; OnDisplayCompleted ignores the event args it
                // receives.
                asyncOperation.PostOperationCompleted(OnDisplayCompleted, new RunWorkerCompletedEventArgs(null, null, false));
            }
        }

        private void OnDisplayCompleted(object arg)
        {
             // Runs on the context captured in UpdateMesurementDisplayAsyncCore.
             IsUpdatePending = false;
        }

        private void OnMeasurementCompleted(object arg)
        {
            // Runs on the context captured when the finished AsyncMeasurment was created, after
            // its worker posted completion.
            IsUpdatePending = false;

            // Remove measurement from count
            var workerEvent = arg as RunWorkerCompletedEventArgs;
            if (workerEvent != null)
            {
                // Result carries the finished AsyncMeasurment itself, because its worker builds
                // RunWorkerCompletedEventArgs with this as the result.
                var measurementInfo = workerEvent.Result as AsyncMeasurment;
                // Removed only if still present.
                if (this.asyncMeasurements.Contains(measurementInfo))
                {
                    asyncMeasurements.Remove(measurementInfo);
                 }
            }
            // Called even when the entry was already gone, so queued work keeps moving after every
            // completion.
            this.StartNextOperation();
        }

        #endregion

        /// <summary>
        /// Clears the ratio reference image measurements.
        /// </summary>
        private void ClearRatioReferenceImageMeasurements()
        {
            // Each storage is checked for null on its own; the recorder below is cleared either
            // way.
            if (this.MeasurementData != null)
            {
                if (this.MeasurementData.ReferenceImageMeasurementsStorage != null)
                {
                    this.MeasurementData.ReferenceImageMeasurementsStorage.ChannelRoisMeasurements.Clear();
                }

                if (this.MeasurementData.RatioMeasurementsStorage != null)
                {
                    this.MeasurementData.RatioMeasurementsStorage.RoiFeaturesMeasurements.Clear();
                }
            }

            // Cleared even when MeasurementData is null.
            this.ReferenceImageMeasurementRecorder.InteractiveMeasurementStorage.Records.Clear();
        }
	
        /// <summary>
        /// Remeasures the ratio reference image.
        /// </summary>
        private void RemeasureRatioReferenceImage()
        {
            // Collects the elements of the measure-usage layers, minus those listed in the
            // time-series storage's InvalidRois.
            List<GraphicElement> referenceRois = PhysiologyHelper.GetValidElementsFromSubsetLayers(
                this.ImageData.Metadata.MetadataNodes,
                PhysiologyHelper.MeasureLayerUsage,
                this.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois);

            // Passes only the ROIs; this overload takes no time index or channel range, unlike the
            // one the worker loop calls.
            this.MeasureReferenceImage(referenceRois);
        }

        /// <summary>
        /// Makes the offline measurement async.
        /// </summary>
        /// <param name="referenceRois">The reference rois.</param>
        /// <param name="timeRange">The time range.</param>
        /// <param name="callback">The callback.</param>
        private void MakeOfflineMeasurementAsync(
           IList<GraphicElement> referenceRois, ImageDimensionRange timeRange, AsyncCallback callback = null)
        {
            // Create and Merge with existing operations
            this.CreateAndMergeWithExistingOperations(referenceRois, timeRange, callback);

            // Start processing
            if (!this.HasActiveOperation())
            {
                // Runs only when no entry is active. If one is running, the new entry waits until
                // that entry's completion reaches OnMeasurementCompleted.
                this.StartNextOperation();
            }
        }

        /// <summary>
        /// Determines whether this instance has active operation.
        /// </summary>
        /// <returns>
        /// A value indicating whether this instance has active operation.
        /// </returns>
        private bool HasActiveOperation()
        {
           // Linear scan; true as soon as any queued entry has IsActive set by Apply.
           foreach (AsyncMeasurment measurement in this.asyncMeasurements)
           {
              if (measurement.IsActive)
              {
                 return true;
              }
           }

           return false;
        }

        /// <summary>
        /// Creates the operation.
        /// </summary>
        /// <param name="referenceRois">The reference rois.</param>
        /// <param name="timeRange">The time range.</param>
        /// <param name="callback">The callback.</param>
        /// <returns>
        /// Create the new operation info.
        /// </returns>
        private AsyncMeasurment CreateOperation(IList<GraphicElement> referenceRois, ImageDimensionRange timeRange, AsyncCallback callback = null)
        {
            // A fresh Guid is the user state, so every AsyncOperation is distinct.
            Guid operationId = Guid.NewGuid();
            // Captures the caller's synchronization context; the entry's completion is posted back
            // to it.
            AsyncOperation asyncOperation = AsyncOperationManager.CreateOperation(operationId);
            // Links the entry's completion to this operator, so the queue is updated once the
            // entry finishes.
            var measurement = new AsyncMeasurment(this, asyncOperation, referenceRois, timeRange, callback)
            {
                OnMeasurementCompleted = this.OnMeasurementCompleted
            };

            return measurement;
        }

        /// <summary>
        /// Starts the next operation.
        /// </summary>
        private void StartNextOperation()
        {
           // An empty queue means there is nothing to start.
           if (this.asyncMeasurements.Count == 0)
           {
              return;
           }

           // Starts at most one entry, the first in queue order that is not active.
           foreach (AsyncMeasurment measurementInfo in this.asyncMeasurements)
           {
              if (!measurementInfo.IsActive)
              {
                 // Set before Apply. OnMeasurementCompleted clears it even when Apply declines to
                 // run an entry that was already applied once.
                 this.IsUpdatePending = true;
                 measurementInfo.Apply();
                 break;
              }
           }
        }

        /// <summary>
        /// Creates the new operation and merge with existing operations.
        /// </summary>
        /// <param name="referenceRois">The reference rois.</param>
        /// <param name="timeRange">The time range.</param>
        /// <param name="callback">The callback.</param>
        /// <returns>
        /// Create the new operation info.
        /// </returns>
        private AsyncMeasurment CreateAndMergeWithExistingOperations(IList<GraphicElement> referenceRois, ImageDimensionRange timeRange, AsyncCallback callback = null)
        {
           // The caller's list is copied, so ROIs merged in below are added to this operation's
           // own list and never to the caller's.
           var rois = new List<GraphicElement>();

           if (referenceRois != null)
           {
              foreach (GraphicElement roi in referenceRois)
              {
                 rois.Add(roi);
              }
           }

           // The new entry holds the copied list as its ReferenceRois, so the merge loop below
           // grows it in place.
           AsyncMeasurment measurementInfo = this.CreateOperation(rois, timeRange, callback);

           // Merge the parameters from the operations which haven't been started.
           List<AsyncMeasurment> existingOperations = this.FindExistingOperations(rois, timeRange, callback);
           if (existingOperations.Count > 0)
           {
              // Names are collected from the request's own ROIs to skip duplicates by UniqueName.
              List<string> existingRois = PhysiologyHelper.GetElementsNames(referenceRois);

              foreach (AsyncMeasurment operationInfo in existingOperations)
              {
                 foreach (GraphicElement roi in operationInfo.ReferenceRois)
                 {
                    // Example: a new request for {A, B} and a queued entry for {B, C} over the
                    // same range give one entry for {A, B, C}; the queued entry is cancelled and
                    // dropped.
                    if (!existingRois.Contains(roi.UniqueName))
                    {
                       existingRois.Add(roi.UniqueName);
                       measurementInfo.ReferenceRois.Add(roi);
                    }
                 }

                 // Remove this for next operation
                 operationInfo.Cancel();
                 this.asyncMeasurements.Remove(operationInfo);
              }
           }

           // Add new operation
           this.asyncMeasurements.Add(measurementInfo);

           // Its caller ignores the returned entry.
           return measurementInfo;
        }

        /// <summary>
        /// Finds the existing operation info.
        /// </summary>
        /// <param name="referenceRois">The reference rois.</param>
        /// <param name="timeRange">The time range.</param>
        /// <param name="callback">The callback.</param>
        /// <returns>
        /// The operation info.
        /// </returns>
        private List<AsyncMeasurment> FindExistingOperations(IList<GraphicElement> referenceRois, ImageDimensionRange timeRange, AsyncCallback callback = null)
        {
           // Collects every queued entry that is not active and whose time range and callback
           // both equal the new request's.
           var operationInfos = new List<AsyncMeasurment>();
           foreach (AsyncMeasurment measurementInfo in this.asyncMeasurements)
           {
              // TimeRange uses Equals; the callbacks are compared with the delegate equality
              // operator, so a null callback matches only another null callback.
              if (measurementInfo.TimeRange.Equals(timeRange) && measurementInfo.Callback == callback && !measurementInfo.IsActive)
              {
                 operationInfos.Add(measurementInfo);
              }
           }

           return operationInfos;
        }

        /// <summary>
        /// Async
        /// </summary>
        private delegate void AsyncUpdateMesurementDisplayDelegate(AsyncOperation asyncOperation);

        /// <summary>
        /// Processor Info
        /// </summary>
        private class AsyncMeasurment
        {
           /// <summary>
           /// Lock held for the whole background run of this entry.
           /// </summary>
           private readonly object syncObject = new object();
           /// <summary>
           /// Counts calls to Apply through IsEnabled.
           /// </summary>
           private int count;

           /// <summary>
           /// Initializes a new instance of the <see cref="AsyncMeasurment"/> class.
           /// </summary>
           /// <param name="measurementOperator">The measurement operator.</param>
           /// <param name="asyncOperation">The async operation.</param>
           /// <param name="referenceRois">The reference rois.</param>
           /// <param name="timeRange">The time range.</param>
           /// <param name="callback">The callback.</param>
           public AsyncMeasurment(
              PhysiologyMeasurementOperator measurementOperator,
              AsyncOperation asyncOperation, IList<GraphicElement> referenceRois,
              ImageDimensionRange timeRange,
              AsyncCallback callback)
           {
              this.MeasurementOperator = measurementOperator;
              this.AsyncOperation = asyncOperation;
              // Keeps the list as given; CreateAndMergeWithExistingOperations relies on this to
              // add merged ROIs to it.
              this.ReferenceRois = referenceRois;
              this.TimeRange = timeRange;
              this.Callback = callback;
           }

           /// <summary>
           /// Gets or sets the measurement operator.
           /// </summary>
           /// <value>The measurement operator.</value>
           public PhysiologyMeasurementOperator MeasurementOperator { get; set; }

           /// <summary>
           /// Gets or sets the async operation.
           /// </summary>
           /// <value>
           /// The async operation.
           /// </value>
           public AsyncOperation AsyncOperation { get; set; }

           /// <summary>
           /// Gets or sets the reference rois.
           /// </summary>
           /// <value>
           /// The reference rois.
           /// </value>
           public IList<GraphicElement> ReferenceRois { get; set; }

           /// <summary>
           /// Gets or sets the time range.
           /// </summary>
           /// <value>
           /// The time range.
           /// </value>
           public ImageDimensionRange TimeRange { get; set; }

           /// <summary>
           /// Gets or sets the callback.
           /// </summary>
           /// <value>
           /// The callback.
           /// </value>
           public AsyncCallback Callback { get; set; }

           /// <summary>
           /// Gets or sets a value indicating whether this instance is active.
           /// </summary>
           /// <value>
           /// A value indicating whether this instance is active.
           /// </value>
           public bool IsActive { get; set; }

           /// <summary>
           /// Gets or sets the measurement completed.
           /// </summary>
           /// <value>
           /// The measurement completed.
           /// </value>
           public SendOrPostCallback OnMeasurementCompleted { get; set; }

           /// <summary>
           /// Gets or sets a value indicating whether this instance is cancelling.
           /// </summary>
           /// <value>
           /// A value indicating whether this instance is cancelling.
           /// </value>
           public bool IsCancelling { get; set; }

           /// <summary>
           /// Gets or sets a value indicating whether this instance is operation completed.
           /// </summary>
           /// <value>
           /// A value indicating whether this instance is operation completed.
           /// </value>
           private bool IsOperationCompleted { get; set; }

           /// <summary>
           /// Applies this instance.
           /// </summary>
           public void Apply()
           {
              // Apply runs only on its first call; later calls return without doing anything.
              if (!this.IsEnabled())
              {
                 return;
              }

              // Marked active before the background call starts, so HasActiveOperation and
              // StartNextOperation see it at once, and so the completion check in the worker
              // succeeds.
              this.IsActive = true;
              var asyncExecute = new AsyncMeasureOfflineDelegate(this.MakeOfflineMeasurementAsync);
              // The stored Callback is passed as BeginInvoke's AsyncCallback, so it is invoked on
              // the worker thread after the measurement returns, apart from the completion posted
              // to the captured context.
              asyncExecute.BeginInvoke(
                  this.AsyncOperation,
                  this.ReferenceRois,
                  this.TimeRange,
                  this.Callback, null);
           }

           /// <summary>
           /// Cancels this instance.
           /// </summary>
           public void Cancel()
           {
              // Only sets the flag; the worker loop checks it once per time point, and the table
              // update is skipped when it is set.
              IsCancelling = true;
           }

           /// <summary>
           /// Determines whether this instance is enabled.
           /// </summary>
           /// <returns>
           /// A value indicating whether this instance is enabled.
           /// </returns>
           private bool IsEnabled()
           {
              // The first call makes count 1 and returns true; a second call makes it 2 and
              // returns false.
              this.count++;
              return this.count < 2;
           }

           #region Async invoke method

           /// <summary>
           /// Process images in async
           /// </summary>
           private delegate void AsyncMeasureOfflineDelegate(
              AsyncOperation asyncOperation, IList<GraphicElement> referenceRois, ImageDimensionRange timeRange);

           #endregion

           #region Private methods

           /// <summary>
           /// Makes the offline measurement async.
           /// </summary>
           /// <param name="asyncOperation">The async operation.</param>
           /// <param name="referenceRois">The reference rois.</param>
           /// <param name="timeRange">The time range.</param>
           private void MakeOfflineMeasurementAsync(
                 AsyncOperation asyncOperation, IList<GraphicElement> referenceRois, ImageDimensionRange timeRange)
            {
                // Per-instance lock; it keeps runs of this entry from overlapping but does not
                // serialize separate entries.
                lock (this.syncObject)
                {
                    try
                    {
                        // May return early without measuring; the finally block still posts
                        // completion so the queue moves on.
                        this.MakeOfflineMeasurement(referenceRois, timeRange);
                    }
                    finally
                    {
                        // Completion is posted only once and only for an entry started through
                        // Apply.
                        if (this.IsActive && !this.IsOperationCompleted)
                        {
                            this.IsOperationCompleted = true;
                            // An AsyncOperation accepts only one PostOperationCompleted, which the
                            // flag enforces; this is the Result that OnMeasurementCompleted reads.
                            asyncOperation.PostOperationCompleted(
                                this.OnCompleted, 
                                new RunWorkerCompletedEventArgs(this, null, false));
                        }
                    }
                }
            }

           /// <summary>
           /// The call back of the async
           /// </summary>
           /// <param name="arg">
           /// The argument.
           /// </param>
           private void OnCompleted(object arg)
           {
              // The operator's handler runs before IsActive is cleared; by then it has already
              // removed this entry from the queue.
              if (this.OnMeasurementCompleted != null)
              {
                 this.OnMeasurementCompleted(arg);
              }

              // Cleared on the captured context, after the handler has finished.
              this.IsActive = false;
           }

           /// <summary>
           /// Makes the offline measurement.
           /// </summary>
           /// <param name="referenceRois">The reference rois.</param>
           /// <param name="timeRange">The time range.</param>
           private void MakeOfflineMeasurement(IList<GraphicElement> referenceRois, ImageDimensionRange timeRange)
           {
              // Nothing is measured without image data, or with a range that is not along the time
              // dimension.
              if (this.MeasurementOperator.ImageData == null ||
                 timeRange == null || 
                 timeRange.Dimension != ImageDimension.T)
              {
                 return;
              }

              // Timing
              var section = new TimingSection(this, 1, "MakeOfflineMeasurement");

              // Do the measurement.
              ProgressJob processJob = null;
              try
              {
                 // Prepare data for measurement
                 List<SubsetBounds> subBlocksBounds = 
                    PhysiologyHelper.GetImageSubBlocksBounds(this.MeasurementOperator.ImageData);

                 var channelRange = new ImageDimensionRange(
                    ImageDimension.C, this.MeasurementOperator.ImageData.Bounds.StartC, 
                    this.MeasurementOperator.ImageData.Bounds.SizeC);
                 
                 // Add progress job
                 int count = 1;
                 // Progress starts at one step: for 100 time points the job first reports 1
                 // percent.
                 double total = timeRange.Size;
                 double progress = count / total;

                 // The lambdas capture the local progress variable, so the job reads later values;
                 // its cancel action sets IsCancelling, which the loop checks.
                 processJob = ProgressJob.Create(
                     () => (100.0 * progress),
                     () => null,
                     () => { IsCancelling = true; });

                 processJob.Name = "TimeSeriesMeasurement";
                 processJob.Message = "Time Series Measurement";
                 // The job is registered globally, so it must be removed both after the loop and
                 // in the finally block.
                 ApplicationJobManager.Instance.Add(processJob);

                 // Background element names come from the background-usage layers with no bounds;
                 // they are attached to every update below.
                 var backgroundRoisNames = PhysiologyHelper.GetBackgroundElementsNamesFrom(
                     PhysiologyHelper.GetSubsetLayers(
                        this.MeasurementOperator.SubsetMetadataNodes, PhysiologyHelper.BackgroundLayerUsage, null));

                 PhysiologyHelper.RemoveInvalidRois(
                     this.MeasurementOperator.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois,
                     backgroundRoisNames);

                 // Prepare for updating the chart display.
                 int step = Math.Min(MaxUpdateCount, timeRange.Size);
                 // Examples: 100 points give step 20 and interval max(10, 5) = 10; 1000 points
                 // give interval 50; 5 points give min(5, 10) = 5, one update at the end.
                 int interval = Math.Min(timeRange.Size, Math.Max(MinUpdateInterval, timeRange.Size / step));
                 // Placeholder; it is only read after an update branch has replaced it.
                 var displayRange = new ImageDimensionRange(ImageDimension.T, 0, 0);

                 SubsetBounds baseBounds = this.MeasurementOperator.ImageData.Bounds;

                 // Start measurement
                 int startTimeIndex = timeRange.Start;
                 int sourceTimeIndex = -1;
                 // Absolute time indexes from Start up to Start + Size - 1.
                 for (
                     int i = startTimeIndex, end = startTimeIndex + timeRange.Size;
                     i < end;
                     i++)
                 {
                    // Checked before each time point, so a cancel takes effect between points, not
                    // in the middle of one.
                    if (IsCancelling)
                    {
                       break;
                    }

                    // Create the time point bounds.
                    SubsetBounds bounds = baseBounds.Clone();
                    // Cloned bounds narrowed to the single time point i, all other dimensions
                    // kept.
                    bounds.SetStart(ImageDimension.T, i);
                    bounds.SetSize(ImageDimension.T, 1);

                    // Template Change: Calling GetSubsetLayers with Subsetbounds
                    GraphicLayerCollection layers = PhysiologyHelper.GetSubsetLayers(
                        this.MeasurementOperator.SubsetMetadataNodes, 
                        PhysiologyHelper.InterestLayerUsages, bounds);

                    // Skipped points bypass the count++ below, so the update cadence counts
                    // measured points rather than indexes.
                    if (layers == null || layers.Count < 1)
                    {
                        continue;
                    }

                    // ROIs present at this time point, then filtered by the storage's invalid list
                    // and the reference ROIs.
                    var measureRois = layers.GetAllElements();
                    PhysiologyHelper.RemoveInvalidRois(
                        this.MeasurementOperator.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois, 
                        referenceRois, measureRois);
                       
                    if (measureRois == null || measureRois.Count < 1)
                    {
                        continue;
                    }

                    // Get Background elements
                    var backgroundElementNames = PhysiologyHelper.GetBackgroundElementsNamesFrom(layers);
                    PhysiologyHelper.RemoveInvalidRois(
                        MeasurementOperator.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois, 
                        backgroundElementNames);

                    // Measure the channels
                    MeasurementOperator.MeasureChannelsImages(i, channelRange, subBlocksBounds, baseBounds, measureRois);

                    // Background and reference values are measured only at the first measured
                    // point; every later point receives copies of them.
                    if (sourceTimeIndex < 0)
                    {
                        sourceTimeIndex = i;
                        MeasurementOperator.MeasureBackgroundImage(i, channelRange, measureRois);
                        MeasurementOperator.MeasureReferenceImage(i, channelRange, measureRois);
                    }
                    else
                    {
                        // Set same measure data to save time
                        CopyLastMeasurementValue(MeasurementOperator.MeasurementData.BackgroundImageMeasurementsStorage, 
                            sourceTimeIndex, i, channelRange, measureRois);
                        CopyLastMeasurementValue(MeasurementOperator.MeasurementData.ReferenceImageMeasurementsStorage, 
                            sourceTimeIndex, i, channelRange, measureRois);
                    }

                    // Fire event to update the chart display for measuring part of data.
                    bool update = false;
                    // Post-increment: the first measured point tests 1, so with interval 10 the
                    // tenth measured point triggers an update, and count is then 11.
                    if (count++ % interval == 0)
                    {
                        update = true;
                        if (i == end - 1)
                        {
                            // Last point landing on the cadence: with start 0, 100 points and
                            // interval 10, i = 99 gives start 89 and size 11, so the range runs
                            // through 99.
                            displayRange = new ImageDimensionRange(
                                ImageDimension.T, Math.Max(0, i - interval), interval + 1);
                        }
                        else
                        {
                            displayRange = new ImageDimensionRange(
                                ImageDimension.T, Math.Max(0, i - interval + 1), interval);
                        }
                    }
                    else if (i == end - 1)
                    {
                        // The last time point
                        update = true;
                        // Last point off the cadence: with start 0, 25 points and interval 10, i =
                        // 24 gives reset 4, start 20, size 5, so points 20 to 24 are shown.
                        int reset = (i - startTimeIndex) % interval;
                        int startIndex = Math.Max(0, i - reset);

                        displayRange = new ImageDimensionRange(
                           ImageDimension.T, startIndex, Math.Max(1, reset + 1));
                    }

                    // Update the measurement display When current measuring is completd to update the display.
                    if (update)
                    {
                        // Keep the Size of displayRange and timeRange the same or the displayRange 
                        // is part of the timeRange.
                        displayRange.Size = Math.Min(displayRange.Size, timeRange.Size);

                        // Fire event notify the measurement data has been changed
                        MeasurementOperator.MeasurementData.MeasureRois = GetMeasureRois(measureRois, referenceRois);
                        MeasurementOperator.MeasurementData.BackgroundRoisNames = backgroundRoisNames;
                        // Raised on the worker thread, not through the AsyncOperation, so handlers
                        // run off the captured context; the measured ROIs are merged with the
                        // reference ROIs.
                        MeasurementOperator.OnMeasurementChanged(
                            this,
                            new MeasurementChangedEventArgs(
                              MeasurementChangedAction.Update,
                              MeasurementOperator.MeasurementData,
                              channelRange,
                              displayRange,
                              DataUpdateMode.Chart));

                        // Update for the Progress
                        progress = Math.Min(1.0, count / total);
                    }
                 }

                 // Removed once the loop ends, whether or not it was cancelled.
                 ApplicationJobManager.Instance.Remove(processJob);

                 // Only when to complete the measurement the measurement data will be recorded.
                 if (!IsCancelling)
                 {
                    // The full range goes to the table only when the run was not cancelled, and
                    // MeasureRois is reset to the reference ROIs alone.
                    MeasurementOperator.MeasurementData.MeasureRois = referenceRois;
                    MeasurementOperator.MeasurementData.BackgroundRoisNames = backgroundRoisNames;
                    MeasurementOperator.OnMeasurementChanged(
                       this,
                       new MeasurementChangedEventArgs(
                         MeasurementChangedAction.Update,
                         MeasurementOperator.MeasurementData,
                         channelRange,
                         timeRange,
                         DataUpdateMode.Table));
                 }
              }
              finally
              {
                 // Remove the progress job
                 IList<ProgressJob> jobs = ApplicationJobManager.Instance.GetJobs();
                 // The job may already be gone after a normal run; this removes it when an
                 // exception skipped the removal above.
                 if (jobs.Contains(processJob))
                 {
                    ApplicationJobManager.Instance.Remove(processJob);
                 }
              }

              // Capture the section
              section.Stop();
           }

           /// <summary>
           /// Copies the last measurement value.
           /// </summary>
           /// <param name="storage">The storage. </param>
           /// <param name="lastTimePoint">
           /// The last Time point.
           /// </param>
           /// <param name="currentTimePoint">
           /// The current Time point.
           /// </param>
           /// <param name="channelRange">The C range. </param>
           /// <param name="rois">The rois.</param>
           private void CopyLastMeasurementValue(
               ChannelRoisMeasurementsStorage storage, 
               int lastTimePoint, int currentTimePoint, 
               ImageDimensionRange channelRange, IList<GraphicElement> rois)
            {
                // Nothing is copied for a missing storage or channel range, or for no ROIs.
                if (storage == null || channelRange == null || rois == null || rois.Count == 0)
                {
                    return;
                }

                var section = new TimingSection(this, 2, "CopyLastMeasurementValue");

                // Walks every channel index in the range, then every ROI and every feature name of
                // the operator.
                int startIndex = channelRange.Start;
                for (int i = startIndex, end = startIndex + channelRange.Size; i < end; i++)
                {
                    foreach (GraphicElement roi in rois)
                    {
                        foreach (string featureName in MeasurementOperator.FeatureNames)
                        {
                            // Get the last value in last time.
                            object value = storage.GetMeasurementValue(i, roi.UniqueName, featureName, lastTimePoint);

                            // Copy this value to current time
                            if (value != null)
                            {
                                // Only values found at the source time point are written; channel,
                                // ROI and feature are kept, and only the time index changes.
                                storage.AddMeasurementValue(value, i, roi.UniqueName, featureName, currentTimePoint);
                            }
                        }
                    }
                }

                section.Stop();
            }

            /// <summary>
            /// Gets the measure rois.
            /// </summary>
            /// <param name="subsetRois">The subset rois.</param>
            /// <param name="referenceRois">The reference rois.</param>
            /// <returns>
            /// Get the measure rois.
            /// </returns>
            private List<GraphicElement> GetMeasureRois(
                IList<GraphicElement> subsetRois, IList<GraphicElement> referenceRois)
           {
              // Subset ROIs come first in order; reference ROIs are appended after them.
              var rois = new List<GraphicElement>();

              if (subsetRois != null)
              {
                 foreach (GraphicElement roi in subsetRois)
                 {
                    rois.Add(roi);
                 }
              }

              if (referenceRois != null)
              {
                 foreach (GraphicElement roi in referenceRois)
                 {
                    // Duplicates are decided by List.Contains, so by Equals on the elements and
                    // not by UniqueName as in the merge above.
                    if (!rois.Contains(roi))
                    {
                       rois.Add(roi);
                    }
                 }
              }

              // A new list is always returned, empty when both inputs are null.
              return rois;
           }

           #endregion
        }
    }
}
