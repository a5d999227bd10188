/*
 * Keeps a large panorama canvas in step with the microscope. Opening the view builds a
 * PanoramaDocument, sized from the stage travel range or from the saved image bounds, and a
 * PanoramaLayersViewModel whose live layer holds one navigator graphic and whose images layer
 * holds the acquired tiles. Changes on the owning experiment view model drive the navigator:
 * starting live or continuous binds its image to the current acquisition document, stopping them
 * falls back to the camera frame size, and stage position events move it. A tile acquisition runs
 * as the owner's experiment, and UpdateTileImage copies the growing experiment document into one
 * tile graphic at a time; finished tiles share a single display setting. Selecting the navigator
 * or a tile swaps the panorama document's display setting between the live and tile settings, and
 * closing saves the tiles, deletes the experiment files and releases devices, timer, document and
 * overlay.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.Text;
    using System.Windows;
    using System.Windows.Threading;
    using Zenlelio.Micro.Interfaces;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Controls;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Devices.Mtb;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Document;
    using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
    using Zenlelio.Micro.Graphics;
    using CyriTix;
    using CyriTix.View;
    using CyriTix.ViewModels;
    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.Utilities;
    using Zenlelio.Micro.ViewModels;
    using DocumentContainer = global::Zenlelio.Micro.Application.DocumentContainer;

    /// <summary>
    /// A view containing the image of the current camera.
    /// </summary>
    public class PanoramaViewModel : SetupViewModelBase
    {
        #region Constants and Fields

        /// <summary>
        /// Section name in the initialization settings store under which the four image bounds are
        /// loaded at construction and written back on application exit; it is also assigned as the
        /// panorama document's Name.
        /// </summary>
        private const string PanoramaInitializationSectionName = "Panorama";

        /// <summary>
        /// Fallback canvas extent for hand-positioned work; LoadInitializationSettings passes these
        /// as defaults, so they only take effect when the settings store holds no saved value.
        /// </summary>
        private const double DefaultMinImageBoundsX = 0;
        private const double DefaultMaxImageBoundsX = 75000;
        private const double DefaultMinImageBoundsY = 0;
        private const double DefaultMaxImageBoundsY = 50000;

        /// <summary>
        /// Prefix for tile graphic names; the running tileImageIndex is appended, so the first tile
        /// of a session is named TileImage-0 and the next TileImage-1.
        /// </summary>
        private const string TileImageGraphicsName = "TileImage";

        private static readonly Diagnostics.ILog2 Log = Diagnostics.Log4NetWrapper.GetLogger(typeof(PanoramaViewModel));

        /// <summary>
        /// Applied to every Image2dViewModel created here, for the live navigator and for each
        /// tile, and pushed to all existing graphics when the property changes.
        /// </summary>
        private bool isInterpolationEnabled = true;

        /// <summary>
        /// The same object as OwnerViewModel, kept with its concrete type so live, continuous and
        /// experiment calls need no cast.
        /// </summary>
        private TransactedExperimentViewModel transactedExperimentViewModel;

        /// <summary>
        /// Built anew on every open and set to null only after the document container has closed,
        /// so it can be null between sessions.
        /// </summary>
        private PanoramaLayersViewModel overlay;

        /// <summary>
        /// Exists only between InitializeLiveNavigator and ClosePanoramaView; several handlers
        /// check it for null before touching it.
        /// </summary>
        private TileImageGraphics liveNavigator;

        private bool isPanoramaViewOpen;

        /// <summary>
        /// Replaced on each open; both are disposed and set to null in
        /// PanoramaDocumentContainer_Closed.
        /// </summary>
        private PanoramaDocument panoramaDocument;
        private DocumentContainer panoramaDocumentContainer;
        /// <summary>
        /// The objective changer is looked up once and the stage is created once in
        /// InitializeDevices; both references survive closing and are reused on the next open.
        /// </summary>
        private ObjectiveChanger objectiveChanger;
        private Stage stage;
        /// <summary>
        /// True only for an alive motorized or coded stage, as set by DetermineStagePositioning;
        /// decides whether tiles and the navigator follow the stage or the mouse.
        /// </summary>
        private bool isStagePositionEnabled;
        /// <summary>
        /// Reference values for the movement threshold in Stage_PropertyChanged; each axis is
        /// updated only when that axis itself moved far enough.
        /// </summary>
        private double lastStagePositionX;
        private double lastStagePositionY;

        /// <summary>
        /// The live setting is taken from the live image view model; the tile setting is one object
        /// shared by all finished tiles of a session and is reset to null on each open.
        /// </summary>
        private DisplaySetting liveImageDisplaySetting;
        private DisplaySetting tileImagesDisplaySetting;
        /// <summary>
        /// Remembers which tile's metadata was last copied into the panorama document, so selecting
        /// the same tile again skips that copy.
        /// </summary>
        private ImageGraphics lastSelectedImageGraphics;

        /// <summary>
        /// Starts as a default-constructed dimension and is replaced only by UpdateTileDimension;
        /// both tile placement and the continuous-mode navigator size read it.
        /// </summary>
        private TileDimension tileDimension = new TileDimension();
        private string invalidSettingsWarning = string.Empty;
        private string invalidSettingsDetails = string.Empty;

        /// <summary>
        /// These fields are written directly by LoadInitializationSettings, bypassing the clamping
        /// in the property setters.
        /// </summary>
        private double minImageBoundsX;
        private double maxImageBoundsX = DefaultMaxImageBoundsX;
        private double minImageBoundsY;
        private double maxImageBoundsY = DefaultMaxImageBoundsY;
        /// <summary>
        /// currentTileImageGraphics being null tells UpdateTileImage to start a new tile;
        /// tileImageIndex counts finished tiles; currentSubBlocksCount counts the subblocks already
        /// held by the current tile.
        /// </summary>
        private bool isImageAcquisitionRunning;
        private TileImageGraphics currentTileImageGraphics;
        private int tileImageIndex;
        private int currentSubBlocksCount;

        private string imageAcquisitionInformation;

        /// <summary>
        /// Set by RememberLiveRunning just before a tile acquisition and consumed once by
        /// RestoreLiveRunning when the experiment ends.
        /// </summary>
        private bool restartLive;

        /// <summary>
        /// The animation is created lazily on first use; isMetadataInitialized is cleared by every
        /// ReinitializeLiveImage so that the next live data change copies metadata exactly once.
        /// </summary>
        private TileImageAnimation tileImageAnimation;
        private bool isMetadataInitialized;

        /// <summary>
        /// Experiment file names of finished tiles, deleted when the view closes; created on the
        /// first open and cleared on later opens.
        /// </summary>
        private List<string> tileImageFilesToDelete;

        /// <summary>
        /// Created lazily by StartUpdateViewportTimer and released in ClosePanoramaView.
        /// </summary>
        private DispatcherTimer updateMinimumViewportTimer;

        /// <summary>
        /// The imaging device whose property changes are listened to; it is changed only through
        /// ReinitializeCurrentLiveImagingDevice and UninitializeCurrentLiveImagingDevice, which
        /// keep StartListening and StopListening paired.
        /// </summary>
        private ImagingDevice currentLiveImagingDevice;

        /// <summary>
        /// Second result of the tile camera calculation in UpdateTileDimension; it feeds the
        /// invalid settings warnings.
        /// </summary>
        private bool hasInvalidImagingDevice;

        /// <summary>
        /// Stays Manual until DetermineStagePositioning runs, so StageMotorizationInfo reads Manual
        /// before any stage has been examined.
        /// </summary>
        private DeviceConfiguration.MotorizationMode stageMotorizationMode = DeviceConfiguration.MotorizationMode.Manual;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PanoramaViewModel"/> class.
        /// </summary>
        /// <param name="owner">The owning view model.</param>
        public PanoramaViewModel(TransactedExperimentViewModel owner)
        {
            // Checked before anything else, so a null owner fails before any global event
            // subscription is made.
            if (owner == null)
            {
                throw new System.ArgumentNullException("owner");
            }

            this.transactedExperimentViewModel = owner;

            // IsFeatureAvailable, CoerceSetupActivation and Licensor_PropertyChanged read the
            // owner back through OwnerViewModel.
            this.OwnerViewModel = owner;

            // Runs before any subscription, so the bounds are in place when the first open reads
            // them; no change notifications are raised for these values.
            this.LoadInitializationSettings();

            // Application exit persists the bounds, options and licensor changes are forwarded as
            // property notifications, and added experiment image documents rebind the live
            // navigator.
            ApplicationContext.Current.BeginExit += this.Application_BeginExit;

            Options.Instance.PropertyChanged += this.Options_PropertyChanged;
            ZENLicensor.Instance.PropertyChanged += this.Licensor_PropertyChanged;

            owner.ExperimentImageDocuments.CollectionChanged += this.ExperimentImageDocuments_CollectionChanged;
        }

        /// <summary>
        /// Fired when the viewport of the panorama image view should be moved to the specified position.
        /// </summary>
        public event EventHandler<MoveViewportEventArgs> MoveViewportRequested;

        /// <summary>
        /// Fired when some image graphics have been changed and need to be rendered again.
        /// </summary>
        public event EventHandler<ImageGraphicsRenderingEventArgs> ImageGraphicsRenderingRequested;

        /// <summary>
        /// Fired when the live navigator position has changed.
        /// </summary>
        internal event EventHandler<NavigatorPositionEventArgs> LiveNavigatorPositionChanged;

        /// <summary>
        /// Fired when the histogram of the live image needs to be updated.
        /// </summary>
        internal event EventHandler<EventArgs> LiveImageHistogramUpdateRequested;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the setup.
        /// </summary>
        public new PanoramaSetup Setup
        {
            // The base stores a general setup; assigning a setup that is not a PanoramaSetup makes
            // this getter throw InvalidCastException.
            get { return (PanoramaSetup)base.Setup; }
            set { base.Setup = value; }
        }

        /// <summary>
        /// Gets the information string which shows the number of tile images.
        /// </summary>
        public override string Information
        {
            get
            {
                // Counts the elements of the images layer; one tile selects the singular text,
                // while zero or several, for example 3, select the plural text.
                if (this.IsPanoramaViewOpen)
                {
                    int tileImageCount = this.Overlay.ImagesLayer.Elements.Count;
                    return tileImageCount == 1
                               ? Localizer.Instance.GetStringFormat("PanoramaViewModel_InfoTileImagesSingular", "{0} Tile Image", PropertyConverter.GetInvariantStringFromInt32(tileImageCount))
                               : Localizer.Instance.GetStringFormat("PanoramaViewModel_InfoTileImagesPlural", "{0} Tile Images", PropertyConverter.GetInvariantStringFromInt32(tileImageCount));
                }
                else
                {
                    return Localizer.Instance.GetString("PanoramaViewModel_InfoNotStarted", "Not Started");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the panorama image is interpolated at all zoom and resolution settings.
        /// </summary>
        public bool IsInterpolationEnabled
        {
            get
            {
                return this.isInterpolationEnabled;
            }

            set
            {
                // The new value is stored first because UpdateInterpolationOfAllImageGraphics
                // reads it back through the property.
                if (this.isInterpolationEnabled != value)
                {
                    this.isInterpolationEnabled = value;
                    this.UpdateInterpolationOfAllImageGraphics();
                    this.OnPropertyChanged("IsInterpolationEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the information title of Panorama should be shown.
        /// </summary>
        public bool ShowPanoramaViewInfoTitle
        {
            get
            {
                // Passes straight through to AcquisitionOptions; the change notification does not
                // come from this setter but from Options_PropertyChanged.
                return AcquisitionOptions.ShowPanoramaViewInfoTitle;
            }

            set
            {
                AcquisitionOptions.ShowPanoramaViewInfoTitle = value;
            }
        }

        /// <summary>
        /// Gets the panorama devices and layers.
        /// </summary>
        public PanoramaLayersViewModel Overlay
        {
            get
            {
                return this.overlay;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Panorama view is visible in the Document Container Area.
        /// </summary>
        public bool IsPanoramaViewOpen
        {
            get
            {
                return this.isPanoramaViewOpen;
            }

            private set
            {
                if (this.isPanoramaViewOpen != value)
                {
                    this.isPanoramaViewOpen = value;
                    this.OnPropertyChanged("IsPanoramaViewOpen");
                    // Information is raised too because its text switches between the tile count
                    // and the not-started text on this flag.
                    this.OnPropertyChanged("Information");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether to use stage positions for tile images and the live navigator.
        /// If false, the live navigator can be moved with the mouse.
        /// </summary>
        public bool IsStagePositionEnabled
        {
            get
            {
                return this.isStagePositionEnabled;
            }

            private set
            {
                if (this.isStagePositionEnabled != value)
                {
                    this.isStagePositionEnabled = value;
                    this.OnPropertyChanged("IsStagePositionEnabled");
                }
            }
        }

        /// <summary>
        /// Gets the locatized information about the stage motorization.
        /// </summary>
        public string StageMotorizationInfo
        {
            get
            {
                // Any motorization value not listed here yields an empty string.
                switch (this.stageMotorizationMode)
                {
                    case DeviceConfiguration.MotorizationMode.None:
                        return Localizer.Instance.GetString("PanoramaViewModel_StageMotorizationNone", "None");
                    case DeviceConfiguration.MotorizationMode.Manual:
                        return Localizer.Instance.GetString("PanoramaViewModel_StageMotorizationManual", "Manual");
                    case DeviceConfiguration.MotorizationMode.Coded:
                        return Localizer.Instance.GetString("PanoramaViewModel_StageMotorizationCoded", "Coded");
                    case DeviceConfiguration.MotorizationMode.Motorized:
                        return Localizer.Instance.GetString("PanoramaViewModel_StageMotorizationMotorized", "Motorized");
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the tile dimension which is determined by the active imaging devices and track settings.
        /// The value is updated via the UpdateTileDimension method.
        /// </summary>
        public TileDimension TileDimension
        {
            get
            {
                return this.tileDimension;
            }

            private set
            {
                // Uses Equals rather than reference comparison, so a recalculated dimension with
                // the same values raises no notification and writes no log entry.
                if (!this.tileDimension.Equals(value))
                {
                    this.tileDimension = value;

                    Log.DebugFormat("TileDimension value set to '{0}'.", this.tileDimension);

                    this.OnPropertyChanged("TileDimension");
                }
            }
        }

        /// <summary>
        /// Gets a string describing warnings about invalid settings.
        /// The value is updated via the UpdateInvalidSettingsWarnings method.
        /// </summary>
        public string InvalidSettingsWarning
        {
            get
            {
                return this.invalidSettingsWarning;
            }

            private set
            {
                if (this.invalidSettingsWarning != value)
                {
                    this.invalidSettingsWarning = value;
                    this.OnPropertyChanged("InvalidSettingsWarning");
                }
            }
        }

        /// <summary>
        /// Gets a string describing the details of warnings about invalid settings.
        /// The value is updated via the UpdateInvalidSettingsWarnings method.
        /// </summary>
        public string InvalidSettingsDetails
        {
            get
            {
                return this.invalidSettingsDetails;
            }

            private set
            {
                if (this.invalidSettingsDetails != value)
                {
                    this.invalidSettingsDetails = value;
                    this.OnPropertyChanged("InvalidSettingsDetails");
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum image bounds in x direction.
        /// </summary>
        public double MinImageBoundsX
        {
            get
            {
                return this.minImageBoundsX;
            }

            set
            {
                // Clamped against the maximum: with MaxImageBoundsX at 75000, setting 80000 stores
                // 75000; if 75000 was already stored, no notification is raised because the stored
                // value did not change.
                if (this.minImageBoundsX != value)
                {
                    double oldValue = this.minImageBoundsX;
                    this.minImageBoundsX = value;
                    if (this.minImageBoundsX > this.MaxImageBoundsX)
                    {
                        this.minImageBoundsX = this.MaxImageBoundsX;
                    }

                    if (this.minImageBoundsX != oldValue)
                    {
                        this.OnPropertyChanged("MinImageBoundsX");
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum image bounds in x direction.
        /// </summary>
        public double MaxImageBoundsX
        {
            get
            {
                return this.maxImageBoundsX;
            }

            set
            {
                if (this.maxImageBoundsX != value)
                {
                    // Clamped against the minimum: with MinImageBoundsX at 1000, setting 500
                    // stores 1000. Raising the maximum first and then the minimum avoids such
                    // clamping when both move up.
                    double oldValue = this.maxImageBoundsX;
                    this.maxImageBoundsX = value;
                    if (this.maxImageBoundsX < this.MinImageBoundsX)
                    {
                        this.maxImageBoundsX = this.MinImageBoundsX;
                    }

                    if (this.maxImageBoundsX != oldValue)
                    {
                        this.OnPropertyChanged("MaxImageBoundsX");
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum image bounds in y direction.
        /// </summary>
        public double MinImageBoundsY
        {
            get
            {
                return this.minImageBoundsY;
            }

            set
            {
                // Same clamping rule as MinImageBoundsX, applied against MaxImageBoundsY.
                if (this.minImageBoundsY != value)
                {
                    double oldValue = this.minImageBoundsY;
                    this.minImageBoundsY = value;
                    if (this.minImageBoundsY > this.MaxImageBoundsY)
                    {
                        this.minImageBoundsY = this.MaxImageBoundsY;
                    }

                    if (this.minImageBoundsY != oldValue)
                    {
                        this.OnPropertyChanged("MinImageBoundsY");
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum image bounds in y direction.
        /// </summary>
        public double MaxImageBoundsY
        {
            get
            {
                return this.maxImageBoundsY;
            }

            set
            {
                // Same clamping rule as MaxImageBoundsX, applied against MinImageBoundsY.
                if (this.maxImageBoundsY != value)
                {
                    double oldValue = this.maxImageBoundsY;
                    this.maxImageBoundsY = value;
                    if (this.maxImageBoundsY < this.MinImageBoundsY)
                    {
                        this.maxImageBoundsY = this.MinImageBoundsY;
                    }

                    if (this.maxImageBoundsY != oldValue)
                    {
                        this.OnPropertyChanged("MaxImageBoundsY");
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether an image acquisition is running.
        /// The OwnerViewModel's IsExperimentRunning property only tells that
        /// the Panorama Experiment is running, not that a tile image acquisition is running.
        /// </summary>
        public bool IsImageAcquisitionRunning
        {
            get
            {
                return this.isImageAcquisitionRunning;
            }

            private set
            {
                // Set true in StartTileImageAcquisition and cleared when the owner reports that
                // the experiment stopped, on TriggerCleanup, or when the start fails.
                if (this.isImageAcquisitionRunning != value)
                {
                    this.isImageAcquisitionRunning = value;
                    this.OnPropertyChanged("IsImageAcquisitionRunning");
                }
            }
        }

        /// <summary>
        /// Gets the information about the current running tile image acquisition.
        /// </summary>
        public string ImageAcquisitionInformation
        {
            get
            {
                return this.imageAcquisitionInformation;
            }

            private set
            {
                if (this.imageAcquisitionInformation != value)
                {
                    this.imageAcquisitionInformation = value;
                    this.OnPropertyChanged("ImageAcquisitionInformation");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the tools panel is activated or visible.
        /// </summary>
        public override bool IsLicenseAvailable
        {
            get
            {
                // Reads the licensor on every access; Licensor_PropertyChanged raises the matching
                // notification when the license flag changes.
                return ZENLicensor.Instance.IsEnabledPanorama;
            }
        }

        /// <summary>
        /// Gets a value indicating whether panorama is available.
        /// </summary>
        public bool IsFeatureAvailable
        {
            get
            {
                // Requires both the panorama license and the owner's IsPanoramaAvailable; owner
                // changes reach the UI through the IsPanoramaAvailable case in
                // OwnerViewModel_PropertyChanged.
                return ZENLicensor.Instance.IsEnabledPanorama && (this.OwnerViewModel as TransactedExperimentViewModel).IsPanoramaAvailable;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the panorama view can be displayed.
        /// This is the case when the panorama license is activated and
        /// the Panorama dimension enabled.
        /// </summary>
        public bool IsToolWindowAvailable
        {
            get
            {
                // Notifications for this combined value are raised from OnPropertyChanged on
                // IsActivated, from the owner's IsPanoramaAvailable change and from the licensor
                // handler.
                return this.IsActivated && this.IsFeatureAvailable;
            }
        }

        /// <summary>
        /// Gets the live navigator if the view is open, else null.
        /// </summary>
        internal TileImageGraphics LiveNavigator
        {
            get
            {
                return this.liveNavigator;
            }
        }

        /// <summary>
        /// Created on first use with a callback that raises ImageGraphicsRenderingRequested for
        /// each animated graphic.
        /// </summary>
        private TileImageAnimation TileImageAnimation
        {
            get
            {
                if (this.tileImageAnimation == null)
                {
                    this.tileImageAnimation = new TileImageAnimation(this.OnImageGraphicsRenderingRequested);
                }

                return this.tileImageAnimation;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Hides the Panorama view information title and asks the user for deactivation if needed.
        /// </summary>
        public void HidePanoramaViewInfoTitle()
        {
            // The option is cleared only when the user confirms in the helper's prompt; the
            // notification then arrives through Options_PropertyChanged.
            if (TilesViewModelHelper.AskToHideInfoTitle())
            {
                this.ShowPanoramaViewInfoTitle = false;
            }
        }

        /// <summary>
        /// Centers the viewport to the live navigator.
        /// </summary>
        public void CenterToLiveNavigator()
        {
            // Reads the navigator's center, so this needs an open view; liveNavigator is null at
            // other times.
            this.OnMoveViewportRequested(new Point(this.LiveNavigator.CenterX, this.LiveNavigator.CenterY), MoveViewportEventArgs.ViewportPositionMode.Center);
        }

        /// <summary>
        /// Opens the Panorama view within the Document Container Area if not already open, with some initial settings.
        /// </summary>
        public void OpenPanoramaView()
        {
            if (!this.IsPanoramaViewOpen)
            {
                // The owner's panorama state is switched on before the document is built, so the
                // experiment side is in panorama mode when live is started or stopped inside
                // OpenNewPanoramaDocument.
                this.transactedExperimentViewModel.UpdatePanoramaExperimentState(true);

                this.OpenNewPanoramaDocument();
            }
            else
            {
                // An already open view is only brought to the front; its document and tiles stay
                // as they are.
                DocumentContainerArea.Instance.CurrentDocumentContainer = this.panoramaDocumentContainer;
            }
        }

        /// <summary>
        /// Closes Panorama view.
        /// </summary>
        /// <param name="askToStopPanoramaExperiment">True to ask the user first.</param>
        /// <returns>False if the user cancels, e.g. because of running image acquisition or because he clicks no asking to stop the plugin, otherwise true.</returns>
        public bool ClosePanoramaView(bool askToStopPanoramaExperiment)
        {
            // Public callers always close the document container as well; the overload without
            // container closing is used only from the document's Closing handler.
            return this.ClosePanoramaView(askToStopPanoramaExperiment, true);
        }

        /// <summary>
        /// Starts a tile image acquisition.
        /// </summary>
        public void StartTileImageAcquisition()
        {
            // Refused while a tile acquisition or any owner experiment is running.
            if (!this.IsImageAcquisitionRunning && !this.transactedExperimentViewModel.IsExperimentRunning)
            {
                this.IsImageAcquisitionRunning = true;
                // Clearing the current tile makes the first UpdateTileImage call of this
                // acquisition start a new tile graphic.
                this.currentTileImageGraphics = null;
                this.UpdateImageAcquisitionInformation();
                // Records whether live or continuous was running so that RestoreLiveRunning can
                // start live again once IsExperimentRunning turns false.
                this.RememberLiveRunning();
                if (this.transactedExperimentViewModel.StartExperiment() != TransactedExperimentViewModel.StartExperimentResult.Started)
                {
                    // A failed start clears the flag immediately, because no IsExperimentRunning
                    // change will arrive to clear it.
                    this.IsImageAcquisitionRunning = false;
                }
            }
        }

        /// <summary>
        /// Stops a running tile image acquisition.
        /// </summary>
        public void StopTileImageAcquisition()
        {
            if (this.transactedExperimentViewModel.IsExperimentRunning)
            {
                // Only asks the owner to stop; IsImageAcquisitionRunning is cleared later, when
                // the owner raises IsExperimentRunning.
                this.transactedExperimentViewModel.StopExperiment();
            }
        }

        /// <summary>
        /// Retrieves the TileDimension from the current setup.
        /// </summary>
        public void UpdateTileDimension()
        {
            // Does nothing without a hardware experiment and a setup. If the current block is not
            // an AcquisitionBlock, the tile dimension keeps its value but the invalid-device flag
            // is reset to false.
            if (this.HardwareExperiment != null && this.Setup != null)
            {
                Log.Debug("UpdateTileDimension()");

                bool foundInvalidImagingDevice = false;

                var acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                if (acquisitionBlock != null)
                {
                    var tileInfos = LmTilesHelper.CalculateTilesCameraInfos(acquisitionBlock);
                    var tileDimension = tileInfos.Item1;
                    foundInvalidImagingDevice = tileInfos.Item2;

                    if (Log.IsDebugEnabled)
                    {
                        Log.DebugFormat("UpdateTileDimension(): Calculated tile dimension = {0}, old value = {1}", tileDimension, this.TileDimension);
                    }

                    // Assigned through the property so an unchanged dimension raises no
                    // notification; the warnings below are recomputed in either case.
                    this.TileDimension = tileDimension;
                }

                this.hasInvalidImagingDevice = foundInvalidImagingDevice;

                Log.DebugFormat("UpdateTileDimension(): hasInvalidImagingDevice = {0}", this.hasInvalidImagingDevice);

                this.UpdateInvalidSettingsWarnings();
            }
        }

        /// <summary>
        /// Updates the current live imaging device in respect to the current setup and track settings.
        /// </summary>
        public void UpdateCurrentLiveImagingDevice()
        {
            // Only when neither live nor continuous is running; in those modes the IsLiveRunning
            // and IsContinuousRunning handlers pick the device and size the navigator.
            if (this.IsPanoramaViewOpen && !this.transactedExperimentViewModel.IsLiveRunning && !this.transactedExperimentViewModel.IsContinuousRunning)
            {
                // Use the thread-safe update mechanism whenever there is a chance that the experiment might also changed its live imaging device.
                this.ReinitializeCurrentLiveImagingDevice();

                // This method is also thread-safe concerning the experiment's live imaging device.
                this.UpdateLiveNavigatorBounds();
            }
        }

        /// <summary>
        /// Retrieves the image data of a tile image during the current tile image acquisition.
        /// This method is to be called while a tile is acquired.
        /// </summary>
        /// <param name="experimentImageDocument">The image document with the actual tile image data.</param>
        /// <param name="isFinished">Whether the acquisition of the tile is finished.</param>
        public void UpdateTileImage(ImageDocument experimentImageDocument, bool isFinished)
        {
            var sourceSubBlocks = experimentImageDocument.SubBlocks;
            // A document without subblocks is ignored entirely, so a new tile graphic is created
            // only once the first subblock exists.
            if (sourceSubBlocks.Count == 0)
            {
                return;
            }

            bool isNewTileImageGraphics = false;
            ImageDocument imageDocument = null;
            if (this.currentTileImageGraphics == null)
            {
                // Initialize new tile image
                imageDocument = new ImageDocument();
                // The new document copies structure, sizes, display settings and metadata from the
                // experiment document; the subblock count it ends up with becomes the baseline for
                // later incremental copies.
                imageDocument.InitializeFrom(experimentImageDocument, ImageInitializeModes.Displaysettings | ImageInitializeModes.Bounds | ImageInitializeModes.Metadata | ImageInitializeModes.AcquisitionInformation | ImageInitializeModes.MetadataNodes);
                isNewTileImageGraphics = true;
                this.currentSubBlocksCount = imageDocument.SubBlocks.Count;
                // Selection opacity is enabled only for hand-positioned tiles, and only when the
                // option allows it, matching the navigator's setting.
                this.currentTileImageGraphics = TilesViewModelHelper.CreateTileImageGraphics(TileImageGraphicsName + "-" + this.tileImageIndex, true, !this.IsStagePositionEnabled && AcquisitionOptions.IsPanoramaSelectionOpacityEnabled);
                if (!this.IsStagePositionEnabled)
                {
                    // Moving a hand-positioned tile starts the viewport timer, so the minimum
                    // viewport follows the edit.
                    this.currentTileImageGraphics.SetEditFinishedHandler(() => this.StartUpdateViewportTimer());
                }

                Image2dViewModel image2dViewModel = new Image2dViewModel();
                image2dViewModel.Data = imageDocument;
                image2dViewModel.IsInterpolationEnabled = this.IsInterpolationEnabled;
                this.currentTileImageGraphics.Data = image2dViewModel;

                // Set bounds
                Rect rect = this.GetTileImageRectangle(sourceSubBlocks[0]);
                // The rectangle is empty when the stage position cannot be read from the subblock;
                // the tile is then neither positioned nor added to the images layer.
                if (rect.IsEmpty)
                {
                    Log.Error("UpdateTileImage(): The tile image rectangle could not be retrieved.");
                    return;
                }

                this.currentTileImageGraphics.SetRectangle(rect.X, rect.Y, rect.Width, rect.Height);

                // Added to the images layer before the render request, so Information and
                // selection see the new tile.
                this.Overlay.ImagesLayer.Elements.Add(this.currentTileImageGraphics);

                this.OnImageGraphicsRenderingRequested(this.currentTileImageGraphics);
            }
            else
            {
                // Update existing tile image
                imageDocument = (this.currentTileImageGraphics.Data as Image2dViewModel).Data as ImageDocument;
            }

            // For an existing tile the document is taken back out of the graphic through its
            // Image2dViewModel, because the tile stores no other reference to it.
            if (!isNewTileImageGraphics)
            {
                int subBlockIndex = sourceSubBlocks.Count;
                // Copies only when the experiment document has more subblocks than the tile. For
                // example, with 2 held and 5 in the source, the loop gathers subblocks not already
                // present until the count reaches 5, so at most 3 are added.
                if (this.currentSubBlocksCount < subBlockIndex)
                {
                    List<ImageSubBlock> newImageSubBlocks = new List<ImageSubBlock>();
                    foreach (ImageSubBlock subBlock in sourceSubBlocks)
                    {
                        if (this.currentSubBlocksCount >= subBlockIndex)
                        {
                            break;
                        }

                        // Subblocks already present by HasSubBlock's comparison are skipped and do
                        // not count toward the target.
                        if (!HasSubBlock(imageDocument, subBlock))
                        {
                            // Gather additional subblocks
                            newImageSubBlocks.Add(subBlock);
                            this.currentSubBlocksCount++;
                        }
                    }

                    foreach (ImageSubBlock newImageSubBlock in newImageSubBlocks)
                    {
                        ImageSubBlock newSubBlock = new ImageSubBlock();
                        // Each gathered subblock is added as a new ImageSubBlock initialized with
                        // subblock data, metadata and image data, not as the source instance
                        // itself.
                        newSubBlock.InitializeFrom(newImageSubBlock, ImageSubBlockInitializeModes.Bounds | ImageSubBlockInitializeModes.Metadata | ImageSubBlockInitializeModes.Pixels);
                        imageDocument.SubBlocks.Add(newSubBlock);
                    }

                    // The data change and the render request happen only when new subblocks were
                    // expected, not on every call.
                    imageDocument.RaiseDataChanged();
                    this.OnImageGraphicsRenderingRequested(this.currentTileImageGraphics);
                }
            }

            if (isFinished)
            {
                if (!isNewTileImageGraphics)
                {
                    // On finish, the final experiment metadata is cloned into the tile; a tile
                    // created in this same call skips this because InitializeFrom already took the
                    // metadata.
                    imageDocument.SetMetadata(experimentImageDocument.Metadata.Clone(true));
                }

                // Sort subblocks, aligning them
                imageDocument.SubBlocks.SortByScale();
                // Subblocks are sorted by scale and aligned to zero before RecalculateBounds, so
                // the bounds, including the Z range used below, describe the final set.
                imageDocument.SubBlocks.AlignBoundsToZero(true);

                // Update all bounds settings value.
                imageDocument.RecalculateBounds();

                // Update display
                if (this.tileImagesDisplaySetting == null)
                {
                    // The shared tile setting is created on the first finished tile of a session
                    // and reused by all later tiles.
                    this.tileImagesDisplaySetting = new DisplaySetting();
                }

                // A clone of the tile's own display setting is kept on the graphic before the
                // document is switched to the shared setting.
                this.currentTileImageGraphics.OriginalDisplaySetting = imageDocument.Metadata.DisplaySetting.Clone();

                // The tile's own channel settings are merged into the shared setting and channel
                // indices are matched to this image, so one shared object can serve tiles with
                // differing channels.
                TilesViewModelHelper.AdaptDisplayChannelSettingsFromReference(this.tileImagesDisplaySetting, imageDocument.Metadata.DisplaySetting);
                TilesViewModelHelper.AdaptChannelIndexFromImage(imageDocument.Metadata.DisplaySetting, this.tileImagesDisplaySetting, imageDocument, imageDocument.SubBlocks);

                imageDocument.RaiseDataChanged();
                // From here on the tile document uses the shared object, so a change made to it
                // for one tile shows on every tile.
                imageDocument.Metadata.DisplaySetting = this.tileImagesDisplaySetting;
                imageDocument.RaisePropertyChanged("DisplaySetting");

                if (imageDocument.Bounds.IsZStack)
                {
                    // Shows the middle Z slice by integer division: StartZ 0 with SizeZ 7 gives
                    // slice 3, StartZ 2 with SizeZ 4 gives slice 4.
                    int currentZ = imageDocument.Bounds.StartZ + (imageDocument.Bounds.SizeZ / 2);
                    (this.currentTileImageGraphics.Data as Image2dViewModel).ViewAspect.SetCurrentIndex(ImageDimension.Z, currentZ);
                }

                // The index grows only when a tile finishes, so each finished tile of a session
                // gets its own name suffix.
                this.tileImageIndex++;
                this.UpdateImagesCount();

                // The snap animation runs only when the option is on and a navigator exists.
                if (AcquisitionOptions.IsPanoramaSnapAnimation && this.liveNavigator != null)
                {
                    this.TileImageAnimation.RunAnimation(this.currentTileImageGraphics, this.liveNavigator);
                }

                this.OnImageGraphicsRenderingRequested(this.currentTileImageGraphics);

                string fileName = experimentImageDocument.FileName;
                // Each experiment file is recorded once and deleted when the view closes.
                if (!string.IsNullOrEmpty(fileName) && !this.tileImageFilesToDelete.Contains(fileName))
                {
                    this.tileImageFilesToDelete.Add(fileName);
                }
            }
        }

        /// <summary>
        /// Moves the live navigator to a new position.
        /// </summary>
        /// <param name="x">The x value of the new position.</param>
        /// <param name="y">The y value of the new position.</param>
        public void MoveLiveNavigatorToPosition(double x, double y)
        {
            // Without stage positioning the navigator moves at once and the minimum viewport is
            // updated after the timer delay.
            if (!this.IsStagePositionEnabled)
            {
                this.UpdateLiveNavigatorBounds(x, y);
                this.StartUpdateViewportTimer();
            }
            else
            {
                // With a motorized stage the stage is driven and the navigator follows through
                // Stage_PropertyChanged; with a coded stage nothing happens here.
                if (this.stageMotorizationMode == DeviceConfiguration.MotorizationMode.Motorized)
                {
                    TilesViewModelHelper.MoveStageToPosition(x, y);
                }
            }
        }

        /// <summary>
        /// Returns if a new tile image acquisition is allowed.
        /// </summary>
        public bool IsImageAcquisitionAllowed()
        {
            // Unlike StartTileImageAcquisition, this does not check IsExperimentRunning; it only
            // blocks during a tile acquisition or continuous acquisition.
            return !this.IsImageAcquisitionRunning && !this.transactedExperimentViewModel.IsContinuousRunning;
        }

        #endregion

        #region Non-public Methods

        /// <summary>
        /// Switches the panorama document between the live and tile display settings, which decides
        /// whose histogram and metadata the document shows. Does nothing while the view is closed.
        /// </summary>
        internal void UpdateImageGraphicsSelection(bool isNavigatorSelected, ImageGraphics newSelectedImageGraphics)
        {
            if (!this.IsPanoramaViewOpen)
            {
                return;
            }

            if (isNavigatorSelected || newSelectedImageGraphics == null)
            {
                // When switching back to the live setting from a tile setting, metadata from the
                // navigator's current image is copied into the panorama document first.
                if (this.liveImageDisplaySetting != null && this.panoramaDocument.Metadata.DisplaySetting != this.liveImageDisplaySetting)
                {
                    // Persist tile changes
                    Image2dViewModel image2DViewModel = this.liveNavigator.Data as Image2dViewModel;
                    if (image2DViewModel != null)
                    {
                        TilesViewModelHelper.UpdateMetadata(this.panoramaDocument, image2DViewModel.Data as ImageDocument);
                    }
                }

                // Assigned even when no live setting exists yet, in which case the document's
                // display setting becomes null.
                this.panoramaDocument.Metadata.DisplaySetting = this.liveImageDisplaySetting;
                this.panoramaDocument.RaisePropertyChanged("DisplaySetting");
            }
            else
            {
                // Tile selection has an effect only after at least one tile has finished in this
                // session, because the shared tile setting is created then.
                if (this.tileImagesDisplaySetting != null)
                {
                    if (this.panoramaDocument.Metadata.DisplaySetting != this.tileImagesDisplaySetting)
                    {
                        this.panoramaDocument.Metadata.DisplaySetting = this.tileImagesDisplaySetting;
                        this.panoramaDocument.RaisePropertyChanged("DisplaySetting");
                    }

                    Image2dViewModel newImage2dViewModel = newSelectedImageGraphics.Data as Image2dViewModel;
                    // Metadata is copied only when a different tile is selected, so repeated
                    // selection of the same tile does not copy again.
                    if (this.lastSelectedImageGraphics != newSelectedImageGraphics)
                    {
                        this.lastSelectedImageGraphics = newSelectedImageGraphics;
                        TilesViewModelHelper.UpdateMetadata(this.panoramaDocument, newImage2dViewModel.Data as ImageDocument);
                    }

                    // Select a equal image accessor for the tileImagesDisplaySetting so that the histogram of the panoramaDocument is updated.
                    this.tileImagesDisplaySetting.SetCurrentImageAccessor((newSelectedImageGraphics.Data as Image2dViewModel).CurrentImageAccessor);
                    // The accessor and the histogram notification are updated on every selection,
                    // including a repeated one.
                    this.tileImagesDisplaySetting.RaisePropertyChanged("HistogramAppearanceModificationId");
                }
            }
        }

        /// <summary>
        /// Removes all tile images.
        /// </summary>
        internal void RemoveAllImages()
        {
            // Used both when opening and when closing; the Information text is refreshed so the
            // count shows zero.
            this.Overlay.ImagesLayer.Elements.Clear();
            this.UpdateImagesCount();
        }

        /// <summary>
        /// Set flags for the current stage configuration.
        /// </summary>
        internal void DetermineStagePositioning(Stage stage)
        {
            // Without an alive stage, positioning is off and the mode is assumed Manual. An alive
            // stage enables positioning only for Motorized or Coded, so a stage reporting None or
            // Manual also uses hand positioning.
            bool isStagePositionEnabled = false;
            DeviceConfiguration.MotorizationMode stageMotorizationMode = DeviceConfiguration.MotorizationMode.Manual;
            if (stage != null && stage.IsAlive)
            {
                stageMotorizationMode = stage.Configuration.Motorization;

                Log.DebugFormat("DetermineStagePositioning(): Found an alive stage device with motorization: {0}", stageMotorizationMode);

                isStagePositionEnabled = stageMotorizationMode == DeviceConfiguration.MotorizationMode.Motorized || stageMotorizationMode == DeviceConfiguration.MotorizationMode.Coded;
            }
            else
            {
                Log.Debug("DetermineStagePositioning(): There is no motorized or coded stage available. Assuming a manual stage.");
            }

            // This must be set before the view opens, because InitializeDevices subscribes to
            // stage events and OpenNewPanoramaDocument picks the canvas bounds from this flag.
            this.IsStagePositionEnabled = isStagePositionEnabled;
            this.stageMotorizationMode = stageMotorizationMode;

            this.OnPropertyChanged("StageMotorizationInfo");

            Log.DebugFormat("DetermineStagePositioning(): Automatic stage positioning enabled: {0}", this.IsStagePositionEnabled ? "Yes" : "No");
        }

        /// <summary>
        /// Update the display of the tile count in the tool window.
        /// </summary>
        internal void UpdateImagesCount()
        {
            this.OnPropertyChanged("Information");
        }

        internal void RequestMinimumViewportChange()
        {
            // Only the mode carries the request; the position is a default point of (0, 0).
            this.OnMoveViewportRequested(new Point(), MoveViewportEventArgs.ViewportPositionMode.MinimumViewportChange);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Called when the hardware experiment object was changed.
        /// </summary>
        protected override void OnHardwareExperimentChanged()
        {
            // A block that is not an AcquisitionBlock leaves the current Setup unchanged.
            if (this.HardwareExperiment != null)
            {
                AcquisitionBlock acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                if (acquisitionBlock != null)
                {
                    // Update the panorama timeseries and regions setup item.
                    this.Setup = (PanoramaSetup)acquisitionBlock.GetDimensionSetup(typeof(PanoramaSetup));
                }
            }
        }

        /// <summary>
        /// Handles property changes of the hardware experiment.
        /// </summary>
        protected override void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Setup is re-read when either the current block or its panorama setup is replaced.
            if (e.PropertyName == "CurrentExperimentBlock" || e.PropertyName == "PanoramaSetup")
            {
                AcquisitionBlock acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                if (acquisitionBlock != null)
                {
                    // Update the panorama timeseries and regions setup item.
                    this.Setup = (PanoramaSetup)acquisitionBlock.GetDimensionSetup(typeof(PanoramaSetup));
                }
            }
        }

        /// <summary>
        /// Handles the property changed event of the OwnerViewModel.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        protected override void OwnerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base class handles the event first; the cases below act only on panorama-related
            // owner properties.
            base.OwnerViewModel_PropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                // Live start binds the navigator to the live document. When live stops while
                // continuous still runs, nothing happens; when both are off, the image is
                // released, the device is picked from the live channel again and the navigator is
                // resized to that camera frame.
                case "IsLiveRunning":
                    if (this.IsPanoramaViewOpen && this.liveNavigator != null)
                    {
                        if (this.transactedExperimentViewModel.IsLiveRunning)
                        {
                            this.ReinitializeLiveImage(TilesViewModelHelper.LiveMode.AcquisitionLive);
                        }
                        else if (this.transactedExperimentViewModel.IsContinuousRunning)
                        {
                            // If continuous has been stopped, ignore this case.
                        }
                        else
                        {
                            this.UninitializeLiveImage();
                            this.ReinitializeCurrentLiveImagingDevice();
                            this.UpdateLiveNavigatorBounds();
                        }
                    }

                    break;

                case "IsContinuousRunning":
                    // Mirrors the IsLiveRunning case with the roles of live and continuous
                    // swapped.
                    if (this.IsPanoramaViewOpen && this.liveNavigator != null)
                    {
                        if (this.transactedExperimentViewModel.IsContinuousRunning)
                        {
                            this.ReinitializeLiveImage(TilesViewModelHelper.LiveMode.AcquisitionContinuous);
                        }
                        else if (this.transactedExperimentViewModel.IsLiveRunning)
                        {
                            // If live has been stopped, ignore this case.
                        }
                        else
                        {
                            this.UninitializeLiveImage();
                            this.ReinitializeCurrentLiveImagingDevice();
                            this.UpdateLiveNavigatorBounds();
                        }
                    }

                    break;

                case "IsExperimentRunning":
                    // The end of the owner's experiment ends the tile acquisition and restarts
                    // live when it ran before the start.
                    if (this.IsPanoramaViewOpen && !this.transactedExperimentViewModel.IsExperimentRunning)
                    {
                        this.IsImageAcquisitionRunning = false;
                        this.RestoreLiveRunning();
                    }

                    break;

                // Because of closing Image Analysis when starting Panorama, a PropertyChanged event we can now trust.
                case "TriggerCleanup":
                    // Repeats the end-of-acquisition cleanup, but only while the acquisition flag
                    // is still set, so it does not run twice.
                    if (this.IsPanoramaViewOpen && this.IsImageAcquisitionRunning)
                    {
                        this.IsImageAcquisitionRunning = false;
                        this.RestoreLiveRunning();
                    }

                    break;

                case "IsPanoramaAvailable":
                    // Both properties depend on the owner's IsPanoramaAvailable and are raised
                    // again here.
                    this.OnPropertyChanged("IsFeatureAvailable");
                    this.OnPropertyChanged("IsToolWindowAvailable");
                    break;
            }
        }

        /// <summary>
        /// Handles the SetupChanged event.
        /// </summary>
        protected override void OnSetupChanged()
        {
            if (this.Setup != null)
            {
                // Warnings are recomputed before the base handler runs, and only when a setup
                // exists.
                this.UpdateInvalidSettingsWarnings();
            }

            base.OnSetupChanged();
        }

        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnObservedObjectPropertyChanged(sender, e);

            // While the view is open, changes of an imaging device's image rectangle or maximum
            // image size resize the navigator and request a redraw; senders that are not
            // ImagingDevice are ignored.
            if (this.IsPanoramaViewOpen && sender is ImagingDevice)
            {
                if (e.PropertyName == "ScaledImageRectangle" || e.PropertyName == "ScaledMaxImageSize")
                {
                    this.UpdateLiveNavigatorBounds();
                    this.OnImageGraphicsRenderingRequested(this.liveNavigator);
                }
            }
        }

        /// <summary>
        /// Handle the PropertyChanged event of a BindableBase object.
        /// </summary>
        /// <param name="e">The property changed event arguments.</param>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // IsToolWindowAvailable depends on IsActivated, so it is raised right after it.
            if (e.PropertyName == "IsActivated")
            {
                this.OnPropertyChanged("IsToolWindowAvailable");
            }
        }

        /// <summary>
        /// Asks user, if needed, to deactivate some dimensions because of not compatible  with Panorama.
        /// </summary>
        /// <param name="newIsActivated">The new activated value.</param>
        /// <returns>The coerced value.</returns>
        protected override bool CoerceSetupActivation(bool newIsActivated)
        {
            // The check runs only when the base accepts activation; deactivation requests pass
            // through unchanged.
            bool result = base.CoerceSetupActivation(newIsActivated);

            if (result)
            {
                var block = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                var timeSeries = block != null ? block.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup : null;
                var regions = block != null ? block.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup : null;
                // The condition groups as IsSegmented OR (block present AND (time series active OR
                // regions active)), so a segmented experiment always prompts.
                if (this.HardwareExperiment.IsSegmented || block != null && ((timeSeries != null && timeSeries.IsActivated) || (regions != null && regions.IsActivated)))
                {
                    var message = new StringBuilder(Localizer.Instance.GetString("PanoramaViewModel_PanoramaExperimentsNotPossibleMessage", "Panorama experiments are not possible when the experiment designer, time series or tiles is activated. If you continue, those features will be deactivated."));
                    message.AppendLine();
                    message.AppendLine();
                    message.Append(Localizer.Instance.GetString("PanoramaViewModel_PanoramaExperimentsNotPossibleQuestion", "Are you sure you want to continue?"));
                    var messageBoxResult = ExtendedMessageBox.Show(message.ToString(), Localizer.Instance.GetString("PanoramaViewModel_PanoramaExperimentsNotPossibleTitle", "Panorama Activation"), MessageBoxButton.YesNo);

                    // Confirming deactivates the experiment designer, time series, regions and
                    // tiles setups; declining cancels the panorama activation and leaves them
                    // untouched.
                    if (messageBoxResult == MessageBoxResult.Yes)
                    {
                        if (regions != null && regions.IsActivated)
                        {
                            var tiles = (this.OwnerViewModel as TransactedExperimentViewModel).TilesViewModel;
                            if (tiles.IsTilesDefinitionOpen)
                            {
                                // An open tiles definition must close first; if it refuses,
                                // activation is cancelled before anything has been deactivated.
                                if (!tiles.CloseTilesDefinition())
                                {
                                    return false;
                                }
                            }
                        }

                        this.HardwareExperiment.IsSegmented = false;

                        if (timeSeries != null)
                        {
                            timeSeries.IsActivated = false;
                        }

                        if (regions != null)
                        {
                            regions.IsActivated = false;
                        }

                        // The tiles setup is deactivated on every confirmation, even though it was
                        // not part of the condition above.
                        var tilesSetup = block != null ? block.GetDimensionSetup(typeof(TilesSetup)) as TilesSetup : null;
                        if (tilesSetup != null)
                        {
                            tilesSetup.IsActivated = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns whether the source document already contains a subblock at a given position, independent from channel.
        /// </summary>
        /// <param name="imageDocument">The image document.</param>
        /// <param name="subBlock">The sub block to check.</param>
        /// <returns>True if found, else false.</returns>
        private static bool HasSubBlock(ImageDocument imageDocument, ImageSubBlock subBlock)
        {
            // Compares Z start, C start and pixel width and height; a subblock at the same Z and C
            // but with a different pixel size counts as new.
            foreach (var existingSubBlock in imageDocument.SubBlocks)
            {
                if (existingSubBlock.Bounds.StartZ == subBlock.Bounds.StartZ &&
                    existingSubBlock.Bounds.StartC == subBlock.Bounds.StartC &&
                    existingSubBlock.PixelBounds.SizeX == subBlock.PixelBounds.SizeX &&
                    existingSubBlock.PixelBounds.SizeY == subBlock.PixelBounds.SizeY)
                {
                    // Found existing subblock
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the interpolation of all image graphics to the IsInterpolationEnabled value.
        /// </summary>
        private void UpdateInterpolationOfAllImageGraphics()
        {
            // Applies the flag to the navigator first, then to every tile in the images layer.
            if (this.liveNavigator != null)
            {
                (this.liveNavigator.Data as ImageViewModel).IsInterpolationEnabled = this.IsInterpolationEnabled;
            }

            foreach (ImageGraphics imageGraphics in this.Overlay.ImagesLayer.Elements)
            {
                (imageGraphics.Data as ImageViewModel).IsInterpolationEnabled = this.IsInterpolationEnabled;
            }
        }

        private void OnMoveViewportRequested(Point position, MoveViewportEventArgs.ViewportPositionMode positionMode)
        {
            // The delegate is copied to a local before the null check, so a handler removed
            // between the check and the call does not cause a null invocation.
            EventHandler<MoveViewportEventArgs> handler = this.MoveViewportRequested;
            if (handler != null)
            {
                handler(this, new MoveViewportEventArgs(position, positionMode));
            }
        }

        private void OnImageGraphicsRenderingRequested(ImageGraphics imageGraphics)
        {
            // A null graphic is ignored, so callers can pass liveNavigator or the current tile
            // without checking it first.
            if (imageGraphics != null)
            {
                EventHandler<ImageGraphicsRenderingEventArgs> handler = this.ImageGraphicsRenderingRequested;
                if (handler != null)
                {
                    handler(this, new ImageGraphicsRenderingEventArgs(imageGraphics));
                }
            }
        }

        private void OnLiveNavigatorPositionChanged(Rect lastNavigatorBounds)
        {
            // The event carries the navigator bounds from before the move, so handlers can redraw
            // the area it left.
            EventHandler<NavigatorPositionEventArgs> handler = this.LiveNavigatorPositionChanged;
            if (handler != null)
            {
                handler(this, new NavigatorPositionEventArgs(lastNavigatorBounds));
            }
        }

        private void OpenNewPanoramaDocument()
        {
            // The handlers on the previous document and container are removed first, so events
            // from an old session cannot close or dispose the new one.
            if (this.panoramaDocument != null)
            {
                this.panoramaDocument.Closing -= this.PanoramaDocument_Closing;
            }

            if (this.panoramaDocumentContainer != null)
            {
                this.panoramaDocumentContainer.Closed -= this.PanoramaDocumentContainer_Closed;
            }

            // A new document is built each time; devices are found before the bounds because the
            // stage range is read from the stage configuration.
            this.panoramaDocument = new PanoramaDocument();
            this.panoramaDocument.Name = PanoramaInitializationSectionName;
            this.panoramaDocument.Closing += this.PanoramaDocument_Closing;

            // Find devices
            this.InitializeDevices();

            // Initialize panorama image as ImageDocument by devices, using some values if no stage is available
            double minimumStagePositionX, minimumStagePositionY, maximumStagePositionX, maximumStagePositionY;
            // Bounds come from the stage axis ranges when positioning is enabled, otherwise from
            // the saved image bounds.
            if (this.IsStagePositionEnabled && this.stage != null)
            {
                minimumStagePositionX = this.stage.Configuration.XAxis.MinPosition;
                minimumStagePositionY = this.stage.Configuration.YAxis.MinPosition;
                maximumStagePositionX = this.stage.Configuration.XAxis.MaxPosition;
                maximumStagePositionY = this.stage.Configuration.YAxis.MaxPosition;
            }
            else
            {
                minimumStagePositionX = this.MinImageBoundsX;
                minimumStagePositionY = this.MinImageBoundsY;
                maximumStagePositionX = this.MaxImageBoundsX;
                maximumStagePositionY = this.MaxImageBoundsY;
            }

            // Width and height are max minus min; with the default bounds this gives Rect(0, 0,
            // 75000, 50000).
            TilesViewModelHelper.SetImageDocumentBounds(
                this.panoramaDocument,
                new Rect(minimumStagePositionX, minimumStagePositionY, maximumStagePositionX - minimumStagePositionX, maximumStagePositionY - minimumStagePositionY));

            // Update initial Scaling
            TilesViewModelHelper.UpdateImageDocumentScalingFromObjective(this.panoramaDocument, this.objectiveChanger);

            // Create overlay for layer initializations
            this.overlay = new PanoramaLayersViewModel(this);
            // The overlay is created before images are cleared and the navigator is built, because
            // both work on its layers.
            this.overlay.InitializeInternal();

            // Remove existing images
            this.RemoveAllImages();

            // Prepare live and tile navigatior
            this.InitializeLiveNavigator();

            // Set initial layer activeness. Tiles layer is not activated when using stage positions.
            this.Overlay.UpdateLayerFlags(!this.IsStagePositionEnabled);

            // Layer flags are set first, with the tiles layer left inactive under stage
            // positioning, and then the default active layer is chosen.
            this.Overlay.SetDefaultActiveLayer();

            // The open flag is set before live is started or stopped, because the owner's
            // IsLiveRunning handler and UpdateCurrentLiveImagingDevice act only while the view is
            // open.
            this.IsPanoramaViewOpen = true;

            // Live will be started and stopped conditionally based on setting.
            if (AcquisitionOptions.IsPanoramaLiveInitiallyStarted)
            {
                // Starting live reaches the navigator through the IsLiveRunning handler; otherwise
                // live is stopped and the navigator is sized from the live channel's camera.
                this.transactedExperimentViewModel.StartLive();
            }
            else
            {
                this.transactedExperimentViewModel.StopLive();
                this.UpdateCurrentLiveImagingDevice();
            }

            // Add the whole thing to the document container area.
            this.panoramaDocumentContainer = DocumentContainerArea.Instance.Add(this.panoramaDocument);
            // The container's Closed event triggers final disposal of the document and overlay.
            this.panoramaDocumentContainer.Closed += this.PanoramaDocumentContainer_Closed;

            // Session state is reset last, so tile naming starts again at 0 and the shared tile
            // display setting is rebuilt from the first new tile.
            this.tileImagesDisplaySetting = null;
            this.currentTileImageGraphics = null;
            this.tileImageIndex = 0;
            this.restartLive = false;
            if (this.tileImageFilesToDelete != null)
            {
                this.tileImageFilesToDelete.Clear();
            }
            else
            {
                this.tileImageFilesToDelete = new List<string>();
            }
        }

        private bool ClosePanoramaView(bool askToStopPanoramaExperiment, bool closeDocumentContainer)
        {
            // Closing an already closed view counts as success.
            if (!this.IsPanoramaViewOpen)
            {
                return true;
            }

            // Present a messagebox when a tile grabbing is seemingly running
            if (this.IsImageAcquisitionRunning)
            {
                // A running tile acquisition always blocks closing, whether or not the user was to
                // be asked.
                ExtendedMessageBox.Show(Localizer.Instance.GetString("PanoramaViewModel_ClosePanoramaWhileAcquisitionRunningMessage", "The Panorama experiment cannot be stopped while a tile image acquisition is running. Please wait until it's finished or cancel it first."), Localizer.Instance.GetString("PanoramaViewModel_ClosePanoramaWhileAcquisitionRunningTitle", "Tile Image Acquisition Running"));
                return false;
            }

            // Present a message box asking whether to really stop when images are acquired.
            if (askToStopPanoramaExperiment && this.Overlay.ImagesLayer.Elements.Count > 0)
            {
                var messageBoxResult = ExtendedMessageBox.Show(Localizer.Instance.GetString("PanoramaViewModel_PanoramaExperimentRunningMessage", "A Panorama experiment is currently running and images have been acquired. Are you sure you want to stop the Panorama experiment and save the acquired images?"), Localizer.Instance.GetString("PanoramaViewModel_PanoramaExperimentRunningTitle", "Panorama Experiment Running"), MessageBoxButton.YesNo);

                if (messageBoxResult != MessageBoxResult.Yes)
                {
                    return false;
                }
            }

            // Close devices
            this.UninitializeDevices();

            // Devices are released and live or continuous stopped before the tiles are saved.
            if (this.transactedExperimentViewModel.IsLiveRunning)
            {
                this.transactedExperimentViewModel.StopLive();
            }

            if (this.transactedExperimentViewModel.IsContinuousRunning)
            {
                this.transactedExperimentViewModel.StopContinuous();
            }

            this.currentTileImageGraphics = null;
            // Tiles are saved before the layer is cleared, because the save reads the layer
            // elements; the experiment files are deleted afterwards.
            TilesViewModelHelper.SaveAndOpenTileImages(this.Overlay.ImagesLayer.Elements, "P");
            TilesViewModelHelper.DeleteExperimentImageFiles(this.tileImageFilesToDelete);

            // Clear tile navigators
            this.RemoveAllImages();

            // Clear live navigator
            if (this.liveNavigator != null)
            {
                // The navigator's image and device are released before the live layer is emptied
                // and the navigator dropped.
                this.UninitializeLiveImage();
                this.Overlay.LiveLayer.Elements.Clear();
                this.liveNavigator = null;
            }

            if (this.updateMinimumViewportTimer != null)
            {
                // The timer is stopped and unhooked, so no late tick requests a viewport change on
                // a closed view.
                this.updateMinimumViewportTimer.Stop();
                this.updateMinimumViewportTimer.Tick -= this.UpdateMinimumViewportTimer_Tick;
                this.updateMinimumViewportTimer = null;
            }

            // Cleanup actual panorama document container
            this.panoramaDocument.Closing -= this.PanoramaDocument_Closing;
            // The Closing handler is removed first, so closing the container here does not call
            // back into this method; when the document itself is already closing, the container is
            // left to close on its own.
            if (closeDocumentContainer)
            {
                DocumentContainerArea.Instance.CloseItem(this.panoramaDocumentContainer);
            }

            this.transactedExperimentViewModel.UpdatePanoramaExperimentState(false);
            // The owner state and flag are reset only after everything else, so handlers running
            // during the teardown still see the view as open.
            this.IsPanoramaViewOpen = false;

            return true;
        }

        /// <summary>
        /// Called only after the container has closed, once nothing else uses the layers.
        /// </summary>
        private void UninitializeOverlay()
        {
            if (this.overlay != null)
            {
                this.overlay.UninitializeInternal();
                this.overlay = null;
            }
        }

        private void PanoramaDocument_Closing(object sender, DocumentCloseEventArgs e)
        {
            // Refusal, such as a running acquisition, cancels the document close; the container is
            // not closed from here because it is already closing.
            if (!this.ClosePanoramaView(false, false))
            {
                e.Cancel = true;
            }
        }

        private void PanoramaDocumentContainer_Closed(object sender, EventArgs e)
        {
            // Unhooks itself, disposes document and container, then releases the overlay; the next
            // open starts with new instances.
            this.panoramaDocumentContainer.Closed -= this.PanoramaDocumentContainer_Closed;
            this.panoramaDocument.Dispose();
            this.panoramaDocumentContainer.Dispose();
            this.panoramaDocument = null;
            this.panoramaDocumentContainer = null;
            this.UninitializeOverlay();
        }

        /// <summary>
        /// Initializes the tile image navigator.
        /// </summary>
        private void InitializeLiveNavigator()
        {
            // With stage positioning, editing finished is not hooked and selection opacity stays
            // off, because the stage sets the position.
            this.liveNavigator = new TileImageGraphics();
            TilesViewModelHelper.InitializeLiveNavigator(this.liveNavigator);
            this.liveNavigator.IsSelectionOpacityEnabled = !this.IsStagePositionEnabled && AcquisitionOptions.IsPanoramaSelectionOpacityEnabled;
            if (!this.IsStagePositionEnabled)
            {
                this.liveNavigator.SetEditFinishedHandler(() => this.StartUpdateViewportTimer());
            }

            // The live layer is cleared first, so the new navigator is its only element.
            this.Overlay.LiveLayer.Elements.Clear();
            this.Overlay.LiveLayer.Elements.Add(this.liveNavigator);

            // Without stage positioning the navigator starts at the center of the saved bounds:
            // the defaults give center (37500, 25000) and a 500 by 500 placeholder at (37250,
            // 24750). With a stage it starts around (0, 0) until the stage position moves it.
            double x = 0, y = 0;
            if (this.stage == null || !this.IsStagePositionEnabled)
            {
                x = this.MinImageBoundsX + ((this.MaxImageBoundsX - this.MinImageBoundsX) * 0.5);
                y = this.MinImageBoundsY + ((this.MaxImageBoundsY - this.MinImageBoundsY) * 0.5);
            }

            // Update bounds
            this.liveNavigator.SetRectangle(x - 250, y - 250, 500, 500);
        }

        private void ObjectiveChanger_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change of objective position rescales the panorama document while the view is
            // open.
            if (e.PropertyName == "ActualPosition" && this.IsPanoramaViewOpen)
            {
                TilesViewModelHelper.UpdateImageDocumentScalingFromObjective(this.panoramaDocument, this.objectiveChanger);
            }
        }

        private void Stage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Stage events are ignored while there is no navigator, before the first open and
            // after closing.
            if (this.liveNavigator == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "ActualPositionX":
                    // Moves of 5 or less are ignored: with the last X at 1000, a new X of 1004
                    // changes nothing, while 1006 moves the navigator using both current axes.
                    if (Math.Abs(stage.ActualPositionX - this.lastStagePositionX) > 5) // Threshold in microns
                    {
                        this.lastStagePositionX = stage.ActualPositionX;
                        Rect lastLiveNavigatorBounds = this.liveNavigator.Bounds;
                        this.UpdateLiveNavigatorBounds(stage.ActualPositionX, stage.ActualPositionY);
                        this.OnLiveNavigatorPositionChanged(lastLiveNavigatorBounds);
                    }

                    break;

                case "ActualPositionY":
                    if (Math.Abs(stage.ActualPositionY - this.lastStagePositionY) > 5) // Threshold in microns
                    {
                        this.lastStagePositionY = stage.ActualPositionY;
                        Rect lastLiveNavigatorBounds = this.liveNavigator.Bounds;
                        this.UpdateLiveNavigatorBounds(stage.ActualPositionX, stage.ActualPositionY);
                        this.OnLiveNavigatorPositionChanged(lastLiveNavigatorBounds);
                    }

                    break;
            }
        }

        /// <summary>
        /// Handles the property changed event of the options.
        /// </summary>
        /// <param name="sender">The sender of this event.</param>
        /// <param name="e">The event arguments.</param>
        private void Options_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards the option change so bindings to ShowPanoramaViewInfoTitle update.
            if (e.PropertyName == "ShowPanoramaViewInfoTitle")
            {
                this.OnPropertyChanged(e.PropertyName);
            }
        }

        /// <summary>
        /// Handles the property changed event of ZENLicensor.
        /// </summary>
        /// <param name="sender">The sender of this event.</param>
        /// <param name="e">The event arguments.</param>
        private void Licensor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsEnabledPanorama")
            {
                // Every availability property and the owner's IsAnyDimensionActivated depend on
                // the license flag, so all of them are raised.
                this.OnPropertyChanged("IsActivated");
                this.OnPropertyChanged("IsLicenseAvailable");
                this.OnPropertyChanged("IsFeatureAvailable");
                this.OnPropertyChanged("IsToolWindowAvailable");
                this.OwnerViewModel.RaisePropertyChanged("IsAnyDimensionActivated");
            }
        }

        /// <summary>
        /// Finds and initializes needed devices.
        /// </summary>
        private void InitializeDevices()
        {
            // Remove eventhandlers
            if (this.objectiveChanger != null)
            {
                // Handlers are removed before being added again, so repeated opens do not
                // subscribe twice.
                this.objectiveChanger.PropertyChanged -= this.ObjectiveChanger_PropertyChanged;
            }

            if (this.stage != null)
            {
                this.stage.PropertyChanged -= this.Stage_PropertyChanged;
            }

            // Find devices and add eventhandlers
            if (this.objectiveChanger == null && Microscope.Instance != null)
            {
                // Looked up only while no objective changer is held and a microscope instance
                // exists; once found it is kept.
                this.objectiveChanger = Microscope.Instance.GetDeviceByLocation("MTBObjectiveChanger") as ObjectiveChanger;
            }

            if (this.stage == null)
            {
                // A stage is created and connected only once; later opens reuse it even if it was
                // created while no stage hardware was alive.
                this.stage = new Stage();
                this.stage.ConnectComplete();
            }

            if (this.objectiveChanger != null)
            {
                this.objectiveChanger.PropertyChanged += this.ObjectiveChanger_PropertyChanged;
            }

            if (this.stage != null && this.IsStagePositionEnabled)
            {
                // Stage events are followed only under stage positioning; with hand positioning
                // the stage never moves the navigator.
                this.stage.PropertyChanged += this.Stage_PropertyChanged;
            }
        }

        /// <summary>
        /// Clears references to needed devices.
        /// </summary>
        private void UninitializeDevices()
        {
            if (this.objectiveChanger != null)
            {
                // Only the handlers are removed; the device references are kept for the next open.
                this.objectiveChanger.PropertyChanged -= this.ObjectiveChanger_PropertyChanged;
            }

            if (this.stage != null)
            {
                this.stage.PropertyChanged -= this.Stage_PropertyChanged;
            }
        }

        /// <summary>
        /// Updates the live navigator rectangle to match the imaging device dimensions.
        /// </summary>
        private void UpdateLiveNavigatorBounds()
        {
            // Under stage positioning the center comes from the stage; otherwise the navigator's
            // own center is kept, so resizing a hand-placed navigator does not move it.
            if (this.IsStagePositionEnabled && this.stage != null)
            {
                this.UpdateLiveNavigatorBounds(this.stage.ActualPositionX, this.stage.ActualPositionY);
            }
            else
            {
                this.UpdateLiveNavigatorBounds(this.liveNavigator.CenterX, this.liveNavigator.CenterY);
            }
        }

        /// <summary>
        /// Updates the live navigator rectangle to match the imaging device dimensions.
        /// </summary>
        private void UpdateLiveNavigatorBounds(double centerX, double centerY)
        {
            // During continuous, a non-empty tile dimension sets the size: center X 1000, offset
            // 20 and width 400 give left 1000 + 20 - 200 = 820.
            if (this.transactedExperimentViewModel.IsContinuousRunning)
            {
                if (!this.TileDimension.IsEmpty())
                {
                    this.liveNavigator.SetRectangle(centerX + this.TileDimension.CenterOffsetX - (this.TileDimension.Width * 0.5), centerY + this.TileDimension.CenterOffsetY - (this.TileDimension.Height * 0.5), this.TileDimension.Width, this.TileDimension.Height);
                    return;
                }
            }
            else
            {
                // Otherwise the camera frame is used: center (1000, 2000), maximum size 800 by 600
                // and image rectangle at (100, 50) with size 400 by 300 give left 700, top 1750,
                // size 400 by 300.
                if (this.currentLiveImagingDevice != null && !TilesViewModelHelper.IsEmptyCameraFrame(this.currentLiveImagingDevice))
                {
                    this.liveNavigator.SetRectangle(centerX - (this.currentLiveImagingDevice.ScaledMaxImageSize.Width * 0.5) + this.currentLiveImagingDevice.ScaledImageRectangle.X, centerY - (this.currentLiveImagingDevice.ScaledMaxImageSize.Height * 0.5) + this.currentLiveImagingDevice.ScaledImageRectangle.Y, this.currentLiveImagingDevice.ScaledImageRectangle.Width, this.currentLiveImagingDevice.ScaledImageRectangle.Height);
                    return;
                }
            }

            // Use existing width
            double width = this.liveNavigator.Width;
            double height = this.liveNavigator.Height;
            this.liveNavigator.SetRectangle(centerX - (width * 0.5), centerY - (height * 0.5), width, height);
        }

        /// <summary>
        /// Updates the live image data.
        /// </summary>
        private void ReinitializeLiveImage(TilesViewModelHelper.LiveMode liveMode)
        {
            // The old image and device are released first and the device is picked again before
            // the new document is bound.
            this.UninitializeLiveImage();
            this.ReinitializeCurrentLiveImagingDevice();

            // Get the latest image document
            ImageDocument liveOrContinuousDocument = TilesViewModelHelper.GetLiveOrContinuousDocument(liveMode, this.transactedExperimentViewModel);
            if (liveOrContinuousDocument == null)
            {
                // Without a live or continuous document the navigator stays without an image.
                return;
            }

            Image2dViewModel viewModel = new Image2dViewModel();
            // Auto zoom is turned off for the navigator's view model.
            viewModel.IsAutoZoom = false;
            viewModel.Data = liveOrContinuousDocument;
            viewModel.IsInterpolationEnabled = this.IsInterpolationEnabled;
            this.liveNavigator.Data = viewModel;
            switch (liveMode)
            {
                case TilesViewModelHelper.LiveMode.AcquisitionLive:
                    var acquisitionDocument = liveOrContinuousDocument as LiveImageDocument;
                    if (acquisitionDocument != null)
                    {
                        // To receive document changed events for the live image to update the histogram
                        acquisitionDocument.DataChanged -= this.LiveImageDocument_DataChanged;
                        // Removing before adding keeps a single subscription when the same live
                        // document is bound again.
                        acquisitionDocument.DataChanged += this.LiveImageDocument_DataChanged;
                    }

                    break;

                case TilesViewModelHelper.LiveMode.AcquisitionContinuous:
                    // For continuous, the Document will get closed and reopened, so update the document in the ViewModel.
                    this.transactedExperimentViewModel.ExperimentImageDocumentReopened -= this.TransactedExperimentViewModel_ExperimentImageDocumentReopened;
                    // Continuous documents are closed and reopened, so the reopened event is
                    // followed instead of data changes; the same remove-then-add pattern avoids
                    // double subscription.
                    this.transactedExperimentViewModel.ExperimentImageDocumentReopened += this.TransactedExperimentViewModel_ExperimentImageDocumentReopened;
                    break;
            }

            // Retrieve display setting        
            this.liveImageDisplaySetting = viewModel.DisplaySetting;
            // The live view model's setting becomes the document's setting, which also makes the
            // live histogram active until a tile is selected.
            this.panoramaDocument.Metadata.DisplaySetting = this.liveImageDisplaySetting;
            this.panoramaDocument.RaisePropertyChanged("DisplaySetting");

            TilesViewModelHelper.UpdateMetadata(this.panoramaDocument, liveOrContinuousDocument);
            // Cleared after the immediate metadata copy, so the first later data change copies the
            // metadata once more.
            this.isMetadataInitialized = false;

            // Update bounds
            this.UpdateLiveNavigatorBounds();

            this.OnImageGraphicsRenderingRequested(this.liveNavigator);
        }

        /// <summary>
        /// Stops listening to the current live image.
        /// </summary>
        private void UninitializeLiveImage()
        {
            // In case acquisition continuous has been stopped.
            this.transactedExperimentViewModel.ExperimentImageDocumentReopened -= this.TransactedExperimentViewModel_ExperimentImageDocumentReopened;

            // The reopened handler is removed unconditionally, which also covers the case where
            // continuous has already stopped.
            this.UninitializeCurrentLiveImagingDevice();

            // The navigator may have no view model bound yet; otherwise the data-change handler is
            // removed before the view model is deactivated, emptied and disposed.
            Image2dViewModel viewModel = this.liveNavigator.Data as Image2dViewModel;
            if (viewModel != null)
            {
                LiveImageDocument acquisitionDocument = viewModel.Data as LiveImageDocument;
                if (acquisitionDocument != null)
                {
                    acquisitionDocument.DataChanged -= this.LiveImageDocument_DataChanged;
                }

                viewModel.Deactivate();
                viewModel.Data = null;
                viewModel.Dispose();
                this.liveNavigator.Data = null;
            }
        }

        /// <summary>
        /// Initializes using the new tile image document when the live or continuous document changed.
        /// </summary>
        private void ExperimentImageDocuments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only added documents matter; they rebind the navigator to live or continuous,
            // whichever is running.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (this.IsPanoramaViewOpen && this.liveNavigator != null)
                {
                    if (this.transactedExperimentViewModel.IsLiveRunning)
                    {
                        this.ReinitializeLiveImage(TilesViewModelHelper.LiveMode.AcquisitionLive);
                    }
                    else if (this.transactedExperimentViewModel.IsContinuousRunning)
                    {
                        this.ReinitializeLiveImage(TilesViewModelHelper.LiveMode.AcquisitionContinuous);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the histogram when the live image data changed.
        /// </summary>
        private void LiveImageDocument_DataChanged(object sender, EventArgs e)
        {
            // Histogram updates are requested only while the live setting is the document's
            // setting, i.e. while no tile is selected.
            if (this.panoramaDocument.Metadata.DisplaySetting == this.liveImageDisplaySetting)
            {
                this.CheckMetadataInitialized();
                this.OnLiveImageHistogramUpdateRequested();
            }
        }

        /// <summary>
        /// Updates the histogram when the continuous document has been reopened.
        /// </summary>
        private void TransactedExperimentViewModel_ExperimentImageDocumentReopened(object sender, EventArgs e)
        {
            // Also requires an open view and a running continuous, because this event can arrive
            // after continuous has stopped.
            if (this.IsPanoramaViewOpen && this.panoramaDocument.Metadata.DisplaySetting == this.liveImageDisplaySetting && this.transactedExperimentViewModel.IsContinuousRunning)
            {
                this.CheckMetadataInitialized();
                this.OnLiveImageHistogramUpdateRequested();
            }
        }

        /// <summary>
        /// Called when the application is about to exit.
        /// </summary>
        private void Application_BeginExit(object sender, EventArgs e)
        {
            // Writes the current bounds to the settings store; nothing here reads them back until
            // the next construction.
            this.SaveInitializationSettings();
        }

        private void LoadInitializationSettings()
        {
            var initializationSettings = InitializationSettings.Instance;
            // Each value falls back to its default constant when the store has no entry.
            this.minImageBoundsX = initializationSettings.GetValue(PanoramaInitializationSectionName, "MinImageBoundsX", DefaultMinImageBoundsX);
            this.maxImageBoundsX = initializationSettings.GetValue(PanoramaInitializationSectionName, "MaxImageBoundsX", DefaultMaxImageBoundsX);
            this.minImageBoundsY = initializationSettings.GetValue(PanoramaInitializationSectionName, "MinImageBoundsY", DefaultMinImageBoundsY);
            this.maxImageBoundsY = initializationSettings.GetValue(PanoramaInitializationSectionName, "MaxImageBoundsY", DefaultMaxImageBoundsY);
        }

        private void SaveInitializationSettings()
        {
            var initializationSettings = InitializationSettings.Instance;
            initializationSettings.SetValue(PanoramaInitializationSectionName, "MinImageBoundsX", this.minImageBoundsX);
            initializationSettings.SetValue(PanoramaInitializationSectionName, "MaxImageBoundsX", this.maxImageBoundsX);
            initializationSettings.SetValue(PanoramaInitializationSectionName, "MinImageBoundsY", this.minImageBoundsY);
            initializationSettings.SetValue(PanoramaInitializationSectionName, "MaxImageBoundsY", this.maxImageBoundsY);
        }

        /// <summary>
        /// Gets the rectangle a tile image must be in so that the image is in the correct position and has the correct size.
        /// </summary>
        /// <param name="subBlock">The source subblock.</param>
        /// <returns>The tile image rectangle or Rect.Empty.</returns>
        private Rect GetTileImageRectangle(ImageSubBlock subBlock)
        {
            // Under stage positioning the tile is centered on the stage position stored with the
            // subblock plus the tile center offset: position (10000, 5000), zero offset and size
            // 600 by 400 give Rect(9700, 4800, 600, 400).
            if (this.IsStagePositionEnabled)
            {
                Point positionFromStage;
                try
                {
                    positionFromStage = TilesViewModelHelper.GetStagePosition(subBlock);
                }
                catch (InvalidOperationException ex)
                {
                    // A missing stage position is reported in the local event log and the regular
                    // log, and the empty rectangle tells UpdateTileImage to drop the tile.
                    Diagnostics.LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, "No Stage Position Available", string.Format(CultureInfo.InvariantCulture, "The stage position could not be retrieved: {0}", ex.Message)));
                    Log.ErrorFormat("GetCenterPosition(): Could not retrieve stage position: {0}", ex);
                    return Rect.Empty;
                }

                double x = positionFromStage.X + this.TileDimension.CenterOffsetX - (this.TileDimension.Width / 2);
                double y = positionFromStage.Y + this.TileDimension.CenterOffsetY - (this.TileDimension.Height / 2);
                return new Rect(x, y, this.TileDimension.Width, this.TileDimension.Height);
            }

            // With hand positioning the tile takes the navigator's top-left corner at the moment
            // the tile starts, with the tile dimension's size.
            return new Rect(this.liveNavigator.Left, this.liveNavigator.Top, this.TileDimension.Width, this.TileDimension.Height);
        }

        /// <summary>
        /// Retrieves the informational string about the current tile image acquisition.
        /// </summary>
        private void UpdateImageAcquisitionInformation()
        {
            AcquisitionBlock block = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
            if (block != null)
            {
                StringBuilder information = new StringBuilder(Localizer.Instance.GetString("PanoramaViewModel_IndicatorAcquiringTileImage", "Acquiring Tile Image"));
                ZStackSetup zStackSetup = block.GetDimensionSetup(typeof(ZStackSetup)) as ZStackSetup;
                // The slice count is -1 when no z-stack is active, so the slice part is left out.
                int zSlicecount = zStackSetup != null && zStackSetup.IsActivated ? ZStackCalculations.GetSliceCount(zStackSetup.First, zStackSetup.Last, zStackSetup.Interval) : -1;
                int activeChannelsCount = TilesViewModelHelper.GetActivatedChannelsCount(block);
                // With the default texts, 2 channels and 5 slices give "Acquiring Tile Image (2
                // Channels, 5 Slices) ..."; with no active channel the bracket is left out
                // entirely, slices included.
                if (activeChannelsCount > 0)
                {
                    information.Append(" (");
                    information.Append(PropertyConverter.GetInvariantStringFromInt32(activeChannelsCount));
                    information.Append(" ");
                    if (activeChannelsCount == 1)
                    {
                        information.Append(Localizer.Instance.GetString("PanoramaViewModel_IndicatorChannelsSingular", "Channel"));
                    }
                    else
                    {
                        information.Append(Localizer.Instance.GetString("PanoramaViewModel_IndicatorChannelsPlural", "Channels"));
                    }

                    if (zSlicecount > 0)
                    {
                        information.Append(", ");
                        information.Append(PropertyConverter.GetInvariantStringFromInt32(zSlicecount));
                        information.Append(" ");
                        if (zSlicecount == 1)
                        {
                            information.Append(Localizer.Instance.GetString("PanoramaViewModel_IndicatorSlicesSingular", "Slice"));
                        }
                        else
                        {
                            information.Append(Localizer.Instance.GetString("PanoramaViewModel_IndicatorSlicesPlural", "Slices"));
                        }
                    }

                    information.Append(")");
                }

                information.Append(" ...");

                this.ImageAcquisitionInformation = information.ToString();
            }
            else
            {
                // Without an acquisition block the information is cleared.
                this.ImageAcquisitionInformation = string.Empty;
            }
        }

        private void RememberLiveRunning()
        {
            // Continuous counts as well, so either mode leads to a restart afterwards.
            this.restartLive = this.transactedExperimentViewModel.IsLiveRunning || this.transactedExperimentViewModel.IsContinuousRunning;
        }

        private void RestoreLiveRunning()
        {
            // Live is started even if continuous was running before; the flag is cleared so the
            // restart happens only once.
            if (this.restartLive)
            {
                this.transactedExperimentViewModel.StartLive();
                this.restartLive = false;
            }
        }

        private void OnLiveImageHistogramUpdateRequested()
        {
            EventHandler<EventArgs> handler = this.LiveImageHistogramUpdateRequested;
            if (handler != null)
            {
                // Raised with no detail; handlers re-read the live image themselves.
                handler(this, new EventArgs());
            }
        }

        private void UpdateInvalidSettingsWarnings()
        {
            // The helper returns a pair: the first string becomes the warning and the second the
            // details.
            var warnings = TilesViewModelHelper.GetInvalidSettingsWarnings(this.TileDimension.IsEmpty(), this.hasInvalidImagingDevice, this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock);
            this.InvalidSettingsWarning = warnings.Item1;
            this.InvalidSettingsDetails = warnings.Item2;
        }

        /// <summary>
        /// Makes sure that metadata is initialized only with the appeareance from when live is started.
        /// </summary>
        private void CheckMetadataInitialized()
        {
            // Copies metadata from the navigator's image once per binding and marks the document
            // modified.
            if (!this.isMetadataInitialized)
            {
                TilesViewModelHelper.UpdateMetadata(this.panoramaDocument, ((this.liveNavigator.Data as Image2dViewModel).Data as ImageDocument));
                this.panoramaDocument.RaiseDataChanged(new Document.DataChangedEventArgs(Document.DataChangeHints.Metadata));
                this.isMetadataInitialized = true;
            }
        }

        private void StartUpdateViewportTimer()
        {
            // For non-stage position enabled systems, if the viewport is moved, we should also update the minimum viewport in respect to the overview image.
            if (this.updateMinimumViewportTimer == null)
            {
                // Interval 200 ms; the tick stops the timer again, so each start yields one
                // request.
                this.updateMinimumViewportTimer = new DispatcherTimer();
                this.updateMinimumViewportTimer.Interval = TimeSpan.FromMilliseconds(200);
                this.updateMinimumViewportTimer.Tick += this.UpdateMinimumViewportTimer_Tick;
            }

            // An already running timer is not restarted: edits at 0, 100 and 180 ms lead to one
            // request at about 200 ms.
            if (!this.updateMinimumViewportTimer.IsEnabled)
            {
                this.updateMinimumViewportTimer.Start();
            }
        }

        private void UpdateMinimumViewportTimer_Tick(object sender, EventArgs e)
        {
            // Stopped before the request, so the next edit can start a new interval.
            this.updateMinimumViewportTimer.Stop();
            this.RequestMinimumViewportChange();
        }

        private void UninitializeCurrentLiveImagingDevice()
        {
            // Stops listening and forgets the device; ReinitializeCurrentLiveImagingDevice picks a
            // new one.
            if (this.currentLiveImagingDevice != null)
            {
                this.StopListening(this.currentLiveImagingDevice);
                this.currentLiveImagingDevice = null;
            }
        }

        private void ReinitializeCurrentLiveImagingDevice()
        {
            // Thread-safe because these two methods are called either by the experiment thread or the UI thread.
            ImagingDevice liveImagingDevice = null;
            // A closed view and a running continuous both yield no device; live uses the owner's
            // live camera, and otherwise the camera comes from the live channel's selected imaging
            // device.
            if (this.IsPanoramaViewOpen)
            {
                if (this.transactedExperimentViewModel.IsLiveRunning)
                {
                    liveImagingDevice = this.transactedExperimentViewModel.LiveCamera;
                }
                else if (!this.transactedExperimentViewModel.IsContinuousRunning)
                {
                    var liveCameraChannel = this.transactedExperimentViewModel.MultiTrackViewModel.GetLiveCameraChannel();
                    if (liveCameraChannel != null)
                    {
                        liveImagingDevice = this.transactedExperimentViewModel.AcquisitionModeViewModel.GetAcquisitionLiveCamera(liveCameraChannel.SelectedImagingDevice);
                    }
                    else
                    {
                        Log.Error("ReinitializeCurrentLiveImagingDevice(): Could not determine a channel with a suitable imaging device.");
                    }
                }
            }

            // Listening changes only when the device actually differs, so StartListening and
            // StopListening stay paired for each device.
            if (this.currentLiveImagingDevice != liveImagingDevice)
            {
                if (this.currentLiveImagingDevice != null)
                {
                    this.StopListening(this.currentLiveImagingDevice);
                }

                this.currentLiveImagingDevice = liveImagingDevice;
                if (this.currentLiveImagingDevice != null)
                {
                    this.StartListening(this.currentLiveImagingDevice);
                }
            }
        }

        #endregion
    }
}
