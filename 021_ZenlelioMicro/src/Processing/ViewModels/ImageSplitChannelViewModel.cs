/*
 * Shows one multi-channel image document as a set of 2D viewers: one per channel, one merged
 * viewer and, when ratio calculation is allowed, a ratio viewer whose image comes from a
 * RatioImageCreator. Initialize, or a change of data, builds the viewers. One of them is the
 * active viewer. Changes to its properties, overlay and view aspect are observed and copied to the
 * others: zoom, viewport, non-spatial indices, overlay flags, operation mode and play state. Every
 * subscription is removed with StopListening before StartListening adds it again, so repeated
 * calls never attach a handler twice. Activation puts the ROI layers back into the image metadata,
 * deactivation takes them out, and background-ROI drawing is turned on or off against
 * BackgroundRoiCount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public class ImageSplitChannelViewModel : ImageViewModel, IOperationModeSetting, ICollectionChangedHandler
    {
        /// <summary>
        /// Holds the viewers in build order: channel viewers first, so index equals channel id,
        /// then the merged viewer, then the ratio viewer when there is one. The loops cast items to
        /// Image2dViewModel, so only such instances belong here.
        /// </summary>
        private ArrayList image2dViewModels = new ArrayList();
        private Image2dViewModel activeImageViewer;
        private Image2dViewModel mergedImageViewer;
        private Image2dViewModel ratioImageViewer;
        private ImageDocument image;
        /// <summary>
        /// The display setting whose changes are observed. SetActiveDisplaySetting replaces it, and
        /// so does a ModificationId change reported by the active viewer.
        /// </summary>
        private DisplaySetting activeDisplaySetting;
        /// <summary>
        /// Copy of the active viewer's operation mode, pushed to every other viewer by
        /// SetCurrentOperationMode.
        /// </summary>
        private ViewOperationModes currentViewOperationMode = ViewOperationModes.Select;

        private int channelCount;
        private bool isSynchronized = true;
        /// <summary>
        /// Created on the first StartListening of a collection and shared by all collection
        /// subscriptions. Its events arrive in OnObservedObjectCollectionChanged.
        /// </summary>
        private WeakCollectionChangedEventListener collectionListener;
        private RatioSetup ratioSetup;
        private RatioImageCreator ratioImageCreator;
        /// <summary>
        /// Decides whether a new current image accessor updates the ratio image. Initialize sets it
        /// false while an experiment is running. A time line move, CreateRatioImageView or enabling
        /// the ratio view sets it true again.
        /// </summary>
        private bool isRatioImageUpdateEnabled = true;
        /// <summary>
        /// Set after the first successful ratio histogram calculation. UpdateRatioImageHistogram
        /// then skips further work unless RequireNewHistogram asks for it.
        /// </summary>
        private bool isRatioImageHistogramCalculated;
        /// <summary>
        /// Lock taken by HandleHistogramChange, which can be reached from asynchronous ratio
        /// callbacks.
        /// </summary>
        private readonly object syncObject = new object();
        /// <summary>
        /// Keeps the ratio viewer made the first time the ratio view is enabled. Disabling and
        /// enabling again reuses it, so its settings survive and no second viewer is created.
        /// </summary>
        private Image2dViewModel lastRatioImageViewer;

        /// <summary>
        /// Carries the previous viewer and the value given to the setter. That value may be null
        /// even though the merged viewer then becomes active.
        /// </summary>
        public event ViewerChangedHandler ActiveImageViewerChanged;

        public ImageSplitChannelViewModel()
            : base(false)
        {
            SetViewerSubType("ImageSplitChannelView");
            CurrentViewName = "ImageSplitChannelViewModel";
            // With the default of 1, background-ROI drawing switches off once the background layer
            // holds one element and switches on again when it is empty.
            BackgroundRoiCount = 1;
        }

        public ArrayList Image2dViewModels
        {
            get { return image2dViewModels; }
            // Replacing the list neither rebuilds viewers nor moves element subscriptions. Later
            // loops simply read whatever list is current.
            set
            {
                image2dViewModels = value;
                OnPropertyChanged("Image2dViewModels");
            }
        }

        public ImageDocument ImageData
        {
            get { return image; }
        }

        public MeasurementDataProvider MeasurementData
        {
            get; set;
        }

        public RatioSetup RatioSetup
        {
            get
            {
                return ratioSetup;
            }
            set
            {
                // Assigning the same instance does nothing. A new setup takes over the
                // property-change subscription from the old one and is passed to an existing
                // creator.
                if (ratioSetup != value)
                {
                    StopListening(ratioSetup);
                    ratioSetup = value;
                    if (RatioImageCreator != null)
                    {
                        RatioImageCreator.RatioSetup = value;
                    }

                    StartListening(ratioSetup);
                }
            }
        }

        public RatioImageCreator RatioImageCreator
        {
            get { return ratioImageCreator; }
        }

        public bool IsRatioImageUpdateEnabled
        {
            get
            {
                return isRatioImageUpdateEnabled;
            }
            set
            {
                isRatioImageUpdateEnabled = value;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return isSynchronized;
            }
            // Turning synchronization on copies IsAutoZoom, Zoom and the viewport origin from the
            // active viewer to all others at once. It needs an active viewer when set to true.
            set
            {
                isSynchronized = value;
                if (isSynchronized)
                {
                    SynchronizeProperty("IsAutoZoom");
                    SynchronizeProperty("Zoom");
                    SynchronizeViewport();
                }

                OnPropertyChanged("IsSynchronized");
            }
        }

        public Image2dViewModel ActiveImageViewer
        {
            get
            {
                return activeImageViewer;
            }
            set
            {
                // Order matters. Listening on the old viewer stops first, so the focus and
                // display-setting changes made here are not handled as edits by the outgoing
                // viewer. A null value falls back to the merged viewer. Listening resumes only
                // after the new viewer is set up.
                if (activeImageViewer != value)
                {
                    StopListening();

                    foreach (ImageViewModel item in image2dViewModels)
                    {
                        item.IsFocused = false;
                    }

                    var oldActive = activeImageViewer;

                    activeImageViewer = value;
                    if (activeImageViewer == null)
                    {
                        activeImageViewer = mergedImageViewer;
                    }

                    if (activeImageViewer != null)
                    {
                        activeImageViewer.IsFocused = true;
                        var channelImageViewModel = activeImageViewer as ImageChannelViewModel;
                        // A channel viewer with a non-negative id is limited to its own channel.
                        // Its ChannelId indexes DisplaySetting.Channels, so for example id 2
                        // selects Channels[2].
                        if (channelImageViewModel != null && channelImageViewModel.ChannelId >= 0)
                        {
                            // Set to only single channel, not merged
                            channelImageViewModel.DisplaySetting.MergeChannels = false;

                            // Set selected channel
                            channelImageViewModel.DisplaySetting.SelectedChannel = channelImageViewModel.DisplaySetting.Channels[channelImageViewModel.ChannelId];
                        }
                        else if (activeImageViewer == mergedImageViewer)
                        {
                            activeImageViewer.DisplaySetting.MergeChannels = true;
                        }
                    }

                    OnPropertyChanged("ActiveImageViewer");
                    StartListening();

                    var handler = ActiveImageViewerChanged;
                    if (handler != null)
                    {
                        handler(this, new ViewerChangedArgs(oldActive, value));
                    }

                    // Copies the play state from the outgoing viewer, so playback continues across
                    // a switch. This is skipped when either viewer is null.
                    if (activeImageViewer != null && oldActive != null)
                    {
                        activeImageViewer.ViewAspect.IsPlaying = oldActive.ViewAspect.IsPlaying;
                    }
                }
            }
        }

        public Image2dViewModel MergedImageViewer
        {
            get
            {
                return mergedImageViewer;
            }
            set
            {
                mergedImageViewer = value;
                OnPropertyChanged("MergedImageViewer");
            }
        }

        public Image2dViewModel RatioImageViewer
        {
            get { return ratioImageViewer; }
        }

        public int BackgroundRoiCount
        {
            get; set;
        }

        public bool IsRatioImageVisible
        {
            get; set;
        }

        public static bool SupportsDocument(DocumentBase document)
        {
            // True only for an image document that has at least two channels in its display
            // setting and multi-channel bounds. For example, a single-channel image fails the
            // count check and returns false.
            var doc = document as ImageDocument;
            if (doc == null)
            {
                return false;
            }

            if (doc.Metadata.DisplaySetting.Channels.Count < 2)
            {
                return false;
            }

            return doc.Bounds.IsMultiChannel;
        }

        public void SetActiveDisplaySetting(DisplaySetting displaySetting)
        {
            // Moves the property-change subscription from the previous setting to the given one.
            if (activeDisplaySetting != null)
            {
                StopListening(activeDisplaySetting);
            }

            activeDisplaySetting = displaySetting;
            StartListening(activeDisplaySetting);
        }

        public void Initialize(ImageDocument imageDocument, RatioSetup ratioSetup, MeasurementDataProvider measurementData, IList<ChannelSetup> availableChannels, ImageDocument ratioReferenceImage = null)
        {
            // A null document leaves every field untouched.
            if (imageDocument == null)
            {
                return;
            }

            image = imageDocument;
            // Assigned before the creator exists. On a first call the setter therefore only
            // subscribes, and the creator receives the setup through its constructor below.
            RatioSetup = ratioSetup;
            // This count decides how many channel viewers InitializeInternalViews builds.
            channelCount = ExperimentHelper.GetChannelCount(imageDocument);
            // Without a ratio setup no creator is made, and every later ratio step sees a null
            // creator and does nothing.
            if (ratioSetup != null)
            {
                ratioImageCreator = new RatioImageCreator(imageDocument, ratioSetup, measurementData, availableChannels)
                {
                    ReferenceImage = ratioReferenceImage
                };
            }

            isRatioImageUpdateEnabled = !ExperimentHelper.IsExperimentRunning(imageDocument);
            // The list is cleared before the rebuild, so repeated calls do not pile up viewers.
            Image2dViewModels.Clear();
            if (activeImageViewer != null)
            {
                StopListening(activeImageViewer);
            }

            if (activeDisplaySetting != null)
            {
                StopListening(activeDisplaySetting);
            }

            InitializeInternalViews(imageDocument);
        }

        /// <summary>
        /// Must run after Initialize, because it uses the stored image and creator. Both paths
        /// start at time point 0. A reopened image also calculates and saves the whole ratio image,
        /// and its callback refreshes the histogram. Otherwise the callback makes the ratio viewer
        /// active when it is visible.
        /// </summary>
        public void InitializeRatioImage()
        {
            bool isReopenAfterExperiment = PhysiologyHelper.IsImageReopenedAfterExperiment(image);
            if (isReopenAfterExperiment)
            {
                PhysiologyHelper.SetCustomAttribute(image, PhysiologyHelper.ExperimentID, String.Empty);
            }

            if (ratioImageCreator != null)
            {
                if (isReopenAfterExperiment)
                {
                    ratioImageCreator.UpdateCurrentRatioImage(0, UpdateRatioImageHistogramCallback);
                    ratioImageCreator.CalculateAndSaveRatioImage();
                }
                else
                {
                    ratioImageCreator.UpdateCurrentRatioImage(0, UpdateRatioImageCallback);
                }
            }
        }

        public void SetOperationMode(ViewOperationModes operationMode)
        {
            if (ActiveImageViewer != null)
            {
                ActiveImageViewer.OperationMode = operationMode;
            }
        }

        public void SetActiveImageViewerBasedOnViewMode(ImagePhysiologyViewMode viewMode)
        {
            // The ratio viewer wins whenever it exists and is shown. Single-image modes show the
            // merged viewer. Multi-image modes activate the first channel viewer and force it to a
            // single channel. Modes not listed leave the active viewer as it is.
            if (RatioImageViewer != null && IsRatioImageVisible)
            {
                ActiveImageViewer = RatioImageViewer;
            }
            else
            {
                switch (viewMode)
                {
                    case ImagePhysiologyViewMode.ImageChartViewMode:
                        ActiveImageViewer = MergedImageViewer;
                        break;
                    case ImagePhysiologyViewMode.ImageChartTableViewMode:
                        ActiveImageViewer = MergedImageViewer;
                        break;
                    case ImagePhysiologyViewMode.ImageMultiChartViewMode:
                        ActiveImageViewer = MergedImageViewer;
                        break;
                    case ImagePhysiologyViewMode.ImageMultiChartTableViewMode:
                        ActiveImageViewer = MergedImageViewer;
                        break;
                    case ImagePhysiologyViewMode.MultiImageMultiChartViewMode:
                        // Index 0 is the channel 0 viewer, because InitializeInternalViews adds
                        // the channel viewers first. The list must not be empty here.
                        ActiveImageViewer = image2dViewModels[0] as Image2dViewModel;
                        activeImageViewer.DisplaySetting.MergeChannels = false;
                        break;
                    case ImagePhysiologyViewMode.MultiImageMultiChartTableViewMode:
                        ActiveImageViewer = image2dViewModels[0] as Image2dViewModel;
                        activeImageViewer.DisplaySetting.MergeChannels = false;
                        break;
                }
            }
        }

        public void CreateRoiLayer()
        {
            if (image2dViewModels != null)
            {
                // Background layer
                var backgroundLayers = PhysiologyHelper.GetSubsetLayers(image, PhysiologyHelper.BackgroundLayerUsage, null);
                if (backgroundLayers != null && backgroundLayers.Count > 0)
                {
                    ExperimentHelper.CreateRoiLayer(image, null, PhysiologyHelper.BackgroundLayerUsage);
                }

                // Measure layer
                foreach (object item in image2dViewModels)
                {
                    Image2dViewModel imageViewer = item as Image2dViewModel;
                    if (imageViewer != null)
                    {
                        ExperimentHelper.CreateRoiLayer(image, imageViewer.Overlay, PhysiologyHelper.MeasureLayerUsage);
                    }
                }
            }
        }

        public void CreateRatioImageView()
        {
            // Calling this a second time does nothing while a ratio viewer exists.
            if (ratioImageViewer != null)
            {
                return;
            }

            // The viewer starts with empty content. SetRatioImageView then gives it the initial
            // ratio image, the overlay flags and the setup's colors before it joins the list and
            // gets its own measurement layer.
            ratioImageViewer = new ImageChannelViewModel();
            (ratioImageViewer as ImageChannelViewModel).HasEmptyContent = true;
            SetRatioImageView();

            Image2dViewModels.Add(ratioImageViewer);
            ExperimentHelper.CreateRoiLayer(image, ratioImageViewer.Overlay, PhysiologyHelper.MeasureLayerUsage);
            isRatioImageUpdateEnabled = true;
        }

        public void EnableRatioImageView()
        {
            // Shows the ratio view only when the physiology license is active, a setup exists and
            // is activated, and the creator allows ratio calculation. In every other case the view
            // is hidden.
            EnableRatioImageView(ZENLicensor.Instance.IsEnabledPhysiology && RatioSetup != null && RatioSetup.IsActivated && RatioImageCreator != null && RatioImageCreator.IsRatioCalculationEnabled());
        }

        public void EnableRatioImageView(bool enabled)
        {
            // Enabling reuses the remembered viewer when there is one and adds it back to the list
            // if it was removed. Hiding takes it out of the list, stops ratio updates and clears
            // ratioImageViewer, while lastRatioImageViewer keeps it for reuse.
            if (enabled)
            {
                if (lastRatioImageViewer == null)
                {
                    CreateRatioImageView();
                    lastRatioImageViewer = ratioImageViewer;
                }
                else
                {
                    ratioImageViewer = lastRatioImageViewer;
                    isRatioImageUpdateEnabled = true;
                    if (!image2dViewModels.Contains(ratioImageViewer))
                    {
                        image2dViewModels.Add(ratioImageViewer);
                    }
                }

                if (ratioImageCreator != null)
                {
                    ratioImageCreator.IsRatioEnabled = true;
                }
            }
            else if (ratioImageViewer != null)
            {
                if (image2dViewModels.Contains(ratioImageViewer))
                {
                    image2dViewModels.Remove(ratioImageViewer);
                }

                isRatioImageUpdateEnabled = false;
                if (ratioImageCreator != null)
                {
                    ratioImageCreator.IsRatioEnabled = false;
                }

                ratioImageViewer = null;
            }
        }

        /// <summary>
        /// Collection events arrive from layer collections and from element collections inside
        /// layers, and are dispatched by sender type.
        /// </summary>
        public void OnObservedObjectCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var layers = sender as GraphicLayerCollection;
            if (layers != null)
            {
                OnGraphicLayerCollectionChanged(layers, e);
                return;
            }

            var elements = sender as GraphicElementCollection;
            if (elements != null)
            {
                OnGraphicElementCollectionChanged(elements, e);
            }
        }

        public void RegisterPropertyChangedEvents(DataSplitDisplayViewModel dataSplitDisplayViewModel)
        {
            // Removing before adding keeps exactly one subscription even when registration is
            // repeated.
            StopListening(dataSplitDisplayViewModel);
            StartListening(dataSplitDisplayViewModel);
        }

        public void UnregisterPropertyChangedEvents(DataSplitDisplayViewModel dataSplitDisplayViewModel)
        {
            StopListening(dataSplitDisplayViewModel);
        }

        public void OnDataSplitDisplayViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender must be a DataSplitDisplayViewModel, because the cases use the cast
            // result without a null check.
            var dataSplitDisplayViewModel = sender as DataSplitDisplayViewModel;
            switch (e.PropertyName)
            {
                case "FollowAcquisition":
                    foreach (var item in Image2dViewModels.OfType<ImageViewModel>())
                    {
                        item.FollowAcquisition = dataSplitDisplayViewModel.FollowAcquisition;
                    }

                    break;
                case "TimeLinePosition":
                    {
                        // The chart position is mapped to a time index. The image moves only when
                        // the position lies within 1.5 frame intervals of that index's time and
                        // the active viewer is not already there. For example, if one interval is
                        // 2 s the tolerance is 3 s, and a position of 7 s whose index sits at 6 s
                        // gives a difference of 1 s, so T changes.
                        var timeindex = PhysiologyHelper.GetTimeIndex(ImageData, dataSplitDisplayViewModel.ChartSettingsViewModel.TimeLinePosition, dataSplitDisplayViewModel.ChartSettingsViewModel.XAxisUnit);
                        var diff = Math.Abs(dataSplitDisplayViewModel.ChartSettingsViewModel.TimeLinePosition - PhysiologyHelper.GetRelativeTime(ImageData, 0, timeindex, dataSplitDisplayViewModel.ChartSettingsViewModel.XAxisUnit));
                        var sampleRate = 1.5 * PhysiologyHelper.GetRelativeTime(ImageData, 0, 1, dataSplitDisplayViewModel.ChartSettingsViewModel.XAxisUnit);
                        if (diff < sampleRate && ActiveImageViewer.ViewAspect.T != timeindex)
                        {
                            OnCurrentTimePositionChanged(timeindex);
                        }

                        // Ratio updates are turned on after every time line move, whether or not
                        // the image moved.
                        IsRatioImageUpdateEnabled = true;
                        break;
                    }

                case "RecalculateRatio":
                    OnRatioRecalculated();
                    break;
                case "IsRatioViewVisible":
                    // A visibility change also recalculates the ratio image for the active
                    // viewer's time point. Its callback activates the ratio viewer if it is now
                    // visible.
                    IsRatioImageVisible = dataSplitDisplayViewModel.IsRatioViewVisible;
                    UpdateCurrentRatioImage();
                    break;
            }
        }

        public void OnCurrentImageAccessorChanged(ImageAccessor currentImageAccessor)
        {
            // Runs only when a setup is activated, a creator exists and updates are enabled.
            // During an experiment the histogram is recalculated for every new accessor. Otherwise
            // it is calculated once, and again only when RequireNewHistogram finds an empty
            // display range.
            if (RatioSetup != null && RatioSetup.IsActivated && RatioImageCreator != null && IsRatioImageUpdateEnabled)
            {
                RatioImageCreator.UpdateCurrentRatioImage(currentImageAccessor.Bounds.StartT);
                if (ExperimentHelper.IsExperimentRunning(this.ImageData))
                {
                    CalculateRatioImageHistogram();
                }
                else
                {
                    UpdateRatioImageHistogram();
                }
            }
        }

        protected override void OnDataChanged(object oldData, object newData)
        {
            base.OnDataChanged(oldData, newData);
            // Subscriptions on the old viewer and display setting are removed before the rebuild.
            // Data that is not an image document leaves the viewer list unchanged.
            if (activeImageViewer != null)
            {
                StopListening(activeImageViewer);
            }

            if (activeDisplaySetting != null)
            {
                StopListening(activeDisplaySetting);
            }

            var document = newData as ImageDocument;
            if (document != null)
            {
                StopListening();
                image = document;
                channelCount = ExperimentHelper.GetChannelCount(document);
                Image2dViewModels.Clear();
                InitializeInternalViews(document);
            }
        }

        protected override void RecalcVisualCore()
        {
        }

        protected override void OnDocumentDataChanged(SubsetBounds bounds, DataChangeHints hints)
        {
            base.OnDocumentDataChanged(bounds, hints);
        }

        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Identity checks against the active viewer and its overlay come before the type
            // checks. Routing then goes by type for split-display models, ratio setups and
            // dimension view aspects.
            if (sender == null)
            {
                return;
            }

            if (sender == activeImageViewer)
            {
                OnActiveImageViewerPropertyChanged(e.PropertyName);
            }
            else if (activeImageViewer != null && sender == activeImageViewer.Overlay)
            {
                OnOverlayPropertyChanged(sender, e);
            }
            else if (sender is DataSplitDisplayViewModel)
            {
                OnDataSplitDisplayViewModelPropertyChanged(sender, e);
            }
            else if (sender is RatioSetup)
            {
                OnRatioSetupChanged(sender, e);
            }
            else if (sender is DimensionViewAspect)
            {
                OnDimensionViewAspectPropertyChanged(sender, e);
            }
        }

        protected override void OnActivated()
        {
            // ROI layers are restored before subscribing, so StartListeningElements also covers
            // the restored layers. Deactivation does the reverse: it unsubscribes first and then
            // removes them.
            base.OnActivated();
            RestoreRoiLayer();
            StopListening();
            StartListening();
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            StopListening();
            RemoveRoiLayer();
        }

        protected override void Dispose(bool disposing)
        {
            // Drops every subscription this class holds once base disposal has run.
            base.Dispose(disposing);
            StopListening();
        }

        protected override object GetOptionsDataContext(string name)
        {
            // The dimension, display and player options panels all bind to the active viewer.
            // Other names fall through to the base class.
            if (name == "Dimensions")
            {
                return activeImageViewer;
            }
            else if (name == "Display")
            {
                return activeImageViewer;
            }
            else if (name == "Player")
            {
                return activeImageViewer;
            }

            return base.GetOptionsDataContext(name);
        }

        /// <summary>
        /// channelCount must already be set, because it decides how many channel viewers are built.
        /// Each channel viewer, and the merged viewer, shares the document and takes its graphic
        /// layers from the document metadata. The list is not cleared here; callers do that when
        /// they need to.
        /// </summary>
        private void InitializeInternalViews(ImageDocument document)
        {
            StopListening();

            LayersViewModel.AddBleachRoisLayerInImageMetadata(document);
            for (int channelId = 0; channelId < channelCount; channelId++)
            {
                ImageChannelViewModel imageChannelViewer = new ImageChannelViewModel
                {
                    ChannelId = channelId
                };

                // Because MergeChannels is off, each viewer shows only its own channel, named for
                // example "Channel0", "Channel1" and so on.
                imageChannelViewer.Data = document;
                imageChannelViewer.CurrentViewName = "Channel" + channelId;

                imageChannelViewer.DisplaySetting.MergeChannels = false;
                imageChannelViewer.Overlay.StrokeZoomWithImage = false; // Wichtig!
                imageChannelViewer.Overlay.IsAutoColor = true;
                imageChannelViewer.Overlay.LayersSource = GraphicLayersSource.ImageSubsetMetadata | GraphicLayersSource.DocumentMetadata;

                SetVisibleGraphicLayers(imageChannelViewer.Overlay);

                Image2dViewModels.Add(imageChannelViewer);
            }

            mergedImageViewer = new Image2dViewModel();
            mergedImageViewer.Data = document;
            mergedImageViewer.DisplaySetting.MergeChannels = true;
            mergedImageViewer.Overlay.StrokeZoomWithImage = false; // Wichtig!
            mergedImageViewer.Overlay.IsAutoColor = true;
            mergedImageViewer.Overlay.LayersSource = GraphicLayersSource.ImageSubsetMetadata | GraphicLayersSource.DocumentMetadata;
            SetVisibleGraphicLayers(mergedImageViewer.Overlay);
            Image2dViewModels.Add(mergedImageViewer);

            // The ratio viewer is built under the same conditions that EnableRatioImageView
            // checks.
            if (ZENLicensor.Instance.IsEnabledPhysiology && RatioSetup != null && RatioSetup.IsActivated && RatioImageCreator != null && RatioImageCreator.IsRatioCalculationEnabled())
            {
                ratioImageViewer = new ImageChannelViewModel();
                (ratioImageViewer as ImageChannelViewModel).HasEmptyContent = true;

                SetRatioImageView();
                Image2dViewModels.Add(ratioImageViewer);
            }

            var roiLayer = document.Metadata.Layers.FindFirstLayer(GraphicLayerUsage.Background.ToString());
            // With BackgroundRoiCount 1, a missing or empty background layer turns drawing on. One
            // element turns it off, leaving the layer's elements movable only.
            if (roiLayer == null || roiLayer.Elements.Count < BackgroundRoiCount)
            {
                EnableBackgroundRoi(roiLayer, true);
            }
            else
            {
                EnableBackgroundRoi(roiLayer, false);
            }
        }

        private void SetRatioImageView()
        {
            // Without a creator, the viewer is left without data or display settings.
            if (RatioImageCreator == null)
            {
                return;
            }

            ratioImageViewer.Data = RatioImageCreator.CreateInitialRatioImage();
            (ratioImageViewer.Data as ImageDocument).Metadata.Layers = ImageData.Metadata.Layers;
            ratioImageViewer.Overlay.StrokeZoomWithImage = false; // Wichtig!
            ratioImageViewer.Overlay.IsAutoColor = true;
            ratioImageViewer.Overlay.LayersSource = GraphicLayersSource.ImageSubsetMetadata | GraphicLayersSource.DocumentMetadata;
            ratioImageViewer.DisplaySetting.ColorSetup.Mode = QuickColorSetupMode.Palette;
            SetVisibleGraphicLayers(ratioImageViewer.Overlay);

            ResetRatioImageDisplaySetting(RatioSetup);
        }

        /// <summary>
        /// Applies the setup's palette to the color setup, and its color mode and palette to every
        /// channel of the ratio viewer. A null setup changes nothing.
        /// </summary>
        private void ResetRatioImageDisplaySetting(RatioSetup currentRatioSetup)
        {
            if (currentRatioSetup != null)
            {
                ratioImageViewer.DisplaySetting.ColorSetup.ReferencePaletteName = currentRatioSetup.PaletteName;
                foreach (ChannelSetting cs in ratioImageViewer.DisplaySetting.Channels)
                {
                    cs.ColorMode = currentRatioSetup.SelectedColorMode;
                    cs.PaletteName = currentRatioSetup.PaletteName;
                }
            }
        }

        private void SetVisibleGraphicLayers(LayersViewModel overlay)
        {
            if (overlay != null)
            {
                // Each call makes a new list, so no two overlays share a list instance. Only
                // measurement, background and ruler layers are listed.
                overlay.DisabledLayerUsages.Clear();
                overlay.ExclusiveLayerUsages = new List<string>();
                overlay.ExclusiveLayerUsages.Add(GraphicLayerUsage.Measure.ToString());
                overlay.ExclusiveLayerUsages.Add(GraphicLayerUsage.Background.ToString());
                overlay.ExclusiveLayerUsages.Add(GraphicLayerUsage.Annotation.ToString());
            }
        }

        private void UpdateRatioImageHistogram()
        {
            // Returns early when there is no ratio viewer, when it is hidden, or when a histogram
            // exists and no new one is needed. The flag is set only when the calculation actually
            // ran, so a failed attempt, for example on a 1×1 image, is tried again on the next
            // call.
            if (ratioImageViewer == null || !IsRatioImageVisible || (isRatioImageHistogramCalculated && !RequireNewHistogram()))
            {
                return;
            }

            if (CalculateRatioImageHistogram())
            {
                isRatioImageHistogramCalculated = true;
            }
        }

        /// <summary>
        /// Only outside a running experiment, and only by looking at the first channel. For
        /// example, low and high both 0 give a difference below double.Epsilon, so the result is
        /// true.
        /// </summary>
        private bool RequireNewHistogram()
        {
            // Require new histogram calculation even if the histrogram has already been calculated.
            // Because the dynamic low and high value aren't initiated during the histogram calculation
            if (!ExperimentHelper.IsExperimentRunning(this.ImageData) && this.ratioImageViewer != null && this.ratioImageViewer.DisplaySetting.Channels.Count > 0)
            {
                ChannelSetting activeChannelSetting = this.ratioImageViewer.DisplaySetting.Channels[0];
                if (Math.Abs(activeChannelSetting.ComponentHighValue - activeChannelSetting.ComponentLowValue) < double.Epsilon)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the first channel has a current accessor and the image is at
        /// least 2×2 pixels. In that case it reads the channel histogram and, by default, updates
        /// factor and offset. Otherwise it returns false and changes nothing.
        /// </summary>
        private bool CalculateRatioImageHistogram(bool updateFactorAndOffset = true)
        {
            if (ratioImageViewer != null && ratioImageViewer.DisplaySetting.Channels.Count > 0)
            {
                ChannelSetting activeChannelSetting = ratioImageViewer.DisplaySetting.Channels[0];
                if (activeChannelSetting.CurrentImageAccessorExists && ratioImageViewer.CurrentImageAccessor.Bounds.SizeX > 1 && ratioImageViewer.CurrentImageAccessor.Bounds.SizeY > 1)
                {
                    var histogram = activeChannelSetting.Histogram;
                    if (updateFactorAndOffset)
                    {
                        activeChannelSetting.UpdateFactorAndOffset();
                    }

                    return true;
                }
            }

            return false;
        }

        private void HandleHistogramChange()
        {
            bool lockTaken = false;
            try
            {
                // The lockTaken pattern makes sure Exit is called only when Enter succeeded, even
                // if an exception occurs.
                System.Threading.Monitor.Enter(syncObject, ref lockTaken);
                if (ratioImageViewer != null && ratioImageViewer.DisplaySetting.Channels.Count > 0)
                {
                    ChannelSetting activeChannelSetting = ratioImageViewer.DisplaySetting.Channels[0];
                    // Auto-apply is switched off and back on only when it was already on, so it
                    // ends at its previous value after passing through a change.
                    if (activeChannelSetting.IsAutoApplyEnabled)
                    {
                        activeChannelSetting.IsAutoApplyEnabled = false;
                        activeChannelSetting.IsAutoApplyEnabled = true;
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(syncObject);
                }
            }
        }

        private void UpdateRatioImageCallback(IAsyncResult result)
        {
            // Runs when a ratio update for a time point finishes. Making the ratio viewer active
            // subscribes to it, so the UpdateHistogram notification raised next reaches
            // OnActiveImageViewerPropertyChanged and then HandleHistogramChange.
            if (ratioImageViewer != null && IsRatioImageVisible)
            {
                ActiveImageViewer = ratioImageViewer;
                ActiveImageViewer.RaisePropertyChanged("UpdateHistogram");
            }
        }

        private void UpdateRatioImageHistogramCallback(IAsyncResult result)
        {
            // Used when an image is reopened after an experiment. It invalidates the histogram,
            // recalculates it with new factor and offset, and then re-applies auto settings.
            InvalidateRatioImageHistogram();
            CalculateRatioImageHistogram();
            HandleHistogramChange();
        }

        private void InvalidateRatioImageHistogram()
        {
            if (ratioImageViewer != null && ratioImageViewer.DisplaySetting.Channels.Count > 0)
            {
                ChannelSetting activeChannelSetting = ratioImageViewer.DisplaySetting.Channels[0];
                if (activeChannelSetting.CurrentImageAccessorExists && ratioImageViewer.CurrentImageAccessor.Bounds.SizeX > 1 && ratioImageViewer.CurrentImageAccessor.Bounds.SizeY > 1)
                {
                    activeChannelSetting.InvalidateHistogram();
                }
            }
        }

        private void SetCurrentOperationMode()
        {
            // Needs an active viewer. Every other viewer takes on its mode.
            currentViewOperationMode = activeImageViewer.OperationMode;
            foreach (Image2dViewModel item in image2dViewModels)
            {
                if (item != activeImageViewer)
                {
                    item.OperationMode = currentViewOperationMode;
                }
            }
        }

        private void RemoveRoiLayer()
        {
            if (image == null)
            {
                return;
            }

            // A layer is removed from the metadata only when each of its elements has a node with
            // the same name in the metadata nodes. A layer with no elements passes that test too.
            // Element listening stops before removal.
            GraphicLayer layer = image.Metadata.Layers.FindFirstLayer(PhysiologyHelper.MeasureLayerUsage);
            if (IsContainedInSubsetLayers(layer))
            {
                StopListening(layer.Elements);
                image.Metadata.Layers.Remove(layer);
            }

            GraphicLayer backgroundLayer = image.Metadata.Layers.FindFirstLayer(PhysiologyHelper.BackgroundLayerUsage);
            if (IsContainedInSubsetLayers(backgroundLayer))
            {
                StopListening(backgroundLayer.Elements);
                image.Metadata.Layers.Remove(backgroundLayer);
            }
        }

        private void RestoreRoiLayer()
        {
            if (image == null)
            {
                return;
            }

            // Runs only for usages missing from the metadata. It takes the first overlay that
            // holds such a layer, subscribes its elements once and merges the layer back into the
            // metadata.
            GraphicLayer layer = image.Metadata.Layers.FindFirstLayer(PhysiologyHelper.MeasureLayerUsage);
            if (layer == null)
            {
                foreach (object item in image2dViewModels)
                {
                    Image2dViewModel imageViewer = item as Image2dViewModel;
                    if (imageViewer != null)
                    {
                        layer = imageViewer.Overlay.Layers.FindFirstLayer(PhysiologyHelper.MeasureLayerUsage);
                        if (layer != null)
                        {
                            StopListening(layer.Elements);
                            StartListening(layer.Elements);
                            image.Metadata.Layers.Merge(layer);
                            break;
                        }
                    }
                }
            }

            GraphicLayer backgroundRoiLayer = image.Metadata.Layers.FindFirstLayer(PhysiologyHelper.BackgroundLayerUsage);
            if (backgroundRoiLayer == null)
            {
                foreach (object item in image2dViewModels)
                {
                    Image2dViewModel imageViewer = item as Image2dViewModel;
                    if (imageViewer != null)
                    {
                        backgroundRoiLayer = imageViewer.Overlay.Layers.FindFirstLayer(PhysiologyHelper.BackgroundLayerUsage);
                        if (backgroundRoiLayer != null)
                        {
                            StopListening(backgroundRoiLayer.Elements);
                            StartListening(backgroundRoiLayer.Elements);
                            image.Metadata.Layers.Merge(backgroundRoiLayer);
                            break;
                        }
                    }
                }
            }
        }

        private bool IsContainedInSubsetLayers(GraphicLayer layer)
        {
            if (layer == null)
            {
                return false;
            }

            // All returns true for an empty element list, so an empty layer counts as contained.
            return layer.Elements.All(element => PhysiologyHelper.FindSameNameElement(element, image.Metadata.MetadataNodes));
        }

        private void AddLayers(IList items)
        {
            // Each item must be a GraphicLayer. Every viewer overlay that lacks one of the new
            // layers gets it added, and the layer's elements are subscribed once.
            if (items == null || image2dViewModels == null)
            {
                return;
            }

            foreach (object item in image2dViewModels)
            {
                Image2dViewModel imageViewer = item as Image2dViewModel;
                if (imageViewer != null)
                {
                    foreach (object layerItem in items)
                    {
                        GraphicLayer layer = layerItem as GraphicLayer;
                        if (!imageViewer.Overlay.Layers.Contains(layer))
                        {
                            StopListening(layer.Elements);
                            StartListening(layer.Elements);
                            imageViewer.Overlay.Layers.Add(layer);
                        }
                    }
                }
            }
        }

        private void EnableBackgroundRoi(GraphicLayer backgroundRoiLayer, bool enabled)
        {
            if (image2dViewModels == null)
            {
                return;
            }

            foreach (object item in image2dViewModels)
            {
                Image2dViewModel imageViewer = item as Image2dViewModel;
                if (imageViewer != null)
                {
                    imageViewer.Overlay.IsBackgroundRoiDefinitionEnabled = enabled;
                }
            }

            if (backgroundRoiLayer != null)
            {
                // Enabled gives the background layer drawing mode, so users can add ROIs. Disabled
                // leaves only moving of existing elements.
                backgroundRoiLayer.LayerFlags = enabled ? GraphicLayerFlags.Visible : GraphicLayerFlags.Visible | GraphicLayerFlags.ElementsNoCreate;
            }
        }

        private void OnRatioRecalculated()
        {
            // Drops the creator's current results and recalculates asynchronously. On completion
            // RatioRecalculationFinished is raised.
            if (ratioImageViewer != null && RatioImageCreator != null && RatioImageCreator.IsRatioCalculationEnabled() && ratioImageCreator != null)
            {
                ratioImageCreator.Reset();
                ratioImageCreator.CalculateRatioImageAsync(RatioImageCalculationCompleted);
            }
        }

        private void OnCurrentTimePositionChanged(int currentTimePoint)
        {
            // Measures how long the change takes. During an experiment every viewer moves to the
            // time point; otherwise only the active viewer does.
            TimingSection timingSection = new TimingSection(this, 1, "OnCurrentTimePositionChanged");
            if (ExperimentHelper.IsExperimentRunning(this.ImageData))
            {
                foreach (Image2dViewModel imageViewer in image2dViewModels)
                {
                    imageViewer.ViewAspect.T = currentTimePoint;
                }
            }
            else
            {
                this.activeImageViewer.ViewAspect.T = currentTimePoint;
            }

            timingSection.Stop();
        }

        private void SynchronizeProperty(string propertyName)
        {
            // Copies a public property by name through reflection. The property must exist on
            // every viewer type and be writable, because GetProperty returns null for a missing
            // name and the following call then throws.
            var propInfo = activeImageViewer.GetType().GetProperty(propertyName);
            var value = propInfo.GetValue(activeImageViewer, null);

            foreach (Image2dViewModel item in image2dViewModels)
            {
                if (item != null && item != activeImageViewer)
                {
                    var propInfoTarget = item.GetType().GetProperty(propertyName);
                    propInfoTarget.SetValue(item, value, null);
                }
            }
        }

        private void SynchronizeOverlayProperty(string propertyName)
        {
            // Same pattern as SynchronizeProperty, applied to the overlays, so the named property
            // must exist on each overlay type.
            var propInfo = activeImageViewer.Overlay.GetType().GetProperty(propertyName);
            var value = propInfo.GetValue(activeImageViewer.Overlay, null);

            foreach (Image2dViewModel item in image2dViewModels)
            {
                if (item != null && item != activeImageViewer)
                {
                    var propInfoTarget = item.Overlay.GetType().GetProperty(propertyName);
                    propInfoTarget.SetValue(item.Overlay, value, null);
                }
            }
        }

        private void SynchronizeViewport()
        {
            // The top-left corner of the active viewport becomes the origin of every other viewer.
            var rect = activeImageViewer.Viewport;
            var point = new Point(rect.Left, rect.Top);
            foreach (Image2dViewModel item in image2dViewModels)
            {
                if (item != null && item != activeImageViewer)
                {
                    // When either coordinate already matches, X is first moved by one, so the
                    // final assignment always differs from the current origin. For example, origin
                    // (10,5) with target (10,20) goes to (11,5) and then to (10,20).
                    if (item.ViewportOrigin.X == point.X || item.ViewportOrigin.Y == point.Y)
                    {
                        item.ViewportOrigin = new Point(item.ViewportOrigin.X + 1.0d, item.ViewportOrigin.Y);
                    }

                    item.ViewportOrigin = new Point(point.X, point.Y);
                    // When zoom differs it is copied together with IsAutoZoom to all viewers.
                    if (item.Zoom != activeImageViewer.Zoom)
                    {
                        SynchronizeProperty("Zoom");
                        SynchronizeProperty("IsAutoZoom");
                    }
                }
            }
        }

        private void SynchronizeDisplaySetting()
        {
            // The ratio viewer is never a source or a target. Only viewers whose channel count
            // matches receive channel settings, merged index by index. Subscriptions are removed
            // during the merge and added back afterwards, so no handler of this class runs for the
            // changes it makes.
            if (activeDisplaySetting == null || activeImageViewer == RatioImageViewer)
            {
                return;
            }

            StopListening();
            foreach (Image2dViewModel item in image2dViewModels)
            {
                if (item != RatioImageViewer && item.DisplaySetting != activeDisplaySetting && item.DisplaySetting.Channels.Count == activeDisplaySetting.Channels.Count)
                {
                    for (int i = 0; i < activeDisplaySetting.Channels.Count; i++)
                    {
                        item.DisplaySetting.Channels[i].Merge(activeDisplaySetting.Channels[i], true, false);
                    }
                }
            }

            StartListening();
        }

        private void SynchronizeImageAccessorBounds()
        {
            var bounds = activeImageViewer.ImageAccessorBounds;
            foreach (Image2dViewModel item in image2dViewModels)
            {
                if (item != null && item != activeImageViewer)
                {
                    foreach (ImageDimensionRange view in bounds)
                    {
                        var dimension = view.Dimension;
                        // Only non-spatial, non-channel dimensions are copied, and only to viewers
                        // that have them, within range. For example, a T start of 12 is skipped
                        // for a viewer with 10 time points.
                        if (dimension != ImageDimension.X && dimension != ImageDimension.Y && dimension != ImageDimension.C && item.ViewAspect.Dimensions.Contains(dimension.ToString()))
                        {
                            var index = view.Start;
                            if (index < item.ImageDocumentBounds.GetSize(dimension))
                            {
                                item.ViewAspect.SetCurrentIndex(dimension, index);
                            }
                        }
                    }
                }
            }
        }

        private void StartListening()
        {
            // Each source is unsubscribed just before it is subscribed again, so calling this
            // repeatedly leaves one subscription per source.
            if (activeImageViewer != null)
            {
                StopListening(activeImageViewer);
                StopListening(activeImageViewer.Overlay);
                StopListening(activeImageViewer.ViewAspect);
                StartListening(activeImageViewer);
                StartListening(activeImageViewer.Overlay);
                StartListening(activeImageViewer.ViewAspect);
            }

            StopListening(image);
            if (image != null)
            {
                StopListening(image.Metadata.Layers);
            }

            StopListening(activeDisplaySetting);
            StartListening(image);
            if (image != null)
            {
                StartListening(image.Metadata.Layers);
            }

            StartListening(activeDisplaySetting);
            StartListening(ratioSetup);
            // Element collections are covered too, so background-ROI counting in
            // OnGraphicElementCollectionChanged sees additions and removals.
            StartListeningElements();
        }

        private void StopListening()
        {
            if (activeImageViewer != null)
            {
                StopListening(activeImageViewer);
                StopListening(activeImageViewer.Overlay);
                StopListening(activeImageViewer.ViewAspect);
            }

            StopListening(image);
            StopListening(activeDisplaySetting);
            if (image != null)
            {
                StopListening(image.Metadata.Layers);
            }

            StopListening(ratioSetup);
            StopListeningElements();
        }

        private void StartListeningElements()
        {
            if (image2dViewModels == null)
            {
                return;
            }

            foreach (object item in image2dViewModels)
            {
                Image2dViewModel imageViewer = item as Image2dViewModel;
                if (imageViewer != null)
                {
                    // A layer found both in an overlay and in the metadata is stopped and started
                    // again on the second pass, so it still ends up with one subscription.
                    foreach (GraphicLayer layer in imageViewer.Overlay.Layers)
                    {
                        StopListening(layer.Elements);
                        StartListening(layer.Elements);
                    }
                }
            }

            if (image != null && image.Metadata.HasLayers)
            {
                foreach (GraphicLayer layer in image.Metadata.Layers)
                {
                    StopListening(layer.Elements);
                    StartListening(layer.Elements);
                }
            }
        }

        private void StopListeningElements()
        {
            if (image2dViewModels == null)
            {
                return;
            }

            foreach (object item in image2dViewModels)
            {
                Image2dViewModel imageViewer = item as Image2dViewModel;
                if (imageViewer != null)
                {
                    foreach (GraphicLayer layer in imageViewer.Overlay.Layers)
                    {
                        StopListening(layer.Elements);
                    }
                }
            }

            if (image != null && image.Metadata.HasLayers)
            {
                foreach (GraphicLayer layer in image.Metadata.Layers)
                {
                    StopListening(layer.Elements);
                }
            }
        }

        private void StartListening(INotifyCollectionChanged source)
        {
            if (source != null)
            {
                // The listener is created on first use. StopListening before that point does
                // nothing.
                if (collectionListener == null)
                {
                    collectionListener = new WeakCollectionChangedEventListener(this);
                }

                collectionListener.StartListening(source);
            }
        }

        private void StopListening(INotifyCollectionChanged source)
        {
            if (source != null && collectionListener != null)
            {
                collectionListener.StopListening(source);
            }
        }

        private void ResetActiveLayer()
        {
            // Sets each overlay's active layer to its measurement layer. Overlays without such a
            // layer keep their current active layer.
            foreach (Image2dViewModel imageViewer in Image2dViewModels)
            {
                GraphicLayer measurementLayer = imageViewer.Overlay.Layers.FindFirstLayer(GraphicLayerUsage.Measure.ToString());
                if (measurementLayer != null)
                {
                    imageViewer.Overlay.ActiveLayer = measurementLayer;
                }
            }
        }

        private void UpdateCurrentRatioImage()
        {
            // Recalculates for the active viewer's current start time, and only while the ratio
            // view is visible.
            if (IsRatioImageVisible && ActiveImageViewer != null && ratioImageCreator != null)
            {
                ratioImageCreator.UpdateCurrentRatioImage(ActiveImageViewer.ImageAccessorBounds.StartT, UpdateRatioImageCallback);
            }
        }

        private void OnActiveImageViewerPropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                case "Viewport":
                    SynchronizeViewport();
                    break;
                case "ImageAccessorBounds":
                    SynchronizeImageAccessorBounds();
                    break;
                case "OperationMode":
                    currentViewOperationMode = activeImageViewer.OperationMode;
                    SetCurrentOperationMode();
                    break;
                case "Zoom":
                    // A zoom change also copies IsAutoZoom, so the other viewers follow both the
                    // factor and the auto mode.
                    SynchronizeProperty(propertyName);
                    SynchronizeProperty("IsAutoZoom");
                    break;
                case "IsAutoZoom":
                    SynchronizeProperty(propertyName);
                    break;
                case "AutoZoomFactor":
                    SynchronizeProperty(propertyName);
                    break;
                case "IsRulerVisible":
                    SynchronizeProperty(propertyName);
                    break;
                case "ModificationId":
                    // Only the field is replaced. The subscription stays on the previous setting
                    // until the next StartListening.
                    activeDisplaySetting = activeImageViewer.DisplaySetting;
                    break;
                case "UpdateHistogram":
                    // Histogram work runs only while the ratio viewer is the active one.
                    if (ActiveImageViewer == ratioImageViewer)
                    {
                        HandleHistogramChange();
                    }

                    break;
            }
        }

        private void OnOverlayPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            LayersViewModel layersViewModel = sender as LayersViewModel;
            if (layersViewModel == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "SelectedElements":
                    // After the selection is copied, background drawing follows three rules. More
                    // selected elements than BackgroundRoiCount turns it off. A missing or
                    // underfilled background layer turns it on. Any other case turns it off. With
                    // a count of 1, selecting two shapes disables drawing, and selecting one while
                    // the background layer is empty enables it.
                    SynchronizeOverlayProperty(e.PropertyName);
                    GraphicLayer backgroundRoiLayer = image != null ? image.Metadata.Layers.FindFirstLayer(GraphicLayerUsage.Background.ToString()) : null;
                    if (layersViewModel.SelectedElements != null && layersViewModel.SelectedElements.Count > BackgroundRoiCount)
                    {
                        EnableBackgroundRoi(backgroundRoiLayer, false);
                    }
                    else if (backgroundRoiLayer == null || backgroundRoiLayer.Elements.Count < BackgroundRoiCount)
                    {
                        EnableBackgroundRoi(backgroundRoiLayer, true);
                    }
                    else
                    {
                        EnableBackgroundRoi(backgroundRoiLayer, false);
                    }

                    break;
                case "NextNewShapeCategory":
                    SynchronizeOverlayProperty(e.PropertyName);
                    break;
                case "IsShapeSelectionKept":
                    SynchronizeOverlayProperty(e.PropertyName);
                    break;
                case "IsAutoColor":
                    SynchronizeOverlayProperty(e.PropertyName);
                    break;
                case "IsActiveLayerAutomaticSet":
                    SynchronizeOverlayProperty(e.PropertyName);
                    break;
            }
        }

        private void OnGraphicLayerCollectionChanged(GraphicLayerCollection layers, NotifyCollectionChangedEventArgs e)
        {
            // Only additions to the image's metadata layer collection are handled; they are
            // mirrored into the viewer overlays. Other actions and other collections are ignored.
            if (image != null && image.Metadata.Layers == layers)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        AddLayers(e.NewItems);
                        break;
                }
            }
        }

        private void OnGraphicElementCollectionChanged(GraphicElementCollection elements, NotifyCollectionChangedEventArgs e)
        {
            if (image == null)
            {
                return;
            }

            GraphicLayer backgroundRoiLayer = image.Metadata.Layers.FindFirstLayer(GraphicLayerUsage.Background.ToString());
            if (backgroundRoiLayer == null)
            {
                return;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Only elements that landed in the background layer are counted and styled:
                    // they get a hatched fill in their stroke color and are marked so their
                    // changes do not affect document saving. The count covers this batch alone.
                    // For example, with BackgroundRoiCount 1, adding one background ellipse
                    // switches drawing off.
                    int countAdd = 0;
                    foreach (object item in e.NewItems)
                    {
                        GraphicElement element = item as GraphicElement;
                        if (backgroundRoiLayer.Elements.Contains(element))
                        {
                            element.DoesModificationAffectDocumentSaving = false;
                            element.FillStyle = FillStyle.DownwardsDiagonal;
                            element.Fill = element.Stroke;
                            countAdd++;
                        }
                    }

                    if (countAdd >= BackgroundRoiCount)
                    {
                        EnableBackgroundRoi(backgroundRoiLayer, false);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Drawing switches back on only when the removal came from the background
                    // layer itself and left fewer elements than BackgroundRoiCount. For example,
                    // deleting the single background ROI leaves 0 elements, which is less than 1.
                    if (backgroundRoiLayer.Elements == elements && backgroundRoiLayer.Elements.Count < BackgroundRoiCount)
                    {
                        EnableBackgroundRoi(backgroundRoiLayer, true);
                    }

                    break;
            }
        }

        private void OnRatioSetupChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignored until a ratio viewer exists.
            if (ratioImageViewer == null)
            {
                return;
            }

            RatioSetup currentRatioSetup = sender as RatioSetup;
            if (currentRatioSetup == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "PaletteName":
                    ratioImageViewer.DisplaySetting.ColorSetup.Mode = QuickColorSetupMode.Palette;
                    ResetRatioImageDisplaySetting(currentRatioSetup);
                    break;
                case "SelectedColorMode":
                    // A user palette switches the color setup to Custom and range indicator
                    // switches it to Palette. Any other mode leaves the color setup unchanged.
                    if (currentRatioSetup.SelectedColorMode == ChannelColorModes.UserPalette)
                    {
                        ratioImageViewer.DisplaySetting.ColorSetup.Mode = QuickColorSetupMode.Custom;
                    }
                    else if (currentRatioSetup.SelectedColorMode == ChannelColorModes.RangeIndicator)
                    {
                        ratioImageViewer.DisplaySetting.ColorSetup.Mode = QuickColorSetupMode.Palette;
                    }

                    break;
                case "Color":
                    {
                        foreach (ChannelSetting cs in ratioImageViewer.DisplaySetting.Channels)
                        {
                            cs.Color = currentRatioSetup.Color;
                        }

                        break;
                    }

                case "SelectedMethod":
                case "SelectedReferenceIdChannel1":
                case "SelectedReferenceIdChannel2":
                case "SelectedBackgroundCorrection":
                case "BackgroundCorrectionChannel1":
                case "BackgroundCorrectionChannel2":
                case "SelectedRoiId":
                case "Multiplicator":
                case "OptionalThresholdChannel1":
                case "OptionalThresholdChannel2":
                    // Any change to a calculation parameter drops the creator's results and
                    // recomputes the current time point, when the ratio view is visible.
                    if (ratioImageCreator != null)
                    {
                        ratioImageCreator.Reset();
                    }

                    UpdateCurrentRatioImage();
                    break;
            }
        }

        private void OnDimensionViewAspectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The IsPlaying value of the sending aspect is copied to every other viewer's view
            // aspect. The sender itself is skipped, so the copies do not write back to it.
            if (e.PropertyName == "IsPlaying")
            {
                DimensionViewAspect dimensionViewAspect = sender as DimensionViewAspect;
                foreach (Image2dViewModel imageViewer in this.Image2dViewModels)
                {
                    if (imageViewer.ViewAspect != dimensionViewAspect)
                    {
                        imageViewer.ViewAspect.IsPlaying = dimensionViewAspect.IsPlaying;
                    }
                }
            }
        }

        private void RatioImageCalculationCompleted()
        {
            // Signals completion by raising a property-changed event under this name, which
            // outside listeners can watch for.
            this.OnPropertyChanged("RatioRecalculationFinished");
        }
    }
}
