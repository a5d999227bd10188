/*
 * Measures every marked region of each incoming frame, plus optional background and reference
 * images opened from file, and turns the results into per-source time series and values for
 * listeners. SinkDataItem takes the shared lock, measures the frame, publishes the records through
 * the action event and then resolves the active observable names against the stored series.
 * Measuring writes currentBounds, and the ratio, count and feature lookups read it afterwards, so
 * measuring must come before feedback. Background and reference results are cached per region and
 * channel and reused while a region's geometry is unchanged. Layers, ratio setup, image names and
 * channel setups round-trip through XML storage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using Zenlelio.Micro.Acquisition.Processing.Analysis;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// A processing filter to trigger analysis on a data item.
    /// </summary>
    [Zenlelio.Micro.Reflection.PlugIn(typeof(Zenlelio.Micro.Acquisition.Processing.IProcessingFilter))]
    public class FeatureMeasureFilter : Zenlelio.Micro.Acquisition.Processing.SinkProcessingFilterBase, Zenlelio.Micro.Acquisition.Processing.IAnalysisFilter
    {
        #region Fields

        /// <summary>
        /// Timing messages in SinkDataItem go through this logger; the stopwatch is only created
        /// when debug output is on, so normal runs do no timing work.
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(FeatureMeasureFilter));

        /// <summary>
        /// Joined with a PhysiologyMeasurementSource name to label each lazily created storage,
        /// which gives one distinct storage name per source: cross-section, background and
        /// reference.
        /// </summary>
        private const string PrefixTimeSeriesMeasurement = "Physiology_TimeSeries_";

        /// <summary>
        /// The sync lock.
        /// </summary>
        private readonly object syncLock = new object();

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureMeasureFilter"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public FeatureMeasureFilter(string name)
            : base(name)
        {
        }

        #region Events

        /// <summary>
        /// The observables available.
        /// </summary>
        public event EventHandler<ObservablesAvailableEventArgs> ObservablesAvailable;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the layers.
        /// </summary>
        /// <value>The layers.</value>
        public GraphicLayerCollection Layers
        {
            // Returns the same collection that LoadFromXmlCore clears and refills in place, unless
            // the setter has replaced it.
            get
            {
                return this.layers;
            }

            // A replacement is used by the next Measure call; a null value makes Measure return no
            // records, so no action event is raised and no observable feedback runs.
            set
            {
                this.layers = value;
            }
        }

        /// <summary>
        /// Gets or sets the background image name.
        /// </summary>
        public string BackgroundImageName
        {
            get { return this.backgroundImageName; }
            set
            {
                // Reopening only on an ordinal change avoids reading the file again when
                // LoadFromXmlCore or a caller assigns the same name; a change from null to an
                // empty name still counts as a change and leaves the image null.
                if (!string.Equals(this.backgroundImageName, value, StringComparison.Ordinal))
                {
                    this.backgroundImageName = value;
                    // Opens synchronously; a missing or unreadable file leaves backgroundImage
                    // null, so MeasureExtraImage has nothing new to measure for the background.
                    this.OpenBackgroundImage();
                }
            }
        }

        /// <summary>
        /// Gets or sets the reference image name.
        /// </summary>
        public string ReferenceImageName
        {
            get { return this.referenceImageName; }
            set
            {
                // Same rule as BackgroundImageName: only an ordinal change of the name reopens the
                // reference image.
                if (!string.Equals(this.referenceImageName, value, StringComparison.Ordinal))
                {
                    this.referenceImageName = value;
                    // A failed or empty name leaves referenceImage null, so no new reference
                    // records are produced.
                    this.OpenReferenceImage();
                }
            }
        }

        /// <summary>
        /// Gets or sets the ratio setup.
        /// </summary>
        public RatioSetup RatioSetup { get; set; }

        /// <summary>
        /// Filled from repeated ChannelSetup elements in LoadFromXmlCore and passed to
        /// PhysiologyMeasurementAccessor when that accessor is first built, so the accessor
        /// receives the list as it is at that moment.
        /// </summary>
        public List<ChannelSetup> AvailableChannels { get; set; }

        /// <summary>
        /// Gets PhysiologyMeasurementAccessor (All camera mode measurement data accessor), created on demand.
        /// </summary>
        public PhysiologyMeasurementAccessor PhysiologyMeasurementAccessor
        {
            get
            {
                // Built on first access from the RatioSetup and AvailableChannels current at that
                // moment and then cached; setting either property later does not create a new
                // accessor, because this field is never reset.
                if (this.physiologyMeasurementAccessor == null)
                {
                    // A new MeasurementDataProvider backs the accessor; GetMeasurementsStorage
                    // later attaches the three per-source storages to its MeasurementData.
                    this.physiologyMeasurementAccessor = new PhysiologyMeasurementAccessor(this.RatioSetup, new MeasurementDataProvider(), this.AvailableChannels);
                }

                return this.physiologyMeasurementAccessor;
            }
        }

        /// <summary>
        /// Gets or sets the setting.
        /// </summary>
        public ImageAnalysisSetting Setting { get; set; }

        /// <summary>
        /// Gets or sets the active observables.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<AnalysisObservableName> ActiveObservables
        {
            // Returns the array snapshot without taking syncLock; it stays null until the setter
            // has run once, which ConstructObservableValues checks before use.
            internal get
            {
                return this.activeObservables;
            }
            set
            {
                // Taking syncLock makes a change wait for any frame still being processed in
                // SinkDataItem, so one frame's feedback works with a single set of observables.
                lock (this.syncLock)
                {
                    if (value != null)
                    {
                        // ToArray copies the sequence, so later changes to the caller's collection
                        // do not alter which observables are resolved.
                        this.activeObservables = value.ToArray();
                    }
                    else
                    {
                        // Null becomes an empty array; ConstructObservableValues then returns null
                        // and no ObservablesAvailable event is raised.
                        this.activeObservables = new AnalysisObservableName[0];
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the channel names.
        /// </summary>
        public string[] ChannelNames { get; set; }

        /// <summary>
        /// Gets or sets the expected bounds.
        /// </summary>
        /// <value>The expected bounds.</value>
        public SubsetBounds ExpectedBounds { get; set; }

        #endregion
        
        #region Methods

        /// <summary>
        /// Gets all the available observable names.
        /// </summary>
        public AnalysisObservableName[] GetAvailableObservableNames()
        {
            return null;
        }

        /// <summary>
        /// Sink the data item.
        /// </summary>
        /// <param name="item"></param>
        protected override void SinkDataItem(IProcessingItem item)
        {
            IProcessingItem dataItem = item;

            Stopwatch stopwatch = null;

            // The whole pass holds syncLock, so frames are measured one at a time and
            // ActiveObservables cannot change in the middle of a frame.
            lock (this.syncLock)
            {
                try
                {
                    this.Update();

                    // The item stays locked through measuring, raising the event and feeding back
                    // observables; the finally block unlocks it on every path out of the try.
                    dataItem.Lock();

                    if (log.IsDebugEnabled)
                    {
                        // The stopwatch exists only if debug logging was on at this point; the
                        // later checks also test it for null in case the log level changed in
                        // between.
                        stopwatch = new Stopwatch();
                        stopwatch.Start();
                    }

                    // Returns null when the item has no data block or there are no layers;
                    // otherwise it returns a collection of the records newly measured this frame
                    // from all three sources, which may be empty.
                    InteractiveMeasurementRecordCollection records = this.Measure(dataItem);

                    // record time
                    if (log.IsDebugEnabled)
                    {
                        if (stopwatch != null)
                        {
                            log.DebugFormat("SinkDataItem(StartT:{0}, StartC:{1}): Measurement took {2} ms",
                                dataItem.Bounds.StartT,
                                dataItem.Bounds.StartC,
                                stopwatch.ElapsedMilliseconds);
                        }
                    }

                    // new results?
                    if (records != null)
                    {
                        // raise event about analysis actions
                        ServiceResponse response = new ServiceResponse(
                            "FeatureMeasureFilter",
                            string.Empty,
                            "InteractiveMeasurementRecordCollection",
                            records);

                        var e = new ProcessingFilterActionServiceResponseEventArgs(response);

                        // Listeners of the action event get the whole record collection wrapped in
                        // a service response; feedback follows and relies on currentBounds and the
                        // stored series that Measure has just updated.
                        this.RaiseActionTriggeredEvent(e);

                        // feedback results
                        this.FeedbackResultsToObservables();
                    }
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("SinkDataItem: measuring the frame failed: {0}", ex);
                }
                finally
                {
                    dataItem.Unlock();
                }

                // record time
                if (log.IsDebugEnabled)
                {
                    if (stopwatch != null)
                    {
                        // This second figure also covers raising the event and observable
                        // feedback, so its difference from the first shows the time spent in
                        // listeners.
                        log.DebugFormat("SinkDataItem(StartT:{0}, StartC:{1}): Done after {2} ms",
                            dataItem.Bounds.StartT,
                            dataItem.Bounds.StartC,
                            stopwatch.ElapsedMilliseconds);

                        // Reset stops the stopwatch and sets it back to zero.
                        stopwatch.Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Load FeatureMeasureFilter settings from an XML element.
        /// </summary>
        /// <param name="st">The st.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Base settings load first; the image name setters below then open the named files at
            // once, so loading settings can read background and reference images from disk.
            base.LoadFromXmlCore(st);

            // A missing attribute reads as an empty name, which drops any image opened earlier and
            // leaves the field null.
            this.BackgroundImageName = st.GetAttributeValue("BackgroundImageName", string.Empty);
            this.ReferenceImageName = st.GetAttributeValue("ReferenceImageName", string.Empty);

            if (this.Layers != null)
            {
                // Clearing and then loading into the same instance keeps the collection object
                // unchanged for anyone holding a reference to it.
                this.Layers.Clear();
            }

            st.LoadElementData("Layers", this.Layers);

            // A new RatioSetup replaces the old one before loading; GetRoiRatioValue needs it to
            // be non-null.
            this.RatioSetup = new RatioSetup();
            st.LoadElementData("RatioSetup", this.RatioSetup);

            // Get available channels.
            foreach (IXStorage st2 in st.GetElements("ChannelSetup"))
            {
                // The list is created only when at least one ChannelSetup element exists; with
                // none, AvailableChannels keeps its earlier value, and new entries are appended to
                // any existing list.
                if (this.AvailableChannels == null)
                {
                    this.AvailableChannels = new List<ChannelSetup>();
                }

                // Each element is read into its own ChannelSetup, matching the one element per
                // channel that SaveToXmlCore writes.
                var newChannel = new ChannelSetup();
                st2.LoadElementData(newChannel);
                this.AvailableChannels.Add(newChannel);
            }
        }

        /// <summary>
        /// Save FeatureMeasureFilter settings to an XML element.
        /// </summary>
        /// <param name="st">The st.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Names are written only when non-empty; on load a missing attribute reads back as an
            // empty string, so an empty name survives the round trip.
            if (!string.IsNullOrEmpty(this.BackgroundImageName))
            {
                st.SetAttributeValue("BackgroundImageName", this.BackgroundImageName);
            }

            if (!string.IsNullOrEmpty(this.ReferenceImageName))
            {
                st.SetAttributeValue("ReferenceImageName", this.ReferenceImageName);
            }

            // Layers are always written, even when empty, matching the unconditional
            // LoadElementData on load.
            st.SaveElementData("Layers", this.Layers);

            // A null RatioSetup is not written; LoadFromXmlCore still creates a new RatioSetup
            // before it loads.
            if (this.RatioSetup != null)
            {
                st.SaveElementData("RatioSetup", this.RatioSetup);
            }

            // save whole information of available channels
            if (this.AvailableChannels != null)
            {
                foreach (ChannelSetup aChannelSetup in this.AvailableChannels)
                {
                    // SaveAddElementData adds one ChannelSetup element per channel, and the
                    // GetElements loop in LoadFromXmlCore rebuilds the list from those elements.
                    st.SaveAddElementData("ChannelSetup", aChannelSetup);
                }
            }
        }

        /// <summary>
        /// Gets a semicolon separated string of distinct element usage from analysis observable name.
        /// </summary>
        /// <param name="analysisObservableName">The analysis observable name.</param>
        /// <returns>A string.</returns>
        private static string GetRoisLayerUsageFrom([NotNull]AnalysisObservableName analysisObservableName)
        {
            // The region class identifier is split at underscores: text before the first
            // underscore is ignored, the layer usage is the next segment, and the ROI id follows
            // the second underscore.
            if (analysisObservableName == null)
            {
                throw new InvalidOperationException("Null AnalysisObservableName!");
            }

            // construct the measure string
            string regionClassIdentifier = analysisObservableName.RegionClassIdentifier;

            //////////////////////////////////////////////////////////////////////////
            // construct observables
            // structure after FeatureMeasureFilter part: layer usage)_(Roi ID)_Feature(_channel)
            //////////////////////////////////////////////////////////////////////////
            List<int> charIds = GetCharIds(regionClassIdentifier, '_');

            // No underscore, or an empty identifier for which GetCharIds returns null, gives an
            // empty usage, which is passed on to FindFirstLayer unchanged.
            if (charIds == null || charIds.Count < 1)
            {
                // invalid
                return string.Empty;
            }

            if (charIds.Count >= 2)
            {
                // Example: "a_b_7" has underscores at 1 and 3, so Substring(2, 1) gives "b".
                return regionClassIdentifier.Substring(charIds[0] + 1, charIds[1] - charIds[0] - 1);
            }

            // With a single underscore the usage runs to the end, so "a_b" gives "b".
            return regionClassIdentifier.Substring(charIds[0] + 1);
        }

        /// <summary>
        /// Gets Roi id from analysis observable name.
        /// </summary>
        /// <param name="analysisObservableName">The analysis observable name.</param>
        /// <returns>A string.</returns>
        private static string GetRoiIdFrom([NotNull]AnalysisObservableName analysisObservableName)
        {
            if (analysisObservableName == null)
            {
                throw new InvalidOperationException("Null AnalysisObservableName!");
            }

            // construct the measure string
            string regionClassIdentifier = analysisObservableName.RegionClassIdentifier;

            List<int> charIds = GetCharIds(regionClassIdentifier, '_');

            // Fewer than two underscores means no ROI id; an empty id selects the object-count
            // case in ConstructObservableValues.
            if (charIds == null || charIds.Count < 2)
            {
                return string.Empty;
            }

            if (charIds.Count >= 3)
            {
                // Example: "a_b_7_x" has underscores at 1, 3 and 5, so Substring(4, 1) gives "7".
                return regionClassIdentifier.Substring(charIds[1] + 1, charIds[2] - charIds[1] - 1);
            }

            // With exactly two underscores the id is the tail, so "a_b_7" gives "7".
            return regionClassIdentifier.Substring(charIds[1] + 1);
        }

        /// <summary>
        /// Gets information about a feature.
        /// </summary>
        /// <param name="analysisObservableName">The analysis observable name.</param>
        /// <returns>A tuple including feature group name, name, and channel id.</returns>
        private static Tuple<string, string, string> GetFeatureInfosFrom([NotNull]AnalysisObservableName analysisObservableName)
        {
            if (analysisObservableName == null)
            {
                throw new InvalidOperationException("Null AnalysisObservableName!");
            }

            // construct the measure string
            string featureIdentifier = analysisObservableName.FeatureIdentifier;
            // A null or empty feature identifier returns null; the caller then skips this
            // observable, and the count check in FeedbackResultsToObservables stops the event for
            // the frame.
            if (string.IsNullOrEmpty(featureIdentifier))
            {
                return null;
            }

            string featureGroup = string.Empty;
            string featureName = string.Empty;
            string channelId = string.Empty;

            // construct observables
            // structure after FeatureMeasureFilter part: Feature(_channel)
            List<int> charIds = GetCharIds(featureIdentifier, '_');
            // Three shapes are recognised: "Count" gives only a name; "Mean_Max" gives group
            // "Mean" and name "Max"; "Area_2_x" gives group "Area" and channel "2" with an empty
            // name, and any text after the second underscore is ignored.
            if (charIds.Count == 0)
            {
                featureName = featureIdentifier;
            }
            else if (charIds.Count == 1)
            {
                featureGroup = featureIdentifier.Substring(0, charIds[0]);
                featureName = featureIdentifier.Substring(charIds[0] + 1);
            }
            else if (charIds.Count > 1)
            {
                featureGroup = featureIdentifier.Substring(0, charIds[0]);
                // A channel id is produced only with two or more underscores, and the name then
                // stays empty, which is the shape the measured-feature case in
                // ConstructObservableValues requires.
                channelId = featureIdentifier.Substring(charIds[0] + 1, charIds[1] - charIds[0] - 1);
            }

            return new Tuple<string, string, string>(featureGroup, featureName, channelId);
        }

        /// <summary>
        /// Gets chars' ids of a given string.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="c">The char.</param>
        /// <returns>A list of integers representing ids.</returns>
        private static List<int> GetCharIds(string s, char c)
        {
            // Returns null rather than an empty list for null or empty input; GetFeatureInfosFrom
            // does not test for null because it has already rejected empty input.
            if (string.IsNullOrEmpty(s))
            {
                return null;
            }

            char[] chars = s.ToCharArray();
            List<int> charIds = new List<int>();
            // Positions are added in ascending order, so charIds[0] is always the first
            // occurrence, which the Substring arithmetic in the parsers relies on; for example
            // "a_b_c" gives [1, 3].
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] == c)
                {
                    charIds.Add(i);
                }
            }

            return charIds;
        }

        /// <summary>
        /// Looks up one value directly in a frame's record collection: it finds the ROI by display
        /// id, then takes the first record for that element on the 1-based channel whose
        /// measurement name contains featureName and holds a double.
        /// </summary>
        private static double GetMeasurement(
            [NotNull]InteractiveMeasurementRecordCollection records,
            [NotNull]GraphicLayer roisLayer,
            string roiId,
            string featureName,
            string channelId)
        {
            if (records == null || roisLayer == null)
            {
                return double.NaN;
            }

            string roiUniqueName = string.Empty;
            // Only the first element whose display id text equals roiId is used; when none
            // matches, roiUniqueName stays empty and records are compared against the empty name.
            foreach (var element in
                roisLayer.Elements.Where(element => element.DisplayId.ToString() == roiId))
            {
                roiUniqueName = element.UniqueName;
                break;
            }

            // Channel ids are 1-based text while StartC is 0-based, hence the +1: channel "1"
            // matches records with StartC 0. Names match by substring, so "Area" also matches any
            // longer name that contains it.
            var measurements =
                from record in records
                where record.ElementUniqueName == roiUniqueName &&
                      record.SubsetBounds != null &&
                      (record.SubsetBounds.StartC + 1).ToString() == channelId &&
                      record.Measurements != null
                from measurement in record.Measurements
                where !string.IsNullOrEmpty(measurement.Name) && measurement.Name.Contains(featureName) &&
                      measurement.Value is double
                select measurement;

            // Returns on the first match in record order; NaN means that no record or measurement
            // matched.
            foreach (var measurement in measurements)
            {
                return (double)measurement.Value;
            }

            return double.NaN;
        }

        /// <summary>
        /// Perform measurement of the current frame.
        /// </summary>
        /// <param name="dataItem">The data item.</param>
        /// <returns>The measurement records.</returns>
        private InteractiveMeasurementRecordCollection Measure(IProcessingItem dataItem)
        {
            // Returns null when there is nothing to measure: no item, no data block, or no layers.
            // Otherwise the data block is cast to ImageSubBlock without a type check, and an
            // exception from that cast ends up in SinkDataItem's catch.
            if (dataItem == null ||
                dataItem.DataBlock == null ||
                this.Layers == null ||
                this.Layers.Count == 0)
            {
                return null;
            }

            // make measuring block
            ImageSubBlock measureBlock = dataItem.DataBlock.Clone();

            // Logged before the origin is reset, so the message shows the block's original X and Y
            // offset and size.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat(
                    "Data bounds X ({0}, {1}) ___ Y ({2}, {3})",
                    measureBlock.Bounds.StartX,
                    measureBlock.Bounds.SizeX,
                    measureBlock.Bounds.StartY,
                    measureBlock.Bounds.SizeY);
            }

            // The X and Y starts are set to 0 before the accessor is created and before the bounds
            // are kept in currentBounds, so every record of this frame carries a zero X and Y
            // origin.
            measureBlock.Bounds.StartX = 0;

            // maybe this is in fact unnecessary, because in the case of multiple source images,
            // each image is treated independently and no mosaic graphics is supported.
            measureBlock.Bounds.StartY = 0;

            ImageAccessor image = measureBlock.CreateAccessor(null);

            // currentBounds keeps this frame's bounds for the lookups that follow in
            // FeedbackResultsToObservables; its StartT selects the time point for ratios and
            // stored values.
            this.currentBounds = measureBlock.Bounds;
            SubsetBounds measureBound = this.currentBounds;

            // One collection gathers the newly measured records of all three sources; each Measure
            // call also returns its own list, which goes to the storage for that source.
            InteractiveMeasurementRecordCollection records = new InteractiveMeasurementRecordCollection();

            // save measurements accoriding to their sources
            var tagsFromCrossSectionImageSource = new CustomAttributeElementCollection();

            // add source
            tagsFromCrossSectionImageSource["Source"] =
                PhysiologyMeasurementSource.CrossSectionImage.ToString();

            // Each source gets its own tag collection, so records can still be told apart by their
            // Source tag after they are merged into one collection.
            var tagsFromBackgroundImageSource = new CustomAttributeElementCollection();

            // add source
            tagsFromBackgroundImageSource["Source"] =
                PhysiologyMeasurementSource.BackgroundImage.ToString();

            var tagsFromReferenceImageSource = new CustomAttributeElementCollection();

            // add source
            tagsFromReferenceImageSource["Source"] =
                PhysiologyMeasurementSource.ReferenceImage.ToString();

            // add acquisition time
            if (dataItem.Metadata != null)
            {
                // The item metadata's acquisition time, formatted with the invariant culture, is
                // stamped on the records of all three sources, so background and reference records
                // carry the frame's time; without metadata no AcquisitionTime tag is set.
                string currentAcquisitionTime = dataItem.Metadata.AcquisitionTime.ToString(CultureInfo.InvariantCulture);
                tagsFromCrossSectionImageSource["AcquisitionTime"]
                    = currentAcquisitionTime;
                tagsFromBackgroundImageSource["AcquisitionTime"]
                    = currentAcquisitionTime;
                tagsFromReferenceImageSource["AcquisitionTime"]
                    = currentAcquisitionTime;
            }

            // The two round-trip strings serve only the debug message below, which compares the
            // data block's own acquisition time with the item metadata's; an empty string means
            // that time was not set.
            string imageAcquisitionTimeString = string.Empty;
            string metadataAcquisitionTimeString = string.Empty;

            DateTime? imageAcquisitionTime = dataItem.DataBlock.Metadata.AcquisitionTime;
            if (imageAcquisitionTime != null)
            {
                imageAcquisitionTimeString =
                    PropertyConverter.GetRoundTripFormatStringFromDateTime(dataItem.DataBlock.Metadata.AcquisitionTime);
            }

            if (dataItem.Metadata != null)
            {
                DateTime? metadataAcquisitionTime = dataItem.Metadata.AcquisitionTime;
                if (metadataAcquisitionTime != null)
                {
                    metadataAcquisitionTimeString =
                        PropertyConverter.GetRoundTripFormatStringFromDateTime(dataItem.Metadata.AcquisitionTime);
                }
            }

            log.DebugFormat("Acquisition Time (CameraImageStream) : {0} ___ Metadata : {1}",
                imageAcquisitionTimeString, metadataAcquisitionTimeString);

            // GetAllElements supplies one element list for all three sources, so each source is
            // measured over the same regions.
            List<GraphicElement> elements = this.Layers.GetAllElements();

            // The order is fixed: frame, then background, then reference. Each result list goes to
            // the storage for its own source, and RecordMeasurements ignores a null list, for
            // example when no extra image is open.
            this.RecordMeasurements(
                this.GetMeasurementsStorage(PhysiologyMeasurementSource.CrossSectionImage),
                this.MeasureImage(elements, image, measureBound, tagsFromCrossSectionImageSource, records));

            this.RecordMeasurements(
                this.GetMeasurementsStorage(PhysiologyMeasurementSource.BackgroundImage),
                this.MeasureBackgroundImage(elements, measureBound, tagsFromBackgroundImageSource, records));

            this.RecordMeasurements(
                this.GetMeasurementsStorage(PhysiologyMeasurementSource.ReferenceImage),
                this.MeasureReferenceImage(elements, measureBound, tagsFromReferenceImageSource, records));

            return records;
        }

        /// <summary>
        /// Variant for camera items that carry a 2D image: the pixels are copied into a standalone
        /// accessor, and the item's bounds, clamped to the image origin, are used for measuring.
        /// </summary>
        private InteractiveMeasurementRecordCollection Measure(ICameraProcessingItem dataItem)
        {
            if (dataItem == null ||
                dataItem.Image == null ||
                dataItem.Image.Image2d == null ||
                this.Layers == null ||
                this.Layers.Count == 0)
            {
                return null;
            }

            // copy image to image accessor
            SubsetBounds imageBounds = dataItem.Image.Image2d.GetBounds();
            ImageAccessor imageAccessor = ImageAccessor.CreateStandaloneInstance(imageBounds, dataItem.Image.Image2d.PixelType);

            // BeginAccess and EndAccess bracket only the pixel copy; measuring then runs on the
            // standalone copy.
            dataItem.Image.Image2d.BeginAccess();
            dataItem.Image.Image2d.CopyPixelsTo(imageAccessor);
            dataItem.Image.Image2d.EndAccess();

            // get measuring bounds
            SubsetBounds measureBounds = dataItem.Bounds.Clone();

            // correct measuring bounds
            this.currentBounds = measureBounds;
            // currentBounds refers to the same object as measureBounds, so these clamps also
            // change currentBounds. Example: image StartX 10 and item StartX 4 give StartX 10,
            // while item StartX 12 stays 12.
            measureBounds.StartX = Math.Max(imageBounds.StartX, measureBounds.StartX);
            measureBounds.StartY = Math.Max(imageBounds.StartY, measureBounds.StartY);

            // measure
            InteractiveMeasurementRecordCollection records = new InteractiveMeasurementRecordCollection();

            // save measurements according to their sources
            var tagsFromCrossSectionImageSource = new CustomAttributeElementCollection();

            // add source
            tagsFromCrossSectionImageSource["Source"] =
                PhysiologyMeasurementSource.CrossSectionImage.ToString();

            var tagsFromBackgroundImageSource = new CustomAttributeElementCollection();

            // add source
            tagsFromBackgroundImageSource["Source"] =
                PhysiologyMeasurementSource.BackgroundImage.ToString();

            var tagsFromReferenceImageSource = new CustomAttributeElementCollection();

            // add source
            tagsFromReferenceImageSource["Source"] =
                PhysiologyMeasurementSource.ReferenceImage.ToString();

            // add acquisition time
            if (dataItem.Metadata != null)
            {
                string currentAcquisitionTime =
                    dataItem.Metadata.AcquisitionTime.ToString(CultureInfo.InvariantCulture);
                tagsFromCrossSectionImageSource["AcquisitionTime"]
                    = currentAcquisitionTime;
                tagsFromBackgroundImageSource["AcquisitionTime"]
                    = currentAcquisitionTime;
                tagsFromReferenceImageSource["AcquisitionTime"]
                    = currentAcquisitionTime;
            }

            string imageAcquisitionTimeString = string.Empty;
            string metadataAcquisitionTimeString = string.Empty;

            // Here the image's own acquisition time is used for the debug comparison; only the
            // metadata time is written to the tags.
            DateTime? imageAcquisitionTime = dataItem.Image.AcquisitionTime;
            if (imageAcquisitionTime != null)
            {
                imageAcquisitionTimeString =
                    PropertyConverter.GetRoundTripFormatStringFromDateTime(dataItem.Image.AcquisitionTime.Value);
            }

            if (dataItem.Metadata != null)
            {
                DateTime? metadataAcquisitionTime = dataItem.Metadata.AcquisitionTime;
                if (metadataAcquisitionTime != null)
                {
                    metadataAcquisitionTimeString =
                        PropertyConverter.GetRoundTripFormatStringFromDateTime(dataItem.Metadata.AcquisitionTime);
                }
            }

            log.DebugFormat("Acquisition Time (CameraImageStream) : {0} ___ Metadata : {1}",
                imageAcquisitionTimeString, metadataAcquisitionTimeString);

            List<GraphicElement> elements = this.Layers.GetAllElements();

            // Same fixed order and per-source storages as the data block overload.
            this.RecordMeasurements(
                this.GetMeasurementsStorage(PhysiologyMeasurementSource.CrossSectionImage),
                this.MeasureImage(elements, imageAccessor, measureBounds, tagsFromCrossSectionImageSource, records));

            this.RecordMeasurements(
                this.GetMeasurementsStorage(PhysiologyMeasurementSource.BackgroundImage),
                this.MeasureBackgroundImage(elements, measureBounds, tagsFromBackgroundImageSource, records));

            this.RecordMeasurements(
                this.GetMeasurementsStorage(PhysiologyMeasurementSource.ReferenceImage),
                this.MeasureReferenceImage(elements, measureBounds, tagsFromReferenceImageSource, records));

            return records;
        }

        /// <summary>
        /// Gets the measurements storage by the given source.
        /// </summary>
        /// <param name="measurementSource">The measurement source.</param>
        /// <returns>The target storage.</returns>
        private ChannelRoisMeasurementsStorage GetMeasurementsStorage(PhysiologyMeasurementSource measurementSource)
        {
            // Each storage is created once and stored back into MeasurementData, so later frames
            // add to the same series; any other enum value returns null, which RecordMeasurements
            // ignores.
            switch (measurementSource)
            {
                case PhysiologyMeasurementSource.CrossSectionImage:
                    // Example: the cross-section storage is named PrefixTimeSeriesMeasurement
                    // followed by the enum name CrossSectionImage.
                    return this.PhysiologyMeasurementAccessor.MeasurementData.TimeSeriesMeasurementsStorage ??
                        (this.PhysiologyMeasurementAccessor.MeasurementData.TimeSeriesMeasurementsStorage =
                            new ChannelRoisMeasurementsStorage(PrefixTimeSeriesMeasurement + PhysiologyMeasurementSource.CrossSectionImage));
                case PhysiologyMeasurementSource.BackgroundImage:
                    return this.PhysiologyMeasurementAccessor.MeasurementData.BackgroundImageMeasurementsStorage ??
                        (this.PhysiologyMeasurementAccessor.MeasurementData.BackgroundImageMeasurementsStorage =
                            new ChannelRoisMeasurementsStorage(PrefixTimeSeriesMeasurement + PhysiologyMeasurementSource.BackgroundImage));
                case PhysiologyMeasurementSource.ReferenceImage:
                    return this.PhysiologyMeasurementAccessor.MeasurementData.ReferenceImageMeasurementsStorage ??
                        (this.PhysiologyMeasurementAccessor.MeasurementData.ReferenceImageMeasurementsStorage =
                            new ChannelRoisMeasurementsStorage(PrefixTimeSeriesMeasurement + PhysiologyMeasurementSource.ReferenceImage));
            }

            return null;
        }

        /// <summary>
        /// Record measurements to the given storage.
        /// </summary>
        /// <param name="storage">The storage.</param>
        /// <param name="records">The records.</param>
        private void RecordMeasurements(ChannelRoisMeasurementsStorage storage, IList<InteractiveMeasurementRecord> records)
        {
            // Each record's values are filed by channel (StartC), element unique name and time
            // point (StartT); every record needs SubsetBounds, which all measuring paths set by
            // cloning the bounds.
            if (records == null ||
                storage == null)
            {
                return;
            }

            foreach (InteractiveMeasurementRecord record in records)
            {
                storage.AddMeasurementValues(record.Measurements, record.SubsetBounds.StartC, record.ElementUniqueName, record.SubsetBounds.StartT);
            }
        }

        /// <summary>
        /// Measure the given image.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="imageAccessor">The image accessor.</param>
        /// <param name="subsetBounds">The subset bounds.</param>
        /// <param name="tags">The tags.</param>
        /// <param name="records">The destination records.</param>
        /// <returns>A list of results.</returns>
        private List<InteractiveMeasurementRecord> MeasureImage(IList<GraphicElement> elements,
            ImageAccessor imageAccessor,
            SubsetBounds subsetBounds,
            CustomAttributeElementCollection tags,
            InteractiveMeasurementRecordCollection records)
        {
            // Returns null without an accessor; MeasureExtraImage checks for that null before
            // adding results.
            if (imageAccessor == null ||
                this.Layers == null)
            {
                return null;
            }

            // measure
            List<InteractiveMeasurementRecord> measurementRecords = new List<InteractiveMeasurementRecord>();
            foreach (GraphicElement element in elements)
            {
                // Each element carries its own selected features in its metadata, so different
                // regions can produce different measurement sets within one frame.
                MeasurementFeatureInfoCollection infos = FeatureHelper.GetSelectedFeatureInfos(element.Metadata.ElementInfo.SelectedFeatures);
                IList<MeasureResult> results = FeatureMeasurer.Measure(element, imageAccessor, infos);

                // The record keeps the element's render geometry, which CustomMeasurementsStorage
                // later compares to detect changed regions, and its own clone of the bounds, so
                // later edits to subsetBounds do not alter it.
                var measurementRecord = new InteractiveMeasurementRecord
                {
                    Tags = tags,
                    IsValid = true, // All Overlay Rois must be measured
                    Measurements = results,
                    ElementUniqueName = element.UniqueName,
                    ElementGeometry = InteractiveMeasurementHelper.GetRenderGeometry(element),
                    SubsetBounds = subsetBounds.Clone()
                };

                measurementRecords.Add(measurementRecord);
                // The destination collection may be null; the returned list is filled in either
                // case and is what the caller stores for the source.
                if (records != null)
                {
                    records.Add(measurementRecord);
                }
            }

            return measurementRecords;
        }

        /// <summary>
        /// Measures an extra image one channel at a time over the frame's channel range, so each
        /// record carries a single channel along with the frame's other bounds, including its time
        /// point.
        /// </summary>
        private List<InteractiveMeasurementRecord> MeasureExtraImage(IList<GraphicElement> elements,
            ImageDocument image,
            SubsetBounds subsetBounds,
            CustomAttributeElementCollection tags,
            InteractiveMeasurementRecordCollection records)
        {
            if (image == null)
            {
                return null;
            }

            List<InteractiveMeasurementRecord> measurementRecords = new List<InteractiveMeasurementRecord>();
            // Example: StartC 1 and SizeC 2 measure channels 1 and 2 in turn; SizeC 0 measures
            // nothing and returns an empty list.
            for (int c = subsetBounds.StartC; c < subsetBounds.StartC + subsetBounds.SizeC; c++)
            {
                // The accessor covers the extra image's own bounds narrowed to channel c, so
                // pixels come from the extra image while the record keeps the frame's bounds.
                SubsetBounds extraSubsetBounds = image.Bounds.Clone();
                extraSubsetBounds.StartC = c;
                extraSubsetBounds.SizeC = 1;
                ImageAccessor accessor = image.CreateAccessor(extraSubsetBounds);

                SubsetBounds measureBounds = subsetBounds.Clone();
                measureBounds.StartC = c;
                measureBounds.SizeC = 1;

                List<InteractiveMeasurementRecord> mrs = this.MeasureImage(elements, accessor, measureBounds, tags, records);
                if (mrs != null)
                {
                    measurementRecords.AddRange(mrs);
                }
            }

            return measurementRecords;
        }

        /// <summary>
        /// Reuses earlier background or reference records, measures only regions that are new or
        /// whose geometry changed, and adds the new records to the same cache.
        /// </summary>
        private List<InteractiveMeasurementRecord> MeasureExtraImage(CustomMeasurementsStorage lastMeasurementStorage,
            IList<GraphicElement> elements, ImageDocument image, SubsetBounds subsetBounds,
            CustomAttributeElementCollection tags,
            InteractiveMeasurementRecordCollection records)
        {
            List<GraphicElement> changedElements = new List<GraphicElement>();
            // GetMeasurementRecords fills changedElements with every element it could not match;
            // with an empty cache it returns null and lists all elements.
            List<InteractiveMeasurementRecord> mrs = lastMeasurementStorage.GetMeasurementRecords(subsetBounds, elements, changedElements);
            if (mrs == null ||
                mrs.Count == 0)
            {
                // With no reusable record all elements are measured and cached; a null result,
                // when no image is open, falls through and returns mrs, which is null or empty.
                List<InteractiveMeasurementRecord> measurementRecords = MeasureExtraImage(elements, image, subsetBounds, tags, records);
                if (measurementRecords != null)
                {
                    foreach (var aRecord in measurementRecords)
                    {
                        lastMeasurementStorage.Records.Add(aRecord);
                    }

                    return measurementRecords;
                }
            }
            else
            {
                // Some records matched: if nothing changed the cached list is returned as it is;
                // otherwise only the changed regions are measured and cached.
                if (changedElements.Count > 0)
                {
                    List<InteractiveMeasurementRecord> measurementRecords = MeasureExtraImage(
                        changedElements, image, subsetBounds, tags, records);
                    if (measurementRecords != null)
                    {
                        foreach (var aRecord in measurementRecords)
                        {
                            lastMeasurementStorage.Records.Add(aRecord);
                        }

                        // New records come first, then the reused ones; only the new ones were
                        // added to records by MeasureImage.
                        measurementRecords.AddRange(mrs);
                        return measurementRecords;
                    }
                }
            }

            return mrs;
        }

        /// <summary>
        /// Measure the background image.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="subsetBounds">The subset bounds.</param>
        /// <param name="tags">The tags.</param>
        /// <param name="records">The destination records.</param>
        /// <returns>A list of results.</returns>
        private List<InteractiveMeasurementRecord> MeasureBackgroundImage(IList<GraphicElement> elements,
            SubsetBounds subsetBounds,
            CustomAttributeElementCollection tags,
            InteractiveMeasurementRecordCollection records)
        {
            // Uses the background cache and image; backgroundImage stays null until a name has
            // been set and the file opened.
            return this.MeasureExtraImage(this.lastBackgroundMeasurementStorage, elements, this.backgroundImage, subsetBounds, tags, records);
        }

        /// <summary>
        /// Measure the reference image.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="subsetBounds">The subset bounds.</param>
        /// <param name="tags">The tags.</param>
        /// <param name="records">The destination records.</param>
        /// <returns>A list of results.</returns>
        private List<InteractiveMeasurementRecord> MeasureReferenceImage(IList<GraphicElement> elements,
            SubsetBounds subsetBounds,
            CustomAttributeElementCollection tags,
            InteractiveMeasurementRecordCollection records)
        {
            // Uses the reference cache and image; referenceImage stays null until a name has been
            // set and the file opened.
            return this.MeasureExtraImage(this.lastReferenceMeasurementStorage, elements, this.referenceImage, subsetBounds, tags, records);
        }

        /// <summary>
        /// Holds the records measured for one extra image, so regions whose geometry has not
        /// changed need not be measured again on later frames.
        /// </summary>
        private class CustomMeasurementsStorage
        {
            private InteractiveMeasurementRecordCollection records;
            public InteractiveMeasurementRecordCollection Records
            {
                get
                {
                    // The collection is created on first use by callers that add records;
                    // GetMeasurementRecords reads the field directly, so a cache that has never
                    // been filled counts as empty.
                    return this.records ?? (this.records = new InteractiveMeasurementRecordCollection());
                }
            }

            public List<InteractiveMeasurementRecord> GetMeasurementRecords(SubsetBounds subsetBounds, IList<GraphicElement> elements,
                List<GraphicElement> changedElements)
            {
                // With no cache, no bounds or no elements, every given element counts as changed,
                // so the caller measures them all.
                if (this.records == null ||
                    subsetBounds == null ||
                    elements == null ||
                    elements.Count == 0)
                {
                    if (elements != null)
                    {
                        changedElements.AddRange(elements);
                    }

                    return null;
                }

                List<InteractiveMeasurementRecord> matchedRecords = new List<InteractiveMeasurementRecord>();
                foreach (GraphicElement element in elements)
                {
                    bool haveFound = false;
                    // The search runs from the newest record backwards, so the most recently
                    // measured record of an element on this channel is the one reused.
                    for (int i = this.records.Count - 1; i >= 0; i--)
                    {
                        InteractiveMeasurementRecord record = this.records[i];
                        // A match needs the same element, the same StartC as the requested bounds,
                        // and a geometry that IsGeometryChanged reports as unchanged; time is not
                        // compared, so one record can be reused across frames.
                        if (record.ElementUniqueName == element.UniqueName &&
                            subsetBounds.StartC == record.SubsetBounds.StartC &&
                            !InteractiveMeasurementHelper.IsGeometryChanged(record.ElementGeometry, element.GetGeometry()))
                        {
                            matchedRecords.Add(record);
                            haveFound = true;
                            break;
                        }
                    }

                    // An element without a match is reported through changedElements even when
                    // other elements matched.
                    if (!haveFound && changedElements != null)
                    {
                        changedElements.Add(element);
                    }
                }

                return matchedRecords;
            }
        }

        /// <summary>
        /// Open an extra image.
        /// </summary>
        private void OpenExtraImage(string imageName, out ImageDocument image)
        {
            // An empty name means no image; the out parameter is assigned on every path, so a
            // previously opened image is dropped when the name changes.
            if (string.IsNullOrEmpty(imageName))
            {
                image = null;
                return;
            }

            try
            {
                image = new ImageDocument();
                // Any exception while opening leaves the image null, so that source produces no
                // new measurements.
                image.Open(imageName, true);
            }
            catch
            {
                image = null;
            }
        }

        /// <summary>
        /// Open the background image.
        /// </summary>
        private void OpenBackgroundImage()
        {
            // Writes the result straight into the backgroundImage field through the out parameter.
            this.OpenExtraImage(this.backgroundImageName, out this.backgroundImage);
        }

        /// <summary>
        /// Open the reference image.
        /// </summary>
        private void OpenReferenceImage()
        {
            // Writes the result straight into the referenceImage field through the out parameter.
            this.OpenExtraImage(this.referenceImageName, out this.referenceImage);
        }

        /// <summary>
        /// Feedback result of last round to analysis observables.
        /// </summary>
        private void FeedbackResultsToObservables()
        {
            // Without listeners nothing is computed.
            if (this.ObservablesAvailable == null)
            {
                return;
            }

            List<KeyValuePair<object, double>> observableValues = this.ConstructObservableValues();
            // The event is raised only when every active observable produced a value: with three
            // active observables and one ratio giving NaN, two values result and this frame sends
            // nothing.
            if (observableValues != null && observableValues.Count() == this.ActiveObservables.Count())
            {
                this.ObservablesAvailable(this, new ObservablesAvailableEventArgs(observableValues));
            }
        }

        private List<KeyValuePair<object, double>> ConstructObservableValues()
        {
            // Returns null when there is no measurement data, no active observable, no listener or
            // no layers.
            if (this.PhysiologyMeasurementAccessor.MeasurementData == null ||
                this.ActiveObservables == null ||
                this.ActiveObservables.Count() == 0 ||
                this.ObservablesAvailable == null ||
                this.Layers == null)
            {
                return null;
            }

            var observables = new List<KeyValuePair<object, double>>();
            foreach (AnalysisObservableName analysisObservableName in this.ActiveObservables)
            {
                // Each observable name is parsed into layer usage, ROI id and feature parts; an
                // observable whose layer is not found, whose feature identifier is empty, or whose
                // parts fit none of the cases below is left out.
                string roisLayerUsage = GetRoisLayerUsageFrom(analysisObservableName);

                GraphicLayer roisLayer = this.Layers.FindFirstLayer(roisLayerUsage);
                if (roisLayer != null)
                {
                    // get roi id
                    string roiId = GetRoiIdFrom(analysisObservableName);

                    // get feature info
                    Tuple<string, string, string> featureInfo = GetFeatureInfosFrom(analysisObservableName);
                    if (featureInfo != null)
                    {
                        string featureGroup = featureInfo.Item1;
                        string featureName = featureInfo.Item2;
                        string channelId = featureInfo.Item3;

                        // Without a ROI id only a bare feature name is accepted, and it yields the
                        // number of elements in the layer, for example 5 for a layer with five
                        // regions.
                        if (string.IsNullOrEmpty(roiId))
                        {
                            if (string.IsNullOrEmpty(featureGroup) &&
                                !string.IsNullOrEmpty(featureName) &&
                                string.IsNullOrEmpty(channelId))
                            {
                                // Id_ObjectCount
                                // Count of the total number of Roi's in the measurement set.
                                observables.Add(new KeyValuePair<object, double>(
                                    analysisObservableName, roisLayer.Elements.Count));
                            }
                        }
                        else
                        {
                            // With a ROI id, a bare feature name asks for the ratio of that region
                            // at the current time point.
                            if (string.IsNullOrEmpty(featureGroup) &&
                                !string.IsNullOrEmpty(featureName) &&
                                string.IsNullOrEmpty(channelId))
                            {
                                // Id_RatioValue
                                // Any ratio value of the selected Roi.
                                double retValue = this.GetRoiRatioValue(roisLayer, roiId);

                                // NaN, for example when RatioSetup is missing or the layer is not
                                // the measure layer, leaves the value out and with it the event
                                // for this frame.
                                if (!double.IsNaN(retValue))
                                {
                                    observables.Add(new KeyValuePair<object, double>(analysisObservableName, retValue));
                                }
                            }
                            else if (!string.IsNullOrEmpty(featureGroup) &&
                                !string.IsNullOrEmpty(featureName) &&
                                string.IsNullOrEmpty(channelId))
                            {
                                // Id_Feature
                                // Current scan time index.
                                observables.Add(new KeyValuePair<object, double>(
                                    analysisObservableName,
                                    this.currentBounds != null ? this.currentBounds.StartT : 0));
                            }
                            else if (!string.IsNullOrEmpty(featureGroup) &&
                                string.IsNullOrEmpty(featureName) &&
                                !string.IsNullOrEmpty(channelId))
                            {
                                // Id_FeatureId
                                // Anything regarding the shape of the selected Roi.
                                double retValue = this.GetMeasurement(roisLayer, roiId, featureGroup, channelId);

                                // A group with a channel id and no name reads the stored value for
                                // the region, the 1-based channel and the current time point; the
                                // group text is what is passed as the feature name.
                                if (!double.IsNaN(retValue))
                                {
                                    observables.Add(new KeyValuePair<object, double>(analysisObservableName, retValue));
                                }
                            }
                        }
                    }
                }
            }

            return observables;
        }

        /// <summary>
        /// Reads through PhysiologyMeasurementAccessor.MeasurementData at currentBounds.StartT
        /// rather than from a record collection.
        /// </summary>
        private double GetMeasurement([NotNull]GraphicLayer roisLayer, string roiId, string featureName, string channelId)
        {
            if (roisLayer == null)
            {
                return double.NaN;
            }

            // get roi id
            string regionUniqueName = string.Empty;
            // The first element whose display id text equals roiId supplies the unique name; with
            // no match the name stays empty.
            foreach (var element in
                roisLayer.Elements.Where(element => element.DisplayId.ToString() == roiId))
            {
                regionUniqueName = element.UniqueName;
                break;
            }

            if (string.IsNullOrEmpty(featureName) || string.IsNullOrEmpty(channelId))
            {
                return double.NaN;
            }

            // construct the measure string
            int channelIndex = -1;
            // channelId is 1-based text, so "2" becomes index 1 after the decrement; non-numeric
            // text returns NaN.
            if (!int.TryParse(channelId, out channelIndex))
            {
                return double.NaN;
            }

            channelIndex--;

            // ContainsMeasurement is checked first, so a region, channel or time point without
            // stored data gives NaN.
            if (this.currentBounds != null &&
                this.PhysiologyMeasurementAccessor.MeasurementData.ContainsMeasurement(regionUniqueName, channelIndex, this.currentBounds.StartT))
            {
                return this.PhysiologyMeasurementAccessor.MeasurementData.GetCurrentMeasurementValue(
                    regionUniqueName, channelIndex, this.currentBounds.StartT, featureName);
            }

            return double.NaN;
        }

        /// <summary>
        /// Works like the parameterless overload, but values for measured features are read from
        /// the given records instead of the stored series.
        /// </summary>
        private void FeedbackResultsToObservables(InteractiveMeasurementRecordCollection records)
        {
            if (this.ObservablesAvailable == null)
            {
                return;
            }

            List<KeyValuePair<object, double>> observableValues = this.ConstructObservableValues(records);
            if (observableValues != null && observableValues.Count() == this.ActiveObservables.Count())
            {
                this.ObservablesAvailable(this, new ObservablesAvailableEventArgs(observableValues));
            }
        }

        /// <summary>
        /// Differs from the parameterless overload only in requiring a non-empty record collection
        /// and in the measured-feature case, which searches that collection.
        /// </summary>
        private List<KeyValuePair<object, double>> ConstructObservableValues(InteractiveMeasurementRecordCollection records)
        {
            if (records == null ||
                records.Count == 0 ||
                this.ActiveObservables == null ||
                this.ActiveObservables.Count() == 0 ||
                this.ObservablesAvailable == null ||
                this.Layers == null)
            {
                return null;
            }

            var observables = new List<KeyValuePair<object, double>>();
            foreach (AnalysisObservableName analysisObservableName in this.ActiveObservables)
            {
                string roisLayerUsage = GetRoisLayerUsageFrom(analysisObservableName);

                GraphicLayer roisLayer = this.Layers.FindFirstLayer(roisLayerUsage);
                if (roisLayer != null)
                {
                    // get roi id
                    string roiId = GetRoiIdFrom(analysisObservableName);

                    // get feature info
                    Tuple<string, string, string> featureInfo = GetFeatureInfosFrom(analysisObservableName);
                    if (featureInfo != null)
                    {
                        string featureGroup = featureInfo.Item1;
                        string featureName = featureInfo.Item2;
                        string channelId = featureInfo.Item3;

                        // Same case table as the parameterless overload: an empty ROI id gives the
                        // layer's element count when only a name is present.
                        if (string.IsNullOrEmpty(roiId))
                        {
                            if (string.IsNullOrEmpty(featureGroup) &&
                                !string.IsNullOrEmpty(featureName) &&
                                string.IsNullOrEmpty(channelId))
                            {
                                // Id_ObjectCount
                                // Count of the total number of Roi's in the measurement set.
                                observables.Add(new KeyValuePair<object, double>(
                                    analysisObservableName, roisLayer.Elements.Count));
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(featureGroup) &&
                                !string.IsNullOrEmpty(featureName) &&
                                string.IsNullOrEmpty(channelId))
                            {
                                // Id_RatioValue
                                // Any ratio value of the selected Roi.
                                double retValue = this.GetRoiRatioValue(roisLayer, roiId);

                                if (!double.IsNaN(retValue))
                                {
                                    observables.Add(new KeyValuePair<object, double>(
                                        analysisObservableName, retValue));
                                }
                            }
                            else if (!string.IsNullOrEmpty(featureGroup) &&
                                !string.IsNullOrEmpty(featureName) &&
                                string.IsNullOrEmpty(channelId))
                            {
                                // Id_Feature
                                // Current scan time index.
                                observables.Add(new KeyValuePair<object, double>(
                                    analysisObservableName,
                                    this.currentBounds != null ? this.currentBounds.StartT : 0));
                            }
                            else if (!string.IsNullOrEmpty(featureGroup) &&
                                string.IsNullOrEmpty(featureName) &&
                                !string.IsNullOrEmpty(channelId))
                            {
                                // Id_FeatureId
                                // Anything regarding the shape of the selected Roi.
                                double retValue = GetMeasurement(records, roisLayer, roiId, featureGroup, channelId);

                                // NaN here means that no record matched the element, the 1-based
                                // channel and a measurement name containing the group text.
                                if (!double.IsNaN(retValue))
                                {
                                    observables.Add(new KeyValuePair<object, double>(
                                        analysisObservableName, retValue));
                                }
                            }
                        }
                    }
                }
            }

            return observables;
        }

        /// <summary>
        /// Only layers whose Usage equals PhysiologyHelper.MeasureLayerUsage give ratios; any other
        /// layer, a missing RatioSetup, or a frame not yet measured returns NaN.
        /// </summary>
        private double GetRoiRatioValue([NotNull]GraphicLayer roisLayer, string roiId)
        {
            if (this.RatioSetup == null ||
                roisLayer == null ||
                roisLayer.Usage != PhysiologyHelper.MeasureLayerUsage ||
                this.currentBounds == null)
            {
                return double.NaN;
            }

            foreach (GraphicElement element in roisLayer.Elements)
            {
                // The first element with a matching display id is used, and its ratio is
                // calculated at the current time point StartT; if none matches, the result is NaN.
                if (element.DisplayId.ToString() == roiId)
                {
                    return this.PhysiologyMeasurementAccessor.CalculateRatioValue(element, this.currentBounds.StartT);
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// The background image.
        /// </summary>
        private ImageDocument backgroundImage;

        /// <summary>
        /// The reference image.
        /// </summary>
        private ImageDocument referenceImage;

        /// <summary>
        /// The activated observables.
        /// </summary>
        private AnalysisObservableName[] activeObservables;

        /// <summary>
        /// The current bounds.
        /// </summary>
        private SubsetBounds currentBounds;

        /// <summary>
        /// Created lazily by the PhysiologyMeasurementAccessor property and never reset, so the
        /// measurement series last for the filter's lifetime.
        /// </summary>
        private PhysiologyMeasurementAccessor physiologyMeasurementAccessor;

        /// <summary>
        /// Starts as an empty collection, so LoadFromXmlCore can clear and load into it and Measure
        /// finds zero layers rather than null.
        /// </summary>
        private GraphicLayerCollection layers = new GraphicLayerCollection();

        /// <summary>
        /// Background image name.
        /// </summary>
        private string backgroundImageName;

        /// <summary>
        /// Reference image name.
        /// </summary>
        private string referenceImageName;

        /// <summary>
        /// One cache per extra image, kept for the filter's lifetime, so unchanged regions are
        /// measured once and then reused.
        /// </summary>
        private CustomMeasurementsStorage lastBackgroundMeasurementStorage = new CustomMeasurementsStorage();

        private CustomMeasurementsStorage lastReferenceMeasurementStorage = new CustomMeasurementsStorage();

        #endregion
    }
}
