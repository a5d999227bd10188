/*
 * Measures regions of interest on a growing time-series image while an experiment runs, in one of
 * two modes chosen at construction. In service mode it sends the acquisition service a processing
 * graph with a configured feature-measure filter, then takes the measurement records the service
 * returns and stores them by source, along with acquisition times, focus and incubation values. A
 * dispatcher timer then refreshes the charts for the time points gathered since the last tick. In
 * client mode it listens for data added to the image document and measures the new time points on
 * a worker thread, serialized by a shared lock. Both modes also turn experiment markers into event
 * markers, with paused/resumed pairs joined into one pause span, and stop the refresh when the
 * experiment ends.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

#endregion

namespace Zenlelio.Micro.Processing.ViewModels
{
    public class OnlinePhysiologyMeasurementOperator : PhysiologyMeasurementOperator
    {
        #region Fields

        /// <summary>
        /// Id of the point marker added for the latest "Paused Execution" event; it is kept until a
        /// matching "Resumed Execution" builds the pause span, then set to empty.
        /// </summary>
        private string lastPauseEventMarkerId;

        /// <summary>
        /// Bounds of the newest time-series subset whose extra measurements were taken; set in
        /// AddMeasurements and read by the timer, so it stays null until the last channel of some
        /// time point has arrived from the service.
        /// </summary>
        private SubsetBounds currentMeasureBounds;

        /// <summary>
        /// Bounds as they stood at the previous timer tick; the gap in T between this and
        /// currentMeasureBounds is the range each tick pushes to the charts.
        /// </summary>
        private SubsetBounds lastMeasureBounds;

        /// <summary>
        /// Created lazily on the first service measurement response, and detached and stopped once
        /// the experiment ends.
        /// </summary>
        private DispatcherTimer updateTimer;

        /// <summary>
        /// Set only after the time points before the first service record have been measured from
        /// the image, so MeasureMissingSubset is tried again on each response until then.
        /// </summary>
        private bool isMissingSubsetMeasured;

        /// <summary>
        /// Bounds of the first record in the first non-empty service response; their StartT marks
        /// where service results begin.
        /// </summary>
        private SubsetBounds startValidBounds;

        /// <summary>
        /// Held by the background measurement workers so that only one measurement pass works on
        /// the image and storages at a time.
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        /// Timer period in milliseconds for chart refresh in service mode.
        /// </summary>
        private int updateTimerInterval = 20;

        /// <summary>
        /// Time range last measured in client mode; an incoming bounds matching it, or one whose
        /// previous time point equals its StartT, is skipped so a time point is not measured twice.
        /// </summary>
        private SubsetBounds lastImageAccessorBounds = new SubsetBounds();

        /// <summary>
        /// Picks service mode (true) or client mode (false); every setup, teardown and event path
        /// branches on it.
        /// </summary>
        private bool isServiceUsed = true;

        private int updateInterval = 10;

        #endregion Fields

        #region Public Methods

        /// <summary>
        /// The mode is fixed here and is not changed by any shown member, so initialization and
        /// teardown always take the same branch.
        /// </summary>
        public OnlinePhysiologyMeasurementOperator(bool useService)
        {
            this.isServiceUsed = useService;
        }

        protected override void Uninitialize(ImageDocument imageDocument)
        {
            // Teardown mirrors InitializeCore: service mode drops the measurement-response
            // handler, client mode detaches from the document that was passed in.
            base.Uninitialize(imageDocument);

            if (this.isServiceUsed)
            {
                this.UnregisterServiceEvents();
            }
            else
            {
                if (imageDocument != null)
                {
                    imageDocument.DataChanged -= this.OnImageDocumentDataChanged;
                }
            }
        }

        #endregion Public Methods

        //--------------------------------------------------------------

        #region PreviewOperation Methods

        protected override void InitializeCore()
        {
            // The mode branch wires either the service filter and its response events or the
            // document's DataChanged event; marker and experiment-state handlers are needed in
            // both modes.
            base.InitializeCore();

            if (this.isServiceUsed)
            {
                this.InitializeServiceProcessingFilter();
            }
            else
            {
                this.InitializeClientOperation();
            }

            // Removing the handler before adding it means repeated initialization leaves only one
            // subscription, so each response is handled once.
            DeviceManager.Instance.ServiceResponseAvailable -= this.OnExperimentStateChanged;
            DeviceManager.Instance.ServiceResponseAvailable += this.OnExperimentStateChanged;

            DeviceManager.Instance.ServiceResponseAvailable -= this.OnMarkerInformationUpdated;
            DeviceManager.Instance.ServiceResponseAvailable += this.OnMarkerInformationUpdated;
        }

        protected override void UninitializeCore()
        {
            // Detaches the mode-specific handlers through Uninitialize for the current image, then
            // the shared service handlers added in InitializeCore.
            base.UninitializeCore();

            this.Uninitialize(this.ImageData);

            DeviceManager.Instance.ServiceResponseAvailable -= this.OnExperimentStateChanged;
            DeviceManager.Instance.ServiceResponseAvailable -= this.OnMarkerInformationUpdated;
        }

        /// <summary>
        /// Acts only when the base has flagged a change; in service mode the filter is re-sent so
        /// the service measures the edited regions, and the flag is cleared in either mode so the
        /// same change is not handled again.
        /// </summary>
        protected override void OnRoiChanged()
        {
            if (!this.IsRoiChanged)
            {
                return;
            }

            if (this.isServiceUsed)
            {
                this.UpdateProcessingFilter();
            }

            this.IsRoiChanged = false;
        }

        /// <summary>
        /// The filter carries the background image file name, so in service mode a new background
        /// image needs the setup sent again.
        /// </summary>
        protected override void OnBackgroundImageChanged()
        {
            if (this.isServiceUsed)
            {
                this.UpdateProcessingFilter();
            }
        }

        #endregion PreviewOperation Methods

        #region Private Methods

        private static string GetPathFromId(string id)
        {
            if (DataSourcePool.Default.Definitions.Contains(id))
            {
                return DataSourcePool.Default.Definitions[id].ValuePath;
            }
            return id;
        }
        private static object GetData(ImageAccessor imageAccessor, string dataSource)
        {
            object dsData = DataSourceAccessor.GetData(imageAccessor, dataSource);
            object[] dsArray = dsData as object[];
            if (dsArray != null)
            {
                return (dsArray.Length > 1) ? dsArray[1] : dsArray[0];
            }
            return dsData;
        }

        /// <summary>
        /// Client-mode entry point: each time data is added to the document, the bounds of the
        /// whole document widened by the added subset are handed to a background measurement.
        /// </summary>
        private void OnImageDocumentDataChanged(object sender, EventArgs eventArgs)
        {
            DataChangedEventArgs e = eventArgs as DataChangedEventArgs ?? new DataChangedEventArgs(DataChangeHints.All);
            if (this.isServiceUsed)
            {
                return;
            }

            if (e.Hints.HasFlag(DataChangeHints.Bounds))
            {
                // A sender that is not an ImageDocument gives no bounds to measure, so the event
                // is ignored.
                ImageDocument imageDocument = sender as ImageDocument;
                if (imageDocument == null)
                {
                    return;
                }

                SubsetBounds currentSubsetBounds = new SubsetBounds(imageDocument.Bounds.StartX, imageDocument.Bounds.StartY, imageDocument.Bounds.SizeX, imageDocument.Bounds.SizeY);
                currentSubsetBounds.Union(e.Bounds);
                this.MakeOnlineMeasurementAsync(currentSubsetBounds);
            }
        }

        /// <summary>
        /// Collects the regions to measure from the interest layers, tags them with the selected
        /// features and drops those marked invalid; with nothing left, or with bounds equal to the
        /// last measured range, no worker is started.
        /// </summary>
        private void MakeOnlineMeasurementAsync(SubsetBounds currentSubsetBounds)
        {
            if (currentSubsetBounds == null || currentSubsetBounds.Matches(this.lastImageAccessorBounds))
            {
                return;
            }

            List<GraphicElement> rois = PhysiologyHelper.GetElementsFromInterestLayers(this.ImageData.Metadata.Layers);
            PhysiologyHelper.SetMeasurementFeatures(rois, this.FeatureNames);
            PhysiologyHelper.RemoveInvalidRois(this.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois, rois);

            if (rois == null || rois.Count < 1)
            {
                return;
            }

            this.MakeOnlineMeasurementAsync(currentSubsetBounds, rois);
        }

        /// <summary>
        /// Client mode has no service filter; measurement is driven only from this document's
        /// DataChanged event.
        /// </summary>
        private void InitializeClientOperation()
        {
            if (this.ImageData != null)
            {
                this.ImageData.DataChanged -= this.OnImageDocumentDataChanged;
                this.ImageData.DataChanged += this.OnImageDocumentDataChanged;
            }
        }

        /// <summary>
        /// The AsyncOperation is created on the calling thread, so the completion posted by the
        /// worker runs in that thread's synchronization context; BeginInvoke runs the measurement
        /// on a thread-pool thread.
        /// </summary>
        private void MakeOnlineMeasurementAsync(SubsetBounds currentSubsetBounds, IList<GraphicElement> rois)
        {
            var asyncOperation = AsyncOperationManager.CreateOperation(null);
            AsyncMeasureOnlineDelegate worker = this.MakeOnlineMeasurementAsync;
            worker.BeginInvoke(asyncOperation, currentSubsetBounds, rois, null, null);
        }

        private delegate void AsyncMeasureOnlineDelegate(AsyncOperation asyncOperation, SubsetBounds currentSubsetBounds, IList<GraphicElement> rois);

        /// <summary>
        /// Worker body: takes the shared lock, marks an update as pending and runs the synchronous
        /// measurement; the finally block posts the completion that clears the pending flag even if
        /// the measurement throws.
        /// </summary>
        private void MakeOnlineMeasurementAsync(AsyncOperation asyncOperation, SubsetBounds currentSubsetBounds, IList<GraphicElement> rois)
        {
            lock (this.syncObject)
            {
                if (this.ImageData == null || rois == null || rois.Count < 1)
                {
                    return;
                }

                try
                {
                    this.IsUpdatePending = true;
                    this.MakeOnlineMeasurementSync(currentSubsetBounds, rois);
                }
                finally
                {
                    asyncOperation.PostOperationCompleted(this.OnMeasurementCompleted, new RunWorkerCompletedEventArgs(null, null, false));
                }
            }
        }

        /// <summary>
        /// Measures each time point in the range for all channels and raises an update per time
        /// point that produced values. For StartT 4 and SizeT 1 only time point 3 is measured; a
        /// later call whose StartT is 4 again stops at the check below, because
        /// lastImageAccessorBounds.StartT was then set to 3.
        /// </summary>
        private void MakeOnlineMeasurementSync(SubsetBounds currentSubsetBounds, IList<GraphicElement> rois)
        {
            if (this.ImageData == null || currentSubsetBounds == null || rois == null || rois.Count < 1)
            {
                return;
            }

            if (currentSubsetBounds.StartT - 1 == this.lastImageAccessorBounds.StartT)
            {
                return;
            }

            // Sub-block bounds, background region names and the channel range are gathered once
            // before the loop and shared by every time point.
            List<SubsetBounds> imageSubBlocksBounds = PhysiologyHelper.GetImageSubBlocksBounds(this.ImageData);
            SubsetBounds subBounds = currentSubsetBounds.Clone();
            List<string> measureBackgroundNames = PhysiologyHelper.GetBackgroundElementsNamesFrom(this.ImageData.Metadata.Layers);
            PhysiologyHelper.RemoveInvalidRois(this.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois, measureBackgroundNames);

            ImageDimensionRange channelRange = new ImageDimensionRange(ImageDimension.C, this.ImageData.Bounds.StartC, this.ImageData.Bounds.SizeC);
            // The first time point is one below StartT, clamped at zero, and the range keeps SizeT
            // points; StartT 0 with SizeT 2 measures points 0 and 1.
            int timePointStart = subBounds.StartT - 1;
            timePointStart = Math.Max(timePointStart, 0);
            int timePointEnd = timePointStart + subBounds.SizeT;
            ImageDimensionRange timeRange = new ImageDimensionRange(ImageDimension.T, timePointStart, timePointEnd - timePointStart);
            for (int timePoint = timePointStart; timePoint < timePointEnd; timePoint++)
            {
                // Cancellation is checked before each time point, so a cancelled pass stops
                // between points and keeps what was already stored.
                if (this.IsMeasurementCancelled)
                {
                    return;
                }
                TimingSection section = new TimingSection(this, 5, "MakeMeasurementsSync");
                bool isUpdated = this.MeasureCurrentChannelsImages(timePoint, channelRange, imageSubBlocksBounds, currentSubsetBounds, rois);
                section.Stop();
                if (isUpdated)
                {
                    // Regions and background names are stored before the change event is raised,
                    // so listeners read the current set with the new values.
                    this.MeasurementData.MeasureRois = rois;
                    this.MeasurementData.BackgroundRoisNames = measureBackgroundNames;
                    this.OnMeasurementChanged(this, new MeasurementChangedEventArgs(MeasurementChangedAction.Update, this.MeasurementData, channelRange, timeRange));
                    // Recorded only after a successful update, so a pass that measured nothing
                    // leaves the previous range in place and the next call is not skipped.
                    this.lastImageAccessorBounds = new SubsetBounds { StartT = timePointStart, SizeT = subBounds.SizeT };
                }
            }
        }

        /// <summary>
        /// Runs through the AsyncOperation post after a worker finishes, clearing the flag set at
        /// the start of the pass.
        /// </summary>
        private void OnMeasurementCompleted(object arg)
        {
            this.IsUpdatePending = false;
        }

        /// <summary>
        /// The filter setup is sent before subscribing to responses.
        /// </summary>
        private void InitializeServiceProcessingFilter()
        {
            this.UpdateProcessingFilter();
            this.RegisterServiceEvents();
        }

        /// <summary>
        /// Returns the first feature-measure filter in the current acquisition block's processing
        /// graph, or null when there is no block, graph or such filter.
        /// </summary>
        private FeatureMeasureFilter GetProcessingFilter()
        {
            AcquisitionBlock acquisitionBlock = ExperimentHelper.GetCurrentAcquisitionBlock();
            if (acquisitionBlock == null || acquisitionBlock.ProcessingGraph == null)
            {
                return null;
            }

            return acquisitionBlock.ProcessingGraph.Filters.OfType<FeatureMeasureFilter>().FirstOrDefault();
        }

        private RatioSetup GetRatioSetup()
        {
            AcquisitionBlock acquisitionBlock = ExperimentHelper.GetCurrentAcquisitionBlock();
            if (acquisitionBlock == null)
            {
                return null;
            }

            // The helper setup is looked up by type and cast, so the result may be null when the
            // block has no ratio setup.
            return (RatioSetup)acquisitionBlock.GetHelperSetup(typeof(RatioSetup));
        }

        /// <summary>
        /// Sends the service a fresh setup of the measurement filter: the valid region layers,
        /// background and reference image file names, ratio setup and available channels, wrapped
        /// in a one-filter graph. Without a filter, or with no valid measure or background regions,
        /// nothing is sent and the service keeps its earlier setup.
        /// </summary>
        private void UpdateProcessingFilter()
        {
            FeatureMeasureFilter processingFilter = this.GetProcessingFilter();
            if (processingFilter == null)
            {
                return;
            }

            GraphicLayerCollection validRoisLayers = this.GetValidRoisLayers();
            if (validRoisLayers == null || validRoisLayers.Count == 0)
            {
                return;
            }
            processingFilter.Layers = validRoisLayers;
            // Image names and ratio or channel setups are assigned only when present, so values
            // already on the filter are left in place when they are missing here.
            if (this.BackgroundImage != null && this.BackgroundImage.FileInfo != null)
            {
                processingFilter.BackgroundImageName = this.BackgroundImage.FileInfo.FullName;
            }
            if (this.RatioReferenceImage != null && this.RatioReferenceImage.FileInfo != null)
            {
                processingFilter.ReferenceImageName = this.RatioReferenceImage.FileInfo.FullName;
            }
            RatioSetup ratioSetup = this.GetRatioSetup();
            if (ratioSetup != null)
            {
                processingFilter.RatioSetup = ratioSetup;
            }

            List<ChannelSetup> channels = ExperimentHelper.GetAvailableChannels();
            if (channels != null)
            {
                processingFilter.AvailableChannels = channels;
            }

            // The filter is wrapped in its own graph at position 0 and sent as a command addressed
            // to the active experiment.
            ProcessingGraph processingGraph = new ProcessingGraph("PhysiologyMeasurementGraph");
            processingGraph.Add(processingFilter, 0);

            ExperimentCommand experimentCommand = new ExperimentCommand(ExperimentManager.ControllerId, ExperimentManager.Instance.GetSenderIdFromActiveExperiment(), processingGraph);
            DeviceManager.Instance.SendServiceRequest(new ServiceRequest("FeatureMeasurerFilterSetup", "ExecuteExperiment", experimentCommand));
        }

        private void RegisterServiceEvents()
        {
            // Subscribe to measurement events.
            DeviceManager.Instance.ServiceResponseAvailable -= this.OnServiceInteractiveMeasurementChanged;
            DeviceManager.Instance.ServiceResponseAvailable += this.OnServiceInteractiveMeasurementChanged;
        }

        private void UnregisterServiceEvents()
        {
            DeviceManager.Instance.ServiceResponseAvailable -= this.OnServiceInteractiveMeasurementChanged;
        }

        /// <summary>
        /// Service-mode result handler. Only "InteractiveMeasurementRecordCollection" responses are
        /// handled; the first non-empty one fixes startValidBounds, the earlier time points are
        /// measured from the image until that succeeds, the records are stored, and the refresh
        /// timer is started on first use.
        /// </summary>
        private void OnServiceInteractiveMeasurementChanged(object sender, ServiceResponseAvailableEventArgs e)
        {
            if (e.Response.Id != "InteractiveMeasurementRecordCollection")
            {
                return;
            }

            InteractiveMeasurementRecordCollection data = e.Response.GetPayload<InteractiveMeasurementRecordCollection>();
            if (data != null)
            {
                // Only the first record of the first non-empty collection sets startValidBounds;
                // later responses leave it unchanged.
                if (this.startValidBounds == null && data.Count > 0)
                {
                    this.startValidBounds = data[0].SubsetBounds;
                }
                if (!this.isMissingSubsetMeasured)
                {
                    this.MeasureMissingSubset();
                }

                // The records are stored before the timer is created, so currentMeasureBounds may
                // already be set when the first tick fires.
                this.AddMeasurements(data);

                if (this.updateTimer == null)
                {
                    // A fresh lastMeasureBounds makes the first tick chart from its StartT up to
                    // the current bounds.
                    this.lastMeasureBounds = new SubsetBounds();
                    this.updateTimer = new DispatcherTimer();
                    this.updateTimer.Interval = TimeSpan.FromMilliseconds(this.updateTimerInterval);
                    this.updateTimer.Tick += this.OnUpdateTimerTick;
                    this.updateTimer.Start();
                }
            }
        }

        /// <summary>
        /// Builds a stand-alone layer with the document layer's usage, holding only the valid
        /// regions with measurement features set; the elements are copied into a new list first, so
        /// removing invalid regions does not change the document's layer. Returns null when the
        /// document has no layer with that usage.
        /// </summary>
        private GraphicLayer GetValidRoisLayer(string layerUsage)
        {
            GraphicLayer roisLayer = this.ImageData.Metadata.Layers.FindFirstLayer(layerUsage);

            if (roisLayer == null)
            {
                return null;
            }

            GraphicLayer validRoisLayer = new GraphicLayer(layerUsage) { Usage = layerUsage };
            List<GraphicElement> validRois = new List<GraphicElement>(roisLayer.Elements);
            PhysiologyHelper.RemoveInvalidRois(this.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois, validRois);
            PhysiologyHelper.SetMeasurementFeatures(validRois, this.FeatureNames);
            foreach (GraphicElement element in validRois)
            {
                validRoisLayer.Elements.Add(element);
            }
            return validRoisLayer;
        }

        /// <summary>
        /// Collects the measure layer and the background layer, each present only if the document
        /// has it; the result may be empty but is null only without an image.
        /// </summary>
        private GraphicLayerCollection GetValidRoisLayers()
        {
            if (this.ImageData == null)
            {
                return null;
            }

            GraphicLayerCollection interestLayers = new GraphicLayerCollection();

            GraphicLayer validRoisLayer = this.GetValidRoisLayer(PhysiologyHelper.MeasureLayerUsage);
            if (validRoisLayer != null)
            {
                interestLayers.Add(validRoisLayer);
            }

            validRoisLayer = this.GetValidRoisLayer(PhysiologyHelper.BackgroundLayerUsage);
            if (validRoisLayer != null)
            {
                interestLayers.Add(validRoisLayer);
            }

            return interestLayers;
        }

        /// <summary>
        /// Returns the interest-layer regions with features set and invalid ones removed, or an
        /// empty list instead of null from the helper.
        /// </summary>
        private List<GraphicElement> GetValidRois()
        {
            if (this.ImageData == null)
            {
                return null;
            }

            List<GraphicElement> validRois = PhysiologyHelper.GetElementsFromInterestLayers(this.ImageData.Metadata.Layers);
            PhysiologyHelper.SetMeasurementFeatures(validRois, this.FeatureNames);
            PhysiologyHelper.RemoveInvalidRois(this.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois, validRois);
            if (validRois != null)
            {
                return validRois;
            }

            return new List<GraphicElement>();
        }

        /// <summary>
        /// Stores a batch of service records, then, once the batch has reached the last channel of
        /// a time point, reads focus and temperature from the image for that time point and
        /// advances currentMeasureBounds for the timer.
        /// </summary>
        private void AddMeasurements(IEnumerable<InteractiveMeasurementRecord> records)
        {
            if (records == null || this.MeasurementData.TimeSeriesMeasurementsStorage == null)
            {
                return;
            }

            List<GraphicElement> validRois = this.GetValidRois();
            SubsetBounds currentBounds = new SubsetBounds();

            foreach (InteractiveMeasurementRecord record in records)
            {
                // currentBounds is passed by reference and takes the bounds of each time-series
                // record, so after the loop it holds the last such record's bounds.
                this.GetMeasurementsFromRecord(validRois, record, ref currentBounds);
                this.GetAcquisitionTimeFromRecord(record);
            }

            ImageDimensionRange channelRange = null;
            if (this.ImageData != null)
            {
                channelRange = new ImageDimensionRange(ImageDimension.C, this.ImageData.Bounds.StartC, this.ImageData.Bounds.SizeC);
            }

            // With 3 channels the extra values are read only when StartC is at least 2; batches
            // ending on an earlier channel return here and leave currentMeasureBounds unchanged.
            if (channelRange == null || currentBounds.StartC < channelRange.Size - 1)
            {
                return;
            }

            SubsetBounds imageSubsetBounds = currentBounds.Clone();
            // When the image has no sub-block yet at the record's channel and time point, channel
            // 0 of the previous time point is tried; if that is missing too, nothing is read.
            if (PhysiologyHelper.GetImageSubBlock(this.ImageData, currentBounds.StartC, currentBounds.StartT) == null)
            {
                imageSubsetBounds.StartC = 0;
                imageSubsetBounds.StartT = Math.Max(0, imageSubsetBounds.StartT - 1);

                if (PhysiologyHelper.GetImageSubBlock(this.ImageData, imageSubsetBounds.StartC, imageSubsetBounds.StartT) == null)
                {
                    return;
                }
            }

            this.GetExtraMeasurementsFromImage(imageSubsetBounds);
            this.currentMeasureBounds = imageSubsetBounds;
        }

        /// <summary>
        /// Pushes to the charts the time points gained since the previous tick, then records the
        /// current bounds as the new starting point; nothing happens until a first full time point
        /// has been stored.
        /// </summary>
        private void OnUpdateTimerTick(object sender, EventArgs e)
        {
            if (this.currentMeasureBounds == null)
            {
                return;
            }

            this.UpdateMeasurements();
            this.lastMeasureBounds = this.currentMeasureBounds.Clone();
        }

        /// <summary>
        /// The range runs from the previous tick's StartT up to, but not including, the current
        /// StartT: last 5 and current 8 give points 5, 6 and 7; no progress or a backward step
        /// gives size 0 and returns.
        /// </summary>
        private void UpdateMeasurements()
        {
            if (this.ImageData == null)
            {
                return;
            }

            List<GraphicElement> validRois = this.GetValidRois();

            ImageDimensionRange timeRange = new ImageDimensionRange(ImageDimension.T, this.lastMeasureBounds.StartT, Math.Max(0, this.currentMeasureBounds.StartT - this.lastMeasureBounds.StartT));
            if (timeRange.Size < 1)
            {
                return;
            }

            ImageDimensionRange channelRange = new ImageDimensionRange(ImageDimension.C, this.ImageData.Bounds.StartC, this.ImageData.Bounds.SizeC);
            this.UpdateMeasurements(validRois, channelRange, timeRange, DataUpdateMode.Chart);
        }

        private void UpdateMeasurements(IList<GraphicElement> validRois, ImageDimensionRange channelRange)
        {
            this.updateInterval = 1;
            var updateTimeRange = new ImageDimensionRange(ImageDimension.T, this.currentMeasureBounds.StartT, 1);
            if (this.currentMeasureBounds.StartT % this.updateInterval == 0)
            {
                updateTimeRange = new ImageDimensionRange(ImageDimension.T, Math.Max(0, this.currentMeasureBounds.StartT - this.updateInterval), this.updateInterval);
                this.UpdateMeasurements(validRois, channelRange, updateTimeRange, DataUpdateMode.Chart);
            }
        }

        /// <summary>
        /// Shared final step of the chart refresh: stores the valid regions and background names in
        /// the measurement data and raises an update for the given channels and time points with
        /// the given update mode.
        /// </summary>
        private void UpdateMeasurements(IList<GraphicElement> validRois, ImageDimensionRange channelRange, ImageDimensionRange updateTimeRange, DataUpdateMode dataUpdateMode)
        {
            List<string> measureBackgroundNames = PhysiologyHelper.GetBackgroundElementsNamesFrom(this.ImageData.Metadata.Layers);
            PhysiologyHelper.RemoveInvalidRois(this.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois, measureBackgroundNames);

            this.MeasurementData.MeasureRois = validRois;
            this.MeasurementData.BackgroundRoisNames = measureBackgroundNames;
            this.OnMeasurementChanged(this, new MeasurementChangedEventArgs(MeasurementChangedAction.Update, this.MeasurementData, channelRange, updateTimeRange, dataUpdateMode));
        }

        /// <summary>
        /// Reads focus position and incubation temperatures for one subset into the extra-feature
        /// storage, then pads those lists to match the time-series length.
        /// </summary>
        private void GetExtraMeasurementsFromImage(SubsetBounds currentBounds)
        {
            TimingSection s = new TimingSection(this, 2, "GetExtraMeasurementsFromImage");

            DisplaySetting displaySetting = this.ImageData.Metadata.DisplaySetting;
            // The channel selection is cloned so that the channels in the bounds can be selected
            // while the accessor is created and read, and each is set back to its earlier state
            // afterwards.
            var channels = displaySetting.Channels.Clone();

            int start = currentBounds.StartC;
            int end = start + currentBounds.SizeC;
            for (int c = start; c < end; c++)
            {
                displaySetting.Channels[c].IsSelected = true;
            }
            using (ImageAccessor imageAccessor = this.ImageData.CreateAccessor(currentBounds))
            {
                DataSourceHelper.GetFocusPosition(imageAccessor, this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements);
                DataSourceHelper.GetIncubationTemperature(imageAccessor, this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements);
            }
            this.FillExtraMeasurements();

            for (int c = start; c < end; c++)
            {
                displaySetting.Channels[c].IsSelected = channels[c].IsSelected;
            }

            s.Stop();
        }

        /// <summary>
        /// Pads every extra-feature list to the longest generic measurement list, repeating its
        /// last value or using 0.0 when it is empty. With a longest list of 10 and a focus list of
        /// 7 ending in 12.5, three values of 12.5 are added; lists already at or over the length
        /// are left as they are.
        /// </summary>
        private void FillExtraMeasurements()
        {
            int maxMeasurementListSize = this.MeasurementData.TimeSeriesMeasurementsStorage.GetMaxMeasurementsListSize(MeasurementFeatureMode.Generic.ToString());
            if (maxMeasurementListSize <= 0)
            {
                return;
            }

            foreach (string key in this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements.Keys)
            {
                var measurements = this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements[key];

                if (measurements != null)
                {
                    var fillSize = Math.Max(maxMeasurementListSize - measurements.Count, 0);
                    var fillValue = measurements.Count > 0 ? measurements[measurements.Count - 1] : 0.0;

                    for (int i = 0; i < fillSize; i++)
                    {
                        measurements.Add(fillValue);
                    }
                }
            }
        }

        private void GetFocusPosition(ImageAccessor imageAccessor)
        {
            string fId = "FocusPosition";
            object focusData = GetData(imageAccessor, fId);

            if (focusData != null && focusData is double)
            {
                if (!this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements.ContainsKey(fId))
                {
                    this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements[fId] = new ValuesCollection();
                }

                this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements[fId].Add(focusData);
            }
            else
            {
                if (this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements.ContainsKey(fId))
                {
                    int measurmementCount = this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements[fId].Count;
                    if (measurmementCount > 0)
                    {
                        this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements[fId].Add(this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements[fId][measurmementCount - 1]);
                    }
                }
            }
        }

        private void GetIncubationTemperature(ImageAccessor imageAccessor)
        {
            this.GetIncubationTemperature(imageAccessor, "Event.Incubation.Channel1Temperature");
            this.GetIncubationTemperature(imageAccessor, "Event.Incubation.Channel2Temperature");
            this.GetIncubationTemperature(imageAccessor, "Event.Incubation.Channel3Temperature");
            this.GetIncubationTemperature(imageAccessor, "Event.Incubation.Channel4Temperature");
        }

        private void GetIncubationTemperature(ImageAccessor imageAccessor, string channelTemperatureId)
        {
            object temperatureData = GetData(imageAccessor, GetPathFromId(channelTemperatureId));

            if (temperatureData != null && temperatureData is double)
            {
                if (!this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements.ContainsKey(channelTemperatureId))
                {
                    this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements[channelTemperatureId] = new ValuesCollection();
                }

                this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements[channelTemperatureId].Add(temperatureData);
            }
            else
            {
                if (this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements.ContainsKey(channelTemperatureId))
                {
                    int measurmementCount = this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements[channelTemperatureId].Count;
                    if (measurmementCount > 0)
                    {
                        this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements[channelTemperatureId].Add(this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements[channelTemperatureId][measurmementCount - 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Routes a record by its "Source" tag to the background-image, reference-image or
        /// time-series store, attaching the matching region's render geometry when the region is
        /// still valid. Only time-series records change currentBounds; a source whose image is
        /// missing or an unknown tag stores nothing.
        /// </summary>
        private void GetMeasurementsFromRecord(IList<GraphicElement> validRois, InteractiveMeasurementRecord record, ref SubsetBounds currentBounds)
        {
            GraphicElement roi = this.GetRoi(validRois, record.ElementUniqueName);
            if (roi != null)
            {
                record.ElementGeometry = InteractiveMeasurementHelper.GetRenderGeometry(roi);
            }
            // When the region is not in the valid list its display id is 0, and the display name
            // is taken from that.
            string roiDisplayName = PhysiologyHelper.GetRoiDisplayNameFromId(this.GetRoiDisplayId(validRois, record.ElementUniqueName));
            if (string.Equals(record.Tags["Source"], PhysiologyMeasurementSource.BackgroundImage.ToString()) && this.BackgroundImage != null)
            {
                this.RecordMeasurements(this.BackgroundImage.Bounds, this.BackgroundImageMeasurementRecorder, this.MeasurementData.BackgroundImageMeasurementsStorage, record, roiDisplayName, true);
            }
            else if (string.Equals(record.Tags["Source"], PhysiologyMeasurementSource.ReferenceRatio.ToString()) && this.RatioReferenceImage != null)
            {
                this.RecordMeasurements(this.RatioReferenceImage.Bounds, this.ReferenceImageMeasurementRecorder, this.MeasurementData.ReferenceImageMeasurementsStorage, record, roiDisplayName, true);
            }
            else if (string.Equals(record.Tags["Source"], PhysiologyMeasurementSource.ImageTimeSeries.ToString()) && this.ImageData != null)
            {
                currentBounds = record.SubsetBounds;
                this.RecordMeasurements(this.ImageData.Bounds, this.InteractiveMeasurementRecorder, this.MeasurementData.TimeSeriesMeasurementsStorage, record, roiDisplayName);
            }
        }

        /// <summary>
        /// Adds the record to the recorder's record list and its values to the channel/region
        /// storage. With checkBounds, used for background and reference images, the recorder
        /// receives the record only if its time point lies within that image's T size; the storage
        /// always receives the values.
        /// </summary>
        private void RecordMeasurements(SubsetBounds imageBounds, InteractiveMeasurementRecorder recorder, ChannelRoisMeasurementsStorage storage, InteractiveMeasurementRecord record, string roiDisplayName, bool checkBounds = false)
        {
            TimingSection s = new TimingSection(this, 1, "RecordMeasurements");

            if (recorder != null)
            {
                if (!checkBounds || record.SubsetBounds.StartT < imageBounds.SizeT)
                {
                    recorder.InteractiveMeasurementStorage.Records.Add(record);
                }
            }

            if (storage != null)
            {
                storage.AddMeasurementValues(record.Measurements, record.SubsetBounds.StartC, record.ElementUniqueName, roiDisplayName, record.SubsetBounds.StartT);
            }
            s.Stop();
        }

        /// <summary>
        /// Stores the record's "AcquisitionTime" tag for its time point once; a time point that
        /// already has a time keeps the first one.
        /// </summary>
        private void GetAcquisitionTimeFromRecord(InteractiveMeasurementRecord record)
        {
            if (record == null || !record.HasTags || !record.Tags.Contains("AcquisitionTime")|| this.MeasurementData.AcquisitionTimeDir.ContainsKey(record.SubsetBounds.StartT))
            {
                return;
            }

            string acquisitionTime = record.Tags["AcquisitionTime"];

            if (string.IsNullOrEmpty(acquisitionTime))
            {
                return;
            }

            // The current UTC time serves as a marker default: a result equal to it is treated as
            // no parsed time and is not stored.
            DateTime defaultValue = DateTime.UtcNow;
            DateTime dateTime = PropertyConverter.GetDateTimeFromRoundTripFormatString(acquisitionTime, defaultValue);
            if (dateTime != defaultValue)
            {
                this.MeasurementData.AcquisitionTimeDir[record.SubsetBounds.StartT] = dateTime;
            }
        }

        /// <summary>
        /// Returns the display id of the region with this unique name, or 0 when the list is null
        /// or has no such region.
        /// </summary>
        private int GetRoiDisplayId(IList<GraphicElement> rois, string roiUniqueName)
        {
            GraphicElement roi = this.GetRoi(rois, roiUniqueName);
            if (roi != null)
            {
                return roi.DisplayId;
            }
            return 0;
        }

        /// <summary>
        /// Matches on the exact unique name; the first match wins.
        /// </summary>
        private GraphicElement GetRoi(IList<GraphicElement> rois, string roiUniqueName)
        {
            if (rois == null)
            {
                return null;
            }
            return rois.FirstOrDefault(roi => string.Equals(roi.UniqueName, roiUniqueName));
        }

        /// <summary>
        /// Turns every non-Info experiment marker into a point event marker and raises an update. A
        /// "Paused Execution" marker's id is remembered, and on "Resumed Execution" a "Pause"
        /// marker spanning from the pause marker's start to the resume date is added as well.
        /// </summary>
        private void OnMarkerInformationUpdated(object sender, ServiceResponseAvailableEventArgs e)
        {
            if (e.Response.Id != "MarkerInformation")
            {
                return;
            }

            MarkerInformationData marker = e.Response.GetPayload<MarkerInformationData>();
            if (marker != null && marker.Type != MarkerInformationData.MarkerType.Info)
            {
                // This id is also the id given to the point marker added below, which is how a
                // later resume finds the pause marker in the storage.
                String guid = Guid.NewGuid().ToString();

                if (marker.Description == "Paused Execution")
                {
                    this.lastPauseEventMarkerId = guid;
                }
                else if (marker.Description == "Resumed Execution" && !string.IsNullOrEmpty(this.lastPauseEventMarkerId) &&
                         this.MeasurementData.EventMarkersStorage.EventMarkers.Contains(this.lastPauseEventMarkerId))
                {
                    CustomEventMarker pauseMarker = this.MeasurementData.EventMarkersStorage.EventMarkers[this.lastPauseEventMarkerId];
                    this.lastPauseEventMarkerId = String.Empty;
                    CustomEventMarker pause = new CustomEventMarker
                    {
                        ID = (Guid.NewGuid()).ToString(),
                        Name = "Pause",
                        Description = "Experiment Pause",
                        StartTime = pauseMarker.StartTime,
                        EndTime = marker.Date,
                        Color = marker.Color,
                    };
                    this.MeasurementData.EventMarkersStorage.EventMarkers.Add(pause);
                }

                CustomEventMarker customEventMarker = new CustomEventMarker
                {
                    ID = guid,
                    Name = marker.Type.ToString(),
                    Description = marker.Description,
                    StartTime = marker.Date,
                    EndTime = marker.Date,
                    Color = marker.Color,
                };

                this.MeasurementData.EventMarkersStorage.EventMarkers.Add(customEventMarker);
                // Null ranges are passed because only event markers changed, not measurement
                // values.
                this.OnMeasurementChanged(this, new MeasurementChangedEventArgs(MeasurementChangedAction.Update, this.MeasurementData, null, null));
            }
        }

        /// <summary>
        /// Runs one last chart refresh for points gathered since the previous tick, then detaches
        /// and stops the timer so no later tick fires; with no time point stored yet nothing is
        /// done.
        /// </summary>
        private void OnExperimentStopped()
        {
            if (this.currentMeasureBounds == null)
            {
                return;
            }

            this.UpdateMeasurements();
            this.updateTimer.Tick -= this.OnUpdateTimerTick;
            this.updateTimer.Stop();
        }

        /// <summary>
        /// Handles only "ExperimentState" responses; both an end request and a stop trigger the
        /// final refresh.
        /// </summary>
        private void OnExperimentStateChanged(object sender, ServiceResponseAvailableEventArgs e)
        {
            if (e.Response.Id != "ExperimentState")
            {
                return;
            }

            ServiceResponseAvailableEventArgs arg = e;
            if (arg == null || arg.Response == null)
            {
                return;
            }
            ServiceResponse sender2 = arg.Response;
            if (sender2.Id == "ExperimentState")
            {
                ExperimentStateData data = sender2.GetPayload<ExperimentStateData>();
                if (data == null)
                {
                    return;
                }

                if (data.ExperimentState == ExperimentStateData.State.Aborting || data.ExperimentState == ExperimentStateData.State.Finalized)
                {
                    this.OnExperimentStopped();
                }

                TimeLinePhaseFeedback feedback = TimeLinePhaseFeedback.GetTimeLinePhaseFeedbackFrom(data.CustomMarker);
                this.GetTimeLinePhase(feedback);
            }
        }

        private void GetTimeLinePhase(TimeLinePhaseFeedback feedback)
        {
        }

        /// <summary>
        /// Measures from the image the time points from 0 up to and including the first service
        /// record's StartT: a StartT of 3 gives points 0 to 3. If any channel sub-block of those
        /// points is still missing the method returns without setting the flag, so the next service
        /// response tries again.
        /// </summary>
        private void MeasureMissingSubset()
        {
            if (this.startValidBounds == null)
            {
                return;
            }

            SubsetBounds imageBounds = this.ImageData.Bounds;
            ImageDimensionRange range = new ImageDimensionRange(ImageDimension.T, 0, this.startValidBounds.StartT + 1);
            for (int timePoint = range.Start; timePoint < range.Start + range.Size; timePoint++)
            {
                for (int channelIndex = imageBounds.StartC; channelIndex < imageBounds.StartC + imageBounds.SizeC; channelIndex++)
                {
                    if (PhysiologyHelper.GetImageSubBlock(this.ImageData, channelIndex, timePoint) == null)
                    {
                        return;
                    }
                }
            }

            // The measurement runs synchronously on the thread that raised the service response,
            // with no reference regions.
            this.MakeOfflineMeasurement(null, range);
            this.isMissingSubsetMeasured = true;
        }

        private delegate void AsyncMeasureOfflineDelegate(AsyncOperation asyncOperation, IList<GraphicElement> referenceRois, ImageDimensionRange timeRange);

        private void MakeOfflineMeasurementAsync(IList<GraphicElement> referenceRois, ImageDimensionRange timeRange, AsyncCallback callback = null)
        {
            var asyncOperation = AsyncOperationManager.CreateOperation(null);
            AsyncMeasureOfflineDelegate worker = this.MakeOfflineMeasurementAsync;
            worker.BeginInvoke(asyncOperation, referenceRois, timeRange, callback, null);
        }

        private void MakeOfflineMeasurementAsync(AsyncOperation asyncOperation, IList<GraphicElement> referenceRois, ImageDimensionRange timeRange)
        {
            lock (this.syncObject)
            {
                try
                {
                    this.IsMeasurementCancelled = false;
                    this.IsUpdatePending = true;
                    this.MakeOfflineMeasurement(referenceRois, timeRange);
                }
                finally
                {
                    asyncOperation.PostOperationCompleted(this.OnMeasurementCompleted, new RunWorkerCompletedEventArgs(null, null, false));
                }
            }
        }

        /// <summary>
        /// Measures stored image data for each time point in a T range, using the regions valid for
        /// that subset, and charts the results in batches of at most 10. A progress job shows the
        /// fraction done and can cancel the loop; ranges that are null or not along T are ignored.
        /// </summary>
        private void MakeOfflineMeasurement(IList<GraphicElement> referenceRois, ImageDimensionRange timeRange)
        {
            if (this.ImageData == null || timeRange == null || timeRange.Dimension != ImageDimension.T)
            {
                return;
            }

            TimingSection s = new TimingSection(this, 1, "MakeOfflineMeasurement");

            ProgressJob progressJob = null;
            try
            {
                List<SubsetBounds> imageSubBlocksBounds = PhysiologyHelper.GetImageSubBlocksBounds(this.ImageData);
                ImageDimensionRange channelRange = new ImageDimensionRange(ImageDimension.C, this.ImageData.Bounds.StartC, this.ImageData.Bounds.SizeC);

                int measRuns = 1;
                double runs = timeRange.Size;
                double progress = measRuns / runs;
                // The progress lambda captures the local variable, so later assignments to
                // progress are what the job reports; its cancel action sets the flag checked at
                // each time point.
                progressJob = ProgressJob.Create(() => 100 * progress, () => null, () => { this.IsMeasurementCancelled = true; });
                progressJob.Name = "TimeSeriesMeasurement";
                progressJob.Message = "Time Series Measurement";
                ApplicationJobManager.Instance.Add(progressJob);

                // Background region names for the whole range come from the subset metadata
                // background layers and are what each update reports.
                List<string> measureBackgroundNames = PhysiologyHelper.GetBackgroundElementsNamesFrom(PhysiologyHelper.GetSubsetLayers(this.SubsetMetadataNodes, PhysiologyHelper.BackgroundLayerUsage, null));
                PhysiologyHelper.RemoveInvalidRois(this.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois, measureBackgroundNames);

                int batchSize = Math.Min(10, timeRange.Size);
                ImageDimensionRange updateTimeRange = new ImageDimensionRange(ImageDimension.T, 0, 0);
                SubsetBounds currentBounds = this.ImageData.Bounds;

                int rangeStart = timeRange.Start;
                int rangeEnd = rangeStart + timeRange.Size;
                int sourceTimePoint = -1;
                for (int timePoint = rangeStart; timePoint < rangeEnd; timePoint++)
                {
                    if (this.IsMeasurementCancelled)
                    {
                        break;
                    }

                    // Each time point gets its own one-point bounds so that regions are taken from
                    // that subset's metadata; points without regions, or with all regions invalid,
                    // are skipped and store nothing.
                    SubsetBounds subBounds = currentBounds.Clone();
                    subBounds.SetStart(ImageDimension.T, timePoint);
                    subBounds.SetSize(ImageDimension.T, 1);
                    GraphicLayerCollection roiLayers = PhysiologyHelper.GetSubsetLayers(this.SubsetMetadataNodes, PhysiologyHelper.InterestLayerUsages, subBounds);
                    if (roiLayers == null || roiLayers.Count < 1)
                    {
                        continue;
                    }

                    List<GraphicElement> rois = roiLayers.GetAllElements();
                    PhysiologyHelper.RemoveInvalidRois(this.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois, referenceRois, rois);
                    if (rois == null || rois.Count < 1)
                    {
                        continue;
                    }

                    List<string> measureBackgroundRoisNames = PhysiologyHelper.GetBackgroundElementsNamesFrom(roiLayers);
                    PhysiologyHelper.RemoveInvalidRois(this.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois, measureBackgroundRoisNames);

                    this.MeasureChannelsImages(timePoint, channelRange, imageSubBlocksBounds, currentBounds, rois);
                    // Background and reference images are measured only at the first measured time
                    // point; every later point gets a copy of the values stored there.
                    if (sourceTimePoint < 0)
                    {
                        sourceTimePoint = timePoint;
                        this.MeasureBackgroundImage(timePoint, channelRange, rois);
                        this.MeasureReferenceImage(timePoint, channelRange, rois);
                    }
                    else
                    {
                        this.CopyLastMeasurementValue(this.MeasurementData.BackgroundImageMeasurementsStorage, sourceTimePoint, timePoint, channelRange, rois);
                        this.CopyLastMeasurementValue(this.MeasurementData.ReferenceImageMeasurementsStorage, sourceTimePoint, timePoint, channelRange, rois);
                    }

                    bool isUpdated = false;
                    // measRuns starts at 1 and is incremented after the test, so every
                    // batchSize-th point posts an update. With 25 points the batch is 10:
                    // timePoint 9 posts start 0 size 10, and the last point, 24, posts start 20
                    // size 5.
                    if ((measRuns++ % batchSize) == 0)
                    {
                        isUpdated = true;
                        updateTimeRange = new ImageDimensionRange(ImageDimension.T, Math.Max(0, timePoint - batchSize + 1), batchSize);
                    }
                    else if (timePoint == (rangeEnd - 1))
                    {
                        isUpdated = true;
                        int measuredSubsets = ((timePoint - rangeStart) % batchSize);
                        int start = Math.Max(0, timePoint - measuredSubsets);
                        updateTimeRange = new ImageDimensionRange(ImageDimension.T, start, measuredSubsets + 1);
                    }

                    if (isUpdated)
                    {
                        this.MeasurementData.MeasureRois = rois;
                        this.MeasurementData.BackgroundRoisNames = measureBackgroundNames;
                        this.OnMeasurementChanged(this, new MeasurementChangedEventArgs(MeasurementChangedAction.Update, this.MeasurementData, channelRange, updateTimeRange, DataUpdateMode.Chart));
                        progress = Math.Min(1, measRuns / runs);
                    }
                }

                // Removed here on the normal path; the finally block removes it only if it is
                // still registered, which covers a throw inside the loop.
                ApplicationJobManager.Instance.Remove(progressJob);
            }
            finally
            {
                IList<ProgressJob> progressJobs = ApplicationJobManager.Instance.GetJobs();
                if (progressJobs.Contains(progressJob))
                {
                    ApplicationJobManager.Instance.Remove(progressJob);
                }
            }

            s.Stop();
        }

        /// <summary>
        /// For every channel, region and selected feature, copies the value stored at lastTimePoint
        /// to currentTimePoint in the same storage; combinations with no stored value are skipped,
        /// so nothing is copied for a region never measured at the source point.
        /// </summary>
        private void CopyLastMeasurementValue(ChannelRoisMeasurementsStorage storage, int lastTimePoint, int currentTimePoint, ImageDimensionRange channelRange, IList<GraphicElement> rois)
        {
            if (storage == null || channelRange == null || rois == null || rois.Count == 0)
            {
                return;
            }

            int start = channelRange.Start;
            int end = start + channelRange.Size;
            for (int c = start; c < end; c++)
            {
                object data;
                foreach (var roi in rois)
                {
                    foreach (var feature in this.FeatureNames)
                    {
                        data = storage.GetMeasurementValue(c, roi.UniqueName, feature, lastTimePoint);
                        if (data != null)
                        {
                            storage.AddMeasurementValue(data, c, roi.UniqueName, feature, currentTimePoint);
                        }
                    }
                }
            }
        }

        #endregion Private Methods
    }
}
