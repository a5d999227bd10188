/*
 * Drives a dual-camera viewer with four views: three live views show one two-channel document
 * (channel 1 alone, channel 2 alone, both merged), and a fourth shows the per-pixel difference of
 * the two channels. Setting Data leads to a live or a snapped setup. That setup names the
 * channels, binds the three views to the document and starts a BackgroundWorker that subtracts the
 * channels. The completion handler then copies the resulting subblock into OutputImage. The active
 * viewer is the only source for synchronization: its property changes are copied to the other
 * views, and its DisplaySetting is cloned per channel or merged into theirs. StopListening and
 * StartListening bracket every change made here, so the copying does not trigger itself again.
 */
namespace Zenlelio.Micro.Devices.Cameras.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Reflection;
    using System.Windows;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Document;
    using CyriTix;
    using CyriTix.Primitives;
    using CyriTix.View;
    using CyriTix.ViewModels;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Processing.Primitives;
    using Zenlelio.Micro.Reflection;

    #region ...

    /// <summary>
    /// DataContext of an ImageDualLiveView control
    /// </summary>
    [DataContextEntry("ImageDualLiveViewModel")]
    public class ImageDualLiveViewModel : ViewerBase, IOperationModeSetting
    {
        #region  Member

        /// <summary>
        /// Shows only the first channel; UpdateLocalDisplaySetting gives it an unmerged clone of
        /// the active display setting with channel 0 selected.
        /// </summary>
        private ImageLiveViewModel liveView1 = new ImageLiveViewModel();
        /// <summary>
        /// Shows only the second channel, through an unmerged clone with channel 1 selected.
        /// </summary>
        private ImageLiveViewModel liveView2 = new ImageLiveViewModel();
        /// <summary>
        /// Shows both channels merged; it receives the active DisplaySetting instance itself, not a
        /// clone, so its setting and activeDisplaySetting are shared.
        /// </summary>
        private ImageLiveViewModel liveView3 = new ImageLiveViewModel();
        /// <summary>
        /// Shows outputImage, the channel difference; it is never added to liveViews and is handled
        /// by separate branches in each synchronization method.
        /// </summary>
        private Image2dViewModel outputView = new Image2dViewModel();
        /// <summary>
        /// Static, so one flag guards OnDocumentDataChanged across all instances while a live
        /// output update is being started.
        /// </summary>
        private static bool recursiveThreads;

        /// <summary>
        /// After initialization at most one of liveDocument and snapDocument is set: the live path
        /// clears snapDocument and the snap path sets LiveDocument to null.
        /// </summary>
        private LiveImageDocument liveDocument;
        private ImageDocument snapDocument;
        /// <summary>
        /// Source of all synchronization; it starts as LiveView3, and zoom, viewport, indices,
        /// operation mode and display settings are copied from it to the other views.
        /// </summary>
        private Image2dViewModel activeImageViewer;
        private ViewOperationModes currentViewOperationMode = ViewOperationModes.Zoom;
        /// <summary>
        /// Display setting of the active viewer, except when that viewer is outputView;
        /// SetActiveDisplaySetting then keeps the previous live view's setting.
        /// </summary>
        private DisplaySetting activeDisplaySetting;
        /// <summary>
        /// Cached output display setting that UpdateOutput applies to each new outputImage, so
        /// adjustments carry over when the document is replaced.
        /// </summary>
        private DisplaySetting outputDisplaySetting;
        /// <summary>
        /// The three live views in fixed order, rebuilt by UpdateInternalViews; outputView is never
        /// added.
        /// </summary>
        private Collection<Image2dViewModel> liveViews = new Collection<Image2dViewModel>();
        /// <summary>
        /// True by default, so zoom and viewport follow the active view from the start.
        /// </summary>
        private bool isSynchronized = true;
        private bool showChannel1;
        private bool showChannel2;
        private bool showMergedChannels;
        private bool showDifference;
        private bool isCalibrated;
        /// <summary>
        /// Camera names as read from the configuration, kept without suffix so the snap path can
        /// append its own suffix each time.
        /// </summary>
        private string rawCameraName;
        private string rawSlaveCameraName;
        private string cameraName;
        private string slaveCameraName;
        /// <summary>
        /// Handoff between threads: written by BackgroundWorker_DoWork on a worker thread and read
        /// by BackgroundWorker_RunWorkerCompleted, which publishes it only when it is not null.
        /// </summary>
        private ImageSubBlock outputSubBlock;


        // Fields for image calculation
        private ImageDocument outputImage = new ImageDocument();
        private Subtraction subtraction = new Subtraction();
        private BackgroundWorker backgroundWorker = new BackgroundWorker();
        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="ImageDualLiveViewModel"/> class.
        /// </summary>
        public ImageDualLiveViewModel()
            : base(false)
        {
            SetViewerSubType("DualLive");

            // Same normalization mode as the primitive subtraction in SubtractImagesPrimitive.
            this.subtraction.Normalization = NormalizeMode.Auto;

            // Attached here, then detached in OnDeactivated and re-attached in OnActivated.
            this.backgroundWorker.DoWork += this.BackgroundWorker_DoWork;
            this.backgroundWorker.RunWorkerCompleted += this.BackgroundWorker_RunWorkerCompleted;

            this.CurrentViewName = "ImageDualLiveViewModel";

            #region ...
            // Each view has a fixed channel assignment, so channel selection per view is disabled;
            // UpdateInternalViews repeats these settings after rebinding data.
            this.liveView1.IsChannelSelectionEnabled = false;
            this.outputView.IsChannelSelectionEnabled = false;
            this.liveView2.IsChannelSelectionEnabled = false;

            this.liveView1.SetCanShowNavigator(false);
            this.outputView.SetCanShowNavigator(false);
            this.liveView2.SetCanShowNavigator(false);
            #endregion
        }

        /// <summary>
        /// Replacing a view through this setter does not update liveViews; UpdateInternalViews
        /// rebuilds that list from these properties.
        /// </summary>
        public ImageLiveViewModel LiveView1
        {
            get
            {
                return this.liveView1;
            }

            set
            {
                this.liveView1 = value;
                this.OnPropertyChanged("LiveView1");
            }
        }
        public ImageLiveViewModel LiveView2
        {
            get
            {
                return this.liveView2;
            }

            set
            {
                this.liveView2 = value;
                this.OnPropertyChanged("LiveView2");
            }
        }

        public ImageLiveViewModel LiveView3
        {
            get
            {
                return this.liveView3;
            }

            set
            {
                this.liveView3 = value;
                this.OnPropertyChanged("LiveView3");
            }
        }

        public Image2dViewModel OutputView
        {
            get
            {
                return this.outputView;
            }

            set
            {
                this.outputView = value;
                this.OnPropertyChanged("OutputView");
            }
        }

        /// <summary>
        /// Display names bound by the view; set from the camera configuration in live mode and
        /// suffixed in snap mode.
        /// </summary>
        public string CameraName
        {
            get
            {
                return this.cameraName;
            }

            set
            {
                this.cameraName = value;
                this.OnPropertyChanged("CameraName");
            }
        }

        public string SlaveCameraName
        {
            get
            {
                return this.slaveCameraName;
            }

            set
            {
                this.slaveCameraName = value;
                this.OnPropertyChanged("SlaveCameraName");
            }
        }

        /// <summary>
        /// Raises no change notification and is read only by InitializeInternalDocuments to choose
        /// the name suffix, so it has to be set before the snapped document arrives.
        /// </summary>
        public bool IsCalibrated
        {
            get
            {
                return this.isCalibrated;
            }

            set
            {
                this.isCalibrated = value;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return this.isSynchronized;
            }

            set
            {
                this.isSynchronized = value;

                // Turning synchronization on pushes the active viewer's auto-zoom flag, zoom and
                // viewport to all other views at once, which requires activeImageViewer to be set;
                // turning it off only stops later copying.
                if (this.isSynchronized)
                {
                    this.SynchronizeProperty("IsAutoZoom");
                    this.SynchronizeProperty("Zoom");
                    this.SynchronizeViewport();
                }

                this.OnPropertyChanged("IsSynchronized");
            }
        }

        public Image2dViewModel ActiveImageViewer
        {
            get
            {
                return this.activeImageViewer;
            }
            set
            {
                // The outgoing viewer is unobserved first, so it no longer drives synchronization.
                this.StopListening(this.activeImageViewer);
                this.activeImageViewer = value;

                // When the new viewer has no ViewAspect the field is still replaced, but no
                // display setting, options registration, notification or listening follows.
                if (this.ActiveImageViewer.ViewAspect == null)
                {
                    return;
                }

                // SetActiveDisplaySetting ignores this call for outputView, so
                // activeDisplaySetting keeps the last live view's setting.
                this.SetActiveDisplaySetting(this.activeImageViewer.DisplaySetting);

                // Points the Dimensions, Player and Display option panels at the new viewer,
                // matching GetOptionsDataContext.
                this.OptionsDataContexts.RegisterDataContext("Dimensions", this.ActiveImageViewer);
                this.OptionsDataContexts.RegisterDataContext("Player", this.ActiveImageViewer);
                this.OptionsDataContexts.RegisterDataContext("Display", this.ActiveImageViewer);

                this.OnPropertyChanged("ActiveImageViewer");
                this.StartListening(this.activeImageViewer);
            }
        }

        public LiveImageDocument LiveDocument
        {
            get
            {
                return this.liveDocument;
            }

            set
            {
                // Only a real change restarts the background subtraction; storing null makes
                // TryToStartOutputUpdateLive return false at once.
                if (this.liveDocument != value)
                {
                    this.liveDocument = value;
                    this.TryToStartOutputUpdateLive();
                }
            }
        }

        public ImageDocument SnapDocument
        {
            get
            {
                return this.snapDocument;
            }

            set
            {
                // Unlike LiveDocument, every assignment, even of the same document, tries to start
                // a new subtraction.
                this.snapDocument = value;
                this.TryToStartOutputUpdate();
            }
        }

        public ImageDocument OutputImage
        {
            get
            {
                return this.outputImage;
            }

            set
            {
                // Assignment rebinds OutputView through UpdateOutput, which applies the cached
                // output display setting.
                this.outputImage = value;
                this.UpdateOutput();
            }
        }

        #region ...
        /// <summary>
        /// Visibility flags for the four panes; both initialization paths set all four to true.
        /// </summary>
        public bool ShowChannel1
        {
            get
            {
                return this.showChannel1;
            }

            set
            {
                this.showChannel1 = value;
                this.OnPropertyChanged("ShowChannel1");
            }
        }

        public bool ShowChannel2
        {
            get
            {
                return this.showChannel2;
            }

            set
            {
                this.showChannel2 = value;
                this.OnPropertyChanged("ShowChannel2");
            }
        }

        public bool ShowMergedChannels
        {
            get
            {
                return this.showMergedChannels;
            }

            set
            {
                this.showMergedChannels = value;
                this.OnPropertyChanged("ShowMergedChannels");
            }
        }

        public bool ShowDifference
        {
            get
            {
                return this.showDifference;
            }

            set
            {
                this.showDifference = value;
                this.OnPropertyChanged("ShowDifference");
            }
        }
        #endregion


        #region ...

        /// <summary>
        /// Checks whether this view supports the Document
        /// </summary>
        /// <param name="document">
        /// The given Document
        /// </param>
        /// <returns>
        /// The result of the check
        /// </returns>
        public static bool SupportsDocument(DocumentBase document)
        {
            // Accepts only an image document whose display setting lists at least two channels and
            // whose bounds are multi-channel; anything else, including null, yields false.
            ImageDocument imageDocument = document as ImageDocument;
            if (imageDocument == null)
            {
                return false;
            }

            if (imageDocument.Metadata.DisplaySetting.Channels.Count < 2)
            {
                return false;
            }

            if (imageDocument.Bounds.IsMultiChannel == false)
            {
                return false;
            }

            return true;
        }
        #endregion


        #region ...
        /// <summary>
        /// Delegates the current OperationMode to the DataViewModel
        /// </summary>
        /// <param name="operationMode">
        /// OperationMode to set
        /// </param>
        public void SetOperationMode(ViewOperationModes operationMode)
        {
            // Applied to the active viewer only; its OperationMode change then reaches the other
            // live views through SetCurrentOperationMode.
            if (ActiveImageViewer != null)
            {
                ActiveImageViewer.OperationMode = operationMode;
            }
        }
        #endregion


        #region ...
        protected override void OnDataChanged(object oldData, object newData)
        {
            base.OnDataChanged(oldData, newData);

            // Observation of the previous viewer and display setting is dropped before the views
            // are rebound to the new data.
            if (this.activeImageViewer != null)
            {
                this.StopListening(this.activeImageViewer);
            }

            if (this.activeDisplaySetting != null)
            {
                this.StopListening(this.activeDisplaySetting);
            }

            // A LiveImageDocument goes to the live setup and any other ImageDocument to the snap
            // setup; other data leaves the views bound as before, with listening already stopped.
            if (newData is LiveImageDocument)
            {
                this.InitializeInternalDocumentsLive(newData as LiveImageDocument);
            }
            else if (newData is ImageDocument)
            {
                this.InitializeInternalDocuments(newData as ImageDocument);
            }
        }

        protected override void OnDocumentDataChanged(SubsetBounds bounds, DataChangeHints hints)
        {
            base.OnDocumentDataChanged(bounds, hints);

            // A data change restarts the difference only when the live document is multi-channel
            // and the difference pane is shown; the flag stops a nested data-change callback
            // during the start from starting it again.
            if ((this.LiveDocument != null) &&
               this.LiveDocument.Bounds.IsMultiChannel &&
                this.showDifference &&
                !recursiveThreads)
            {
                recursiveThreads = true;
                this.TryToStartOutputUpdateLive();
                recursiveThreads = false;
            }
        }
        #endregion


        #region ...
        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            // Changes from the active viewer are forwarded, except a DisplaySetting change while
            // outputView is active, which is dropped so the live views' settings are not rebuilt
            // from the output image.
            if (sender == this.activeImageViewer)
            {
                if ((sender == this.outputView) &&
                   (e.PropertyName.Equals("DisplaySetting", StringComparison.Ordinal)))
                {
                    return;
                }

                this.OnActiveImageViewerPropertyChanged(e.PropertyName);

                return;
            }

            // A ModificationId change on the active display setting is merged into the channels of
            // the other live views.
            if ((sender == this.activeDisplaySetting) &&
               (e.PropertyName.Equals("ModificationId", StringComparison.Ordinal)))
            {
                this.SynchronizeDisplaySetting();
                return;
            }

            // A ShowRangeIndicator change rebuilds all three per-view settings instead.
            if ((sender == this.activeDisplaySetting) &&
               (e.PropertyName.Equals("ShowRangeIndicator", StringComparison.Ordinal)))
            {
                this.UpdateLocalDisplaySetting();
                return;
            }

            // The output view's setting is observed only after LiveDocument_PropertyChanged starts
            // listening to it; its first change stops listening again and rebuilds the local
            // settings, so each start gives one rebuild.
            if (sender == this.outputView.DisplaySetting)
            {
                this.StopListening(this.outputView.DisplaySetting);
                this.UpdateLocalDisplaySetting();
            }
        }


        /// <summary>
        /// Overridden to reactivate routed events when this Document or its View were activated
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();

            // Removing before adding keeps exactly one subscription, whether or not OnDeactivated
            // ran, since removing an absent handler does nothing.
            this.backgroundWorker.DoWork -= this.BackgroundWorker_DoWork;
            this.backgroundWorker.RunWorkerCompleted -= this.BackgroundWorker_RunWorkerCompleted;

            this.backgroundWorker.DoWork += this.BackgroundWorker_DoWork;
            this.backgroundWorker.RunWorkerCompleted += this.BackgroundWorker_RunWorkerCompleted;

            // Same remove-then-add pattern for observing the viewer and its display setting.
            this.StopListening();
            this.StartListening();
        }


        /// <summary>
        /// Overridden to deactivate routed events when this Document or its View were deactivated
        /// </summary>
        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            this.StopListening();

            if (this.liveDocument != null)
            {
                this.LiveDocument.PropertyChanged -= this.LiveDocument_PropertyChanged;
            }

            // With the handlers detached, a run still in progress at deactivation does not publish
            // its result here.
            this.backgroundWorker.DoWork -= this.BackgroundWorker_DoWork;
            this.backgroundWorker.RunWorkerCompleted -= this.BackgroundWorker_RunWorkerCompleted;
        }
        #endregion


        /// <summary>
        /// Disposes any disposable objects that this object holds strong references to
        /// </summary>
        /// <param name="disposing">
        /// <b>True</b> when disposing is happening, <b>false</b> when just being collected
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Always ensure that the base class is also notified
            base.Dispose(disposing);

            // Disconnect from all the reference counted and living objects we may have saved
            this.StopListening();

            // Call Dispose on all our disposable object members
            this.liveView1.Dispose();
            this.liveView2.Dispose();
            this.liveView3.Dispose();
            this.outputView.Dispose();
            this.outputImage.Dispose();
            this.subtraction.Dispose();
        }

        protected override object GetOptionsDataContext(string name)
        {
            // All three option panels share the active viewer as their data context; other names
            // go to the base class.
            if (name == "Dimensions")
            {
                return this.activeImageViewer;
            }
            if (name == "Display")
            {
                return this.activeImageViewer;
            }
            if (name == "Player")
            {
                return this.activeImageViewer;
            }

            return base.GetOptionsDataContext(name);
        }


        #region ...
        private static object[] InitializeArgumentsForBackgroundWorker(
            ImageAccessor image1,
            ImageAccessor image2)
        {
            // RunWorkerAsync accepts a single argument, so both accessors travel in an array whose
            // positions BackgroundWorker_DoWork reads back.
            object[] arguments = new object[2];
            arguments[0] = image1;
            arguments[1] = image2;

            return arguments;
        }


        private void InitializeInternalDocumentsLive(LiveImageDocument image)
        {
            // Set channel names
            CameraInstance camera = null;
            // A missing owner id leaves camera null, and both names then keep their previous
            // values.
            if (!ComponentId.IsNullOrEmpty(image.OwnerCameraId))
            {
                camera = CameraInstance.GetCameraInstance(image.OwnerCameraId);
            }

            if (camera != null && camera.Representative != null)
            {
                // The raw copy is kept for the snap path, which appends its suffix to it.
                this.rawCameraName = this.CameraName = camera.Representative.Configuration.Name;
            }

            if (camera != null && camera.SlaveRepresentative != null)
            {
                // Same for the slave representative; the slave name stays as before when it is
                // missing.
                this.rawSlaveCameraName = this.SlaveCameraName = camera.SlaveRepresentative.Configuration.Name;
            }

            // Goes through the property setter, which starts the first background subtraction if
            // the document changed.
            if (this.liveDocument != null)
            {
                this.liveDocument.PropertyChanged -= this.LiveDocument_PropertyChanged;
            }

            this.LiveDocument = image;
            // Subscribed on each live initialization; OnDeactivated removes it.
            this.LiveDocument.PropertyChanged += this.LiveDocument_PropertyChanged;
            // The field, not the property, is cleared, so no snap subtraction is started.
            this.snapDocument = null;

            this.UpdateInternalViews(true);

            this.ShowChannel1 = true;
            this.ShowChannel2 = true;
            this.ShowMergedChannels = true;
            this.ShowDifference = true;
        }


        private void InitializeInternalDocuments(ImageDocument image)
        {
            // Suffixes are appended to the raw names from the last live initialization; if none
            // ran, the raw names are null and string concatenation yields the suffix alone.
            if (this.isCalibrated)
            {
                this.CameraName = this.rawCameraName + " ...Calibrated";
                this.SlaveCameraName = this.rawSlaveCameraName + " ...Calibrated";
            }
            else
            {
                this.CameraName = this.rawCameraName + "  ...Snap";
                this.SlaveCameraName = this.rawSlaveCameraName + "  ...Snap";
            }

            // With LiveDocument null, later data changes skip the live subtraction in
            // OnDocumentDataChanged, while setting SnapDocument starts the snapped one.
            if (this.liveDocument != null)
            {
                this.liveDocument.PropertyChanged -= this.LiveDocument_PropertyChanged;
            }

            this.LiveDocument = null;
            this.SnapDocument = image;

            this.UpdateInternalViews(false);

            this.ShowChannel1 = true;
            this.ShowChannel2 = true;
            this.ShowMergedChannels = true;
            this.ShowDifference = true;
        }


        private void UpdateInternalViews(bool live)
        {
            this.StopListening(this.activeImageViewer);

            if (live)
            {
                // All three live views share one document and differ only by display setting.
                this.LiveView1.Data = this.liveDocument;
                this.LiveView2.Data = this.liveDocument;
                this.LiveView3.Data = this.liveDocument;
                // Scaling is copied so the difference image reports the same scaling as its
                // source.
                this.outputImage.Metadata.Scaling = (this.liveDocument).Metadata.Scaling;
            }
            else
            {
                this.LiveView1.Data = this.snapDocument;
                this.LiveView2.Data = this.snapDocument;
                this.LiveView3.Data = this.snapDocument;
                this.outputImage.Metadata.Scaling = this.snapDocument.Metadata.Scaling;
            }

            this.OutputView.Data = this.outputImage;

            #region Set names for localization and additional information for views
            this.LiveView1.CurrentViewName = "LiveView1";
            this.LiveView2.CurrentViewName = "LiveView2";
            this.LiveView3.CurrentViewName = "LiveView3";
            this.OutputView.CurrentViewName = "OutputView";
            #endregion

            #region ...
            this.LiveView1.IsChannelSelectionEnabled = false;
            this.LiveView2.IsChannelSelectionEnabled = false;
            this.OutputView.IsChannelSelectionEnabled = false;
            #endregion

            #region ...
            // Rebuilt on every call so the list matches the current view properties.
            this.liveViews.Clear();
            this.liveViews.Add(this.LiveView1);
            this.liveViews.Add(this.LiveView2);
            this.liveViews.Add(this.LiveView3);

            // The merged view becomes active only on first use; later calls keep whichever viewer
            // is active.
            if (this.ActiveImageViewer == null)
            {
                this.ActiveImageViewer = this.LiveView3;
            }
            #endregion

            // Needs activeDisplaySetting, which the ActiveImageViewer setter has set before;
            // channels 0 and 1 are then fitted, so the document needs at least two display
            // channels.
            this.InitializeLocalDisplaySetting();
            (this.activeDisplaySetting.Channels[0]).SetBestFit();
            (this.activeDisplaySetting.Channels[1]).SetBestFit();

            if (this.outputView != null)
            {
                (this.OutputView.DisplaySetting.Channels[0]).SetBestFit();
            }
        }


        #endregion


        #region Zoom und Display setting
        #region ...
        private void UpdateOutput()
        {
            // With a cached output setting, each new output image is shown with it; otherwise the
            // current image's own setting is cloned into the cache, and later results reuse that
            // clone.
            if ((this.outputDisplaySetting != null) && (this.outputImage != null))
            {
                this.outputImage.Metadata.DisplaySetting = this.outputDisplaySetting;
            }
            else
            {
                this.outputDisplaySetting = this.outputImage.Metadata.DisplaySetting.Clone();
            }

            this.outputImage.RecalculateBounds();
            // The output view's operation mode is read before Data is reassigned and written back
            // afterwards, so rebinding leaves the mode as it was.
            this.currentViewOperationMode = this.outputView.OperationMode;
            this.OutputView.Data = this.outputImage;
            this.outputView.OperationMode = this.currentViewOperationMode;
        }


        /// <summary>
        /// Stores DisplaySetting, but not from the Output-View
        /// </summary>
        private void SetActiveDisplaySetting(DisplaySetting displaySetting)
        {
            // The output view's setting is never stored; activeDisplaySetting keeps the last live
            // view's setting.
            if (this.activeImageViewer != this.outputView)
            {
                if (this.activeDisplaySetting != null)
                {
                    this.StopListening(this.activeDisplaySetting);
                }

                this.activeDisplaySetting = displaySetting;

                // A setting without exactly two channels is stored but not observed, so its
                // changes are not synchronized.
                if (this.activeDisplaySetting.Channels.Count != 2)
                {
                    return;
                }

                this.StartListening(this.activeDisplaySetting);
            }
        }


        private void InitializeLocalDisplaySetting()
        {
            this.UpdateLocalDisplaySetting();

            (this.activeDisplaySetting.Channels[0]).IsAutoApplyEnabled = true;
            (this.activeDisplaySetting.Channels[1]).IsAutoApplyEnabled = true;

            if (this.outputView != null)
            {
                (this.OutputView.DisplaySetting.Channels[0]).IsAutoApplyEnabled = true;
            }
        }


        /// <summary>
        /// Updates local DisplaySettings - new or changed
        /// <note>
        /// RaisePropertyChanged not supported
        /// </note>
        /// </summary>
        private void UpdateLocalDisplaySetting()
        {
            // Observation is paused so the assignments below do not come back through
            // OnObservedObjectPropertyChanged and recurse.
            this.StopListening();

            #region Anzeige der ersten Channels
            // Save a clone of the DisplaySetting
            var ds1 = this.activeDisplaySetting.Clone();
            // Example: with channels A and B in the active setting, LiveView1 gets a clone showing
            // only A and LiveView2 a clone showing only B.
            ds1.MergeChannels = false;
            ds1.SelectedChannel = ds1.Channels[0];
            this.LiveView1.DisplaySetting = ds1;
            #endregion

            #region Anzeige der zweiten Channels
            var ds2 = this.activeDisplaySetting.Clone();
            ds2.MergeChannels = false;
            ds2.SelectedChannel = ds2.Channels[1];
            this.LiveView2.DisplaySetting = ds2;
            #endregion

            #region merged
            // Not cloned: LiveView3 receives the active setting itself, which is switched in place
            // to merged with both channels selected.
            var ds3 = this.activeDisplaySetting;
            ds3.MergeChannels = true;
            ds3.Channels[0].IsSelected = true;
            ds3.Channels[1].IsSelected = true;
            this.LiveView3.DisplaySetting = ds3;
            #endregion

            #region Save the clone by reference too
            // The active viewer may have just received a clone, so its setting is read again; with
            // LiveView1 active, for example, activeDisplaySetting becomes ds1 and later edits are
            // observed on that clone.
            if (this.activeImageViewer != null && (this.activeImageViewer != this.outputView))
            {
                this.SetActiveDisplaySetting(this.activeImageViewer.DisplaySetting);
            }
            #endregion

            this.StartListening();
        }


        private void SetCurrentOutputDisplaySettings()
        {
            if (this.outputImage != null)
            {
                DisplaySetting tempDisplaySetting = this.outputImage.Metadata.DisplaySetting.Clone();
                this.outputDisplaySetting = tempDisplaySetting;

                (this.outputDisplaySetting.Channels[0]).SetBestFit();
            }
        }


        private void SetCurrentOperationMode()
        {
            // Copies the active viewer's mode to the other live views only; outputView keeps its
            // own mode unless it is the source.
            this.currentViewOperationMode = this.activeImageViewer.OperationMode;

            foreach (Image2dViewModel view in this.liveViews)
            {
                if (view != this.activeImageViewer)
                {
                    view.OperationMode = this.currentViewOperationMode;
                }
            }
        }


        private void SynchronizeProperty(string propertyName)
        {
            // Reflection lets one method serve every property name; the name has to be a public
            // property of the active viewer and of each target's runtime type, otherwise
            // GetProperty returns null and the next call throws.
            PropertyInfo property = this.activeImageViewer.GetType().GetProperty(propertyName);
            object value = property.GetValue(this.activeImageViewer, null);

            PropertyInfo property2;
            foreach (Image2dViewModel view in this.liveViews)
            {
                if (view != null && view != this.activeImageViewer)
                {
                    property2 = view.GetType().GetProperty(propertyName);
                    property2.SetValue(view, value, null);
                }
            }

            if (this.outputView != null && this.outputView != this.activeImageViewer)
            {
                PropertyInfo property3 = this.outputView.GetType().GetProperty(propertyName);
                property3.SetValue(this.outputView, value, null);
            }
        }


        private void SynchronizeViewport()
        {
            // Only the top-left corner of the active viewport is copied.
            Rect tmpRect1 = this.activeImageViewer.Viewport;
            Point ViewportOrigin1 = new Point(tmpRect1.Left, tmpRect1.Top);

            foreach (Image2dViewModel view in this.liveViews)
            {
                if (view != null && view != this.activeImageViewer)
                {
                    // A view is moved by one in X when its X or Y already matches, so the final
                    // assignment is a change and raises PropertyChanged; example: origin (10,20),
                    // target (10,35): X matches, so the origin goes to (11,20) and then to
                    // (10,35).
                    if (view.ViewportOrigin.X == ViewportOrigin1.X || view.ViewportOrigin.Y == ViewportOrigin1.Y)
                    {
                        // Set different values first to enforce PropertyChanged
                        view.ViewportOrigin = new Point(view.ViewportOrigin.X + 1, view.ViewportOrigin.Y);
                    }

                    view.ViewportOrigin = new Point(ViewportOrigin1.X, ViewportOrigin1.Y);

                    // A differing zoom copies zoom and auto-zoom to every view through
                    // SynchronizeProperty, not only to this one.
                    if (view.Zoom!=this.activeImageViewer.Zoom)
                    {
                        // Do zoom
                        this.SynchronizeProperty("Zoom");
                        this.SynchronizeProperty("IsAutoZoom");
                    }
                }
            }

            // The output view gets the same treatment whenever it is not the active one.
            if (this.activeImageViewer != this.outputView && this.outputView != null)
            {
                if (this.outputView.ViewportOrigin.X == ViewportOrigin1.X || this.outputView.ViewportOrigin.Y == ViewportOrigin1.Y)
                {
                    // Set different values first to enforce PropertyChanged
                    this.outputView.ViewportOrigin = new Point(this.outputView.ViewportOrigin.X + 1, this.outputView.ViewportOrigin.Y);
                }

                this.outputView.ViewportOrigin = new Point(ViewportOrigin1.X, ViewportOrigin1.Y);
                if (this.outputView.Zoom != this.activeImageViewer.Zoom)
                {
                    // Do zoom
                    this.SynchronizeProperty("IsAutoZoom");
                    this.SynchronizeProperty("Zoom");
                }
            }
        }


        /// <summary>
        /// Updates view bounds of all views except the active view.
        /// </summary>
        private void SynchronizeImageAccessorBounds()
        {
            // Only the start of each range is used, as the current index of that dimension.
            SubsetBounds bounds = this.activeImageViewer.ImageAccessorBounds;

            foreach (Image2dViewModel view in this.liveViews)
            {
                if (view != null && view != this.activeImageViewer)
                {
                    foreach (ImageDimensionRange range in bounds)
                    {
                        ImageDimension dimension = range.Dimension;
                        // X, Y and C are skipped, since they define the plane and the channel each
                        // view shows; other dimensions are copied when the target view has them.
                        if (dimension != ImageDimension.X &&
                            dimension != ImageDimension.Y &&
                            dimension != ImageDimension.C &&
                            view.ViewAspect.Dimensions.Contains(dimension.ToString()))
                        {
                            int newindex = range.Start;
                            // An index beyond the target's own size is skipped; example: start 7
                            // on a view whose size in that dimension is 5 leaves that view's index
                            // unchanged.
                            if (newindex < view.ImageDocumentBounds.GetSize(dimension))
                            {
                                view.ViewAspect.SetCurrentIndex(dimension, newindex);
                            }
                        }
                    }
                }
            }

            // Same index copy for the output view when it is not the source.
            if (this.outputView != null && this.activeImageViewer != this.outputView)
            {
                foreach (ImageDimensionRange range in bounds)
                {
                    ImageDimension dimension = range.Dimension;
                    if (dimension != ImageDimension.X &&
                        dimension != ImageDimension.Y &&
                        dimension != ImageDimension.C &&
                        this.outputView.ViewAspect.Dimensions.Contains(dimension.ToString()))
                    {
                        int newindex = range.Start;
                        if (newindex < this.outputView.ImageDocumentBounds.GetSize(dimension))
                        {
                            this.outputView.ViewAspect.SetCurrentIndex(dimension, newindex);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Merges both channels of the active DisplaySetting into the DisplaySettings of the other two-channel views.
        /// </summary>
        private void SynchronizeDisplaySetting()
        {
            if (this.activeDisplaySetting == null)
            {
                return;
            }

            this.StopListening();

            foreach (Image2dViewModel view in this.liveViews)
            {
                // Skips any view whose setting is the active instance itself, such as LiveView3
                // while it shares it, and any setting without exactly two channels; only channels
                // 0 and 1 are merged.
                if ((view.DisplaySetting != this.activeDisplaySetting) && (view.DisplaySetting.Channels.Count == 2))
                {
                    (view.DisplaySetting.Channels[0]).Merge(this.activeDisplaySetting.Channels[0], true, false);
                    (view.DisplaySetting.Channels[1]).Merge(this.activeDisplaySetting.Channels[1], true, false);
                }
            }

            this.StartListening();
        }


        /// <summary>
        /// Pairs the active viewer with its display setting; the setting is skipped while
        /// outputView is active, because activeDisplaySetting then belongs to a live view.
        /// </summary>
        private void StartListening()
        {
            this.StartListening(this.activeImageViewer);

            if (this.activeImageViewer != this.outputView)
            {
                this.StartListening(this.activeDisplaySetting);
            }
        }


        /// <summary>
        /// Counterpart of StartListening; the two are called around every change made here.
        /// </summary>
        private void StopListening()
        {
            this.StopListening(this.activeImageViewer);

            if (this.activeImageViewer != this.outputView)
            {
                this.StopListening(this.activeDisplaySetting);
            }
        }
        #endregion
        #endregion


        #region Event handlers
        #region ...
        private void LiveDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string propertyName = e.PropertyName;

            // Thumbnail and FramesPerSecond updates are ignored, as is every change while the
            // merged view is active; otherwise the output view's display setting is watched, so
            // its next change rebuilds the local settings.
            if (propertyName.Equals("Thumbnail", StringComparison.Ordinal) ||
               propertyName.Equals("FramesPerSecond", StringComparison.Ordinal) ||
               (this.activeImageViewer == this.LiveView3))
            {
                return;
            }

            this.StartListening(this.outputView.DisplaySetting);
        }


        private void OnActiveImageViewerPropertyChanged(string propertyName)
        {
            // A non-output viewer without exactly two display channels is detached and stays
            // unobserved until the active viewer is set again.
            if (this.activeImageViewer.DisplaySetting.Channels.Count != 2 && this.activeImageViewer != this.outputView)
            {
                this.StopListening(this.activeImageViewer);
                return;
            }

            switch (propertyName)
            {
                case "Viewport":
                    if (this.isSynchronized)
                    {
                        this.SynchronizeViewport();
                    }

                    break;

                case "Zoom":
                    // Zoom is propagated only from a viewer that reports IsActive, and auto-zoom
                    // is copied before the zoom value.
                    if (this.isSynchronized && this.activeImageViewer.IsActive)
                    {
                        this.SynchronizeProperty("IsAutoZoom");
                        this.SynchronizeProperty("Zoom");
                    }

                    break;

                // These three properties are copied even when IsSynchronized is false.
                case "IsAutoZoom":
                    this.SynchronizeProperty("IsAutoZoom");
                    break;

                case "AutoZoomFactor":
                    this.SynchronizeProperty("AutoZoomFactor");
                    break;

                case "IsRulerVisible":
                    this.SynchronizeProperty("IsRulerVisible");
                    break;

                case "OperationMode":
                    this.SetCurrentOperationMode();
                    break;

                case "DisplaySetting":
                    this.UpdateLocalDisplaySetting();
                    break;

                // New data in a live viewer rebuilds the per-view settings while the viewer is
                // unobserved; UpdateLocalDisplaySetting also toggles listening, and the viewer is
                // attached again explicitly afterwards.
                case "Data":
                    if (this.activeImageViewer != this.outputView)
                    {
                        this.StopListening(this.activeImageViewer);
                        this.UpdateLocalDisplaySetting();
                        this.StartListening(this.activeImageViewer);
                    }

                    break;

                // Both bounds changes copy the current indices of the non-plane dimensions to the
                // other views.
                case "ImageDocumentBounds":
                case "ImageAccessorBounds":
                    this.SynchronizeImageAccessorBounds();
                    break;
            }
        }
        #endregion
        #endregion


        #region Backgroundworker
        #region ...
        /// <summary>
        /// Try to start the background thread for image preparation of live images
        /// </summary>
        /// <returns>
        /// The success of initialization
        /// </returns>
        private bool TryToStartOutputUpdateLive()
        {
            if (this.liveDocument == null)
            {
                return false;
            }

            // While a run is busy the request is skipped, not queued, so under load some live
            // frames produce no difference and the output shows the last finished result.
            if (!this.backgroundWorker.IsBusy)
            {
                // Split2d has to yield exactly two accessors; any other count starts nothing and
                // returns false.
                ImageAccessorCollection accessors = this.LiveDocument.CreateAccessor().Split2d();

                if (accessors.Count != 2)
                {
                    return false;
                }

                object[] args = InitializeArgumentsForBackgroundWorker(accessors[0], accessors[1]);
                this.backgroundWorker.RunWorkerAsync(args);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Try to start the background thread for image preparation of snap images
        /// </summary>
        /// <returns>
        /// The success of initialization
        /// </returns>
        private bool TryToStartOutputUpdate()
        {
            if (this.SnapDocument == null)
            {
                return false;
            }

            if (!this.backgroundWorker.IsBusy)
            {
                // Same steps as the live path, applied to the snapped document.
                ImageAccessorCollection accessors = this.SnapDocument.CreateAccessor().Split2d();

                if (accessors.Count != 2)
                {
                    return false;
                }

                object[] args = InitializeArgumentsForBackgroundWorker(accessors[0], accessors[1]);
                this.backgroundWorker.RunWorkerAsync(args);
                return true;
            }

            return false;
        }


        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ImageAccessor input1 = null;
            ImageAccessor input2 = null;

            // Runs on a thread-pool thread; the accessors are unpacked by position as
            // InitializeArgumentsForBackgroundWorker packed them.
            object[] arguments = e.Argument as object[];
            if (arguments != null && arguments.Length >= 2)
            {
                input1 = arguments[0] as ImageAccessor;
                input2 = arguments[1] as ImageAccessor;
            }

            // A malformed argument is logged as a warning and the run ends without computing.
            if (input1 == null || input2 == null)
            {
                LocalEventLog.Instance.Add(new UserInformation(
                    UserInformationType.Warning,
                    Localizer.Instance.GetString("ImageDualLiveView_Worker", "The input image is not valid.")));
                return;
            }

            Stopwatch watch = new Stopwatch();
            watch.Start();

            bool primitiveSubtraction = true;
            // Cleared first so a subtraction that returns null leaves null, which the completed
            // handler treats as no new result.
            this.outputSubBlock = null;
            ImageAccessor newOutput = null;

            if (primitiveSubtraction)
            {
                // Only the first pixel subblock of each channel is subtracted, and the result is
                // handed over through the field rather than e.Result.
                this.outputSubBlock = this.SubtractImagesPrimitive(input1.FirstPixelSubBlock, input2.FirstPixelSubBlock);
            }
            else
            {
                newOutput = this.SubtractImages(input1, input2);
            }

            // Set new output subblock outside of backgroundworker thread later

            if ((newOutput != null) && (newOutput.GetSubBlocks().Count > 0))
            {
                this.outputSubBlock = newOutput.FirstPixelSubBlock;
            }

            watch.Stop();
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!this.backgroundWorker.IsBusy)
            {
                // Cancellation and exceptions from DoWork arrive here as e.Cancelled and e.Error
                // and are only logged.
                if (e.Cancelled == true)
                {
                    LocalEventLog.Instance.Add(new UserInformation(
                        UserInformationType.Warning,
                        Localizer.Instance.GetString("ImageDualLiveView_SubtractionCancelled", "Subtraction was canceled")));
                }
                else if (e.Error != null)
                {
                    LocalEventLog.Instance.Add(new UserInformation(
                        UserInformationType.Warning,
                        Localizer.Instance.GetString("ImageDualLiveView_SubtractionError", "An error occurred in subtraction.")));
                }
                else if (this.outputSubBlock != null)
                {
                    // A null OutputImage is replaced through the property, which also rebinds
                    // OutputView through UpdateOutput.
                    if (this.OutputImage == null)
                    {
                        this.OutputImage = new ImageDocument();
                    }

                    // The document's content is swapped in place: the previous subblock is removed
                    // and the bounds are recalculated for the new one.
                    this.OutputImage.SubBlocks.Clear();
                    this.OutputImage.SubBlocks.Add(this.outputSubBlock);
                    this.OutputImage.RecalculateBounds();

                    // Disconnect View to transfer
                    if (this.activeImageViewer == this.outputView)
                    {
                        // While outputView is active it is unobserved during RaiseDataChanged, so
                        // changes raised on it are not handled by
                        // OnActiveImageViewerPropertyChanged.
                        this.StopListening(this.activeImageViewer);
                    }

                    // Raise DataChanged to avoid confusing Preview display
                    this.OutputImage.RaiseDataChanged();

                    // Reconnect view
                    if (this.activeImageViewer == this.outputView)
                    {
                        this.StartListening(this.activeImageViewer);
                    }
                }
            }
        }
        #endregion
        #endregion


        #region Image calculation using function
        #region ...
        /// <summary>
        /// Subtract input1 from input2
        /// </summary>
        /// <param name="input1ImageAccessor">
        /// The first input
        /// </param>
        /// <param name="input2ImageAccessor">
        /// The second input
        /// </param>
        /// <returns>
        /// The result of this method
        /// </returns>
        private ImageAccessor SubtractImages(
            ImageAccessor input1ImageAccessor,
            ImageAccessor input2ImageAccessor)
        {
            this.subtraction.IsJobmanagerVisible = false;
            this.subtraction.Input = input1ImageAccessor;
            this.subtraction.Input2 = input2ImageAccessor;

            ImageAccessor outputImageAccessor = ImageAccessor.CreateStandaloneInstance(input1ImageAccessor);
            this.subtraction.Output = outputImageAccessor;

            ////After setting up all the inputs,outputs and parameters, this function is executed.
            try
            {
                this.subtraction.Execute();
            }
            catch (Exception)
            {
                LocalEventLog.Instance.Add(new UserInformation(
                    UserInformationType.Warning,
                    Localizer.Instance.GetString("ImageDualLiveView_SubtractionException", "An exception occurred in subtraction!")));

                return null;
            }

            CompletionStatus status = this.subtraction.CompletionStatus;
            if (status == CompletionStatus.ErrorOccurred)
            {
                LocalEventLog.Instance.Add(new UserInformation(
                    UserInformationType.Warning,
                    Localizer.Instance.GetString("ImageDualLiveView_SubtractionStatusError", "An error occurred in subtraction!")));

                return null;
            }

            this.subtraction.Output = null;
            return outputImageAccessor;
        }


        /// <summary>
        /// Subtract input1 from input2
        /// </summary>
        /// <param name="input1ImageAccessor">
        /// The first input
        /// </param>
        /// <param name="input2ImageAccessor">
        /// The second input
        /// </param>
        /// <returns>
        /// The result of this method
        /// </returns>
        private ImageAccessor SubtractImagesPrimitive(ImageAccessor input1ImageAccessor, ImageAccessor input2ImageAccessor)
        {
            using (Image2d image2d1 = new Image2d())
            using (Image2d image2d2 = new Image2d())
            {
                using (Image2d image2dOut = new Image2d())
                {
                    image2d1.InitializeFrom(input1ImageAccessor, default(Int32Rect), default(Image2dBorder), Image2dInitializeModes.CopyContent, input1ImageAccessor.PixelType, -1);
                    image2d2.InitializeFrom(input2ImageAccessor, default(Int32Rect), default(Image2dBorder), Image2dInitializeModes.CopyContent, input2ImageAccessor.PixelType, -1);
                    image2dOut.InitializeFrom(image2d1, Image2dInitializeModes.Extent);

                    DyadicArithmetic2d dyadicArithmetic2d = new DyadicArithmetic2d();
                    dyadicArithmetic2d.Operation = DyadicArithmeticMode.Subtraction;
                    dyadicArithmetic2d.Normalization = NormalizeMode.Auto;

                    dyadicArithmetic2d.Input = image2d1;
                    dyadicArithmetic2d.Input2 = image2d2;
                    dyadicArithmetic2d.Output = image2dOut;

                    dyadicArithmetic2d.Execute();

                    ImageAccessor outputImageAccessor = ImageAccessor.CreateStandaloneInstance(input1ImageAccessor);
                    image2dOut.CopyPixelsTo(outputImageAccessor);

                    return outputImageAccessor;
                }
            }
        }


        /// <summary>
        /// Returns the subtraction of two subblocks or null
        /// </summary>
        /// <param name="input1SubBlock">
        /// First operand, the image to subtract from
        /// </param>
        /// <param name="input2SubBlock">
        /// Second operand, the image to subtract
        /// </param>
        /// <returns>
        /// The subtraction result
        /// </returns>
        private ImageSubBlock SubtractImagesPrimitive(
            ImageSubBlock input1SubBlock,
            ImageSubBlock input2SubBlock)
        {
            // Either input missing yields null, so no new output is published.
            if (input1SubBlock == null || input2SubBlock == null)
            {
                return null;
            }

            // Create primitive images for the inputs
            using (Image2d image2d1 = new Image2d())
            using (Image2d image2d2 = new Image2d())
            // Create primitive image for the output
            using (Image2d image2dOut = new Image2d())
            // Create primitive image to hold the converted component type
            using (Image2d image2dConverted = new Image2d())
            {
                // Initialize the input objects
                image2d1.InitializeFrom(input1SubBlock, default(Int32Rect), default(Image2dBorder), true);
                image2d2.InitializeFrom(input2SubBlock, default(Int32Rect), default(Image2dBorder), true);

                // Store the result pixel type
                PixelType resultPixelType = image2d1.PixelType.GetComponentPixelType();
                int resultBitCount = image2d1.PixelType.GetComponentBitCount();

                // Check whether the inputs have a different size
                bool differentInputSizes = false;
                // The output takes the larger width and height; example: widths 1024 and 1000 give
                // 1024 and mark the sizes as different.
                int outputWith = image2d1.TotalWidth;
                if (outputWith != image2d2.TotalWidth)
                {
                    outputWith = Math.Max(outputWith, image2d2.TotalWidth);
                    differentInputSizes = true;
                }

                int outputHeight = image2d1.TotalHeight;
                if (outputHeight != image2d2.TotalHeight)
                {
                    outputHeight = Math.Max(outputHeight, image2d2.TotalHeight);
                    differentInputSizes = true;
                }

                // Initialize output to the size of the maximum input
                image2dOut.Initialize(
                    outputWith,
                    outputHeight,
                    resultPixelType);

                // If an input is smaller than the output, it has to be cleared already at this place,
                // because the result will be wrong otherwise
                if (differentInputSizes)
                {
                    // Prepare output to receive result of subtraction
                    int mediumValue = (int)resultPixelType.GetMaxValue() / 2;
                    // Example: if GetMaxValue returns 255, the fill value is 127 because of
                    // integer division.
                    image2dOut.Clear(mediumValue);
                }

                // Must the pixel type be converted before subtraction?
                bool mustConvertToSameType = image2d1.PixelType != resultPixelType;

                // Convert pixel type before subtraction
                if (mustConvertToSameType)
                {
                    // Since the original image is not modifyable, we have to store the result in another image
                    image2dConverted.Initialize(
                        image2d1.TotalWidth,
                        image2d1.TotalHeight,
                        resultPixelType);

                    // Call the change pixel type primitive
                    ChangePixelType2d changePixelType2d = new ChangePixelType2d();
                    // The first input is converted to its component pixel type, which is also the
                    // output's type, before the subtraction.
                    changePixelType2d.PixelType = resultPixelType;
                    changePixelType2d.Execute(image2d1, image2dConverted);
                }

                // Set up subtraction primitive with converted or original first input image
                DyadicArithmetic2d dyadicArithmetic2d = new DyadicArithmetic2d();
                dyadicArithmetic2d.Operation = DyadicArithmeticMode.Subtraction;
                dyadicArithmetic2d.Normalization = NormalizeMode.Auto;

                // Set first input, converted or original
                if (mustConvertToSameType)
                {
                    dyadicArithmetic2d.Input = image2dConverted;
                }
                else
                {
                    dyadicArithmetic2d.Input = image2d1;
                }

                // Second input
                dyadicArithmetic2d.Input2 = image2d2;

                // Output
                dyadicArithmetic2d.Output = image2dOut;

                // Execute algorithm
                dyadicArithmetic2d.Execute();

                // Create new subblock with processed content
                ImageSubBlock outSubBlock = new ImageSubBlock();
                // The new subblock takes the output's pixel type and size and is filled from
                // image2dOut before the Image2d objects are disposed at the end of the using
                // block.
                outSubBlock.Initialize(image2dOut.PixelType, image2dOut.TotalWidth, image2dOut.TotalHeight);
                image2dOut.CopyPixelsToSubBlock(outSubBlock, default(Int32Rect));

                return outSubBlock;
            }
        }
        #endregion
        #endregion
    }
    #endregion
}
