/*
 * Turns the choices on the import screen into ImageImporterSettings for an ImageImport function,
 * and keeps the dimension flags, the child settings view models and the file-selection view model
 * in step with one another. Changing a dimension flag rebuilds the list of enabled dimensions and
 * pushes a fresh copy to the current selection view model. In the other direction, dimension lists
 * reported by the selection view model set the flags and derive z-slice and time-point counts. The
 * child view models are assigned through internal properties after construction, and most paths
 * use them without null checks, so all of them must be set before flags change, a reset runs or
 * settings are built. Settings are built anew for the function, for the controller interface and
 * for a consistency check that runs on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Processing.Import;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Processing.Controls;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// Data context for the <see cref="ImportImage"/> function view.
    /// </summary>
    [DataContextEntry("ImportImageViewModel")]
    public class ImportImageViewModel : ViewModelBase, IImageImportController, IGetFunction, ICommandSink
    {
        #region Fields

        /// <summary>
        /// Host view model that holds the function; the Function getter prefers its Function
        /// whenever that is an ImageImport.
        /// </summary>
        private readonly FunctionViewModel functionViewModel;

        /// <summary>
        /// Dimensions enabled by the flags, plus channels reported by the selection view model, in
        /// the order they were first added; it is never handed out directly, only as a new copy.
        /// </summary>
        private readonly ObservableCollection<ImageDimension> availableImageDimensions;

        /// <summary>
        /// Maps routed commands to handlers; CanExecuteCommand and ExecuteCommand forward to it.
        /// </summary>
        private readonly CommandSink commandSink;

        /// <summary>
        /// Backing fields for the child view models whose setters add or move event subscriptions.
        /// </summary>
        private IMultiChannelViewModel multiChannelViewModel;
        private IImportTimeSeriesViewModel timeSeriesViewModel;
        private IImportZStackViewModel zStackViewModel;
        private IImportImageSelectionViewModel imageSelectionViewModel;

        /// <summary>
        /// Backing fields for the dimension flags; UpdateDimensions(ImageDimension) writes most of
        /// them directly to turn a flag back on without re-entering its setter.
        /// </summary>
        private bool isZStackSelected;
        private bool isTimeSeriesSelected;
        private bool isTilesSelected;
        private bool isPositionsSelected;
        private bool isScalingExpanded;

        /// <summary>
        /// Fallback function built in the constructor; Function returns it when the host does not
        /// hold an ImageImport.
        /// </summary>
        private readonly FunctionBase function;

        /// <summary>
        /// True while ImageSelectionViewModelDimensionsChanged applies a reported list, so the flag
        /// setters it calls skip their own list rebuild and a single rebuild runs at the end.
        /// </summary>
        private bool locked;
        #endregion Fields

        #region Commands

        /// <summary>
        /// Static, so one command object is shared by all instances; each instance binds it to its
        /// own Reset through its own command sink.
        /// </summary>
        public static RoutedCommand ResetToDefaultSettingsCommand = new RoutedCommand();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ImportImageViewModel class.
        /// </summary>
        public ImportImageViewModel(FunctionViewModel functionViewModel)
        {
            // The new ImageImport gets an empty settings object and this instance as its
            // controller, whose GetCurrentSettings builds settings on demand.
            this.functionViewModel = functionViewModel;
            function = new ImageImport { Settings = new ImageImporterSettings(), Controller = this };

            // The function is handed to the host and read back through Function, so a different
            // ImageImport kept by the host wins over the one built here.
            functionViewModel.Function = Function;
            // Starts empty even though the multi-channel flag starts on; Channels is added only at
            // the first list rebuild.
            availableImageDimensions = new ObservableCollection<ImageDimension>();

            // The sink must exist before RegisterCommands binds the reset command to it.
            commandSink = new CommandSink();
            RegisterCommands();
        }

        /// <summary>
        /// Initializes a new instance of the ImportImageViewModel class.
        /// </summary>
        public ImportImageViewModel()
            : this(FunctionViewModel.CreateBatchFunctionViewModel())
        {
        }

        #endregion Constructors

        #region Properties

        #region Function Properties

        /// <summary>
        /// Gets the import function.
        /// </summary>
        public FunctionBase Function
        {
            // Returns the host's function when it is an ImageImport, otherwise the fallback, so a
            // cast of the result to ImageImport always succeeds.
            get { return (functionViewModel.Function as ImageImport) ?? function; }
        }

        /// <summary>
        /// Flag to signal that the image is a MultiChannel image.
        /// </summary>
        private bool isMultiChannelSelected = true;

        /// <summary>
        /// Gets or sets a value indicating whether [is multi channel selected].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [is multi channel selected]; otherwise, <c>false</c>.
        /// </value>
        public bool IsMultiChannelSelected
        {
            get
            {
                return isMultiChannelSelected;
            }
            set
            {
                // Side effects run only on a real change, so assigning the current value does
                // nothing.
                if (value != isMultiChannelSelected)
                {
                    isMultiChannelSelected = value;

                    // The list is rebuilt before the notification, and the flag may already be
                    // back on if it was the last one selected.
                    UpdateDimensions(ImageDimension.C);
                    OnPropertyChanged("IsMultiChannelSelected");

                    // Refreshes the automatic-import preview, because whether channels act as an
                    // identifier depends on this flag; the handler does not read the empty event
                    // args.
                    MultiChannelViewModelChannelModified(this, new EventArgs<ImportChannelViewModel>());
                }
            }
        }

        /// <summary>
        /// Flag to signal that the image is a ZStack.
        /// </summary>
        public bool IsZStackSelected
        {
            get
            {
                return isZStackSelected;
            }
            set
            {
                if (value != isZStackSelected)
                {
                    isZStackSelected = value;

                    // Same pattern as the multi-channel flag, without the preview refresh.
                    UpdateDimensions(ImageDimension.Z);
                    OnPropertyChanged("IsZStackSelected");
                }
            }
        }

        /// <summary>
        /// Flag to signal that the image is a time series.
        /// </summary>
        public bool IsTimeSeriesSelected
        {
            get
            {
                return isTimeSeriesSelected;
            }
            set
            {
                if (value != isTimeSeriesSelected)
                {
                    isTimeSeriesSelected = value;

                    // Rebuilding before notifying means a forced re-select is already in place
                    // when bindings read the value.
                    UpdateDimensions(ImageDimension.T);
                    OnPropertyChanged("IsTimeSeriesSelected");
                }
            }
        }

        /// <summary>
        /// Flag to signal that the image is a tiles image.
        /// </summary>
        public bool IsTilesSelected
        {
            get
            {
                return isTilesSelected;
            }
            set
            {
                if (value != isTilesSelected)
                {
                    isTilesSelected = value;

                    // Tiles also reach the settings as IsMosaicImage in automatic mode.
                    UpdateDimensions(ImageDimension.M);
                    OnPropertyChanged("IsTilesSelected");
                }
            }
        }

        /// <summary>
        /// Flag to signal that the image is a Position Image.
        /// </summary>
        public bool IsPositionsSelected
        {
            get
            {
                return isPositionsSelected;
            }
            set
            {
                if (value != isPositionsSelected)
                {
                    isPositionsSelected = value;

                    // Same pattern as the other dimension flags.
                    UpdateDimensions(ImageDimension.S);
                    OnPropertyChanged("IsPositionsSelected");
                }
            }
        }

        /// <summary>
        /// Flag to indicate that the scaling settings are expanded
        /// </summary>
        public bool IsScalingExpanded
        {
            get
            {
                return isScalingExpanded;
            }
            set
            {
                if (value != isScalingExpanded)
                {
                    isScalingExpanded = value;

                    // Scaling is not a dimension, so only the notification is raised and no list
                    // rebuild runs.
                    OnPropertyChanged("IsScalingExpanded");
                }
            }
        }

        #endregion Function Properties

        #region ViewModel Properties

        /// <summary>
        /// ViewModel for the Multichannel settings.
        /// </summary>
        internal IMultiChannelViewModel MultiChannelViewModel
        {
            get
            {
                return multiChannelViewModel;
            }
            set
            {
                if (value != multiChannelViewModel)
                {
                    multiChannelViewModel = value;
                    // The new view model is subscribed so that channel edits refresh the
                    // automatic-import preview.
                    if (multiChannelViewModel != null)
                    {
                        multiChannelViewModel.ChannelModified += MultiChannelViewModelChannelModified;
                    }
                }
            }
        }

        /// <summary>
        /// ViewModel for the time series settings.
        /// </summary>
        internal IImportTimeSeriesViewModel TimeSeriesViewModel
        {
            get
            {
                return timeSeriesViewModel;
            }
            set
            {
                if (timeSeriesViewModel != value)
                {
                    // The PropertyChanged subscription moves from the old view model to the new
                    // one, so only the current one drives the time-series index ranges.
                    if (timeSeriesViewModel != null)
                    {
                        timeSeriesViewModel.PropertyChanged -= TimeSeriesViewModelPropertyChanged;
                    }

                    timeSeriesViewModel = value;
                    if (timeSeriesViewModel != null)
                    {
                        timeSeriesViewModel.PropertyChanged += TimeSeriesViewModelPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// ViewModel for the ZStack settings.
        /// </summary>
        internal IImportZStackViewModel ZStackViewModel
        {
            get
            {
                return zStackViewModel;
            }
            set
            {
                if (value != zStackViewModel)
                {
                    if (zStackViewModel != null)
                    {
                        // The PropertyChanged subscription moves from the old view model to the
                        // new one, so only the current one drives the z-slice index ranges.
                        zStackViewModel.PropertyChanged -= ZStackViewModelPropertyChanged;
                    }

                    zStackViewModel = value;
                    if (zStackViewModel != null)
                    {
                        zStackViewModel.PropertyChanged += ZStackViewModelPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// ViewModel for the Tiles settings.
        /// </summary>
        internal IImportMosaicViewModel TilesViewModel { get; set; }

        /// <summary>
        /// ViewModel for the Positions settings.
        /// </summary>
        internal IImportPositionsViewModel PositionsViewModel { get; set; }

        /// <summary>
        /// ViewModel for scaling settings.
        /// </summary>
        internal IImportScalingViewModel ScalingViewModel { get; set; }

        /// <summary>
        /// ViewModel for the Image Selection settings.
        /// </summary>
        internal IImportImageSelectionViewModel ImageSelectionViewModel
        {
            get
            {
                return imageSelectionViewModel;
            }
            set
            {
                if (value != imageSelectionViewModel)
                {
                    imageSelectionViewModel = value;

                    if (imageSelectionViewModel != null)
                    {
                        // Wires the four selection events: consistency check request, mode switch,
                        // a full reported dimension list, and a change to one dimension's indices.
                        imageSelectionViewModel.CheckConsistency_Requested += ImageSelectionViewModelCheckConsistencyRequested;
                        imageSelectionViewModel.ImportMode_Changed += ImageSelectionViewModelImportModeChanged;
                        imageSelectionViewModel.Dimensions_Changed += ImageSelectionViewModelDimensionsChanged;
                        imageSelectionViewModel.DimensionProperty_Changed += ImageSelectionViewModelDimensionPropertyChanged;

                        // Seeds the current view model with a copy of the enabled dimensions; if
                        // CurrentViewModel is null here, it is filled only at the next list
                        // rebuild.
                        if (imageSelectionViewModel.CurrentViewModel != null)
                        {
                            imageSelectionViewModel.CurrentViewModel.AvailableImageDimensions = new ObservableCollection<ImageDimension>(availableImageDimensions);
                        }
                    }
                }
            }
        }

        #endregion ViewModel Properties

        #endregion Properties

        #region Methods

        #region IGetFunction Implementation

        /// <summary>
        /// Explicit interface member that returns the same object as Function.
        /// </summary>
        FunctionBase IGetFunction.GetFunction()
        {
            return Function;
        }

        #endregion

        #region IImageImportController Implementation

        /// <summary>
        /// Returns the current settings.
        /// </summary>
        public ImageImporterSettings GetCurrentSettings()
        {
            // Builds a new settings object on each call; the result is null while ZStackViewModel
            // is unset or the import mode is None.
            return GetSettings();
        }

        #endregion

        /// <summary>
        /// Register the command bindings
        /// </summary>
        private void RegisterCommands()
        {
            // The can-execute delegate always returns true, so the reset command is never
            // disabled.
            commandSink.RegisterCommand(ResetToDefaultSettingsCommand,
                param => true,
                param => Reset());
        }

        /// <summary>
        /// Reset to the default settings
        /// </summary>
        private void Reset()
        {
            // Multi-channel is switched on first, so at least one flag stays on while the others
            // are cleared and the last-flag rule in UpdateDimensions(ImageDimension) never forces
            // one back. Every flag setter also rebuilds the list, which needs
            // ImageSelectionViewModel and its CurrentViewModel to be set.
            IsMultiChannelSelected = true;
            MultiChannelViewModel.ResetToDefault();

            IsZStackSelected = false;
            ZStackViewModel.ResetToDefaults();

            IsTimeSeriesSelected = false;
            TimeSeriesViewModel.ResetToDefaults();

            IsTilesSelected = false;
            TilesViewModel.ResetToDefaults();

            IsPositionsSelected = false;
            PositionsViewModel.ResetToDefaults();

            IsScalingExpanded = false;
            ScalingViewModel.ResetToDefaults();

            // Both selection modes are reset, not only the active one.
            ImageSelectionViewModel.AutomaticImportViewModel.ResetToDefaults();

            ImageSelectionViewModel.SequentialImportViewModel.ResetToDefaults();
        }

        /// <summary>
        /// Updates the function settings.
        /// </summary>
        private void UpdateSettings()
        {
            ((ImageImport)Function).Settings = GetSettings();
        }

        /// <summary>
        /// Updates the dimensions depending on the selections.
        /// </summary>
        /// <param name="dimension">The updated dimension.</param>
        private void UpdateDimensions(ImageDimension dimension)
        {
            // Counts the flags that are on after the change; for example, clearing z-stack while
            // only z-stack was on gives 0.
            int selectedDims = 0;
            selectedDims += IsMultiChannelSelected ? 1 : 0;
            selectedDims += IsZStackSelected ? 1 : 0;
            selectedDims += IsTimeSeriesSelected ? 1 : 0;
            selectedDims += IsTilesSelected ? 1 : 0;
            selectedDims += IsPositionsSelected ? 1 : 0;

            // If the change left no flag on, the flag just cleared is switched back on and
            // announced, so at least one dimension always stays selected and the checkbox shows
            // checked again. For example, with only Tiles on, unchecking Tiles gives a count of 0,
            // and the Tiles case sets the flag back to true.
            if (selectedDims == 0)
            {
                switch (dimension)
                {
                    case ImageDimension.C:
                        isMultiChannelSelected = true;
                        OnPropertyChanged("IsMultiChannelSelected");
                        break;
                    case ImageDimension.Z:
                        isZStackSelected = true;
                        OnPropertyChanged("IsZStackSelected");
                        break;
                    case ImageDimension.T:
                        isTimeSeriesSelected = true;
                        OnPropertyChanged("IsTimeSeriesSelected");
                        break;
                    case ImageDimension.M:
                        isTilesSelected = true;
                        OnPropertyChanged("IsTilesSelected");
                        break;
                    case ImageDimension.S:
                        IsPositionsSelected = true;
                        OnPropertyChanged("IsPositionsSelected");
                        break;
                }
            }
            // While locked, the rebuild is skipped, because
            // ImageSelectionViewModelDimensionsChanged rebuilds once after it has set all the
            // flags.
            if (!locked)
            {
                UpdateDimensions();
            }
        }

        /// <summary>
        /// Updates the dimensions depending on the selections.
        /// </summary>
        private void UpdateDimensions()
        {
            // Each dimension is added if selected and missing, and removed if cleared and present,
            // so the list holds no duplicates and keeps first-added order rather than a fixed
            // order.
            if (!availableImageDimensions.Contains(ImageDimension.C) && IsMultiChannelSelected)
            {
                availableImageDimensions.Add(ImageDimension.C);
            }

            if (availableImageDimensions.Contains(ImageDimension.C) && !IsMultiChannelSelected)
            {
                availableImageDimensions.Remove(ImageDimension.C);
            }

            if (!availableImageDimensions.Contains(ImageDimension.Z) && IsZStackSelected)
            {
                availableImageDimensions.Add(ImageDimension.Z);
            }

            if (availableImageDimensions.Contains(ImageDimension.Z) && !IsZStackSelected)
            {
                availableImageDimensions.Remove(ImageDimension.Z);
            }

            if (!availableImageDimensions.Contains(ImageDimension.T) && IsTimeSeriesSelected)
            {
                availableImageDimensions.Add(ImageDimension.T);
            }

            if (availableImageDimensions.Contains(ImageDimension.T) && !IsTimeSeriesSelected)
            {
                availableImageDimensions.Remove(ImageDimension.T);
            }

            if (!availableImageDimensions.Contains(ImageDimension.M) && IsTilesSelected)
            {
                availableImageDimensions.Add(ImageDimension.M);
            }

            if (availableImageDimensions.Contains(ImageDimension.M) && !IsTilesSelected)
            {
                availableImageDimensions.Remove(ImageDimension.M);
            }

            if (!availableImageDimensions.Contains(ImageDimension.S) && IsPositionsSelected)
            {
                availableImageDimensions.Add(ImageDimension.S);
            }

            if (availableImageDimensions.Contains(ImageDimension.S) && !IsPositionsSelected)
            {
                availableImageDimensions.Remove(ImageDimension.S);
            }
            // A copy is published, so later edits to the private list reach the view only at the
            // next rebuild; this line throws if ImageSelectionViewModel or its CurrentViewModel is
            // null.
            ImageSelectionViewModel.CurrentViewModel.AvailableImageDimensions = new ObservableCollection<ImageDimension>(availableImageDimensions);
        }

        /// <summary>
        /// Checks the consistency.
        /// </summary>
        private void CheckConsistency()
        {
            // In mode None there is no importer, and no check starts.
            IImageImporter importer = GetImporter();
            if (importer != null)
            {
                // The job runs on a new background thread named ConsistencyCheck, so it does not
                // block the UI thread and does not keep the process alive at exit; nothing here
                // waits for it or reads a result.
                var consistencyCheckJob = new ImportConsistencyCheckJob(importer);
                var consistencyCheckJobThreadStart = new ThreadStart(consistencyCheckJob.Start);

                var threadConsistencyCheckJob = new Thread(consistencyCheckJobThreadStart) { Name = "ConsistencyCheck", IsBackground = true };
                threadConsistencyCheckJob.Start();
            }
        }

        /// <summary>
        /// Gets the importer.
        /// </summary>
        private IImageImporter GetImporter()
        {
            IImageImporter importer = null;
            ImageImporterSettings settings = GetSettings();
            // Uses the same mode switch as GetSettings: each of the two modes gets its own
            // importer type, None yields null, and any other value throws.
            switch (ImageSelectionViewModel.ImportMode)
            {
                case ImageImportMode.Automatic:
                    importer = new AutomaticImageImporter(settings);
                    break;
                case ImageImportMode.Sequential:
                    importer = new SequentialImageImporter(settings);
                    break;
                case ImageImportMode.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return importer;
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        private ImageImporterSettings GetSettings()
        {
            // Without the z-stack view model no settings are built; the other child view models
            // are read without checks and must already be set.
            if (ZStackViewModel == null)
            {
                return null;
            }

            // The z-stack values are copied field by field, with Range stored as ZStackHeight.
            var zSettings = new ZStackSettings
                                {
                                    Slices = ZStackViewModel.Slices,
                                    ZStackHeight = ZStackViewModel.Range,
                                    Interval = ZStackViewModel.Interval,
                                    HasExtendedParameters = ZStackViewModel.HasExtendedParameters,
                                    NumericAperture = ZStackViewModel.NumericAperture,
                                    ImmersionMedium = ZStackViewModel.ImmersionMedium,
                                    Amplification = ZStackViewModel.Amplification
                                };

            // The active scaling is read from the ScalingManager singleton each time settings are
            // built and stored through Clone(), next to the manual X and Y values and the
            // UseActiveScaling flag.
            Scaling scaling = ScalingManager.Instance.ActiveScaling;

            var scalingSettings = new ScalingSettings
                                  {
                                      ScaleX = ScalingViewModel.ScaleX,
                                      ScaleY = ScalingViewModel.ScaleY,
                                      SelectedScalingUnitItemX = ScalingViewModel.SelectedScalingUnitItemX,
                                      SelectedScalingUnitItemY = ScalingViewModel.SelectedScalingUnitItemY,
                                      CurrentScaling = scaling.Clone(),
                                      UseActiveScaling = ScalingViewModel.UseActiveScaling
                                  };

            // The view model's Interval goes to the Intervall property and its Cycles to
            // PointsInTime.
            var timeSeriesSettings = new TimeSeriesSettings
                                     {
                                         Duration = TimeSeriesViewModel.Duration,
                                         Intervall = TimeSeriesViewModel.Interval,
                                         PointsInTime = TimeSeriesViewModel.Cycles,
                                         IntervalTimeUnit = TimeSeriesViewModel.IntervalTimeUnit,
                                         DurationTimeUnit = TimeSeriesViewModel.DurationTimeUnit
                                     };

            // Tile counts, overlap and scan mode are copied as they stand, whether or not tiles
            // are selected.
            var tilesSettings = new TilesSettings
                                {
                                    TilesX = TilesViewModel.TilesX,
                                    TilesY = TilesViewModel.TilesY,
                                    TileOverlap = TilesViewModel.TileOverlap,
                                    ScanMode = TilesViewModel.ScanMode
                                };

            // The positions are copied into a new list, so the settings do not share the view
            // model's list object.
            var positionSettings = new PositionSettings
                                   {
                                       Positions = new List<Position>(PositionsViewModel.Positions)
                                   };

            ImageImporterSettings settings = null;
            // Only the file-selection part depends on the mode. A null Files collection becomes an
            // empty one, and channel settings are taken only while the multi-channel flag is on,
            // otherwise an empty list. Automatic mode adds Suffix, IsMosaicImage and
            // UseMultiChannelDefinition, the last forced to false without channels.
            switch (ImageSelectionViewModel.ImportMode)
            {
                case ImageImportMode.Automatic:
                    settings = new ImageImporterSettings
                               {
                                   Files = ImageSelectionViewModel.AutomaticImportViewModel.Files ?? new ObservableCollection<ImageFileInfo>(),
                                   Dimensions = new List<AutomaticImageDimension>(ImageSelectionViewModel.AutomaticImportViewModel.Dimensions),
                                   Prefix = ImageSelectionViewModel.AutomaticImportViewModel.Prefix,
                                   Suffix = ImageSelectionViewModel.AutomaticImportViewModel.Suffix,
                                   Channels = IsMultiChannelSelected ? MultiChannelViewModel.GetImportChannelSettings() : new List<ImportChannelSettings>(),
                                   IsMosaicImage = IsTilesSelected,
                                   UseMultiChannelDefinition = IsMultiChannelSelected
                                       ? ImageSelectionViewModel.AutomaticImportViewModel.UseMultiChannelDefinition
                                       : false
                               };
                    break;
                // Sequential mode copies its dimension list in reverse order; for example, a list
                // of Channels then ZSlices becomes ZSlices then Channels in the settings. It adds
                // the multi-page options instead of a suffix.
                case ImageImportMode.Sequential:
                    settings = new ImageImporterSettings
                               {
                                   Files = ImageSelectionViewModel.SequentialImportViewModel.Files ?? new ObservableCollection<ImageFileInfo>(),
                                   Dimensions = new List<AutomaticImageDimension>(ImageSelectionViewModel.SequentialImportViewModel.Dimensions.Reverse()),
                                   Prefix = ImageSelectionViewModel.SequentialImportViewModel.Prefix,
                                   Channels = IsMultiChannelSelected ? MultiChannelViewModel.GetImportChannelSettings() : new List<ImportChannelSettings>(),
                                   IsMultiPageImage = ImageSelectionViewModel.SequentialImportViewModel.IsMultiPageImage,
                                   MultiPageFile = ImageSelectionViewModel.SequentialImportViewModel.MultiPageImageFile
                               };
                    break;
                // Mode None leaves settings null, so no dimension settings are attached and null
                // is returned.
                case ImageImportMode.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // The dimension settings are attached in both modes whether or not their flags are on;
            // the flags themselves reach the settings only through the channel list,
            // UseMultiChannelDefinition and IsMosaicImage.
            if (settings != null)
            {
                settings.TilesSettings = tilesSettings;
                settings.ZStackSettings = zSettings;
                settings.Scaling = scalingSettings;
                settings.TimeSeriesSettings = timeSeriesSettings;
                settings.PositionSettings = positionSettings;
                settings.ImportMode = ImageSelectionViewModel.ImportMode;
            }

            return settings;
        }

        /// <summary>
        /// Refreshes the automatic-import preview with the channel names; channel-as-identifier
        /// counts only while the multi-channel flag is on. Nothing happens in the other modes or
        /// before the selection view models exist.
        /// </summary>
        private void MultiChannelViewModelChannelModified(object sender, EventArgs<ImportChannelViewModel> e)
        {
            if (ImageSelectionViewModel != null && ImageSelectionViewModel.ImportMode == ImageImportMode.Automatic
                && ImageSelectionViewModel.AutomaticImportViewModel != null)
            {
                // MultiChannelViewModel is used here without a check; with no channel list, the
                // preview gets null instead of names but still gets the identifier option.
                if (MultiChannelViewModel.Channels != null)
                {
                    ImageSelectionViewModel.AutomaticImportViewModel.UpdatePreview(MultiChannelViewModel.Channels
                                                                                                .Select(channel => channel.ChannelSetting.Name).ToList(),
                                                                                   MultiChannelViewModel.UseChannelAsIdentifier && IsMultiChannelSelected);

                }
                else
                {
                    ImageSelectionViewModel.AutomaticImportViewModel.UpdatePreview(null,
                                                                                   MultiChannelViewModel.UseChannelAsIdentifier && IsMultiChannelSelected);
                }
            }
        }

        /// <summary>
        /// Occurs when [import mode_ changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ImageSelectionViewModelImportModeChanged(object sender, EventArgs<ImageImportMode> e)
        {
            // The enabled dimensions are pushed to whichever view model is current after the
            // switch, and the function's settings are rebuilt for the new mode.
            UpdateDimensions();
            UpdateSettings();
        }

        /// <summary>
        /// Occurs when [dimensions_ changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ImageSelectionViewModelDimensionsChanged(object sender, EventArgs<IList<AutomaticImageDimension>> e)
        {

            // Ignores the event until the list and both view models that hold counts exist.
            if (e.Data == null ||
                ZStackViewModel == null ||
                TimeSeriesViewModel == null)
            {
                return;
            }

            // First pass: z-slice and time-series counts are derived only for dimensions whose
            // flag is still off, so counts the user already set are kept.
            foreach (var automaticDimension in e.Data)
            {
                if (automaticDimension.Dimension.HasValue)
                {
                    switch (automaticDimension.Dimension.GetValueOrDefault())
                    {
                        case ImageDimension.Z:
                            if (!IsZStackSelected)
                            {
                                // Count is (EndIndex - StartIndex + 1) / Step with integer
                                // division, at least 1; for example, StartIndex 1, EndIndex 10,
                                // Step 3 gives 10 / 3 = 3, and a range that divides to 0 still
                                // gives 1.
                                ZStackViewModel.Slices = Math.Max((automaticDimension.EndIndex - automaticDimension.StartIndex + 1) / automaticDimension.Step, 1);
                            }
                            break;
                        case ImageDimension.T:
                            if (!IsTimeSeriesSelected)
                            {
                                TimeSeriesViewModel.Cycles = Math.Max((automaticDimension.EndIndex - automaticDimension.StartIndex + 1) / automaticDimension.Step, 1);
                            }
                            break;
                        case ImageDimension.C:
                            // A reported channel dimension is added to the list at once, even
                            // during a locked pass.
                            if (!availableImageDimensions.Contains(ImageDimension.C))
                            {
                                availableImageDimensions.Add(ImageDimension.C);
                            }
                            break;
                    }
                }
            }

            // A nested call that arrives while a list is being applied stops here after the count
            // updates, so only the outer call sets flags.
            if (locked)
            {
                return;
            }

            // Locks, so the flag setters below skip their separate rebuilds.
            locked = true;
            // Channels leaves the list when the new list lacks it, before the flags are set.
            if (!e.Data.Any(param => param.Dimension.HasValue && param.Dimension.GetValueOrDefault() == ImageDimension.C) &&
                availableImageDimensions.Contains(ImageDimension.C))
            {
                availableImageDimensions.Remove(ImageDimension.C);
            }

            // Each flag becomes whether the list contains that dimension, in this fixed order; if
            // the list has none of them, the last-flag rule switches back on whichever flag would
            // have been cleared last.
            IsMultiChannelSelected = e.Data.Any(param => param.Dimension.HasValue && param.Dimension.GetValueOrDefault() == ImageDimension.C);
            IsZStackSelected = e.Data.Any(param => param.Dimension.HasValue && param.Dimension.GetValueOrDefault() == ImageDimension.Z);
            IsTimeSeriesSelected = e.Data.Any(param => param.Dimension.HasValue && param.Dimension.GetValueOrDefault() == ImageDimension.T);
            IsTilesSelected = e.Data.Any(param => param.Dimension.HasValue && param.Dimension.GetValueOrDefault() == ImageDimension.M);
            IsPositionsSelected = e.Data.Any(param => param.Dimension.HasValue && param.Dimension.GetValueOrDefault() == ImageDimension.S);

            // One rebuild with the final flag values, then the lock is released.
            UpdateDimensions();

            locked = false;
        }

        /// <summary>
        /// Occurs when [dimension property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ImageSelectionViewModelDimensionPropertyChanged(object sender, EventArgs<AutomaticImageDimension> e)
        {
            // Recomputes the count for one edited z-slice or time-series dimension with the same
            // formula as for a full list, but regardless of the flags; for example, StartIndex 0,
            // EndIndex 99, Step 1 gives 100.
            if (e.Data != null)
            {
                switch (e.Data.Dimension.GetValueOrDefault())
                {
                    case ImageDimension.Z:
                        ZStackViewModel.Slices = Math.Max((e.Data.EndIndex - e.Data.StartIndex + 1) / e.Data.Step, 1);
                        break;
                    case ImageDimension.T:
                        TimeSeriesViewModel.Cycles = Math.Max((e.Data.EndIndex - e.Data.StartIndex + 1) / e.Data.Step, 1);
                        break;
                }
            }
        }

        /// <summary>
        /// Occurs when [z stack view model property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ZStackViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // When the slice count changes, every z-slice entry of the current view model gets
            // EndIndex = StartIndex + Slices - 1, which ignores Step; for example, StartIndex 1
            // and 20 slices give EndIndex 20. The cast to int drops any fraction.
            if (e.PropertyName.Equals("Slices"))
            {
                foreach (var dim in ImageSelectionViewModel.CurrentViewModel.Dimensions)
                {
                    if (dim.Dimension.GetValueOrDefault() == ImageDimension.Z)
                    {
                        dim.EndIndex = dim.StartIndex + (int)ZStackViewModel.Slices - 1;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when [Time Series view model property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void TimeSeriesViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts to the property named PointsInTime and writes Cycles into every time-series
            // range the same way; for example, StartIndex 0 and 12 cycles give EndIndex 11.
            if (e.PropertyName.Equals("PointsInTime"))
            {
                foreach (var dim in ImageSelectionViewModel.CurrentViewModel.Dimensions)
                {
                    if (dim.Dimension.GetValueOrDefault() == ImageDimension.T)
                    {
                        dim.EndIndex = dim.StartIndex + TimeSeriesViewModel.Cycles - 1;
                    }
                }
            }
        }

        private void ImageSelectionViewModelCheckConsistencyRequested(object sender, System.EventArgs e)
        {
            // Starts the background check; the request's sender and arguments are not used.
            CheckConsistency();
        }
        #endregion Methods

        /// <summary>
        /// Both ICommandSink members forward to the sink, which holds only the reset command
        /// registered in RegisterCommands.
        /// </summary>
        public bool CanExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            return commandSink.CanExecuteCommand(command, parameter, out handled);
        }

        public void ExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            commandSink.ExecuteCommand(command, parameter, out handled);
        }
    }
}
