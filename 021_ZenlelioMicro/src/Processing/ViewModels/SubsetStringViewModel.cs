/*
 * Holds the user's choice of channels, ranges of the other image dimensions and an XY rectangle
 * for processing an image, and turns that choice into a subset text, or parses such a text back
 * into the choice. Setting Image rebuilds everything: dimension views are created from the image
 * bounds, the channel list is cloned from the image metadata and reduced to one entry per name,
 * and the rectangle on the 2D view's processing layer is looked up. Changes from the channel
 * settings, the dimension views, the overlay and the rectangle all arrive in
 * OnObservedObjectPropertyChanged and end in UpdateSubsetString, which only raises notifications.
 * The text itself is built on demand by the SubsetString getter. The internalUpdatePending flag
 * silences those notifications, and blocks writes to SubsetString, while a batch of changes is in
 * progress.
 */
using Zenlelio.Micro.Document;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using Zenlelio.Micro.Graphics;
using CyriTix;
using System.Diagnostics.CodeAnalysis;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.ViewModels;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public sealed class SubsetStringViewModel : ExtendedViewModelBase
    {
        #region Private Variables

        #region Lists

        /// <summary>
        /// Created lazily by ModeListItemsXY on first access and then reused.
        /// </summary>
        private MetadataListItemCollection modeListItemsXY;
        #endregion Lists

        /// <summary>
        /// Both the view and the image are held through WeakReference, so their getters return null
        /// once the target has been collected, even without a setter call.
        /// </summary>
        private WeakReference imageViewReference;
        private WeakReference imageReference;
        private DisplaySetting displaySetting = new DisplaySetting();
        /// <summary>
        /// Maps each channel name to the one-based positions of every channel with that name in the
        /// cloned metadata list; filled by UpdateDisplaySettings and read by CreateChannelString to
        /// expand a name back to all of its positions.
        /// </summary>
        private Dictionary<string, List<int>> channelsMap = new Dictionary<string, List<int>>();
        private DimensionSelectionMode modeC;
        private DimensionSelectionMode modeXY;

        private RectangleGraphics rectangleGraphics;
        private GraphicLayer graphicLayer;

        private LayersViewModel overlay;

        private ExtendedImageDimensionViewCollection imageDimensionCollection;

        private RelayCommand getCurrentPositionCommand;
        /// <summary>
        /// Fixed at construction; only DefaultButtonVisibility reads it.
        /// </summary>
        private readonly bool isAggregated;

        private bool roiSelectionEnabled;
        /// <summary>
        /// Re-entrancy guard: while true, UpdateSubsetString raises nothing and the SubsetString
        /// setter ignores writes. Every block that sets it resets it in a finally.
        /// </summary>
        private bool internalUpdatePending;
        /// <summary>
        /// Backing store for RoiLeft, RoiTop, RoiWidth and RoiHeight; it keeps its values when
        /// RectangleGraphics is cleared.
        /// </summary>
        private Int32Rect roi;
        #endregion Private Variables

        #region Constructor/Destructor

        public SubsetStringViewModel()
            : this(false)
        {

        }

        public SubsetStringViewModel(bool isAggregated)
        {
            this.roiSelectionEnabled = true;
            this.isAggregated = isAggregated;

            // Registers the initial empty DisplaySetting; UpdateDisplaySettings stops listening to
            // it before replacing it with a clone taken from the image.
            this.StartListening(DisplaySetting);
        }

        #endregion Constructor/Destructor

        #region Public Properties

        public Visibility DefaultButtonVisibility
        {
            get
            {
                // Aggregated instances hide the default button; all others show it.
                if (!isAggregated)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        public bool ROISelectionEnabled
        {
            get => roiSelectionEnabled;

            set
            {
                if (value != roiSelectionEnabled)
                {
                    roiSelectionEnabled = value;
                    OnPropertyChanged("ROISelectionEnabled");
                }
            }
        }

        #region Commands

        public RelayCommand GetCurrentPositionCommand
        {
            get
            {
                // Created on first access so the command methods are bound once;
                // CanGetCurrentPosition decides whether it can run.
                if (getCurrentPositionCommand is null)
                    getCurrentPositionCommand = new RelayCommand(GetCurrentPosition, CanGetCurrentPosition);

                return getCurrentPositionCommand;
            }
        }
        #endregion Commands

        public bool IsEnabled
        {
            get
            {
                return !(Image is null);
            }
        }

        public ExtendedImageDimensionViewCollection ImageDimensionCollection
        {
            // Never returns null: a missing collection is created on demand, so callers can
            // enumerate it before any image is set.
            get => imageDimensionCollection ?? (imageDimensionCollection = new ExtendedImageDimensionViewCollection());
            set
            {
                if (imageDimensionCollection != value)
                {
                    imageDimensionCollection = value;
                    this.OnPropertyChanged("ImageDimensionCollection");
                }
            }
        }

        public bool HaveImage2dView
        {
            get
            {
                return !(this.ImageView is null);
            }
        }

        public DisplaySetting DisplaySetting
        {
            get
            {
                return this.displaySetting;
            }
        }

        public bool DisplaySettingVisible
        {
            get
            {
                // False both when there is no channel setting, which is the case after Image is
                // cleared, and for single-channel images.
                return !(displaySetting is null) && displaySetting.IsMultiChannel;
            }
        }

        public LayersViewModel Overlay
        {
            get => overlay;
            set
            {
                if (overlay != value)
                {
                    // Moves change tracking from the old overlay to the new one; the override
                    // reacts to its SelectedElements changes.
                    if (!(overlay is null))
                        this.StopListening(overlay);

                    overlay = value;
                    this.StartListening(this.Overlay);
                }
            }
        }

        public ImageViewModel ImageView
        {
            get
            {
                if (this.imageViewReference is null)
                    return null;

                return this.imageViewReference.Target as ImageViewModel;
            }
            set
            {
                // A null value clears the stored view reference and stops tracking the overlay.
                if (value is null)
                {
                    if (this.imageViewReference is null)
                        return;

                    this.imageViewReference = null;
                    this.Overlay = null;
                }
                else
                {
                    if (this.ImageView == value)
                        return;

                    this.imageViewReference = new WeakReference(value);
                }

                // Re-resolves the processing layer, overlay and rectangle from the new view
                // before the notifications go out.
                this.UpdateGraphicElementStuff();

                this.OnPropertyChanged("ImageView");
                this.OnPropertyChanged("HaveImage2dView");
            }
        }

        public GraphicLayer GraphicLayer
        {
            get => this.graphicLayer;
            set
            {
                if (graphicLayer != value)
                {
                    // Moves the CollectionChanged handler from the old layer's Elements to the new
                    // one's, so rectangles added to or removed from the layer are tracked by
                    // Elements_CollectionChanged.
                    if (!(graphicLayer is null) && !(graphicLayer.Elements is null))
                        graphicLayer.Elements.CollectionChanged -= Elements_CollectionChanged;

                    graphicLayer = value;

                    if (!(graphicLayer is null) && !(graphicLayer.Elements is null))
                        graphicLayer.Elements.CollectionChanged += Elements_CollectionChanged;

                    OnPropertyChanged("GraphicLayer");
                }
            }
        }

        private RectangleGraphics FindExistingRectangleGraphics()
        {
            var layer = this.GraphicLayer;
            // Returns the first rectangle on the layer in collection order, or null when there is
            // no layer or the layer holds no rectangle.
            return layer is null ? null : layer.Elements.OfType<RectangleGraphics>().FirstOrDefault();
        }

        /// <summary>
        /// Gets a value that indicates whether the RectangleGraphics element
        /// shall be show.
        /// </summary>
        /// <value>
        /// The show XY range values.
        /// </value>
        public bool ShowXYRangeValues
        {
            get
            {
                // In Range mode the values show when there is no 2D view to draw on, or when a
                // rectangle exists; the one remaining Range case, a view with no rectangle, is the
                // one ShowDrawXYHint covers.
                return ModeXY == DimensionSelectionMode.Range &&
                    (!HaveImage2dView || !(RectangleGraphics is null));
            }
        }

        /// <summary>
        /// Gets a value that indicates whether the XY sub set definition hint
        /// text shall be show.
        /// </summary>
        /// <value>
        /// Value of the ShowDrawXYHint.
        /// </value>
        public bool ShowDrawXYHint
        {
            get
            {
                return this.ModeXY == DimensionSelectionMode.Range &&
                        this.HaveImage2dView &&
                        this.RectangleGraphics is null;
            }
        }

        public RectangleGraphics RectangleGraphics
        {
            get => rectangleGraphics;
            set
            {
                if (rectangleGraphics != value)
                {
                    // Stops tracking the old rectangle first, so its later edits no longer move
                    // the ROI values.
                    if (!(rectangleGraphics is null))
                        this.StopListening(rectangleGraphics);

                    rectangleGraphics = value;

                    if (!(rectangleGraphics is null))
                    {
                        this.StartListening(rectangleGraphics);
                        // An empty property name makes OnRectangleGraphicsChanged copy all four
                        // edges of the new rectangle into the ROI values. Clearing the rectangle
                        // leaves the last ROI values in place.
                        this.OnRectangleGraphicsChanged(value, String.Empty);
                    }

                    OnPropertyChanged("ModeXY");
                    OnPropertyChanged("ShowXYRangeValues");
                    OnPropertyChanged("ShowDrawXYHint");
                    OnPropertyChanged("InfoTextXY");
                    OnPropertyChanged("RectangleGraphics");
                    OnPropertyChanged("RegionRangeAndGraphicElementAvailable");
                    OnPropertyChanged("RegionRangeAndGraphicElementNOTAvailable");

                    // Needed here because the empty-name path of OnRectangleGraphicsChanged
                    // returns without updating the text.
                    UpdateSubsetString();
                }
            }
        }

        public int RoiHeight
        {
            get => this.roi.Height;
            set
            {
                // The equality check ends the round trip when the rectangle reports the same value
                // back through OnRectangleGraphicsChanged. Like the other three ROI setters, it
                // raises InfoTextXY but not SubsetString; the text is refreshed when a tracked
                // rectangle reports the change.
                if (value != this.RoiHeight)
                {
                    // The drawn rectangle is updated before the stored value, so a view-side
                    // change and a typed value stay the same.
                    if (!(this.RectangleGraphics is null))
                        this.RectangleGraphics.Height = value;

                    this.roi.Height = value;

                    this.OnPropertyChanged("RoiHeight");
                    this.OnPropertyChanged("InfoTextXY");
                }
            }
        }

        public int RoiWidth
        {
            get => this.roi.Width;
            set
            {
                if (value != this.RoiWidth)
                {
                    if (!(this.RectangleGraphics is null))
                        this.RectangleGraphics.Width = value;

                    this.roi.Width = value;

                    this.OnPropertyChanged("RoiWidth");
                    this.OnPropertyChanged("InfoTextXY");
                }
            }
        }

        public int RoiTop
        {
            get => this.roi.Y;
            set
            {
                if (value != RoiTop)
                {
                    if (!(this.RectangleGraphics is null))
                        this.RectangleGraphics.Top = value;

                    this.roi.Y = value;

                    this.OnPropertyChanged("RoiTop");
                    this.OnPropertyChanged("InfoTextXY");
                }
            }
        }

        public int RoiLeft
        {
            get => this.roi.X;
            set
            {
                if (value != this.RoiLeft)
                {
                    if (!(this.RectangleGraphics is null))
                        this.RectangleGraphics.Left = value;

                    this.roi.X = value;

                    this.OnPropertyChanged("RoiLeft");
                    this.OnPropertyChanged("InfoTextXY");
                }
            }
        }

        public ImageDocument Image
        {
            get
            {
                if (this.imageReference is null)
                    return null;

                return this.imageReference.Target as ImageDocument;
            }
            set
            {
                // Identical assignments are ignored, which also keeps event subscriptions from
                // being doubled.
                if (this.Image == value)
                    return;

                // Unsubscribes from the old image's container before the reference changes,
                // because GetContainer resolves the container through the current Image.
                var container = GetContainer();

                if (!(container is null))
                    container.ViewInfos.CurrentItemChanged -= OnCurrentViewChanged;

                if (value is null)
                {
                    this.imageReference = null;
                    this.ImageView = null;

                    // CleanUp detaches the dimension views, drops the layer handler, clears the
                    // channel setting and resets all modes to All.
                    CleanUp();

                    this.displaySetting = null;
                    OnPropertyChanged("DisplaySetting");
                    OnPropertyChanged("DisplaySettingVisible");
                    return;
                }
                else
                {
                    this.imageReference = new WeakReference(value);
                    try
                    {
                        // Every helper below may trigger UpdateSubsetString; with the guard set
                        // those calls do nothing, and the single call after the finally raises the
                        // final state.
                        internalUpdatePending = true; // this blocks multiple UpdateSubsetString calls (all needed values will be recalculated after done here)

                        // Resets the modes before the dimension views and channel list are
                        // rebuilt, so no selection from the previous image remains.
                        SetDefaultValues();

                        UpdateImageDimensions();

                        UpdateDisplaySettings();

                        var image2dView = GetImage2dView(value);
                        // A missing 2D view leaves the previous ImageView in place.
                        if (!(image2dView is null))
                            this.ImageView = image2dView;

                        UpdateGraphicElementStuff();
                    }
                    finally
                    {
                        internalUpdatePending = false;
                    }
                }

                UpdateSubsetString();
                // Asks WPF to re-evaluate command states, so GetCurrentPositionCommand reflects
                // the new image.
                CommandManager.InvalidateRequerySuggested();

                container = GetContainer();

                if (!(container is null))
                    container.ViewInfos.CurrentItemChanged += OnCurrentViewChanged;

                this.OnPropertyChanged("Image");
                this.OnPropertyChanged("IsEnabled");
            }
        }

        private static void OnCurrentViewChanged(object sender, EventArgs empty)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        private ExtendedImageDimensionView GetExtDimObj(ImageDimension currentDim)
        {
            // Reads the backing field directly and returns the first view for the dimension, or
            // null if the image has no view for it, for example when its size is 1.
            return this.imageDimensionCollection.FirstOrDefault(pred => pred.Dimension == currentDim);
        }

        #region Lists Getter

        public MetadataListItemCollection ModeListItemsXY
        {
            get
            {
                if (modeListItemsXY is null)
                {
                    modeListItemsXY = new MetadataListItemCollection(
                                            "All",
                                            "@S_Complete|Complete",
                                            "Range",
                                            "@S_RectRegion|Rectangle Range");
                }
                return modeListItemsXY;
            }
        }
        #endregion Lists Getter

        #region XY Values

        public DimensionSelectionMode ModeXY
        {
            get => this.modeXY;
            set
            {
                if (value != this.modeXY)
                {
                    this.modeXY = value;

                    // Range mode needs a rectangle: with a 2D view one is selected or, if none
                    // exists, drawing one is started. Any other mode drops the tracked rectangle.
                    if (value == DimensionSelectionMode.Range)
                    {
                        this.UpdateGraphicElementStuff();
                        if (this.HaveImage2dView)
                            this.EnsureRectangleGraphics();
                        this.UpdateSubsetString();
                    }
                    else
                        this.RectangleGraphics = null;

                    OnPropertyChanged("ModeXY");
                    OnPropertyChanged("InfoTextXY");
                    OnPropertyChanged("ShowDrawXYHint");
                    OnPropertyChanged("ShowXYRangeValues");
                }
            }
        }

        #endregion XY Values

        #region C Values

        public DimensionSelectionMode ModeC
        {
            get => this.modeC;
            set
            {
                // No equality check: every assignment raises both notifications and asks for a new
                // subset text, even when the mode is unchanged.
                this.modeC = value;
                this.OnPropertyChanged("ModeC");
                this.OnPropertyChanged("InfoTextC");

                this.UpdateSubsetString();
            }
        }
        #endregion C Values

        public string InfoTextC
        {
            get
            {
                string channels;
                switch (this.ModeC)
                {
                    case DimensionSelectionMode.All:
                        channels = Zenlelio.Micro.Localizer.Instance.GetString("S_All", "All");
                        break;

                    default:
                        // Every mode other than All lists positions in the de-duplicated channel
                        // list, not the expanded positions used in the subset text. With channels
                        // A, B, A and only A selected, this shows "1" while SubsetString contains
                        // C(1,3).
                        channels = this.CreateInfoChannelStringGUI();
                        break;
                }
                return channels;
            }
        }

        public string InfoTextXY
        {
            get
            {
                string plane;
                switch (this.ModeXY)
                {
                    case DimensionSelectionMode.All:
                        plane = Zenlelio.Micro.Localizer.Instance.GetString("S_Complete", "Full");
                        break;

                    default:
                        // Any mode other than All shows the ROI text, whether or not a rectangle
                        // exists.
                        plane = string.Format(CultureInfo.CurrentCulture, "{0}", this.GetRegionOfInterestString());
                        break;
                }
                return plane;
            }
        }

        public string SubsetString
        {
            get
            {
                StringBuilder resultSubsetString = new StringBuilder();

                // channel subset
                string dimensionPartString = null;
                // Only MultipleRanges and Range add a channel part; All and Single leave channels out of
                // the text.
                switch (this.ModeC)
                {
                    case DimensionSelectionMode.MultipleRanges:
                    case DimensionSelectionMode.Range:
                        dimensionPartString = this.CreateChannelString();
                        break;

                    case DimensionSelectionMode.All:
                    case DimensionSelectionMode.Single:
                        break;
                }
                if (dimensionPartString != null)
                {
                    // The channel part always comes first and has no leading separator.
                    resultSubsetString.AppendFormat("C({0})", dimensionPartString);
                }

                // Example: a Range view from 2 to 5 with interval 2 enabled, followed by a Single
                // view at 4, adds name(2-5:2)|name(4), where name is the dimension's name as
                // formatted by AppendFormat.
                foreach (ExtendedImageDimensionView item in this.ImageDimensionCollection)
                {
                    dimensionPartString = null;

                    // A null item gives no part. Views in All mode also give no part, so the
                    // dimension is left out of the text.
                    if (item != null)
                    {
                        switch (item.Mode)
                        {
                            case DimensionSelectionMode.Single:
                                dimensionPartString = string.Format(CultureInfo.CurrentCulture, "{0}", item.Current);
                                break;
                            case DimensionSelectionMode.Range:
                                dimensionPartString = string.Format(CultureInfo.CurrentCulture, "{0}-{1}", item.SelectionStart, item.SelectionEnd);
                                break;
                            case DimensionSelectionMode.MultipleRanges:
                                dimensionPartString = item.MultipleRangeString;
                                break;
                            case DimensionSelectionMode.All:
                                break;
                        }
                    }
                    if (dimensionPartString != null)
                    {
                        if (resultSubsetString.Length > 0)
                        {
                            resultSubsetString.Append('|');
                        }

                        // The step is written only for Range mode with the interval switched on
                        // and greater than 1; Single and MultipleRanges parts never carry one.
                        if ((item.Mode == DimensionSelectionMode.Range) && item.IsIntervalEnabled && item.Interval > 1)
                        {
                            resultSubsetString.AppendFormat(CultureInfo.InvariantCulture, "{0}({1}:{2})", item.Dimension, dimensionPartString, item.Interval);
                        }
                        else
                        {
                            resultSubsetString.AppendFormat(CultureInfo.InvariantCulture, "{0}({1})", item.Dimension, dimensionPartString);
                        }
                    }
                }

                string regionPartString = null;
                // Only Range adds the X and Y parts, and they always come last.
                switch (this.ModeXY)
                {
                    case DimensionSelectionMode.Range:
                        regionPartString = this.GetRegionOfInterestString();
                        break;

                    case DimensionSelectionMode.All:
                    case DimensionSelectionMode.Single:
                        break;
                }
                if (regionPartString != null)
                {
                    if (resultSubsetString.Length > 0)
                    {
                        resultSubsetString.Append('|');
                    }

                    resultSubsetString.Append(regionPartString);
                }

                return resultSubsetString.ToString();
            }
            set
            {
                // Ignores writes while a batch is running, including a binding writing the text
                // back during the notification raised by UpdateSubsetString.
                if (!this.internalUpdatePending)
                {
                    try
                    {
                        this.internalUpdatePending = true; // this blocks multiple UpdateSubsetString calls (all needed values will be recalculated after done here)

                        // A null value is parsed as an empty text, which leaves every dimension in
                        // All mode and all channels selected.
                        var newSubset = new SubsetInfo(value ?? string.Empty, IndexingMode.OneBased);

                        // Selects every channel first, so a text without a channel part means all
                        // channels.
                        if (!(DisplaySetting is null))
                            for (var i = 0; i < DisplaySetting.Channels.Count; i++)
                                DisplaySetting.Channels[i].IsSelected = true;

                        var useRoi = false;
                        foreach (var dimensionSubset in newSubset.DimensionSubsets)
                        {
                            switch (dimensionSubset.Dimension)
                            {
                                case ImageDimension.C:
                                    for (var i = 0; i < displaySetting.Channels.Count; i++)
                                    {
                                        // Channel indexes are tested against every position of the
                                        // channel's name in the full channel list.
                                        displaySetting.Channels[i].IsSelected = this.channelsMap[displaySetting.Channels[i].Name].Any(p => dimensionSubset.IndexSubset.IsValidIndex(p - 1));
                                    }
                                    break;
                                case ImageDimension.X:
                                    useRoi = true;
                                    // Single requires exactly one interval and throws for any
                                    // other count. Example: a parsed X interval from 9 to 19 gives
                                    // RoiLeft 10 and RoiWidth 11.
                                    var xInterval = dimensionSubset.IndexSubset.Intervals.Single();
                                    RoiLeft = xInterval.Start + 1;
                                    RoiWidth = (xInterval.End - xInterval.Start) + 1;
                                    break;
                                case ImageDimension.Y:
                                    useRoi = true;
                                    var yInterval = dimensionSubset.IndexSubset.Intervals.Single();
                                    RoiTop = yInterval.Start + 1;
                                    RoiHeight = (yInterval.End - yInterval.Start) + 1;
                                    break;
                                case ImageDimension.B:
                                case ImageDimension.M:
                                    // not used at the moment -> skip
                                    break;
                                default:
                                    var imageDimension = dimensionSubset.Dimension;
                                    var extDimObj = this.GetExtDimObj(imageDimension);

                                    if (extDimObj != null)
                                    {
                                        // FreezeEvents(true) holds back the view's notifications
                                        // while several of its properties change together; its
                                        // return value is handed back to FreezeEvents afterwards.
                                        var dummy = extDimObj.FreezeEvents(true);

                                        if (dimensionSubset.IndexSubset.IsSingleIndexSelectionType())
                                        {
                                            // Parsed indexes get one added before storing, so an
                                            // index of 4 becomes Current 5.
                                            extDimObj.Current = dimensionSubset.IndexSubset.DistinctIndexes.Single() + 1;
                                            extDimObj.Mode = DimensionSelectionMode.Single;
                                        }
                                        else if (dimensionSubset.IndexSubset.IsSingleIntervalSelectionType())
                                        {
                                            var firstInterval = dimensionSubset.IndexSubset.Intervals.Single();
                                            extDimObj.Interval = firstInterval.Increment;
                                            // Example: an interval from 0 with RealEnd 8 and
                                            // increment 2 gives SelectionStart 1, SelectionEnd 9,
                                            // Interval 2 and the interval switched on. An
                                            // increment of 1 leaves it off.
                                            extDimObj.IsIntervalEnabled = firstInterval.Increment > 1;

                                            extDimObj.SelectionStart = firstInterval.Start + 1;
                                            extDimObj.SelectionEnd = firstInterval.RealEnd + 1;
                                            extDimObj.Mode = DimensionSelectionMode.Range;
                                        }
                                        else
                                        {
                                            // Any selection that is neither a single index nor a
                                            // single interval keeps its parsed text as the view's
                                            // multiple-range string.
                                            extDimObj.Mode = DimensionSelectionMode.MultipleRanges;
                                            extDimObj.MultipleRangeString = dimensionSubset.IndexSubset.IndexSubsetString;
                                        }

                                        extDimObj.FreezeEvents(dummy);
                                    }
                                    break;
                            }
                        }

                        // Dimensions the text does not mention are reset to All, so parsing
                        // replaces the whole selection rather than merging into it.
                        foreach (var dimensionView in this.ImageDimensionCollection)
                        {
                            if (!newSubset.DimensionSubsets.Any(dimensionSubset => dimensionSubset.Dimension == dimensionView.Dimension))
                            {
                                dimensionView.Mode = DimensionSelectionMode.All;
                            }
                        }

                        // Range is chosen when either an X or a Y part was present; with a 2D view
                        // this also selects or starts a rectangle.
                        this.ModeXY = useRoi ? DimensionSelectionMode.Range : DimensionSelectionMode.All;
                    }
                    finally
                    {
                        this.internalUpdatePending = false;
                    }
                }
            }
        }

        public int MaxIntValue
        {
            get
            {
                if (this.Image != null)
                {
                    // Without an image both limits are 1. With an image, this is the larger of
                    // SizeX and SizeY.
                    return Math.Max(this.Image.Bounds.SizeX, this.Image.Bounds.SizeY);
                }
                else
                {
                    return 1;
                }
            }
        }

        public int MinIntValue
        {
            get
            {
                if (this.Image != null)
                {
                    // Example: StartX 0, StartY 0, SizeX 512 and SizeY 256 give 0 - 512 = -512.
                    return Math.Min(this.Image.Bounds.StartX, this.Image.Bounds.StartY)
                        - Math.Max(this.Image.Bounds.SizeX, this.Image.Bounds.SizeY);
                }
                else
                {
                    return 1;
                }
            }
        }

        #endregion Public Properties

        #region Public Methods

        public void ResetProcessingFunction()
        {
            // Selects every channel, then resets the modes and releases the rectangle that
            // SetDefaultValues may have picked up from the layer.
            if (!(this.DisplaySetting is null))
            {
                foreach (ChannelSetting item in this.DisplaySetting.Channels)
                {
                    item.IsSelected = true;
                }
            }

            this.SetDefaultValues();
            this.RectangleGraphics = null;
        }

        public void SetDefaultValues()
        {
            ModeC = DimensionSelectionMode.All;
            // ModeXY All clears the rectangle; the next line then re-adopts the first rectangle
            // already on the layer, if there is one, while the mode stays All.
            ModeXY = DimensionSelectionMode.All;

            this.RectangleGraphics = FindExistingRectangleGraphics();

            if (this.ImageDimensionCollection != null)
                foreach (var item in this.ImageDimensionCollection)
                    item.Mode = DimensionSelectionMode.All;
        }

        internal void GetCurrentPosition(object parameter)
        {
            // Rebuilds the channel list with the selection the image currently shows instead of
            // selecting all channels.
            this.UpdateDisplaySettings(true);
        }

        internal bool CanGetCurrentPosition(object parameter)
        {
            var image = this.Image;
            if (image is null)
                return false;

            var imageView = this.ImageView;
            if (imageView is null)
                return false;

            // Enabled only when the tracked 2D view is the container area's current viewer, since
            // its positions are the ones being copied.
            return DocumentContainerArea.Instance.CurrentDocumentViewer == imageView;
        }

        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnObservedObjectPropertyChanged(sender, e);

            if (sender == DisplaySetting)
            {
                switch (e.PropertyName)
                {
                    // ModificationId is the only DisplaySetting property reacted to: channel mode,
                    // subset text and channel info text are recomputed from the current selection.
                    case "ModificationId":
                        this.UpdateModeC();
                        this.UpdateSubsetString();
                        this.OnPropertyChanged("InfoTextC");
                        break;

                    default:
                        break;
                }
            }

            if (sender == RectangleGraphics)
            {
                OnRectangleGraphicsChanged(RectangleGraphics, e.PropertyName);
            }

            if (sender == this.Overlay)
            {
                // Only selection changes while this view model's processing layer is active are
                // handled.
                if (this.Overlay.ActiveLayer == this.GraphicLayer && e.PropertyName.Equals("SelectedElements"))
                {
                    bool rectFound = false;
                    if (this.Overlay.SelectedElements != null && this.Overlay.SelectedElements.Count > 0)
                    {
                        // A selection that does not contain the tracked rectangle replaces it with
                        // the first selected rectangle; if no rectangle is selected, the tracked
                        // one stays.
                        rectFound = this.Overlay.SelectedElements.Contains(this.rectangleGraphics);

                        if (!rectFound)
                        {
                            RectangleGraphics rg = this.Overlay.SelectedElements.OfType<RectangleGraphics>().FirstOrDefault();
                            if (rg != null)
                            {
                                this.RectangleGraphics = rg;
                            }
                        }
                    }
                    else
                    {
                        if (rectangleGraphics != null)
                        {
                            // An empty selection selects the tracked rectangle again, so it stays
                            // selected while it exists.
                            SelectRectangleGraphics();
                        }
                        else if (ImageView.OperationMode != ViewOperationModes.DrawPolygon)
                        {
                            this.RectangleGraphics = null;
                        }
                    }
                }
            }

            // Any property change on a dimension view refreshes the subset text.
            if (sender is ExtendedImageDimensionView)
            {
                UpdateSubsetString();
            }
        }

        private void OnRectangleGraphicsChanged(RectangleGraphics rect, string name)
        {
            // An empty name copies all four edges and returns without updating the text; the
            // RectangleGraphics setter, the only caller passing it, updates the text itself.
            if (string.IsNullOrEmpty(name))
            {
                this.RoiWidth = (int)rect.Width;
                this.RoiHeight = (int)rect.Height;
                this.RoiTop = (int)rect.Top;
                this.RoiLeft = (int)rect.Left;
                return;
            }
            else
            {
                // Each named edge copies only that value through its ROI setter; other property
                // names copy nothing but still refresh the text.
                switch (name)
                {
                    case "Width":
                        this.RoiWidth = (int)rect.Width;
                        break;

                    case "Height":
                        this.RoiHeight = (int)rect.Height;
                        break;

                    case "Top":
                        this.RoiTop = (int)rect.Top;
                        break;

                    case "Left":
                        this.RoiLeft = (int)rect.Left;
                        break;

                    default:
                        break;
                }
            }

            this.UpdateSubsetString();
        }

        private void CleanUp()
        {
            // Only the button events are removed here; the collection is then emptied so no old
            // view stays bound.
            if (!(this.ImageDimensionCollection is null) && this.ImageDimensionCollection.Count >= 1)
            {
                foreach (ExtendedImageDimensionView item in this.ImageDimensionCollection)
                {
                    this.Detach(item);
                }

                this.ImageDimensionCollection.Clear();
            }

            this.GraphicLayer = null;

            // SetDefaultValues below must cope with the channel setting already being null.
            this.displaySetting = null;

            this.SetDefaultValues();
        }

        private void Detach(ExtendedImageDimensionView imageDimension)
        {
            imageDimension.GetViewButtonClicked -= this.ImageDimension_GetViewButtonClicked;
            imageDimension.GetViewButtonCanExecute -= this.ImageDimension_GetViewButtonCanExecute;
        }

        private void UpdateModeC()
        {
            var newMode = DimensionSelectionMode.All;
            // DisplaySetting must be non-null here. Any unselected channel makes the mode MultipleRanges,
            // so the subset text lists channels; when every channel is selected the mode is All
            // and the channel part is left out.
            foreach (ChannelSetting item in this.DisplaySetting.Channels)
            {
                if (!item.IsSelected)
                {
                    newMode = DimensionSelectionMode.MultipleRanges;
                    break;
                }
            }

            this.ModeC = newMode;
        }

        /// <summary>
        /// Update the Metadata DisplaySettings as is.
        /// </summary>
        /// <param name="showChannelsSelectionAsInImage">
        /// Indicates whether to set the DisplaySettings to show all channels.
        /// </param>
        private void UpdateDisplaySettings(bool showChannelsSelectionAsInImage = false)
        {
            // Stops tracking the old channel setting, which is replaced by a fresh clone below.
            if (this.displaySetting != null)
                this.StopListening(displaySetting);

            // Image must be non-null here. A wrapper exposes the wrapped document's full channel
            // list, so only channels within the wrapper's C range stay available.
            if (this.Image is ImageDocumentWrapper)
            {
                this.displaySetting = ((ImageDocumentWrapper)(object)this.Image).WrappedDocument.Metadata.DisplaySetting.Clone();
                this.displaySetting.MergeChannels = true;
                this.displaySetting.IsSingleChannelSelectable = false;

                // Example: StartC 1 and SizeC 2 give start 1 and end 2, so channels 1 and 2 stay
                // available and channel 0 and channels 3 and up are unavailable and unselected.
                int start = this.Image.Bounds.StartC, end = this.Image.Bounds.StartC + this.Image.Bounds.SizeC - 1;
                this.displaySetting.Channels[start].IsAvailable = true;
                this.displaySetting.Channels[start].IsSelected = true;

                for (int i = 0; i < this.displaySetting.Channels.Count; i++)
                {
                    if (i < start)
                    {
                        this.displaySetting.Channels[i].IsAvailable = false;
                        this.displaySetting.Channels[i].IsSelected = false;
                    }
                    else if (i > end)
                    {
                        this.displaySetting.Channels[i].IsAvailable = false;
                        this.displaySetting.Channels[i].IsSelected = false;
                    }
                    else
                    {
                        this.displaySetting.Channels[i].IsAvailable = true;

                        if (!showChannelsSelectionAsInImage)
                        {
                            // With showChannelsSelectionAsInImage the selection copied from the
                            // metadata is kept for in-range channels.
                            this.displaySetting.Channels[i].IsSelected = true;
                        }
                        // else IsSelected is already done due copy
                    }
                }
            }
            else
            {
                this.displaySetting = this.Image.Metadata.DisplaySetting.Clone();
                this.displaySetting.MergeChannels = true;
                this.displaySetting.IsSingleChannelSelectable = false;
            }

            // The clone keeps the full list with duplicate names; the shown list is rebuilt from
            // it below.
            ChannelSettingCollection channelSettings = this.displaySetting.Channels.Clone();

            // Keeps the first channel of each name, in first-appearance order. Example: channels
            // A, B, A become A, B.
            var groupedItems = channelSettings.GroupBy(cs => cs.Name, (key, group) => group.First());
            this.DisplaySetting.Channels.Clear();

            foreach (var item in groupedItems)
                this.DisplaySetting.Channels.Add(item);

            int count = 0;
            this.channelsMap.Clear();
            foreach (var item in channelSettings)
            {
                if (this.channelsMap.ContainsKey(item.Name))
                {
                    // Positions are one-based in the full list. With A, B, A the map becomes A to
                    // 1 and 3, and B to 2.
                    this.channelsMap[item.Name].Add(count + 1);
                }
                else
                {
                    var newList = new List<int>();
                    newList.Add(count + 1);
                    this.channelsMap.Add(item.Name, newList);
                }
                count++;
            }

            // The default path selects and makes available every listed channel within the
            // image's channel range.
            if (!showChannelsSelectionAsInImage)
            {
                // select everything under selected items -> show all
                for (int i = 0; i < this.DisplaySetting.Channels.Count; i++)
                {
                    var available = this.IsChannelAvailable(channelSettings, this.DisplaySetting.Channels[i].Name);
                    this.DisplaySetting.Channels[i].IsSelected = available;
                    this.DisplaySetting.Channels[i].IsAvailable = available;
                }
            }
            else
            {
                var selectedNames = new HashSet<string>(channelSettings.Where(cs => cs.IsSelected).Select(cs => cs.Name));
                for (int i = 0; i < this.DisplaySetting.Channels.Count; i++)
                {
                    this.DisplaySetting.Channels[i].IsSelected = false;
                    this.DisplaySetting.Channels[i].IsAvailable = this.IsChannelAvailable(channelSettings, this.DisplaySetting.Channels[i].Name);
                }

                foreach (var chSetting in channelSettings)
                {
                    if (selectedNames.Contains(chSetting.Name))
                    {
                        var selected = this.DisplaySetting.Channels.Where(ch => ch.Name == chSetting.Name).ToList();
                        // A name selected in any of its duplicates selects its single entry in the
                        // de-duplicated list; the ToList always has one match because every name
                        // was kept once.
                        selected[0].IsSelected = true;
                    }
                }
            }

            // ModeC must be derived from the new selection before listening resumes, so the
            // initial selection does not arrive as a ModificationId change.
            this.UpdateModeC();
            this.StartListening(this.displaySetting);

            this.OnPropertyChanged("DisplaySetting");
            this.OnPropertyChanged("DisplaySettingVisible");
            this.OnPropertyChanged("InfoTextC");
            this.OnPropertyChanged("HaveImage2dView");
            this.OnPropertyChanged("ShowDrawXYHint");
            this.OnPropertyChanged("ShowXYRangeValues");

            return;
        }

        private bool IsChannelAvailable(ChannelSettingCollection channelSettings, string name)
        {
            // Outside a wrapper every channel is available; inside one, a name is available when
            // any of its channels lies within the wrapper's C range.
            return !(this.Image is ImageDocumentWrapper) || channelSettings.Any(cs => cs.Name == name && cs.IsAvailable);
        }

        private void Elements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Adopts the layer's first rectangle when none is tracked, or when the tracked one has
            // been removed from the layer; with no elements the rectangle is dropped.
            if (!(GraphicLayer.Elements is null))
            {
                if (rectangleGraphics is null)
                {
                    this.RectangleGraphics = FindExistingRectangleGraphics();
                }
                else
                {
                    bool exists = this.GraphicLayer.Elements.Contains(this.rectangleGraphics);

                    if (!exists)
                        this.RectangleGraphics = FindExistingRectangleGraphics();
                }
            }
            else
            {
                this.RectangleGraphics = null;
            }

            OnPropertyChanged("ShowDrawXYHint");
            OnPropertyChanged("ShowXYRangeValues");
        }

        private void UpdateGraphicElementStuff()
        {
            var image2dView = this.ImageView;
            if (image2dView is null)
            {
                // Without a 2D view the processing layer is released, which also removes its
                // collection handler.
                GraphicLayer = null;
                return;
            }

            // Ensures the selection layer on the view's overlay; assigning it through the
            // property hooks its Elements.
            this.GraphicLayer = image2dView.Overlay.Layers.EnsureLayer(GraphicLayerUsage.Selection);
            this.Overlay = image2dView.Overlay;

            // Picks up a rectangle already drawn on the layer, so reopening an image keeps the
            // user's earlier rectangle.
            this.RectangleGraphics = this.FindExistingRectangleGraphics();
        }

        private void EnsureRectangleGraphics()
        {
            // Refreshes layer and rectangle first, so an existing rectangle is reused rather than
            // a second one being started.
            this.UpdateGraphicElementStuff();

            if (!(this.RectangleGraphics is null))
                this.SelectRectangleGraphics();

            if (this.RectangleGraphics is null)
            {
                var view2d = this.GetImage2dView(this.Image);
                if (!(view2d is null))
                    view2d.DefineROI();
            }
        }

        private void SelectRectangleGraphics()
        {
            // Makes the processing layer active before selecting, as the overlay handler only
            // reacts while this layer is active.
            this.Overlay.ActiveLayer = this.GraphicLayer;

            bool exists = false;
            if (this.Overlay.SelectedElements != null)
            {
                foreach (var item in this.Overlay.SelectedElements)
                {
                    if (item == this.RectangleGraphics)
                    {
                        exists = true;
                        break;
                    }
                }
            }

            // Replaces the whole selection with just the rectangle, and only when it is not
            // already selected, which avoids a needless SelectedElements change.
            if (!exists)
            {
                var list = new GraphicElementCollection();
                list.Add(this.RectangleGraphics);
                this.Overlay.SelectedElements = list;
            }
        }

        private Image2dViewModel GetImage2dView(ImageDocument document)
        {
            if (document is null)
                return null;

            Image2dViewModel view = null;

            // Returns null when the document has no container, the container has no view info for
            // Image2dViewModel, or the viewer is of another type.
            var container = DocumentContainerArea.Instance.ContainerFromDocument(document);
            if (!(container is null))
            {
                ViewInfo viewInfo = container.ViewInfos[typeof(Image2dViewModel)];
                if (!(viewInfo is null))
                    view = viewInfo.Viewer as Image2dViewModel;
            }
            return view;
        }

        private string GetRegionOfInterestString()
        {
            // Width and height below 1 count as 1. Example: RoiLeft 10 and RoiWidth 5 give
            // X(10-14); RoiWidth 0 gives X(10-10).
            var result = string.Format(CultureInfo.CurrentCulture, "X({0:d}-{1:d})|Y({2:d}-{3:d})",
                RoiLeft, RoiLeft + Math.Max(1, RoiWidth) - 1, RoiTop, RoiTop + Math.Max(1, RoiHeight) - 1);

            return result;
        }

        private void UpdateSubsetString()
        {
            // Only notifications are raised; the getters rebuild the text and limits when bindings
            // read them. While the guard is set the call is dropped, so guarded callers must call
            // again afterwards.
            if (!this.internalUpdatePending)
            {
                try
                {
                    this.internalUpdatePending = true; // this blocks multiple UpdateSubsetString calls (all needed values will be recalculated after done here)

                    this.OnPropertyChanged("SubsetString");

                    this.OnPropertyChanged("MaxIntValue");
                    this.OnPropertyChanged("MinIntValue");
                }
                finally
                {
                    this.internalUpdatePending = false;
                }
            }
        }

        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Creates the subset string for the channels
        /// </summary>
        /// <returns>Single channel or a list (eg. 1,2)</returns>
        private string CreateChannelString()
        {
            // Expands each selected, available name to all of its positions in the full channel
            // list. Example: with A, B, A and only A selected the result is "1,3"; with nothing
            // selected it is empty.
            var channelSettings = this.DisplaySetting.Channels;
            var selectedChannels = new List<int>(channelSettings.Count);

            for (int i = 0; i < channelSettings.Count; i++)
            {
                if (channelSettings[i].IsSelected && channelSettings[i].IsAvailable)
                {
                    var equivChannels = this.channelsMap[channelSettings[i].Name];
                    selectedChannels.AddRange(equivChannels);
                }
            }

            return string.Join(",", selectedChannels);
        }

        private string CreateChannelStringGUI()
        {
            // Unlike CreateChannelString, this lists one-based positions in the de-duplicated list
            // without expanding duplicates.
            var channelSettings = this.DisplaySetting.Channels;
            var selectedChannels = new List<int>(channelSettings.Count);

            for (int i = 0; i < channelSettings.Count; i++)
            {
                if (channelSettings[i].IsSelected && channelSettings[i].IsAvailable)
                {
                    selectedChannels.Add(i + 1);
                }
            }

            return string.Join(",", selectedChannels);
        }

        /// <summary>
        /// Creates the string for the channels to show in the infotext
        /// </summary>
        /// <returns>Displays single channel or a list (eg. 1,2)</returns>
        private string CreateInfoChannelString()
        {
            var channelSettings = this.DisplaySetting.Channels;

            // Returns the same text as CreateChannelString.
            return CreateChannelString();
        }

        private string CreateInfoChannelStringGUI()
        {
            var channelSettings = this.DisplaySetting.Channels;

            // InfoTextC shows this text.
            return CreateChannelStringGUI();
        }

        #region Setter extensions

        private void UpdateImageDimensions()
        {
            // Without an image the existing views are kept.
            if (this.Image is null)
                return;

            // Old views lose both their button handlers and change tracking before the collection
            // is emptied.
            foreach (var dimensionView in this.ImageDimensionCollection)
            {
                this.Detach(dimensionView);
                this.StopListening(dimensionView);
            }

            this.ImageDimensionCollection.Clear();

            foreach (var dimension in this.Image.Bounds.GetContainedDimensions(false))
            {
                // Dimensions of size 1 offer no choice and are skipped; channels are chosen
                // through DisplaySetting, and Mosaic is left out. Only the dimensions added here
                // ever appear in the subset text.
                if (this.Image.Bounds.GetSize(dimension) > 1 && dimension != ImageDimension.C && dimension != ImageDimension.M)
                {
                    var dimensionViewExtended = new ExtendedImageDimensionView(
                            dimension, this.Image.Bounds.GetStart(dimension), this.Image.Bounds.GetSize(dimension));
                    // Button events and change tracking are set up before the view is added, so
                    // the collection only holds wired views.
                    this.Attach(dimensionViewExtended);
                    this.StartListening(dimensionViewExtended);
                    this.ImageDimensionCollection.Add(dimensionViewExtended);
                }
            }

            this.OnPropertyChanged("ImageDimensionCollection");
        }

        private void Attach(ImageDimensionView imageDimensionViewExtended)
        {
            imageDimensionViewExtended.GetViewButtonClicked += this.ImageDimension_GetViewButtonClicked;
            imageDimensionViewExtended.GetViewButtonCanExecute += this.ImageDimension_GetViewButtonCanExecute;
        }
        #endregion Setter extensions

        private DocumentContainer GetContainer()
        {
            var document = this.Image;
            if (document != null)
            {
                return DocumentContainerArea.Instance.ContainerFromDocument(document);
            }

            // No image means no container.
            return null;
        }


        private void ImageDimension_GetViewButtonClicked(object sender, ImageDimensionViewEventArgs e)
        {
            var dimension = e.ImageDimension;
            var document = this.Image;
            if (document != null)
            {
                ImageViewModel view = this.ImageView;
                if (view != null)
                {
                    // Copies the 2D view's current position in the clicked dimension into the
                    // field named by e.Parameter; other parameter values are ignored, as are
                    // dimensions the 2D view does not have.
                    foreach (var item in view.Dimensions)
                    {
                        if (item.Dimension != dimension)
                            continue;

                        foreach (var imageDimensionView in this.ImageDimensionCollection)
                        {
                            if (imageDimensionView.Dimension != dimension)
                                continue;

                            switch (e.Parameter)
                            {
                                case "SelectionStart":
                                    imageDimensionView.SelectionStart = item.Current;
                                    break;
                                case "SelectionEnd":
                                    imageDimensionView.SelectionEnd = item.Current;
                                    break;
                                case "Current":
                                    imageDimensionView.Current = item.Current;
                                    break;
                            }
                        }
                    }
                }
            }
        }

        private void ImageDimension_GetViewButtonCanExecute(object sender, ImageDimensionViewCanExecuteEventArgs e)
        {
            // Dimension buttons share the command's rule, so they are enabled only while the
            // tracked 2D view is the current viewer.
            e.CanExecute = this.CanGetCurrentPosition(e.Parameter);
        }
        #endregion Private Methods
    }
}
