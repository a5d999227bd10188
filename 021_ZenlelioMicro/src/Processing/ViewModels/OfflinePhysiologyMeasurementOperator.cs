/*
 * Measures interest regions over a range of time points on a background thread and reports the
 * results in batches. A request captures an AsyncOperation on the calling thread, runs the
 * measurement on a pool thread under a lock, and posts completion back to clear IsUpdatePending.
 * Each time point has its ROIs filtered and is measured across all channels. Background and
 * reference values are measured only at the first measured point and copied to later ones. A
 * progress job reflects the loop and can set the cancel flag, chart updates are raised every few
 * time points, and one table update follows the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading;

using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// Replaces the asynchronous measurement and display refresh of the base operator with
    /// thread-pool workers that report completion through AsyncOperation.
    /// </summary>
    public class OfflinePhysiologyMeasurementOperator : PhysiologyMeasurementOperator
    {
        protected override void MakeMeasurementCore()
        {
            base.MakeMeasurementCore();
        }

        /// <summary>
        /// Sends every asynchronous measurement request to the offline path; referenceRois decide
        /// which ROIs are filtered and reported with each update.
        /// </summary>
        protected override void MakeMeasurementAsyncCore(IList<Graphics.GraphicElement> referenceRois, Imaging.ImageDimensionRange timeRange, AsyncCallback callback = null)
        {
            MakeOfflineMeasurementAsync(referenceRois, timeRange, callback);
        }

        protected override void UpdateMesurementDisplayAsyncCore()
        {
            // retrieves the AsyncOperation for the current thread
            AsyncOperation asyncOp = AsyncOperationManager.CreateOperation(null);

            // starts the asynchronous operation
            AsyncUpdateMesurementDisplayDelegate worker = new AsyncUpdateMesurementDisplayDelegate(UpdateMesurementDisplayAsync);
            // The delegate's BeginInvoke runs UpdateMesurementDisplayAsync on a thread pool
            // thread, and this call returns at once.
            worker.BeginInvoke(asyncOp, worker.EndInvoke, null);
        }

        /// <summary>
        /// Lock held for a whole offline measurement run, so a second request waits until the first
        /// finishes rather than both writing the storages at once.
        /// </summary>
        private readonly object syncObject = new object();
        /// <summary>
        /// Signature that BeginInvoke uses to run the display refresh worker.
        /// </summary>
        private delegate void AsyncUpdateMesurementDisplayDelegate(AsyncOperation asyncOperation);
        /// <summary>
        /// Signature that BeginInvoke uses to run the measurement worker; it carries the
        /// AsyncOperation that was captured on the calling thread.
        /// </summary>
        private delegate void AsyncMeasureOfflineDelegate(AsyncOperation asyncOperation,
                                                        IList<Graphics.GraphicElement> referenceRois,
                                                        Imaging.ImageDimensionRange timeRange);

        /// <summary>
        /// The stored reference and ratio values are cleared before remeasuring, so values from the
        /// old reference image never mix with the new ones.
        /// </summary>
        protected override void OnRatioReferenceImageChanged()
        {
            base.OnRatioReferenceImageChanged();
            lock (syncObject)
            {
                ClearRatioReferenceImageMeasurements();
                RemeasureRatioReferenceImage();
            }
        }

        private void MakeOfflineMeasurementAsync(IList<Graphics.GraphicElement> referenceRois, 
                                                Imaging.ImageDimensionRange timeRange,
                                                AsyncCallback callback = null)
        {
            // retrieves the AsyncOperation for the current thread
            AsyncOperation asyncOp = AsyncOperationManager.CreateOperation(null);

            // starts the asynchronous operation
            AsyncMeasureOfflineDelegate worker = new AsyncMeasureOfflineDelegate(MakeOfflineMeasurementAsync);
            // The optional callback is passed to BeginInvoke, so it runs when the worker delegate
            // finishes.
            worker.BeginInvoke(asyncOp, referenceRois, timeRange, callback, null);
        }

        /// <summary>
        /// Worker entry point, set apart from the overload above by its leading AsyncOperation
        /// parameter.
        /// </summary>
        private void MakeOfflineMeasurementAsync(AsyncOperation asyncOperation, 
                                                IList<Graphics.GraphicElement> referenceRois, 
                                                Imaging.ImageDimensionRange timeRange)
        {
            lock (syncObject)
            {
                try
                {
                    // The cancel flag is reset only after the lock is taken, so a cancel aimed at
                    // an earlier run does not stop this one.
                    IsMeasurementCancelled = false;
                    // IsUpdatePending stays true until the posted completion is handled, including
                    // when the measurement returns early or throws.
                    IsUpdatePending = true;
                    MakeOfflineMeasurement(referenceRois, timeRange);
                }
                finally
                {
                    // Post the event from within the thread that was responsible
                    // for creating the AsyncOperation object so the event is raised 
                    // on the correct thread
                    asyncOperation.PostOperationCompleted(new SendOrPostCallback(OnMeasurementCompleted), 
                                                        new RunWorkerCompletedEventArgs(null, null, false));
                }
            }
        }

        private void MakeOfflineMeasurement(IList<Graphics.GraphicElement> referenceRois,
                                            Imaging.ImageDimensionRange timeRange)
        {
            // Returns without raising any event when there is no image or the range is not along
            // T; the caller still posts completion.
            if (this.ImageData == null || timeRange == null || timeRange.Dimension != Imaging.ImageDimension.T) return;

            var timingSection = new Diagnostics.TimingSection(this, 1, "MakeOfflineMeasurement");
            ProgressJob job = null;
            try
            {
                var subsetsBounds = PhysiologyHelper.GetImageSubBlocksBounds(this.ImageData);
                // Every channel of the image is measured and reported.
                var channelRange = new Imaging.ImageDimensionRange(Imaging.ImageDimension.C, this.ImageData.Bounds.StartC, this.ImageData.Bounds.SizeC);

                int progressPointCount = 1;
                double progress = progressPointCount / (double)timeRange.Size;
                // The lambda captures the local progress variable, so later assignments to it show
                // up in the job; the cancel callback sets the flag that is checked at the start of
                // each time point.
                job = ProgressJob.Create(() => (100.0 * progress), () => null, () => IsMeasurementCancelled = true);
                job.Name = "TimeSeriesMeasurement";
                job.Message = "Time Series Measurement";
                ApplicationJobManager.Instance.Add(job);

                var backgroundElementNames = PhysiologyHelper.GetBackgroundElementsNamesFrom(PhysiologyHelper.GetSubsetLayers(this.SubsetMetadataNodes, PhysiologyHelper.BackgroundLayerUsage, null));
                PhysiologyHelper.RemoveInvalidRois(this.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois, backgroundElementNames);

                // Batch size for chart updates, never larger than the number of time points.
                int measurementUpdatePointCount = Math.Min(10, timeRange.Size);
                var StorageChannelRange = new Imaging.ImageDimensionRange(Imaging.ImageDimension.T, 0, 0);

                var imageSubsetBounds = this.ImageData.Bounds;
                int beginIndex = timeRange.Start;
                int endIndex = beginIndex + timeRange.Size;
                int sourceIndex = -1;
                for (int i = beginIndex; i < endIndex; i++)
                {
                    if (IsMeasurementCancelled) break;

                    // The clone keeps ImageData.Bounds unchanged while the copy is narrowed to the
                    // single time point i.
                    var subBounds = imageSubsetBounds.Clone();
                    subBounds.SetStart(Imaging.ImageDimension.T, i);
                    subBounds.SetSize(Imaging.ImageDimension.T, 1);
                    var roiLayers = PhysiologyHelper.GetSubsetLayers(this.SubsetMetadataNodes, PhysiologyHelper.InterestLayerUsages, subBounds);
                    // Time points with no interest layers are skipped before the batch counter is
                    // advanced, so they do not count toward a chart update.
                    if (roiLayers == null || roiLayers.Count <= 0) continue;

                    var imageSubsetBoundsRois = roiLayers.GetAllElements();
                    PhysiologyHelper.RemoveInvalidRois(this.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois, referenceRois, imageSubsetBoundsRois);
                    // If filtering leaves no ROIs, the time point is skipped.
                    if (imageSubsetBoundsRois == null || imageSubsetBoundsRois.Count < 1) continue;

                    var backgroundSubRoiNames = PhysiologyHelper.GetBackgroundElementsNamesFrom(roiLayers);
                    PhysiologyHelper.RemoveInvalidRois(this.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois, backgroundSubRoiNames);

                    // Measures subset image for all channels.
                    MeasureChannelsImages(i, channelRange, subsetsBounds, imageSubsetBounds, imageSubsetBoundsRois);

                    // Background and reference are measured only at the first measured time
                    // point; later points reuse those values.
                    if (sourceIndex < 0)
                    {
                        sourceIndex = i;
                        // Measures first subset image for background & reference images.
                        MeasureBackgroundImage(i, channelRange, imageSubsetBoundsRois);
                        MeasureReferenceImage(i, channelRange, imageSubsetBoundsRois);
                    }
                    else
                    {
                        // Copies the measurement value at the sourceIndex to the current time index.
                        CopyLastMeasurementValue(this.MeasurementData.BackgroundImageMeasurementsStorage, sourceIndex, i, channelRange, imageSubsetBoundsRois);
                        CopyLastMeasurementValue(this.MeasurementData.ReferenceImageMeasurementsStorage, sourceIndex, i, channelRange, imageSubsetBoundsRois);
                    }

                    bool needUpdateChart = false;
                    // The counter is compared before it is incremented. With Start 0 and Size 25,
                    // batches fire when the counter reaches 10 (i=9, start 0, size 10) and 20
                    // (i=19, start 10, size 10).
                    if (progressPointCount++ % measurementUpdatePointCount == 0)
                    {
                        needUpdateChart = true;
                        StorageChannelRange = new Imaging.ImageDimensionRange(Imaging.ImageDimension.T, Math.Max(0, i - measurementUpdatePointCount + 1), measurementUpdatePointCount);
                    }
                    else if (i == (endIndex - 1))
                    {
                        // The last time point flushes the rest of the batch. For i=24 with a batch
                        // size of 10, scalar is 5, so the range starts at 20 with size 5; scalar is
                        // never 0 here, as a count that is a multiple of the batch size took the
                        // branch above.
                        needUpdateChart = true;
                        var scalar = (progressPointCount - 1) % measurementUpdatePointCount;
                        var start = Math.Max(0, i - scalar + 1);
                        StorageChannelRange = new Imaging.ImageDimensionRange(Imaging.ImageDimension.T, start, scalar);
                    }

                    if (needUpdateChart)
                    {
                        // The ROI list and background names are stored before the event so that
                        // handlers read data matching this update.
                        this.MeasurementData.MeasureRois = referenceRois;
                        this.MeasurementData.BackgroundRoisNames = backgroundElementNames;
                        OnMeasurementChanged(this, new MeasurementChangedEventArgs(MeasurementChangedAction.Update, this.MeasurementData, channelRange, StorageChannelRange, DataUpdateMode.Chart));

                        // Progress moves only when a chart update fires and is capped at 1.0,
                        // which is 100 percent in the job.
                        progress = Math.Min(1.0, (progressPointCount / (double)timeRange.Size));
                    }
                }

                ApplicationJobManager.Instance.Remove(job);

                this.MeasurementData.MeasureRois = referenceRois;
                this.MeasurementData.BackgroundRoisNames = backgroundElementNames;
                // The table update is raised even after a cancel and covers the whole requested
                // time range.
                OnMeasurementChanged(this, new MeasurementChangedEventArgs(MeasurementChangedAction.Update, this.MeasurementData, channelRange, timeRange, DataUpdateMode.Table));
            }
            finally
            {
                // Removes the job when an exception skipped the normal removal above.
                var jobs = ApplicationJobManager.Instance.GetJobs();
                if (jobs.Contains(job))
                {
                    ApplicationJobManager.Instance.Remove(job);
                }
            }

            timingSection.Stop();
        }

        /// <summary>
        /// Refreshes the display while holding syncObject, then posts the same completion handler
        /// as the measurement.
        /// </summary>
        private void UpdateMesurementDisplayAsync(AsyncOperation asyncOperation)
        {
            lock (syncObject)
            {
                try
                {
                    IsUpdatePending = true;
                    UpdateMesurementDisplay();
                }
                catch (Exception ex)
                {
                    Diagnostics.LocalEventLog.Instance.Add(Diagnostics.LocalEventType.Error, ex);
                }
                finally
                {
                    // Post the event from within the thread that was responsible
                    // for creating the AsyncOperation object so the event is raised 
                    // on the correct thread
                    asyncOperation.PostOperationCompleted(new SendOrPostCallback(OnMeasurementCompleted),
                                                        new RunWorkerCompletedEventArgs(null, null, false));
                }
            }
        }

        /// <summary>
        /// Runs on the thread that created the AsyncOperation, so IsUpdatePending is cleared there.
        /// </summary>
        private void OnMeasurementCompleted(Object arg)
        {
            IsUpdatePending = false;
        }

        private void ClearRatioReferenceImageMeasurements()
        {
            if (MeasurementData != null)
            {
                if (MeasurementData.ReferenceImageMeasurementsStorage != null)
                {
                    MeasurementData.ReferenceImageMeasurementsStorage.ChannelRoisMeasurements.Clear();
                }

                if (MeasurementData.RatioMeasurementsStorage != null)
                {
                    MeasurementData.RatioMeasurementsStorage.RoiFeaturesMeasurements.Clear();
                }
            }

            // The interactive records of the reference recorder are cleared as well as the stored
            // measurements.
            ReferenceImageMeasurementRecorder.InteractiveMeasurementStorage.Records.Clear();
        }

        private void RemeasureRatioReferenceImage()
        {
            // Only elements from measure layers that are not listed as invalid are remeasured.
            var roiElements = PhysiologyHelper.GetValidElementsFromSubsetLayers(this.ImageData.Metadata.MetadataNodes, PhysiologyHelper.MeasureLayerUsage, this.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois);
            MeasureReferenceImage(roiElements);
        }

        private void CopyLastMeasurementValue(ChannelRoisMeasurementsStorage storage,
                                                int lastTimePoint,
                                                int currentTimePoint,
                                                Imaging.ImageDimensionRange channelRange,
                                                IList<Graphics.GraphicElement> rois)
        {
            // Does nothing when there is no storage, no channel range or no ROIs.
            if (storage == null || channelRange == null || rois == null || rois.Count == 0) return;
            var timingSection = new Diagnostics.TimingSection(this, 2, "CopyLastMeasurementValue");
            int channelBeginIndex = channelRange.Start;
            int channelEndIndex = channelBeginIndex + channelRange.Size;
            for (int channelIndex = channelBeginIndex; channelIndex < channelEndIndex; channelIndex++)
            {
                foreach (var roi in rois)
                {
                    foreach (var feature in this.FeatureNames)
                    {
                        var lastValue = storage.GetMeasurementValue(channelIndex, roi.UniqueName, feature, lastTimePoint);
                        // Missing values at the source time point are skipped, so no null entry is
                        // written for the current time point.
                        if (lastValue != null)
                        {
                            storage.AddMeasurementValue(lastValue, channelIndex, roi.UniqueName, feature, currentTimePoint);
                        }
                    }
                }
            }
            timingSection.Stop();
        }

    }
}
