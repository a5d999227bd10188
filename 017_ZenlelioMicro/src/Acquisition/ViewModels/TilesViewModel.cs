/*
 * Exposes the tile acquisition settings of the setup's sample holder to the screen and keeps the
 * current selections of tile regions, single tile regions, arrays and support points. Most
 * settings, such as overlap, scan mode, anchor mode and the interpolation degrees, are passed
 * straight through to Setup.SampleHolder. For selections of several items, each getter compares
 * every item with the first one and returns a marker (double.Epsilon, or null for the booleans)
 * when they differ. Each setter writes one value to every selected item. Assigning a selection
 * moves the per-item PropertyChanged handlers from the old items to the new ones and raises
 * notifications for every aggregate property built from that selection. The constructor needs an
 * owner, loads the initialization settings before it derives the sample-carrier mode flags, and
 * then subscribes to application, options, licensor, experiment document and device events.
 */
using Zenlelio.Micro.Document;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Graphics;
using CyriTix.View;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.ViewModels;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Implements a view model for tile regions acquisition setup.
    /// </summary>
    public partial class TilesViewModel : SetupViewModelBase
    {
        #region Private fields and constants
        internal const string SnapImageGraphicsName = "SnapImage";
        internal const string PreviewImageGraphicsName = "PreviewImage";
        internal const string TilesAcquisitionInitializationSectionName = "TilesAcquisition";
        private const double TemplateSelectionMargin = 20;
        private const int DefaultMinTileRegionColumns = 1;
        private const int DefaultMaxTileRegionColumns = 2000;
        private const int DefaultMinTileRegionRows = 1;
        private const int DefaultMaxTileRegionRows = 2000;
        private const string SampleHolderTypeName = "Tiles";

        /// <summary>
        /// Holds the same owner that the constructor also hands to the base class as
        /// OwnerViewModel, typed here so this class can reach owner members such as
        /// ExperimentImageDocuments.
        /// </summary>
        private TransactedExperimentViewModel transactedExperimentViewModel;
        private TilesDefinitionDocument tilesDefinitionDocument;
        private DocumentContainer tilesDefinitionDocumentContainer;
        private TilesLayersViewModel overlay;
        private TilesDrawingElement currentDrawingElement;
        private Stage stage;
        private Focus focus;
        private ObjectiveChanger objectiveChanger;
        /// <summary>
        /// The selection setter attaches a handler to each item that is present when the collection
        /// is assigned, so the handlers are rewired by replacing the whole collection.
        /// </summary>
        private ObservableCollection<TileRegion> selectedTileRegions;
        private ObservableCollection<SingleTileRegion> selectedSingleTileRegions;
        /// <summary>
        /// Unlike the other selections, items of this collection get no PropertyChanged handlers
        /// from its setter.
        /// </summary>
        private ObservableCollection<SingleTileRegionArray> selectedSingleTileRegionArrays;
        private ObservableCollection<SupportPoint> selectedSupportPoints;
        private ObservableCollection<SampleHolderShape> selectedTemplateShapes;
        private NavigatorImageGraphics liveNavigator;
        private bool moveStageToNextImagingFrameAfterSnap;
        private TileImageAnimation snapAnimation;
        private bool isTilesDefinitionOpen;
        private double lastStagePositionX;
        private double lastStagePositionY;
        private DisplaySetting liveImageDisplaySetting;
        private ImageGraphics lastSelectedImageGraphics;
        private TilesContourType predefinedTileRegionContourType;
        private bool isHardwareInitialized;
        private TileRegionSetupMode tileRegionSetupMode;
        private SingleTileRegionSetupMode singleTileRegionSetupMode;
        /// <summary>
        /// Derived once in the constructor from tileRegionSetupMode as it stands after the
        /// initialization settings are loaded; it does not follow later changes made directly to
        /// the mode field.
        /// </summary>
        private bool isSampleCarrierTileRegionSetupMode;
        /// <summary>
        /// Derived in the constructor from singleTileRegionSetupMode; when true, the constructor
        /// also turns areSingleTileRegionArraysDisplayed on.
        /// </summary>
        private bool isSampleCarrierSingleTileRegionSetupMode;
        private ICommand refreshScanModeCommand;
        private ICommand refreshTileRegionAnchorModeCommand;
        private ICommand refreshPredefinedTileRegionDefinitionModeCommand;
        private ICommand refreshTileRegionSetupModeCommand;
        private ICommand refreshSingleTileRegionSetupModeCommand;
        private ICommand refreshArrayDistributionModeCommand;
        private ICommand calculateTilePositionsCommand;
        private ICommand logFocusSurfaceInfoAsTableCommand;
        private ObservableCollection<TileRegionCategory> tileRegionCategories;
        private TileRegionCategory noneCategory;
        private SingleTileRegionArrayDistributionInfo arrayDistributionInfo;
        /// <summary>
        /// Controls whether assigning SelectedSingleTileRegionArrays also raises notifications for
        /// the single-array and displayed-regions properties.
        /// </summary>
        private bool areSingleTileRegionArraysDisplayed;
        private TilesSampleHolderTemplateViewModel selectionTemplateViewModel;
        private TilesSampleHolderTemplateViewModel visualizerTemplateViewModel;
        private TilesSampleHolderTemplateViewModel standaloneTemplateViewModel;
        private bool isMetadataInitialized;
        private double minTemplateControlWidth;
        private double minTemplateControlHeight;
        private bool isCalibrationWarningShown;
        private SampleHolderTemplateGraphics templateGraphics;
        private ImagingDevice currentLiveImagingDevice;
        private GlobalTilesViewModel globalTilesViewModel;
        private VerifySupportPointsViewModel verifySupportPointsViewModel;
        private ReplicateRegionsViewModel replicateRegionsViewModel;
        private bool hasInvalidImagingDevice;
        private bool isGraphicsInfoVisible;
        private TilesPreviewImagesHandler previewImagesHandler;
        private bool showLiveInSeparateContainer;
        private bool wasContainerCollectionCreated;

        // The values for the SupportPointX and SupportPointY properties.
        private int supportPointColumns = 2;
        private int supportPointRows = 2;

        // Contains the information is the PreviewImages should be re overwritten during the acquisition.
        private bool deleteExistingPreviewImages = true;

        // Defines the acquisition interpolation behavior.
        private bool isInterpolationEnabled = true;

        // The settings for the definition of the tile regions.
        private int predefinedTileRegionColumns = 3;
        private int predefinedTileRegionRows = 3;
        private double predefinedTileRegionWidth = 2000;
        private double predefinedTileRegionHeight = 2000;
        private PredefinedTileRegionDefinitionMode predefinedTileRegionDefinitionMode = PredefinedTileRegionDefinitionMode.Tiles;

        // The warning and details that will be shown in the warning page.
        private string invalidSettingsWarning = string.Empty;
        private string invalidSettingsDetails = string.Empty;

        // Flag to prevent the execution of the SelectionChangedCallback when setting property 'SelectedElements' 
        // inside this callback.
        private bool isSelectedElementsSynchronizationEnabled = true;
        // Flag to prevent infinite loops when the undo/redo engine synchronizes its state with the state
        // of the selected template shapes.
        private bool isSelectedTemplateShapesSynchronizationEnabled = true;
        // Flag to prevent the execution of the 'InvalidateTemplateControlVisualCallback' when setting property
        // 'Template' inside this callback.
        private bool isTemplateVisualInvalidationEnabled = true;
        // Enables selecting of the 'Template' property.
        private bool isVisualizerTemplateSelectionEnabled = true;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes the view model with the provided parameters.
        /// </summary>
        /// <param name="owner">The reference to the top level view model.</param>
        public TilesViewModel(TransactedExperimentViewModel owner)
        {
            // The owner is checked before any field is set or any event is subscribed, so a failed
            // construction leaves no handlers attached.
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            transactedExperimentViewModel = owner;
            OwnerViewModel = owner;

            // Runs before the two mode flags below are computed, because those flags read
            // tileRegionSetupMode and singleTileRegionSetupMode as they are left by this call.
            LoadInitializationSettings();

            isSampleCarrierTileRegionSetupMode = (tileRegionSetupMode == TileRegionSetupMode.SampleCarrier);
            isSampleCarrierSingleTileRegionSetupMode = (singleTileRegionSetupMode == SingleTileRegionSetupMode.SampleCarrier);
            // Only switches array display on. In any other mode the field keeps its default of
            // false.
            if (isSampleCarrierSingleTileRegionSetupMode)
            {
                areSingleTileRegionArraysDisplayed = true;
            }

            // register events
            ApplicationContext.Current.BeginExit += new EventHandler(Application_BeginExit);
            // These sources are shared instances, and by normal .NET event semantics they keep a
            // reference to this view model for as long as the handlers stay subscribed.
            Options.Instance.PropertyChanged += new PropertyChangedEventHandler(Options_PropertyChanged);
            ZENLicensor.Instance.PropertyChanged += new PropertyChangedEventHandler(Licensor_PropertyChanged);

            // register on events new experiment was loaded for setting tile layer parameters correctly
            owner.ExperimentImageDocuments.CollectionChanged += new NotifyCollectionChangedEventHandler(ExperimentImageDocuments_CollectionChanged);

            // Get the instance of the global tile regions view model and update model properties.
            globalTilesViewModel = GlobalTilesViewModel.GetInstanceFromObjectNamespace();
            UpdateGlobalTilesViewModelProperties();

            // Register to the ServiceResponseAvailable event.
            DeviceManager.Instance.ServiceResponseAvailable += new EventHandler<ServiceResponseAvailableEventArgs>(DeviceManager_ServiceResponseAvailable);
        }
        #endregion

        #region Events

        /// <summary>
        /// Occurs when the view has to set the viewport for the parent image
        /// to match the preview image.
        /// </summary>
        public event EventHandler<MoveViewportEventArgs> MoveViewportRequested;

        /// <summary>
        /// Occurs when the image graphics has to be rendered to a target
        /// image without having a view shown.
        /// </summary>
        public event EventHandler<ImageGraphicsRenderingEventArgs> ImageGraphicsRenderingRequested;

        /// <summary>
        /// Occurs when the live/remember navigator changed position.
        /// </summary>
        internal event EventHandler<NavigatorPositionEventArgs> LiveNavigatorPositionChanged;

        /// <summary>
        /// Occurs when the histogram has to be updated because of changes made in the tile view.
        /// </summary>
        internal event EventHandler<EventArgs> LiveImageHistogramUpdateRequested;

        /// <summary>
        /// Occurs when the global template control should be redrawn.
        /// </summary>
        internal event EventHandler<EventArgs> UpdateTemplateVisualizerRequested;

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the tile layers view model.
        /// </summary>
        public TilesLayersViewModel Overlay
        {
            get
            {
                return overlay;
            }
        }

        /// <summary>
        /// Gets / sets the regions setup.
        /// </summary>
        public new RegionsSetup Setup
        {
            get
            {
                // A direct cast, so a base Setup that holds any type other than RegionsSetup
                // throws InvalidCastException, while a null Setup is returned as null.
                return (RegionsSetup)base.Setup;
            }
            set
            {
                // Routing through this typed property means only a RegionsSetup can be assigned
                // from here, which keeps the cast in the getter valid.
                base.Setup = value;
            }
        }

        /// <summary>
        /// Gets the localized information about the number of tiles.
        /// </summary>
        public override string Information
        {
            get
            {
                // Reads the same count that TilesCount exposes.
                int tilesCount = this.SampleHolder.TilesCount;
                string tilesCountText = PropertyConverter.GetInvariantStringFromInt32(tilesCount);
                // Only a count of exactly one uses the singular text. For example, 1 gives the
                // pattern "{0} Tile", while 0 and 2 both use the plural key with "{0} Tiles".
                if (tilesCount == 1)
                {
                    return Localizer.Instance.GetStringFormat("TilesViewModel_InfoTilesSingular", "{0} Tile", new object[] { tilesCountText });
                }

                return Localizer.Instance.GetStringFormat("TilesViewModel_InfoTilesPlural", "{0} Tiles", new object[] { tilesCountText });
            }
        }

        /// <summary>
        /// Gets the tile dimension.
        /// </summary>
        public TileDimension TileDimension
        {
            get
            {
                return Setup.SampleHolder.TileDimension;
            }
        }

        /// <summary>
        /// Gets the sample holder.
        /// </summary>
        public SampleHolder SampleHolder
        {
            get
            {
                return Setup.SampleHolder;
            }
        }

        /// <summary>
        /// Gets / sets a value indicating whether the sample holder is calibrated.
        /// </summary>
        public bool IsCalibrated
        {
            get
            {
                return Setup.SampleHolder.IsCalibrated;
            }
            set
            {
                // The value is always stored first. The extra visual work below runs only when
                // calibration is switched on, the tiles definition is open and a template exists,
                // so setting false just stores the flag.
                Setup.SampleHolder.IsCalibrated = value;
                if (!value || !IsTilesDefinitionOpen || this.SampleHolder.Template == null)
                {
                    return;
                }

                // Sizes are recalculated before the visual is invalidated, so the redraw that
                // follows works with the new dimensions.
                RecalculateTemplateControlSizes();
                InvalidateTemplateVisual();
                if (visualizerTemplateViewModel != null)
                {
                    // Uses an exact comparison with zero, so any nonzero rotation, even a tiny
                    // one, makes the visualizer respect rotation.
                    visualizerTemplateViewModel.IsRotationRespected = Template.Rotation != 0;
                    if (templateGraphics != null)
                    {
                        // The template graphics are marked modified only inside the visualizer
                        // branch, so no mark is set when there is no visualizer template view
                        // model.
                        templateGraphics.SetModified();
                    }
                }
            }
        }

        /// <summary>
        /// Gets / sets a value indicating whether constant tiles are used.
        /// </summary>
        public bool IsConstantTiles
        {
            get
            {
                return Setup.SampleHolder.IsConstantTiles;
            }
            set
            {
                // Switching constant tiles off is always applied. Switching on is applied only
                // when CheckConstantTilesMode returns true; otherwise the request is dropped
                // without any notification from this setter.
                if (!value || CheckConstantTilesMode())
                {
                    Setup.SampleHolder.IsConstantTiles = value;
                }
            }
        }

        /// <summary>
        /// Gets / sets the overlap of the tiles, rounded to three decimals.
        /// </summary>
        public double Overlap
        {
            get
            {
                return Setup.SampleHolder.Overlap;
            }
            set
            {
                // Rounds to three decimals with Math.Round's default midpoint rule, so 0.12349 is
                // stored as 0.123 and 0.1236 as 0.124. MinOverlap and MaxOverlap are not enforced
                // here.
                Setup.SampleHolder.Overlap = Math.Round(value, 3);
            }
        }

        /// <summary>
        /// Gets the minimum overlap.
        /// </summary>
        public double MinOverlap
        {
            get
            {
                return Setup.SampleHolder.MinOverlap;
            }
        }

        /// <summary>
        /// Gets the maximum overlap.
        /// </summary>
        public double MaxOverlap
        {
            get
            {
                return Setup.SampleHolder.MaxOverlap;
            }
        }

        /// <summary>
        /// Gets / sets the scan mode.
        /// </summary>
        public TilesScanMode ScanMode
        {
            get
            {
                return Setup.SampleHolder.ScanMode;
            }
            set
            {
                // Passed through without validation, so the sample holder alone decides how a new
                // scan mode is applied.
                Setup.SampleHolder.ScanMode = value;
            }
        }

        /// <summary>
        /// Gets the tile regions.
        /// </summary>
        public TileRegionCollection TileRegions
        {
            get
            {
                return this.SampleHolder.TileRegions;
            }
        }

        /// <summary>
        /// Gets the single tile regions.
        /// </summary>
        public SingleTileRegionCollection SingleTileRegions
        {
            get
            {
                return this.SampleHolder.SingleTileRegions;
            }
        }

        /// <summary>
        /// Gets the single tile region arrays.
        /// </summary>
        public SingleTileRegionArrayCollection SingleTileRegionArrays
        {
            get
            {
                return this.SampleHolder.SingleTileRegionArrays;
            }
        }

        /// <summary>
        /// Gets the support points of the template, or <c>null</c> if there is no template.
        /// </summary>
        public SupportPointCollection SupportPoints
        {
            get
            {
                SampleHolderTemplate template = this.SampleHolder.Template;
                // Bindings must handle null here, because a sample holder without a template has
                // no support points.
                return template != null ? template.SupportPoints : null;
            }
        }

        /// <summary>
        /// Gets / sets the anchor mode of the tile regions.
        /// </summary>
        public TilesAnchorMode TileRegionAnchorMode
        {
            get
            {
                return this.SampleHolder.TileRegionAnchorMode;
            }
            set
            {
                this.SampleHolder.TileRegionAnchorMode = value;
            }
        }

        /// <summary>
        /// Gets / sets the global interpolation expansion degree.
        /// </summary>
        public int GlobalInterpolationExpansionDegree
        {
            get
            {
                return Setup.SampleHolder.GlobalInterpolationExpansionDegree;
            }
            set
            {
                // No range check is made here on the degree. Any limit is left to the sample
                // holder.
                Setup.SampleHolder.GlobalInterpolationExpansionDegree = value;
            }
        }

        /// <summary>
        /// Gets / sets the local interpolation expansion degree.
        /// </summary>
        public int LocalInterpolationExpansionDegree
        {
            get
            {
                return Setup.SampleHolder.LocalInterpolationExpansionDegree;
            }
            set
            {
                Setup.SampleHolder.LocalInterpolationExpansionDegree = value;
            }
        }

        /// <summary>
        /// Gets the number of tiles.
        /// </summary>
        public int TilesCount
        {
            get
            {
                return this.SampleHolder.TilesCount;
            }
        }

        /// <summary>
        /// Gets / sets the current drawing element.
        /// </summary>
        public TilesDrawingElement CurrentDrawingElement
        {
            get
            {
                return currentDrawingElement;
            }
            set
            {
                // Skips the notification when the same element is assigned again, so bound views
                // are not refreshed for nothing.
                if (currentDrawingElement == value)
                {
                    return;
                }

                currentDrawingElement = value;
                OnPropertyChanged("CurrentDrawingElement");
            }
        }

        /// <summary>
        /// Gets / sets the selected tile regions.
        /// </summary>
        public ObservableCollection<TileRegion> SelectedTileRegions
        {
            get
            {
                return selectedTileRegions;
            }
            set
            {
                // Returning early for the same instance keeps handlers from being attached a
                // second time to items that already have them.
                if (selectedTileRegions == value)
                {
                    return;
                }

                if (selectedTileRegions != null)
                {
                    foreach (TileRegion oldTileRegion in selectedTileRegions)
                    {
                        // Detaching with a new delegate still removes the earlier handler, because
                        // .NET compares delegates by target and method.
                        oldTileRegion.PropertyChanged -= new PropertyChangedEventHandler(SelectedTileRegion_PropertyChanged);
                    }
                }

                selectedTileRegions = value;

                if (selectedTileRegions != null)
                {
                    foreach (TileRegion newTileRegion in selectedTileRegions)
                    {
                        newTileRegion.PropertyChanged += new PropertyChangedEventHandler(SelectedTileRegion_PropertyChanged);
                    }
                }

                // Every aggregate and single-item property below is computed from this collection,
                // so each one is announced to make bindings read the new selection.
                OnPropertyChanged("SelectedTileRegions");
                OnPropertyChanged("SingleSelectedTileRegion");
                OnPropertyChanged("SelectedTileRegionsAnchorPositionX");
                OnPropertyChanged("SelectedTileRegionsAnchorPositionY");
                OnPropertyChanged("SelectedTileRegionsSizeX");
                OnPropertyChanged("SelectedTileRegionsSizeY");
                OnPropertyChanged("SelectedTileRegionsColumns");
                OnPropertyChanged("SelectedTileRegionsRows");
                OnPropertyChanged("SelectedTileRegionsZ");
                OnPropertyChanged("SelectedTileRegionsIsUsedForAcquisition");
                OnPropertyChanged("SelectedTileRegionsIsProtected");
                OnPropertyChanged("CurrentTileRegionCategory");
            }
        }

        /// <summary>
        /// Gets / sets the selected single tile regions.
        /// </summary>
        public ObservableCollection<SingleTileRegion> SelectedSingleTileRegions
        {
            get
            {
                return selectedSingleTileRegions;
            }
            set
            {
                if (selectedSingleTileRegions == value)
                {
                    return;
                }

                if (selectedSingleTileRegions != null)
                {
                    foreach (SingleTileRegion oldSingleTileRegion in selectedSingleTileRegions)
                    {
                        oldSingleTileRegion.PropertyChanged -= new PropertyChangedEventHandler(SelectedSingleTileRegion_PropertyChanged);
                    }
                }

                selectedSingleTileRegions = value;

                if (selectedSingleTileRegions != null)
                {
                    foreach (SingleTileRegion newSingleTileRegion in selectedSingleTileRegions)
                    {
                        newSingleTileRegion.PropertyChanged += new PropertyChangedEventHandler(SelectedSingleTileRegion_PropertyChanged);
                    }
                }

                OnPropertyChanged("SelectedSingleTileRegions");
                OnPropertyChanged("SingleSelectedSingleTileRegion");
                OnPropertyChanged("SelectedSingleTileRegionsX");
                OnPropertyChanged("SelectedSingleTileRegionsY");
                OnPropertyChanged("SelectedSingleTileRegionsZ");
                OnPropertyChanged("SelectedSingleTileRegionsIsUsedForAcquisition");
                OnPropertyChanged("CurrentSingleTileRegionCategory");
            }
        }

        /// <summary>
        /// Gets / sets the selected single tile region arrays.
        /// </summary>
        public ObservableCollection<SingleTileRegionArray> SelectedSingleTileRegionArrays
        {
            get
            {
                return selectedSingleTileRegionArrays;
            }
            set
            {
                if (selectedSingleTileRegionArrays == value)
                {
                    return;
                }

                // Only the collection change is always announced. The single-array and
                // displayed-regions notifications are raised only while arrays are displayed.
                selectedSingleTileRegionArrays = value;
                OnPropertyChanged("SelectedSingleTileRegionArrays");
                if (AreSingleTileRegionArraysDisplayed)
                {
                    OnPropertyChanged("SingleSelectedSingleTileRegionArray");
                    OnPropertyChanged("DisplayedSingleTileRegions");
                }
            }
        }

        /// <summary>
        /// Gets / sets the selected support points.
        /// </summary>
        public ObservableCollection<SupportPoint> SelectedSupportPoints
        {
            get
            {
                return selectedSupportPoints;
            }
            set
            {
                if (selectedSupportPoints == value)
                {
                    return;
                }

                if (selectedSupportPoints != null)
                {
                    foreach (SupportPoint oldSupportPoint in selectedSupportPoints)
                    {
                        oldSupportPoint.PropertyChanged -= new PropertyChangedEventHandler(SelectedSupportPoint_PropertyChanged);
                    }
                }

                selectedSupportPoints = value;

                if (selectedSupportPoints != null)
                {
                    foreach (SupportPoint newSupportPoint in selectedSupportPoints)
                    {
                        newSupportPoint.PropertyChanged += new PropertyChangedEventHandler(SelectedSupportPoint_PropertyChanged);
                    }
                }

                OnPropertyChanged("SelectedSupportPoints");
                OnPropertyChanged("SelectedSupportPointsX");
                OnPropertyChanged("SelectedSupportPointsY");
                OnPropertyChanged("SelectedSupportPointsZ");
            }
        }

        /// <summary>
        /// Gets the selected tile region if exactly one is selected; otherwise <c>null</c>.
        /// </summary>
        public TileRegion SingleSelectedTileRegion
        {
            get
            {
                // Null for both an empty selection and a selection of several regions, so callers
                // cannot tell those two cases apart from this value.
                return (selectedTileRegions != null && selectedTileRegions.Count == 1) ? selectedTileRegions[0] : null;
            }
        }

        /// <summary>
        /// Gets the selected single tile region if exactly one is selected; otherwise <c>null</c>.
        /// </summary>
        public SingleTileRegion SingleSelectedSingleTileRegion
        {
            get
            {
                return (selectedSingleTileRegions != null && selectedSingleTileRegions.Count == 1) ? selectedSingleTileRegions[0] : null;
            }
        }

        /// <summary>
        /// Gets the selected single tile region array if exactly one is selected; otherwise <c>null</c>.
        /// </summary>
        public SingleTileRegionArray SingleSelectedSingleTileRegionArray
        {
            get
            {
                return (selectedSingleTileRegionArrays != null && selectedSingleTileRegionArrays.Count == 1) ? selectedSingleTileRegionArrays[0] : null;
            }
        }

        /// <summary>
        /// Gets / sets the anchor X position of the selected tile regions.
        /// <see cref="double.Epsilon"/> stands for no selection or differing values.
        /// </summary>
        public double SelectedTileRegionsAnchorPositionX
        {
            get
            {
                // double.Epsilon serves as the marker for "no common value". For example, anchors
                // 10.0 and 10.0 give 10.0, while 10.0 and 12.5 give double.Epsilon. Closeness is
                // decided by DoubleUtility.AreClose rather than exact equality.
                if (selectedTileRegions == null || selectedTileRegions.Count == 0)
                {
                    return double.Epsilon;
                }

                double firstValue = selectedTileRegions[0].GetAnchorPositionX();
                for (int index = 1; index < selectedTileRegions.Count; index++)
                {
                    if (!DoubleUtility.AreClose(selectedTileRegions[index].GetAnchorPositionX(), firstValue))
                    {
                        return double.Epsilon;
                    }
                }

                return firstValue;
            }
            set
            {
                // Writing back the marker is ignored, so an edit bound to a mixed selection does
                // not overwrite every region. This also means a real value equal to double.Epsilon
                // can never be set. An empty selection simply runs no iterations.
                if (selectedTileRegions == null || value == double.Epsilon)
                {
                    return;
                }

                foreach (TileRegion tileRegion in selectedTileRegions)
                {
                    tileRegion.SetAnchorPositionX(value);
                }
            }
        }

        /// <summary>
        /// Gets / sets the anchor Y position of the selected tile regions.
        /// <see cref="double.Epsilon"/> stands for no selection or differing values.
        /// </summary>
        public double SelectedTileRegionsAnchorPositionY
        {
            get
            {
                if (selectedTileRegions == null || selectedTileRegions.Count == 0)
                {
                    return double.Epsilon;
                }

                // Same comparison as for X, using the Y anchor of each region against the first
                // one.
                double firstValue = selectedTileRegions[0].GetAnchorPositionY();
                for (int index = 1; index < selectedTileRegions.Count; index++)
                {
                    if (!DoubleUtility.AreClose(selectedTileRegions[index].GetAnchorPositionY(), firstValue))
                    {
                        return double.Epsilon;
                    }
                }

                return firstValue;
            }
            set
            {
                if (selectedTileRegions == null || value == double.Epsilon)
                {
                    return;
                }

                foreach (TileRegion tileRegion in selectedTileRegions)
                {
                    tileRegion.SetAnchorPositionY(value);
                }
            }
        }

        /// <summary>
        /// Gets / sets the contour width of the selected tile regions.
        /// <see cref="double.Epsilon"/> stands for no selection or differing values.
        /// </summary>
        public double SelectedTileRegionsSizeX
        {
            get
            {
                if (selectedTileRegions == null || selectedTileRegions.Count == 0)
                {
                    return double.Epsilon;
                }

                // Only the width is compared, so regions with equal widths but different heights
                // still report a common width.
                double firstValue = selectedTileRegions[0].ContourSize.Width;
                for (int index = 1; index < selectedTileRegions.Count; index++)
                {
                    if (!DoubleUtility.AreClose(selectedTileRegions[index].ContourSize.Width, firstValue))
                    {
                        return double.Epsilon;
                    }
                }

                return firstValue;
            }
            set
            {
                if (selectedTileRegions == null || value == double.Epsilon)
                {
                    return;
                }

                foreach (TileRegion tileRegion in selectedTileRegions)
                {
                    // Each region keeps its own height. WPF's Size constructor throws
                    // ArgumentException for a negative width, so a negative value fails on the
                    // first region it reaches.
                    tileRegion.ContourSize = new Size(value, tileRegion.ContourSize.Height);
                }
            }
        }

        /// <summary>
        /// Gets / sets the contour height of the selected tile regions.
        /// <see cref="double.Epsilon"/> stands for no selection or differing values.
        /// </summary>
        public double SelectedTileRegionsSizeY
        {
            get
            {
                if (selectedTileRegions == null || selectedTileRegions.Count == 0)
                {
                    return double.Epsilon;
                }

                double firstValue = selectedTileRegions[0].ContourSize.Height;
                for (int index = 1; index < selectedTileRegions.Count; index++)
                {
                    if (!DoubleUtility.AreClose(selectedTileRegions[index].ContourSize.Height, firstValue))
                    {
                        return double.Epsilon;
                    }
                }

                return firstValue;
            }
            set
            {
                if (selectedTileRegions == null || value == double.Epsilon)
                {
                    return;
                }

                foreach (TileRegion tileRegion in selectedTileRegions)
                {
                    // Mirrors the width setter: each region keeps its own width and gets the new
                    // height.
                    tileRegion.ContourSize = new Size(tileRegion.ContourSize.Width, value);
                }
            }
        }

        /// <summary>
        /// Gets / sets the number of columns of the selected tile regions.
        /// <see cref="double.Epsilon"/> stands for no selection or differing values.
        /// </summary>
        public double SelectedTileRegionsColumns
        {
            get
            {
                if (selectedTileRegions == null || selectedTileRegions.Count == 0)
                {
                    return double.Epsilon;
                }

                // Columns are whole numbers compared exactly. The property is typed double so that
                // the same double.Epsilon marker can signal a mixed selection.
                int firstValue = selectedTileRegions[0].Columns;
                for (int index = 1; index < selectedTileRegions.Count; index++)
                {
                    if (selectedTileRegions[index].Columns != firstValue)
                    {
                        return double.Epsilon;
                    }
                }

                return firstValue;
            }
            set
            {
                if (selectedTileRegions == null || selectedTileRegions.Count == 0 || value == double.Epsilon)
                {
                    return;
                }

                // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 becomes
                // 2 and 3.5 becomes 4. A value outside the Int32 range throws OverflowException.
                int columns = Convert.ToInt32(value);
                foreach (TileRegion tileRegion in selectedTileRegions)
                {
                    tileRegion.Columns = columns;
                }
            }
        }

        /// <summary>
        /// Gets / sets the number of rows of the selected tile regions.
        /// <see cref="double.Epsilon"/> stands for no selection or differing values.
        /// </summary>
        public double SelectedTileRegionsRows
        {
            get
            {
                if (selectedTileRegions == null || selectedTileRegions.Count == 0)
                {
                    return double.Epsilon;
                }

                // Same exact integer comparison as for columns, applied to the row count.
                int firstValue = selectedTileRegions[0].Rows;
                for (int index = 1; index < selectedTileRegions.Count; index++)
                {
                    if (selectedTileRegions[index].Rows != firstValue)
                    {
                        return double.Epsilon;
                    }
                }

                return firstValue;
            }
            set
            {
                if (selectedTileRegions == null || selectedTileRegions.Count == 0 || value == double.Epsilon)
                {
                    return;
                }

                // The same rounding and overflow rules as for columns apply, so 4.6 becomes 5
                // rows.
                int rows = Convert.ToInt32(value);
                foreach (TileRegion tileRegion in selectedTileRegions)
                {
                    tileRegion.Rows = rows;
                }
            }
        }

        /// <summary>
        /// Gets / sets the Z position of the selected tile regions.
        /// <see cref="double.Epsilon"/> stands for no selection or differing values.
        /// </summary>
        public double SelectedTileRegionsZ
        {
            get
            {
                if (selectedTileRegions == null || selectedTileRegions.Count == 0)
                {
                    return double.Epsilon;
                }

                // Z values are compared with the same closeness test as the positions, so nearly
                // equal focus heights count as one common value.
                double firstValue = selectedTileRegions[0].Z;
                for (int index = 1; index < selectedTileRegions.Count; index++)
                {
                    if (!DoubleUtility.AreClose(selectedTileRegions[index].Z, firstValue))
                    {
                        return double.Epsilon;
                    }
                }

                return firstValue;
            }
            set
            {
                if (selectedTileRegions == null || value == double.Epsilon)
                {
                    return;
                }

                foreach (TileRegion tileRegion in selectedTileRegions)
                {
                    tileRegion.Z = value;
                }
            }
        }

        /// <summary>
        /// Gets / sets whether the selected tile regions are used for acquisition.
        /// <c>null</c> stands for differing values.
        /// </summary>
        public bool? SelectedTileRegionsIsUsedForAcquisition
        {
            get
            {
                // An empty selection reports false, not null. Null is returned only when the
                // selected regions disagree, for example when one region is used for acquisition
                // and another is not.
                if (selectedTileRegions == null || selectedTileRegions.Count == 0)
                {
                    return false;
                }

                bool firstValue = selectedTileRegions[0].IsUsedForAcquisition;
                for (int index = 1; index < selectedTileRegions.Count; index++)
                {
                    if (selectedTileRegions[index].IsUsedForAcquisition != firstValue)
                    {
                        return null;
                    }
                }

                return firstValue;
            }
            set
            {
                // Null, which a three-state control sends for the indeterminate state, leaves all
                // regions unchanged.
                if (selectedTileRegions == null || !value.HasValue)
                {
                    return;
                }

                foreach (TileRegion tileRegion in selectedTileRegions)
                {
                    tileRegion.IsUsedForAcquisition = value.Value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether any selected tile region is protected.
        /// Returns <c>true</c> if nothing is selected.
        /// </summary>
        public bool SelectedTileRegionsIsProtected
        {
            get
            {
                // With nothing selected the answer is true, so anything gated on this value treats
                // an empty selection like a protected one. Otherwise one protected region is
                // enough to return true.
                if (selectedTileRegions == null || selectedTileRegions.Count == 0)
                {
                    return true;
                }

                foreach (TileRegion tileRegion in selectedTileRegions)
                {
                    if (tileRegion.IsProtected)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets / sets the X position of the selected single tile regions.
        /// <see cref="double.Epsilon"/> stands for no selection or differing values.
        /// </summary>
        public double SelectedSingleTileRegionsX
        {
            get
            {
                if (selectedSingleTileRegions == null || selectedSingleTileRegions.Count == 0)
                {
                    return double.Epsilon;
                }

                // Uses the same first-value comparison as the tile region positions. For example,
                // X values 5.0, 5.0 and 7.0 give double.Epsilon.
                double firstValue = selectedSingleTileRegions[0].X;
                for (int index = 1; index < selectedSingleTileRegions.Count; index++)
                {
                    if (!DoubleUtility.AreClose(selectedSingleTileRegions[index].X, firstValue))
                    {
                        return double.Epsilon;
                    }
                }

                return firstValue;
            }
            set
            {
                // The marker value is ignored here too, so a mixed X shown in the view is never
                // written back to every single tile region.
                if (selectedSingleTileRegions == null || value == double.Epsilon)
                {
                    return;
                }

                foreach (SingleTileRegion singleTileRegion in selectedSingleTileRegions)
                {
                    singleTileRegion.X = value;
                }
            }
        }
        #endregion
    }
}
