/*
 * Measures regions of interest on a time-lapse image channel by channel and timepoint, then
 * repeats the same feature measurements on an optional background image and an optional ratio
 * reference image. Each result is filed by channel, ROI unique name and timepoint in one shared
 * MeasurementDataProvider. Derived operators override the empty Core methods to drive a
 * measurement run. This base supplies the per-channel loops, the collection of acquisition times,
 * event markers and sensor readings, an idle-time display refresh that raises MeasurementChanged,
 * and the table export. The processed image is held weakly, while the two extra images are held
 * strongly and closed on Uninitialize.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
    #region Using

    using Zenlelio.Micro.Analyzing;
    using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
    using Zenlelio.Micro.Data;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Graphics;
    using CyriTix;
    using CyriTix.View;
    using Zenlelio.Micro.Metadata;

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows.Threading;

    #endregion

    /// <summary>
    /// Abstract base whose public entry points each forward to a protected virtual Core method, so
    /// derived classes can reuse or replace the measuring, display and table logic. State lives in
    /// two lazily created objects: MeasurementData holds the stored values and ROI lists, and
    /// PhysiologyMeasurementStorage owns the three interactive recorders and saves the data.
    /// </summary>
    public abstract class PhysiologyMeasurementOperator : BindableObject
    {
        #region Fields

        /// <summary>
        /// Held strongly, unlike the main image; it is closed only in CloseExtraImages, which
        /// Uninitialize calls.
        /// </summary>
        private ImageDocument backgroundImage;
        private ImageDocument ratioReferenceImage;
        /// <summary>
        /// Weak reference to the processed image, so this operator alone does not keep the document
        /// alive; ImageData reads back null once the target has been collected.
        /// </summary>
        private System.WeakReference imageReference;
        private PhysiologyMeasurementStorage physiologyMeasurementStorage;
        /// <summary>
        /// Assigned only on the first read of MeasurementData; code that reads this field directly
        /// sees null until the property has been read once.
        /// </summary>
        private MeasurementDataProvider measurementData;
        /// <summary>
        /// Null stands for the default list, which is every name of MeasurementFeatureMode.
        /// </summary>
        private string[] featureNames;

        private bool isRoiChanged;
        private Dictionary<GraphicElement, MeasurementFeatureInfoCollection> featureDir;

        #endregion Fields

        #region Events

        /// <summary>
        /// This event is occurred when channel configuration or displayable measurement value has been changed, new value should be show in UI.

        /// </summary>
        public event EventHandler<MeasurementChangedEventArgs> MeasurementChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the current processed image document.

        /// </summary>
        public ImageDocument ImageData
        {
            // Returns null both before any image is set and after the referenced document has been
            // collected, so every caller has to check the result.
            get
            {
                if (this.imageReference == null)
                {
                    return null;
                }

                return this.imageReference.Target as ImageDocument;
            }

            set
            {
                // Assigning the same document again skips every step below, so no recorder is
                // cleared and no hook runs.
                if (this.ImageData != value)
                {
                    // The old document is read before the weak reference is replaced, so it can
                    // still be handed to OnImageDocumentChanged for uninitializing.
                    ImageDocument oldData = this.ImageData;
                    this.imageReference = new WeakReference(value);
                    // The data provider gets the new image at once, so bounds and sensor readings
                    // taken through MeasurementData.ImageData follow the current image.
                    MeasurementData.ImageData = value;

                    // set interactive measurement recorder to null.
                    this.PhysiologyMeasurementStorage.InteractiveMeasurementRecorder = null;
                    
                    // Runs the Uninitialize(oldImage) hook and then Initialize, after the recorder
                    // is dropped, so derived classes are set up for the new image before
                    // PropertyChanged reaches listeners.
                    OnImageDocumentChanged(oldData);
                    this.OnPropertyChanged("ImageData");
                }
            }
        }

        /// <summary>
        /// Gets or sets the background image document loaded from file.

        /// </summary>
        /// <remarks>This will work when working in interactive mode.</remarks>
        public ImageDocument BackgroundImage
        {
            get
            {
                return this.backgroundImage;
            }

            set
            {
                // On a real change the background recorder in the storage is set to null, so no
                // recorder for the previous background stays behind, and then the
                // OnBackgroundImageChanged hook runs.
                if (this.backgroundImage != value)
                {
                    this.backgroundImage = value;

                    // set interactive measurement recorder to null.
                    this.PhysiologyMeasurementStorage.BackgroundImageMeasurementRecorder = null;

                    OnBackgroundImageChanged();
                    this.OnPropertyChanged("BackgroundImage");
                }
            }
        }

        /// <summary>
        /// Gets or sets the reference image document loaded from file for ratio computing.

        /// </summary>
        /// <remarks>This will work when working in interactive mode.</remarks>
        public ImageDocument RatioReferenceImage
        {
            get
            {
                return this.ratioReferenceImage;
            }

            set
            {
                // Unlike the background setter, this clears no recorder and calls no hook.
                // ResetRatioReferenceImage does the reverse: it calls OnRatioReferenceImageChanged
                // without raising PropertyChanged.
                if (this.ratioReferenceImage != value)
                {
                    this.ratioReferenceImage = value;

                    this.OnPropertyChanged("RatioReferenceImage");
                }
            }
        }

        /// <summary>
        /// Gets the physiology measurement storage.

        /// </summary>
        public PhysiologyMeasurementStorage PhysiologyMeasurementStorage 
        {
            get 
            {
                // The image is copied into the storage only when the storage is first created; the
                // ImageData setter does not reassign it afterwards.
                if (this.physiologyMeasurementStorage == null)
                {
                    this.physiologyMeasurementStorage = new PhysiologyMeasurementStorage();
                    this.physiologyMeasurementStorage.ImageData = this.ImageData;
                }

                return this.physiologyMeasurementStorage;
            }
        }

        /// <summary>
        /// Gets the interactive measurement recorder that responsible for

        /// operations related to interactive measurement.

        /// </summary>
        public InteractiveMeasurementRecorder InteractiveMeasurementRecorder 
        {
            get 
            {
                // Reads through to the storage, so the value is whatever was last stored there,
                // including the null the ImageData setter assigns on every image change.
                return this.PhysiologyMeasurementStorage.InteractiveMeasurementRecorder;
            }
        }

        /// <summary>
        /// Gets the background interactive measurement recorder that responsible for

        /// operations related to interactive measurement.

        /// </summary>
        public InteractiveMeasurementRecorder BackgroundImageMeasurementRecorder
        {
            get
            {
                // The BackgroundImage setter assigns null here whenever the background document
                // changes.
                return this.PhysiologyMeasurementStorage.BackgroundImageMeasurementRecorder;
            }
        }

        /// <summary>
        /// Gets the reference interactive measurement recorder that responsible for

        /// operations related to interactive measurement.

        /// </summary>
        public InteractiveMeasurementRecorder ReferenceImageMeasurementRecorder
        {
            get
            {
                return this.PhysiologyMeasurementStorage.ReferenceImageMeasurementRecorder;
            }
        }

        /// <summary>
        /// Gets the measurement data provider.

        /// </summary>
        public MeasurementDataProvider MeasurementData
        {
            get
            {
                // Created on first use, and nothing in this class replaces it, so every method
                // below shares one provider for the lifetime of the operator.
                if (this.measurementData == null)
                {
                    this.measurementData = new MeasurementDataProvider();
                }

                return this.measurementData;
            }
        }

        /// <summary>
        /// Gets or sets the measurement names string array.

        /// </summary>
        public string[] FeatureNames
        {
            get
            {
                // Checked on every read, so assigning null through the setter restores the
                // enum-name default. The table export multiplies this length by the ROI count to
                // size its column blocks, so the list must stay the same while a table is being
                // built.
                if (this.featureNames == null)
                {
                    this.featureNames = Enum.GetNames(typeof(MeasurementFeatureMode));
                }

                return this.featureNames;
            }

            set { this.featureNames = value; }
        }

        /// <summary>
        /// Gets a dictionary includes measurement gragh element as key
        /// and measurement feature info collection as value.

        /// Measurement feature info collection include what measurement features

        /// will be applied in alignment.

        /// </summary>
        public Dictionary<GraphicElement, MeasurementFeatureInfoCollection> FeatureDir
        {
            get
            {
                // Created empty on first access.
                if (this.featureDir == null)
                {
                    this.featureDir = new Dictionary<GraphicElement, MeasurementFeatureInfoCollection>();
                }

                return this.featureDir;
            }
        }

        /// <summary>
        /// Gets or sets the subset metadata nodes which stores graph layers.

        /// </summary>
        public ImageMetadataNodeCollection SubsetMetadataNodes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether it is updating measurement display.

        /// </summary>
        public bool IsUpdatePending { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the measurement is cancelled.

        /// </summary>
        public bool IsMeasurementCancelled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether ROI elements have been changed.

        /// </summary>
        public bool IsRoiChanged
        {
            get
            {
                return this.isRoiChanged;
            }

            set
            {
                // OnRoiChanged runs only when the value actually changes, so setting true twice in
                // a row raises it once.
                if (this.isRoiChanged != value)
                {
                    this.isRoiChanged = value;

                    OnRoiChanged();
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes this instance.

        /// </summary>
        public void Initialize()
        {
            // InitializeCore is empty here. OnImageDocumentChanged also calls Initialize on every
            // image switch, so overrides must tolerate running more than once.
            this.InitializeCore();
        }

        /// <summary>
        /// Uninitializes this instance.

        /// </summary>
        public void Uninitialize()
        {
            this.UninitializeCore();

            // The extra images are closed after the derived cleanup, so UninitializeCore can still
            // use them; the fields keep their references after closing.
            this.CloseExtraImages();
        }

        /// <summary>
        /// Removes all event handlers.

        /// </summary>
        public void RemoveEventHandlers()
        {
            if (this.MeasurementChanged != null)
            {
                // GetInvocationList returns a snapshot, so removing each delegate inside the loop
                // detaches every subscriber without disturbing the iteration.
                foreach (Delegate del in this.MeasurementChanged.GetInvocationList())
                {
                    this.MeasurementChanged -= del as EventHandler<MeasurementChangedEventArgs>;
                }
            }
        }

        /// <summary>
        /// Measures.

        /// </summary>
        public void MakeMeasurement()
        {
            // MakeMeasurementCore is empty in this base, so this call does nothing unless a
            // derived operator overrides it.
            this.MakeMeasurementCore();
        }

        /// <summary>
        /// Async measures.

        /// </summary>
        /// <param name="referenceRois">The reference rois.</param>
        /// <param name="timeRange">The time range.</param>
        /// <param name="callback">The callback.</param>
        public void MakeMeasurementAsync(IList<GraphicElement> referenceRois, ImageDimensionRange timeRange, AsyncCallback callback = null)
        {
            this.MakeMeasurementAsyncCore(referenceRois, timeRange, callback);
        }

        /// <summary>
        /// Updates the mesurement display.

        /// </summary>
        public void UpdateMesurementDisplayAsync()
        {
            // UpdateMesurementDisplayAsyncCore is empty here, so this does nothing unless
            // overridden; the idle variant below has a working default.
            this.UpdateMesurementDisplayAsyncCore();
        }

        /// <summary>
        /// Updates the mesurement display in idle.

        /// </summary>
        public void UpdateMesurementDisplayInIdle()
        {
            this.UpdateMesurementDisplayInIdleCore(); 
        }

        /// <summary>
        /// Raises the measurement changed event.

        /// </summary>
        /// <param name="e">The <see cref="MeasurementChangedEventArgs"/> instance containing the event data.</param>
        public void RaiseMeasurementChanged(MeasurementChangedEventArgs e)
        {
            // Lets outside code raise MeasurementChanged with this operator as the sender.
            this.OnMeasurementChanged(this, e);
        }

        /// <summary>
        /// Creates the measurement table.

        /// </summary>
        /// <param name="worker">The worker.</param>
        /// <returns>Measurement table.</returns>
        public TableDocument CreateMeasurementTable(BackgroundWorker worker)
        {
            return CreateMeasurementTableCore(worker);
        }

        /// <summary>
        /// Removes the invalid measurements.

        /// </summary>
        /// <param name="invalidRois">The invalid rois.</param>
        public void RemoveInvalidMeasurements(IList<string> invalidRois)
        {
            // Each recorder storage is filtered by ROI unique name. The private overload returns
            // early when a storage or its record list is null or the name list is empty.
            RemoveInvalidMeasurements(this.InteractiveMeasurementRecorder.InteractiveMeasurementStorage, invalidRois);
            RemoveInvalidMeasurements(this.BackgroundImageMeasurementRecorder.InteractiveMeasurementStorage, invalidRois);
            RemoveInvalidMeasurements(this.ReferenceImageMeasurementRecorder.InteractiveMeasurementStorage, invalidRois);

            if (this.MeasurementData != null && this.MeasurementData.RatioMeasurementsStorage != null)
            {
                // Ratio values are kept outside the recorders, so they are purged separately.
                this.MeasurementData.RatioMeasurementsStorage.RemoveInvalidMeasurements(invalidRois);
            }
        }

        /// <summary>
        /// Saves the measurements.

        /// </summary>
        public void SaveMeasurements()
        {
            // The storage is handed the current provider right before saving, so Save writes the
            // latest values and not a provider that was attached earlier.
            this.PhysiologyMeasurementStorage.MeasurementData = this.measurementData;
            this.PhysiologyMeasurementStorage.Save();
        }

        /// <summary>
        /// Resets the ratio reference image.

        /// </summary>
        /// <param name="newRatioReferenceImage">The new ratio reference image.</param>
        public void ResetRatioReferenceImage(ImageDocument newRatioReferenceImage)
        {
            // Sets the field directly and bypasses the property setter, so no PropertyChanged is
            // raised; only the OnRatioReferenceImageChanged hook runs.
            this.ratioReferenceImage = newRatioReferenceImage;
            OnRatioReferenceImageChanged();
        }

        /// <summary>
        /// Measures the reference image.

        /// </summary>
        /// <param name="rois">The rois.</param>
        public void MeasureReferenceImage(IList<GraphicElement> rois)
        {
            if (this.RatioReferenceImage == null)
            {
                return;
            }

            // Covers the whole channel span of the reference image at timepoint 0. For example,
            // StartC 0 and SizeC 2 measure channels 0 and 1, and both are recorded under time 0.
            ImageDimensionRange channelRange = new ImageDimensionRange(ImageDimension.C, this.RatioReferenceImage.Bounds.StartC, this.RatioReferenceImage.Bounds.SizeC);
            this.MeasureReferenceImage(0, channelRange, rois);
        }

        /// <summary>
        /// Gets the extra data from image.

        /// </summary>
        /// <param name="imageDocument">The image document.</param>
        public void GetExtraDataFromImage(ImageDocument imageDocument)
        {
            if (imageDocument == null)
            {
                return;
            }

            // The timing section frames the whole collection, including the sensor refresh below;
            // Stop is reached only when nothing throws.
            TimingSection timingSection = new TimingSection(this, 1, "GetExtraDataFromImage");

            bool result = true;

            // Detects unusable stored times. If any two entries next to each other in key
            // enumeration order hold the same DateTime, result becomes false and every timepoint
            // is read again. With zero or one stored time there is nothing to compare, and result
            // stays true.
            if (MeasurementData.AcquisitionTimeDir.Count > 1)
            {
                int[] keys = new int[MeasurementData.AcquisitionTimeDir.Keys.Count];
                MeasurementData.AcquisitionTimeDir.Keys.CopyTo(keys, 0);
                DateTime dateTime = MeasurementData.AcquisitionTimeDir[keys[0]];
                for (int i = 1; i < keys.Length; i++)
                {
                    DateTime newDateTime = MeasurementData.AcquisitionTimeDir[keys[i]];
                    // For example, keys 0, 1 and 2 holding times A, A and B stop at key 1 with
                    // result false.
                    if (dateTime.Equals(newDateTime))
                    {
                        result = false;
                        break;
                    }
                    dateTime = newDateTime;
                }
            }

            SubsetBounds subset = imageDocument.Bounds;
            for (int t = subset.StartT; t < subset.StartT + subset.SizeT; t++)
            {
                // When the stored times look valid, only missing timepoints are filled; otherwise
                // every timepoint in the image bounds is overwritten. Keys outside the image
                // bounds are left in place either way.
                if (!result || !MeasurementData.AcquisitionTimeDir.ContainsKey(t))
                {
                    MeasurementData.AcquisitionTimeDir[t] = PhysiologyHelper.GetAcquisitionTime(imageDocument, t);
                }
            }

            // Sensor series are refreshed from the provider's image, not from the imageDocument
            // argument.
            this.UpdateExtraFeatureMeasurements();

            timingSection.Stop();
        }

        /// <summary>
        /// Gets the events markers.

        /// </summary>
        /// <param name="imageDocument">The image document.</param>
        public void GetEventsMarkers(ImageDocument imageDocument)
        {
            if (imageDocument == null)
            {
                return;
            }

            // Each element of each timeline track can add up to five markers, one for each event
            // kind it carries, and every marker uses the element time as both its start and its
            // end.
            TimelineTracksMetadataCollection collection = imageDocument.Metadata.Information.TimelineTracks;
            if (collection == null)
            {
                return;
            }

            foreach (TimelineTrackMetadata trackMd in collection)
            {
                foreach (TimelineElementMetadata elementMd in trackMd.TimelineElements)
                {
                    string markerType = string.Empty;
                    string markerDescription = string.Empty;

                    // "Execution" markers
                    if (elementMd.EventInformation.HasExecutionInformation)
                    {
                        markerType = elementMd.EventInformation.ExecutionInformation.Type;
                        markerDescription = markerType;
                        if (!string.IsNullOrEmpty(markerType))
                        {
                            AddEventMark(markerType, markerDescription, elementMd.Time, elementMd.Time);
                        }                        
                    }

                    // "Action" markers
                    if (elementMd.EventInformation.HasBleaching)
                    {
                        markerType = elementMd.EventInformation.Bleaching.Type;
                        markerDescription = markerType;
                        if (!string.IsNullOrEmpty(markerType))
                        {
                            AddEventMark(markerType, markerDescription, elementMd.Time, elementMd.Time);
                        }
                    }

                    if (elementMd.EventInformation.HasFocusAction)
                    {
                        // Focus actions carry no type string, so the localized action name serves
                        // as both the name and the description.
                        markerType = elementMd.EventInformation.FocusAction.Action.ToLocalizedString();
                        markerDescription = markerType;
                        if (!string.IsNullOrEmpty(markerType))
                        {
                            AddEventMark(markerType, markerDescription, elementMd.Time, elementMd.Time);
                        }
                    }

                    if (elementMd.EventInformation.HasSetInterval)
                    {
                        // A NaN interval adds no marker. Otherwise the description carries the
                        // number in the current culture's format, so an interval of 2.5 gives "Set
                        // Interval: 2.5".
                        if (!double.IsNaN(elementMd.EventInformation.SetInterval.Interval))
                        {
                            markerType = "Set Interval";
                            markerDescription = markerType + ": " + elementMd.EventInformation.SetInterval.Interval.ToString();
                            AddEventMark(markerType, markerDescription, elementMd.Time, elementMd.Time);
                        }
                    }
                                       
                    // "UserMarker" markers
                    if (elementMd.EventInformation.HasUserMarker)
                    {
                        markerType = elementMd.EventInformation.UserMarker.Type;
                        // User markers use their comment as the description, while the other kinds
                        // repeat the type. A user marker without a type is skipped even when it
                        // has a comment.
                        markerDescription = elementMd.EventInformation.UserMarker.Comment;
                        if (!string.IsNullOrEmpty(markerType))
                        {
                            AddEventMark(markerType, markerDescription, elementMd.Time, elementMd.Time);
                        }
                    }
                }
            }

            // The update is raised whenever the storage holds any markers, including markers from
            // earlier calls. This method only appends, so calling it twice for the same image
            // stores each marker twice.
            if (this.MeasurementData.EventMarkersStorage != null && this.MeasurementData.EventMarkersStorage.EventMarkers.Count > 0)
            {
                this.OnMeasurementChanged(this, new MeasurementChangedEventArgs(MeasurementChangedAction.Update, this.MeasurementData, null, null));
            }
        }

        /// <summary>
        /// Measures the channels images.

        /// </summary>
        /// <param name="currentTimePoint">The current time point.</param>
        /// <param name="channelRange">The channel range.</param>
        /// <param name="imageSubblocksBounds">The image subblocks bounds.</param>
        /// <param name="currentSubsetBounds">The current subset bounds.</param>
        /// <param name="rois">The rois.</param>
        /// <returns>Value indicats whether have toexit.</returns>
        public virtual bool MeasureChannelsImages(int currentTimePoint, ImageDimensionRange channelRange, List<SubsetBounds> imageSubblocksBounds, SubsetBounds currentSubsetBounds, IList<GraphicElement> rois)
        {
            // Starts true and becomes false when any channel in the range has no accessor; that
            // channel is skipped while the remaining channels are still measured.
            bool haveToExit = true;
            int startChannel = channelRange.Start;
            // Channels run from Start to Start + Size - 1, so Start 1 and Size 2 measure channels
            // 1 and 2.
            int stopChannel = startChannel + channelRange.Size;

            // Measure every channel's measurement.
            for (int channelInd = startChannel; channelInd < stopChannel; channelInd++)
            {
                TimingSection timingSectionAccess = new TimingSection(this, 1, "CreateImageAccessor");
                // The accessor covers one channel at the given timepoint, limited by the subblock
                // and subset bounds the caller supplies.
                ImageAccessor currentChannelImageAccessor = PhysiologyHelper.CreateImageAccessor(this.ImageData, channelInd, currentTimePoint, imageSubblocksBounds, currentSubsetBounds);
                timingSectionAccess.Stop();

                if (currentChannelImageAccessor == null)
                {
                    haveToExit = false;

                    continue;
                }

                foreach (GraphicElement roi in rois)
                {
                    // Hidden ROIs are not measured, so their stored series get no value for this
                    // channel and timepoint.
                    if (roi.IsMeasurementVisible)
                    {
                        // make measurement.
                        TimingSection timingSectionFeatureMeasurer = new TimingSection(this, 3, "FeatureMeasurer.Measure");
                        // An ROI with no element info first gets the current FeatureNames
                        // selected, so the SelectedFeatures read that follows has an object to
                        // work on.
                        if (roi.Metadata.ElementInfo == null)
                        {
                            FeatureSelectionManager.SelectFeatures(roi, FeatureNames);
                        }

                        IList<MeasureResult> measureResults = FeatureMeasurer.Measure(
                            roi,
                            currentChannelImageAccessor,
                            FeatureHelper.GetSelectedFeatureInfos(roi.Metadata.ElementInfo.SelectedFeatures));

                        // Results are keyed by channel, ROI unique name, display name and
                        // timepoint. Without a time series storage the measurement is still
                        // computed, then discarded.
                        if (this.MeasurementData.TimeSeriesMeasurementsStorage != null)
                        {
                            this.MeasurementData.TimeSeriesMeasurementsStorage.AddMeasurementValues(
                            measureResults,
                            channelInd,
                            roi.UniqueName,
                            PhysiologyHelper.GetRoiDisplayNameFromId(roi.DisplayId),
                            currentTimePoint
                            );
                        }

                        timingSectionFeatureMeasurer.Stop();
                    }
                }

                // The accessor is disposed at the end of each channel, so at most one channel
                // accessor is open at a time.
                currentChannelImageAccessor.Dispose();
            }

            return haveToExit;
        }

        /// <summary>
        /// Measures the background image.

        /// </summary>
        /// <param name="currentTimePoint">The current time point.</param>
        /// <param name="channelRange">The channel range.</param>
        /// <param name="rois">The rois.</param>
        public virtual void MeasureBackgroundImage(int currentTimePoint, ImageDimensionRange channelRange, IList<GraphicElement> rois)
        {
            // Background values go to their own storage, under the same channel and timepoint keys
            // as the main series.
            this.MeasureExtraImage(this.BackgroundImage, this.BackgroundImageMeasurementRecorder, this.MeasurementData.BackgroundImageMeasurementsStorage, currentTimePoint, channelRange, rois);
        }

        /// <summary>
        /// Measures the reference image.

        /// </summary>
        /// <param name="currentTimePoint">The current time point.</param>
        /// <param name="channelRange">The channel range.</param>
        /// <param name="rois">The rois.</param>
        public virtual void MeasureReferenceImage(int currentTimePoint, ImageDimensionRange channelRange, IList<GraphicElement> rois)
        {
            // Reference values are stored apart from the main series and the background values,
            // with the same keys.
            this.MeasureExtraImage(this.RatioReferenceImage, this.ReferenceImageMeasurementRecorder, this.MeasurementData.ReferenceImageMeasurementsStorage, currentTimePoint, channelRange, rois);
        }

        /// <summary>
        /// Called when [measurement changed].

        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MeasurementChangedEventArgs"/> instance containing the event data.</param>
        public virtual void OnMeasurementChanged(object sender, MeasurementChangedEventArgs e)
        {
            // Handlers run synchronously on whatever thread calls this method.
            if (this.MeasurementChanged != null)
            {
                this.MeasurementChanged(sender, e);
            }
        }

        /// <summary>
        /// Uninitializes the specified old image.

        /// </summary>
        /// <param name="oldImage">The old image.</param>
        protected virtual void Uninitialize(ImageDocument oldImage)
        {
        }

        /// <summary>
        /// Initializes the core.

        /// </summary>
        protected virtual void InitializeCore()
        {
        }

        /// <summary>
        /// Uninitializes the core.

        /// </summary>
        protected virtual void UninitializeCore()
        {
        }

        /// <summary>
        /// Measures the current channels images.

        /// </summary>
        /// <param name="currentTimePoint">The current time point.</param>
        /// <param name="channelRange">The channel range.</param>
        /// <param name="imageSubblocksBounds">The image subblocks bounds.</param>
        /// <param name="currentSubsetBounds">The current subset bounds.</param>
        /// <param name="rois">The rois.</param>
        /// <returns>true, if have to exit.</returns>
        protected virtual bool MeasureCurrentChannelsImages(int currentTimePoint, ImageDimensionRange channelRange, List<SubsetBounds> imageSubblocksBounds, SubsetBounds currentSubsetBounds, IList<GraphicElement> rois)
        {
            // Measure channels images'.
            bool haveToExit = this.MeasureChannelsImages(currentTimePoint, channelRange, imageSubblocksBounds, currentSubsetBounds, rois);

            // Measure background image.
            this.MeasureBackgroundImage(currentTimePoint, channelRange, rois);

            // Measure reference image.
            this.MeasureReferenceImage(currentTimePoint, channelRange, rois);

            // Only the main-image result is returned. The background and reference passes run even
            // when a channel accessor was missing, and they report nothing back.
            return haveToExit;
        }

        /// <summary>
        /// Measures the extra image.

        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="recorder">The recorder.</param>
        /// <param name="storage">The storage.</param>
        /// <param name="currentTimePoint">The current time point.</param>
        /// <param name="channelRange">The channel range.</param>
        /// <param name="rois">The rois.</param>
        protected virtual void MeasureExtraImage(ImageDocument image, InteractiveMeasurementRecorder recorder, ChannelRoisMeasurementsStorage storage, int currentTimePoint, ImageDimensionRange channelRange, IList<GraphicElement> rois)
        {
            // Nothing is measured without an image or ROIs, and an empty ROI list avoids creating
            // accessors that would measure nothing.
            if (image == null || rois == null || rois.Count == 0)
            {
                return;
            }

            int startChannel = channelRange.Start;
            int stopChannel = startChannel + channelRange.Size;

            // Measure every channel's measurement.
            for (int channelInd = startChannel; channelInd < stopChannel; channelInd++)
            {
                TimingSection timingSectionAccess = new TimingSection(this, 2, "CreateImageAccessor");
                // No timepoint or subblock bounds are passed, unlike the main-image loop, yet the
                // results are still filed under currentTimePoint.
                ImageAccessor currentChannelImageAccessor = PhysiologyHelper.CreateImageAccessor(image, channelInd);
                timingSectionAccess.Stop();

                // A missing accessor skips the channel silently; no flag records it, unlike the
                // main-image loop.
                if (currentChannelImageAccessor == null)
                {
                    continue;
                }

                foreach (GraphicElement roi in rois)
                {
                    if (!roi.IsMeasurementVisible)
                    {
                        continue;
                    }

                    // make measurement.
                    TimingSection timingSectionFeatureMeasurer = new TimingSection(this, 4, "FeatureMeasurer.Measure");
                    if (roi.Metadata.ElementInfo == null)
                    {
                        FeatureSelectionManager.SelectFeatures(roi, FeatureNames);
                    }

                    IList<MeasureResult> measureResults = FeatureMeasurer.Measure(
                        roi,
                        currentChannelImageAccessor,
                        FeatureHelper.GetSelectedFeatureInfos(roi.Metadata.ElementInfo.SelectedFeatures));

                    // With a null storage the values are computed and then dropped.
                    if (storage != null)
                    {
                        storage.AddMeasurementValues(
                            measureResults,
                            channelInd,
                            roi.UniqueName,
                            PhysiologyHelper.GetRoiDisplayNameFromId(roi.DisplayId),
                            currentTimePoint
                        );
                    }

                    timingSectionFeatureMeasurer.Stop();
                }

                currentChannelImageAccessor.Dispose();
            }
        }

        /// <summary>
        /// Does all steps to accomplish a measurement.

        /// </summary>
        protected virtual void MakeMeasurementCore()
        {
        }

        /// <summary>
        /// Makes async measurement.

        /// </summary>
        /// <param name="referenceRois">The reference rois.</param>
        /// <param name="timeRange">The time range.</param>
        /// <param name="callback">The callback.</param>
        protected virtual void MakeMeasurementAsyncCore(IList<GraphicElement> referenceRois, ImageDimensionRange timeRange, AsyncCallback callback = null)
        {
        }

        /// <summary>
        /// Updates the mesurement display async.

        /// </summary>
        protected virtual void UpdateMesurementDisplayAsyncCore()
        {
        }

        /// <summary>
        /// Updates the mesurement display in idle.

        /// </summary>
        protected virtual void UpdateMesurementDisplayInIdleCore()
        {
            // Coalesces requests. While one refresh is queued, further calls return at once, so a
            // burst of changes produces a single display update.
            if (this.IsUpdatePending)
            {
                return;
            }

            this.IsUpdatePending = true;
            // Queued at ApplicationIdle on the calling thread's dispatcher, so it runs after
            // pending input and rendering. The calling thread needs a running dispatcher, such as
            // the UI thread; otherwise the update never runs and the flag stays set.
            Dispatcher.CurrentDispatcher.BeginInvoke(
                new ThreadStart(() =>
                {
                    this.UpdateMesurementDisplay();
                    // The flag clears only after the update finishes, so refresh requests made by
                    // MeasurementChanged handlers during the update are dropped.
                    this.IsUpdatePending = false;
                }),
                DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Updates the mesurement display.

        /// </summary>
        protected virtual void UpdateMesurementDisplay()
        {
            // The weakly held image can be collected between queueing and running, which is why
            // this check comes first.
            if (this.ImageData == null)
            {
                return;
            }

            ImageDimensionRange timeRange = new ImageDimensionRange(ImageDimension.T, this.ImageData.Bounds.StartT, this.ImageData.Bounds.SizeT);
            ImageDimensionRange channelRange = new ImageDimensionRange(ImageDimension.C, this.ImageData.Bounds.StartC, this.ImageData.Bounds.SizeC);

            // ROIs are taken first from the image's subset metadata nodes. Each list falls back to
            // the image's own layers separately when that first source returns nothing. ROIs named
            // in the time series InvalidRois list are left out of both lists.
            List<GraphicElement> measureRois = PhysiologyHelper.GetValidElementsFromSubsetLayers(this.ImageData.Metadata.MetadataNodes, PhysiologyHelper.MeasureLayerUsage, this.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois);
            List<string> measureBackgroundRoiNames = PhysiologyHelper.GetValidBackgroundElementsNamesFromSubsetLayers(
                this.ImageData.Metadata.MetadataNodes,
                this.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois);
            if (measureRois == null || measureRois.Count == 0)
            {
                measureRois = PhysiologyHelper.GetValidElementsFromLayers(this.ImageData.Metadata.Layers, PhysiologyHelper.MeasureLayerUsage, this.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois);
            }

            if (measureBackgroundRoiNames == null || measureBackgroundRoiNames.Count == 0)
            {
                measureBackgroundRoiNames = PhysiologyHelper.GetValidBackgroundElementsNamesFromLayers(
                    this.ImageData.Metadata.Layers,
                    this.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois);
            }

            // With no measurement ROIs, the provider keeps its previous lists and no event is
            // raised, even when background names were found.
            if (measureRois == null || measureRois.Count == 0)
            {
                return;
            }

            // The event carries the full channel and time span of the image; for example, StartT 0
            // and SizeT 100 cover timepoints 0 through 99.
            this.MeasurementData.MeasureRois = measureRois;
            this.MeasurementData.BackgroundRoisNames = measureBackgroundRoiNames;

            // Trigger measurement changed event.
            OnMeasurementChanged(this, new MeasurementChangedEventArgs(MeasurementChangedAction.Update, this.MeasurementData, channelRange, timeRange, DataUpdateMode.Chart | DataUpdateMode.Table));
        }

        /// <summary>
        /// Creates the measurement table.

        /// </summary>
        /// <param name="worker">The worker.</param>
        /// <returns></returns>
        protected virtual TableDocument CreateMeasurementTableCore(BackgroundWorker worker)
        {
            // Without an image or a time series storage there is nothing to export, and null is
            // returned, the same value a cancelled export gives.
            if (this.ImageData == null || this.MeasurementData.TimeSeriesMeasurementsStorage == null)
            {
                return null;
            }

            TimingSection timingSection = new TimingSection(this, 5, "CreateMeasurementTableCore");

            // Measurement ROIs are renumbered 1..n in grouped order, and the numbers are copied to
            // the image's measure layer before any column is named, so the ids in the headers
            // match the ids on screen. Background ROIs are appended to the aligned list but get no
            // columns of their own.
            List<GraphicElement> align = new List<GraphicElement>();
            List<GraphicElement> alignedRois = GetGroupedValidNonBackgroundRois();
            ResetDisplayIds(alignedRois);
            SyncDisplayIds(alignedRois);
            align.AddRange(alignedRois);
            align.AddRange(this.GetGroupedValidBackgroundRois());

            // A separate provider shares the live time series and background storages but holds
            // the aligned ROI lists, so the export leaves the lists that drive the display
            // untouched.
            MeasurementDataProvider alignedMeasurementData = new MeasurementDataProvider();
            alignedMeasurementData.TimeSeriesMeasurementsStorage = this.MeasurementData.TimeSeriesMeasurementsStorage;
            alignedMeasurementData.BackgroundImageMeasurementsStorage = this.MeasurementData.BackgroundImageMeasurementsStorage;
            alignedMeasurementData.MeasureRois = align;
            alignedMeasurementData.BackgroundRoisNames = this.GetGroupedValidBackgroundRoisNames();
            alignedMeasurementData.BackgroundCorrectionMode = MeasurementData.BackgroundCorrectionMode;
            TableDocument result = new TableDocument();
            
            try
            {
                // add column:relative time
                string NamaOfRelativeTime = Zenlelio.Micro.Localizer.Instance.GetString("S_RelativeTime", "Relative Time");
                string relativeTime = "Time";
                // The column order set up here must match the order in which each row is filled
                // below: time, then markers if any exist, then channel by ROI by feature, then one
                // ratio per ROI.
                PhysiologyHelper.AddTableColumn(result, relativeTime, NamaOfRelativeTime, typeof(double), this.MeasurementData.XAxisUnit.ToLocalizedString());

                // add column:markers
                if (this.measurementData.EventMarkersStorage != null && this.measurementData.EventMarkersStorage.EventMarkers.Count > 0)
                {
                    string NamaOfMarkers = Zenlelio.Micro.Localizer.Instance.GetString("S_Markers", "Markers");
                    string markers = "Markers";
                    // The markers column exists only when markers are loaded, and the row code
                    // repeats the same test so the value counts stay aligned.
                    PhysiologyHelper.AddTableColumn(result, markers, NamaOfMarkers, typeof(string), string.Empty);
                }

                // add columns:rois measurements
                SubsetBounds subSetBounds = this.ImageData.Bounds;
                if (alignedRois != null && alignedRois.Count > 0)
                {
                    // add all channels columns.
                    int startChannel = subSetBounds.StartC;
                    int stopChannel = startChannel + subSetBounds.SizeC;

                    for (int channelInd = startChannel; channelInd < stopChannel; channelInd++)
                    {
                        int displayChannelInd = channelInd + 1;
                        string currentChannelName = this.ImageData.Metadata.DisplaySetting.Channels[channelInd].Name;

                        foreach (GraphicElement roi in alignedRois)
                        {
                            string displayRoiId = PhysiologyHelper.GetRoiDisplayNameFromId(roi.DisplayId);

                            foreach (string featureName in this.FeatureNames)
                            {
                                // The internal name uses the 1-based channel number, so channel
                                // index 0 gives a name starting "Channel1_", while the display
                                // name uses the channel name from the display settings.
                                string columnName = "Channel" + displayChannelInd + "_" + displayRoiId + "_" + featureName;
                                string displayColumnName = currentChannelName + "_" + displayRoiId + "_" + featureName;
                                PhysiologyHelper.AddTableColumn(result, columnName, displayColumnName, typeof(double), string.Empty);
                            }
                        }
                    }

                    // add ratio columns
                    if (this.MeasurementData.RatioMeasurementsStorage != null && this.MeasurementData.RatioMeasurementsStorage.RoiFeaturesMeasurements.Count > 0)
                    {
                        // add all channels columns.
                        foreach (GraphicElement roi in alignedRois)
                        {
                            string displayRoiId = PhysiologyHelper.GetRoiDisplayNameFromId(roi.DisplayId);
                            // One ratio column per measurement ROI, added only when at least one
                            // ROI has ratio values.
                            string columnName = "Ratio_" + displayRoiId;
                            string displayColumnName = Zenlelio.Micro.Localizer.Instance.GetString("Physiology_Ratio", "Ratio") + "_" + displayRoiId;
                            PhysiologyHelper.AddTableColumn(result, columnName, displayColumnName, typeof(double), string.Empty);
                        }
                    }
                }

                int startTimePoint = subSetBounds.StartT;
                int stopTimePoint = startTimePoint + subSetBounds.SizeT;
                DateTime baseTime = PhysiologyHelper.GetBaseTime(this.ImageData);

                int allTimesCount = subSetBounds.SizeT;
                // A SizeT of 0 is raised to 1, so the total passed to progress reporting is never
                // zero.
                allTimesCount = allTimesCount == 0 ? 1 : allTimesCount;
                // Progress is reported about every twentieth of the run, but no more often than
                // every second row. For example, 100 timepoints give max(5, 2) = 5, 10 give max(0,
                // 2) = 2, and a single timepoint gives max(0, 1) = 1.
                int progressFrequency = Math.Max(allTimesCount / 20, Math.Min(allTimesCount, 2));
                int addedCount = 0;
                for (int timePoint = startTimePoint; timePoint < stopTimePoint; timePoint++)
                {
                    int columnIndex = 0;
                    // Sized to the full column count. Each branch below must write exactly as many
                    // values as it added columns, or later values shift into the wrong columns.
                    object[] rowData = new object[result.ColumnCount];
                    // Time relative to the image's base time, in the provider's current x-axis
                    // unit, which also labels the time column.
                    double relativeTimeValue = PhysiologyHelper.GetRelativeTime(this.ImageData, timePoint, baseTime, this.MeasurementData.XAxisUnit);

                    // add relative time data
                    rowData[columnIndex++] = relativeTimeValue;

                    // add markers data
                    if (this.measurementData.EventMarkersStorage != null && this.measurementData.EventMarkersStorage.EventMarkers.Count > 0)
                    {
                        string notes = string.Empty;
                        // Markers at this timepoint are joined as "name: description" lines
                        // separated by newlines, so two markers give "A: x\nB: y"; with none, the
                        // cell holds an empty string.
                        List<CustomEventMarker> tempMarkers = this.MeasurementData.GetEventMarkersAt(timePoint);
                        if (tempMarkers != null && tempMarkers.Count > 0)
                        {
                            for (int j = 0; j < tempMarkers.Count; j++)
                            {
                                notes = notes + tempMarkers[j].Name + ": " + tempMarkers[j].Description;

                                if (j != tempMarkers.Count - 1)
                                {
                                    notes += "\n";
                                }
                            }
                        }

                        rowData[columnIndex++] = notes; /* Marker_Notes*/
                    }

                    // add measurement values.
                    if (alignedRois != null && alignedRois.Count > 0)
                    {
                        int fromChannelId = subSetBounds.StartC;
                        int toChannelId = subSetBounds.StartC + subSetBounds.SizeC;

                        // measurement values
                        for (int channelInd = fromChannelId; channelInd < toChannelId; channelInd++)
                        {
                            // Make sure that this channel has been measured.
                            if (!alignedMeasurementData.ContainsMeasurement(channelInd))
                            {
                                // A channel with no measurements still fills its whole block with
                                // zeros, one per ROI and feature; for example, 3 ROIs and 4
                                // features write 12 zeros.
                                for (int i = 0; i < alignedRois.Count * this.FeatureNames.Length; i++)
                                {
                                    rowData[columnIndex++] = 0.0;
                                }

                                continue;
                            }

                            foreach (GraphicElement roi in alignedRois)
                            {
                                // Make sure that an ROI has been measured.
                                if (!alignedMeasurementData.ContainsMeasurement(roi))
                                {
                                    // An unmeasured ROI fills its feature slots with zeros, so the
                                    // ROIs after it keep their columns.
                                    for (int i = 0; i < this.FeatureNames.Length; i++)
                                    {
                                        rowData[columnIndex++] = 0.0;
                                    }

                                    continue;
                                }

                                foreach (string feautreName in this.FeatureNames)
                                {
                                    bool takedValue = false;

                                    // take value.
                                    if (alignedMeasurementData.ContainsMeasurement(roi, channelInd, timePoint, feautreName))
                                    {
                                        takedValue = true;

                                        // Read through the aligned provider, which also holds the
                                        // background ROIs and the correction mode, so the value
                                        // can differ from the raw stored one.
                                        rowData[columnIndex++] = alignedMeasurementData.GetCorrectedMeasurementValue(roi, channelInd, timePoint, feautreName);
                                    }

                                    // A feature with no value at this timepoint writes 0.0, so a
                                    // zero in the table means either a measured zero or no
                                    // measurement.
                                    if (!takedValue)
                                    {
                                        rowData[columnIndex++] = 0.0;
                                    }
                                }
                            }
                        }

                        // add ratio measurement values.
                        if (this.MeasurementData.RatioMeasurementsStorage != null && this.MeasurementData.RatioMeasurementsStorage.RoiFeaturesMeasurements.Count > 0)
                        {
                            // add all channels columns.
                            foreach (GraphicElement roi in alignedRois)
                            {
                                if (this.MeasurementData.RatioMeasurementsStorage.RoiFeaturesMeasurements.ContainsKey(roi.UniqueName))
                                {
                                    // Clamps to the last stored ratio when the series is shorter
                                    // than the timepoint; for example, 5 stored ratios and
                                    // timepoint 8 give index 4. The timepoint is used as a list
                                    // index directly, without subtracting StartT.
                                    int index = Math.Min(this.MeasurementData.RatioMeasurementsStorage.RoiFeaturesMeasurements[roi.UniqueName]["Ratio"].Count - 1, timePoint);
                                    rowData[columnIndex++] = this.MeasurementData.RatioMeasurementsStorage.RoiFeaturesMeasurements[roi.UniqueName]["Ratio"][index];
                                }
                                else
                                {
                                    // ROIs with no ratio series get 0.0, so the column count still
                                    // matches.
                                    rowData[columnIndex++] = 0.0;
                                }
                            }
                        }
                    }

                    result.AccessDataView.AddDataRow(rowData);

                    // Check and handle whether we need report the work progress.
                    bool toExit = PhysiologyHelper.ReportProgress(worker, addedCount++, allTimesCount, progressFrequency);

                    // Check and handle whether we need to exit.
                    if (toExit)
                    {
                        // ReportProgress is given the zero-based row count, and a true result ends
                        // the export; the partial table is dropped and null is returned.
                        timingSection.Stop();
                        return null;
                    }
                }
            }
            catch (Exception error)
            {
                // Any exception while building columns or rows ends the work here; it is logged,
                // and the partial table is dropped and null is returned.
                LocalEventLog.Instance.Add(LocalEventType.Error, error);
                timingSection.Stop();
                return null;
            }
            
            timingSection.Stop();
            return result;
        }

        /// <summary>
        /// Called when [roi changed].

        /// </summary>
        protected virtual void OnRoiChanged()
        {
        }

        /// <summary>
        /// Called when [background image changed].

        /// </summary>
        protected virtual void OnBackgroundImageChanged()
        {
        }

        /// <summary>
        /// Called when [image data changed].

        /// </summary>
        /// <param name="oldImage">The old image.</param>
        protected virtual void OnImageDocumentChanged(ImageDocument oldImage)
        {
            // Default handling of an image switch: the Uninitialize hook gets the previous image,
            // then Initialize runs InitializeCore for the new one. An override that skips the base
            // call loses both steps.
            this.Uninitialize(oldImage);
            this.Initialize();
        }

        /// <summary>
        /// Called when ratio reference image has been changed.

        /// </summary>
        protected virtual void OnRatioReferenceImageChanged()
        {
        }

        private void RemoveInvalidMeasurements(InteractiveMeasurementStorage interactiveMeasurementStorage, IList<string> invalidRois)
        {
            if (interactiveMeasurementStorage == null ||
                interactiveMeasurementStorage.Records == null ||
                invalidRois == null || invalidRois.Count == 0)
            {
                return;
            }

            // Holds the record list's SyncRoot, so other code taking the same lock cannot change
            // the list during the scan.
            lock (interactiveMeasurementStorage.Records.SyncRoot)
            {
                int count = interactiveMeasurementStorage.Records.Count;
                List<InteractiveMeasurementRecord> toRemove = new List<InteractiveMeasurementRecord>();
                // Matches are collected first and removed afterwards, so removing never shifts
                // indexes that are still to be scanned.
                for (int i = count - 1; i >= 0; i--)
                {
                    InteractiveMeasurementRecord record = interactiveMeasurementStorage.Records[i];
                    if (invalidRois.Contains(record.ElementUniqueName))
                    {
                        toRemove.Add(record);
                    }
                }

                foreach (InteractiveMeasurementRecord record in toRemove)
                {
                    // The Contains check keeps a record that appears in toRemove twice from being
                    // removed a second time.
                    if (interactiveMeasurementStorage.Records.Contains(record))
                    {
                        interactiveMeasurementStorage.Records.Remove(record);
                    }
                }
            }
        }

        private List<GraphicElement> GetGroupedValidNonBackgroundRois()
        {
            return this.GetGroupedValidRois(PhysiologyHelper.MeasureLayerUsage);
        }

        private List<GraphicElement> GetGroupedValidBackgroundRois()
        {
            return this.GetGroupedValidRois(PhysiologyHelper.BackgroundLayerUsage);
        }

        private List<GraphicElement> GetGroupedValidRois(string layerUsage)
        {
            GraphicLayerCollection groupLayers = new GraphicLayerCollection();
            // Layers with the requested usage come from both the subset metadata nodes and the
            // image metadata and are merged before their elements are flattened. Invalid ROI names
            // are then dropped, and elements sharing a unique name are grouped.
            GraphicLayerCollection groupLayersFromSubset = PhysiologyHelper.GetSubsetLayers(this.SubsetMetadataNodes, layerUsage, null);
            groupLayers.Merge(groupLayersFromSubset);
            groupLayers.Merge(this.ImageData.Metadata.Layers.FindLayers(layerUsage));
            List<GraphicElement> graphicElements = groupLayers.GetAllElements();
            PhysiologyHelper.RemoveInvalidRois(this.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois, graphicElements);
            return PhysiologyHelper.GroupRoisInUniqueName(graphicElements);
        }

        private List<string> GetGroupedValidBackgroundRoisNames()
        {
            return PhysiologyHelper.GetElementsNames(this.GetGroupedValidBackgroundRois());
        }

        private void CloseExtraImages()
        {
            // The documents are closed but the fields are not cleared, so both properties still
            // return the closed documents afterwards.
            if (this.BackgroundImage != null)
            {
                this.BackgroundImage.Close();
            }

            if (this.RatioReferenceImage != null)
            {
                this.RatioReferenceImage.Close();
            }
        }

        private void ResetDisplayIds(IList<GraphicElement> rois)
        {
            if (rois == null)
            {
                return;
            }

            // Numbers run from 1 in list order, so ids 3, 1 and 2 become 1, 2 and 3. Only elements
            // whose id is visible are marked modified.
            int currentId = 1;
            foreach (GraphicElement roi in rois)
            {
                if (roi.DisplayId != currentId)
                {
                    roi.DisplayId = currentId;
                    if (roi.IsDisplayIdVisible)
                    {
                        roi.SetModified();
                    }
                }

                currentId++;
            }
        }

        private void SyncDisplayIds(IList<GraphicElement> rois)
        {
            if (rois == null || rois.Count == 0)
            {
                return;
            }

            // Only the image's first measure-usage layer is updated. Matching is by ordinal unique
            // name and stops at the first match for each element in that layer.
            GraphicLayer measureLayer = this.ImageData.Metadata.Layers.FindFirstLayer(PhysiologyHelper.MeasureLayerUsage);
            if (measureLayer == null || measureLayer.Elements.Count == 0)
            {
                return;
            }

            foreach (GraphicElement currentRoi in measureLayer.Elements)
            {
                foreach (GraphicElement targetRoi in rois)
                {
                    if (string.Equals(targetRoi.UniqueName, currentRoi.UniqueName, StringComparison.Ordinal))
                    {
                        if (currentRoi.DisplayId == targetRoi.DisplayId)
                        {
                            break;
                        }

                        currentRoi.DisplayId = targetRoi.DisplayId;
                        break;
                    }
                }
            }
        }

        private void UpdateExtraFeatureMeasurements()
        {
            if (this.MeasurementData == null || this.MeasurementData.ImageData == null || this.MeasurementData.ExtraFeatureMeasurementsStorage == null || this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements == null)
            {
                return;
            }

            FeatureMeasurements featureMeasurements = this.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements;
            int sizeT = this.MeasurementData.ImageData.Bounds.SizeT;
            List<string> keys = new List<string>();
            foreach (string key in featureMeasurements.Keys)
            {
                // A key needs refreshing when its series is missing or its length differs from the
                // image's timepoint count, for example 30 values for 50 timepoints.
                if (featureMeasurements[key] == null || featureMeasurements[key].Count != sizeT)
                {
                    keys.Add(key);
                }
            }

            // When every series is complete, or none exist yet, the six standard sensor keys are
            // refreshed instead.
            if (keys.Count == 0)
            {
                keys.Add(DataSourceHelper.FocusPosition);
                keys.Add(DataSourceHelper.RelativeFocusPosition);
                keys.Add(DataSourceHelper.Channel1Temperature);
                keys.Add(DataSourceHelper.Channel2Temperature);
                keys.Add(DataSourceHelper.Channel3Temperature);
                keys.Add(DataSourceHelper.Channel4Temperature);
            }

            this.UpdateExtraFeatureMeasurements(keys);
        }

        private void UpdateExtraFeatureMeasurements(IList<string> featureKeys)
        {
            if (featureKeys == null || featureKeys.Count == 0 || this.measurementData == null)
            {
                return;
            }

            foreach (var key in featureKeys)
            {
                if (this.measurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements.ContainsKey(key) && this.measurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements[key] != null)
                {
                    // The chosen series are emptied first, so the per-timepoint reads below start
                    // from empty series.
                    this.measurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements[key].Clear();
                }
            }

            ImageDocument image = this.measurementData.ImageData;
            SubsetBounds totalBounds = image.Bounds;
            int startT = totalBounds.StartT;
            int stopT = totalBounds.StartT + totalBounds.SizeT;

            for (int timeInd = startT; timeInd < stopT; timeInd++)
            {
                // A copy of the full bounds narrowed to one timepoint gives each read a single
                // timepoint across all other dimensions.
                SubsetBounds bounds = totalBounds.Clone();
                bounds.StartT = timeInd;
                bounds.SizeT = 1;
                using (ImageAccessor accessor = this.measurementData.ImageData.CreateAccessor(bounds))
                {
                    foreach (var key in featureKeys)
                    {
                        DataSourceHelper.GetData(accessor, key, this.measurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements);
                    }
                }
            }

            foreach (string key in featureKeys)
            {
                if (this.measurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements.ContainsKey(key) && this.measurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements[key] != null)
                {
                    ValuesCollection valuesCollection = this.measurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements[key];
                    bool meaningfulValue = false;
                    // A series counts as meaningful only if some value is a double whose magnitude
                    // exceeds double.Epsilon. Series holding only zeros or only non-double values
                    // are emptied, so they are treated as absent.
                    foreach (var value in valuesCollection)
                    {
                        if (value is double)
                        {
                            if (Math.Abs((double)value) > double.Epsilon)
                            {
                                meaningfulValue = true;
                                break;
                            }
                        }
                    }

                    if (!meaningfulValue)
                    {
                        this.measurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements[key].Clear();
                    }
                }
            }
        }

        private void AddEventMark(string name, string description, DateTime startTime, DateTime endTime)
        {
            // Each marker gets a new GUID as its id, so identical markers added twice stay
            // separate entries.
            CustomEventMarker cem = new CustomEventMarker()
            {
                ID = Guid.NewGuid().ToString(),
                Name = name,
                Description = description,
                StartTime = startTime,
                EndTime = endTime
            };

            // The marker storage is created with the first marker. Before that the provider can
            // hold null, which is why GetEventsMarkers and the export test for it.
            if (this.MeasurementData.EventMarkersStorage == null)
            {
                this.MeasurementData.EventMarkersStorage = new CustomEventMarkersStorage();
            }

            this.MeasurementData.EventMarkersStorage.EventMarkers.Add(cem);
        }
        #endregion
    }
}
