/*
 * Holds the state shared by every image view: which slice of a multi-dimensional document is
 * shown, at what zoom, with which display setting, overlay and viewer plug-in. Document changes
 * arrive through OnDataChanged, OnDocumentDataChanged and DocumentPropertyChanged, while
 * view-aspect, display-setting and total-time changes arrive through
 * OnObservedObjectPropertyChanged. Most of these paths end the same way: the accessor bounds are
 * recomputed from the view aspect, a fresh accessor is created, and the visual that derived
 * classes build in RecalcVisualCore is invalidated. Work that arrives while the view is inactive
 * is recorded in invalidatedProperties and replayed in OnActivated. Lock flags keep re-entrant
 * notifications from looping while several of these updates run in a row.
 */
namespace CyriTix.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Resources;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using Microsoft.Win32;
    using Zenlelio.Micro;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Graphics;
    using CyriTix.View;
    using Zenlelio.Micro.Interfaces;
    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.ViewModels;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Represents a view model for an image document.
    /// </summary>
    public abstract class ImageViewModel : ViewerBase, IVisualizeGraphicElement
    {
        /// <summary>
        /// Caps the shorter image side that AdjustZoomRange uses. At the smallest allowed zoom the
        /// longer image side then spans at most this many units: a 2000 x 1000 image gives 50 /
        /// 2000 = 0.025.
        /// </summary>
        private const double MinZoomExtent = 50;
        /// <summary>
        /// Full bounds across every dimension, taken from the document or from a plug-in's render
        /// container. The accessor bounds are derived from them by collapsing every non-visual
        /// dimension to the view aspect's current index.
        /// </summary>
        private SubsetBounds imageDocumentBounds = new SubsetBounds();
        /// <summary>
        /// Bounds the current accessor was created for. X, Y and the visual dimensions span their
        /// full range, and every other dimension has size 1. SetImageAccessorBounds replaces this
        /// object as a whole.
        /// </summary>
        private SubsetBounds imageAccessorBounds = new SubsetBounds();
        /// <summary>
        /// Cached accessor. Null means CurrentImageAccessor creates one from imageAccessorBounds on
        /// its next read. SetImageAccessorBounds and configuration changes clear it.
        /// </summary>
        private ImageAccessor currentImageAccessor;
        /// <summary>
        /// Re-entrancy guard for RecalcVisual. While it is true, the Visual getter does not start a
        /// second recalculation and a nested RecalcVisual returns at once.
        /// </summary>
        private bool recalcVisualPending;
        /// <summary>
        /// Set while OnDataChanged synchronises the new data. The many intermediate
        /// InvalidateVisual calls then do nothing, and a single InvalidateVisual runs at the end.
        /// </summary>
        private bool lockInvalidateVisual;
        /// <summary>
        /// Viewport clipped to the image extent. It stays Rect.Empty until the view reports a size,
        /// and in that case the Viewport getter derives a fallback from the accessor size.
        /// </summary>
        private Rect viewport = Rect.Empty;
        /// <summary>
        /// Viewport exactly as last assigned, before any clipping to the extent. GetAutoZoomFactor
        /// divides this rectangle by the extent, so fit-to-view uses the whole available area.
        /// </summary>
        private Rect fullViewport = Rect.Empty;
        private FrameworkElement visual;
        private LayersViewModel overlay;
        private Scaling scaling;
        private ImagePlayer player;
        /// <summary>
        /// Lower zoom bound. AdjustZoomRange and SetMinZoomFromSize recompute it from the image
        /// extent, and the MinZoom property passes it through AdjustMinZoom before use.
        /// </summary>
        private double minZoom = 0.02;
        private double maxZoom = 20;
        private double zoom = 1;
        /// <summary>
        /// Last published auto-zoom factor. The AutoZoomFactor getter ignores it and recomputes, so
        /// this field only decides whether the setter raises a change notification.
        /// </summary>
        private double autoZoomFactor = 1;
        private bool isAutoZoom;
        private bool isInnerZoom;
        /// <summary>
        /// Bit flags of the channel color modes this view offers. Derived views may narrow them
        /// through SupportedChannelColorModes.
        /// </summary>
        private ChannelColorModes supportedColorModes = ChannelColorModes.None | ChannelColorModes.Red | ChannelColorModes.Green | ChannelColorModes.Blue | ChannelColorModes.Pseudo;
        /// <summary>
        /// Bit set of ViewCapabilities. Each Can* property tests one bit of it. Derived views fill
        /// it through SetCapabilities, AddCapabilities and RemoveCapabilities.
        /// </summary>
        private ViewCapabilities viewCapabilities;
        /// <summary>
        /// Objective magnification that the current zoom matches, or 0 when it matches none.
        /// UpdateObjectiveZoomHint recomputes it on every zoom change.
        /// </summary>
        private int objectiveZoomHint;
        private bool isInterpolationEnabled = true;
        /// <summary>
        /// Owns the dimension views and their current indices. The constructor subscribes to it,
        /// and OnObservedObjectPropertyChanged reacts to its play state and modification ids.
        /// </summary>
        private DimensionViewAspect viewAspect = new DimensionViewAspect();
        private ViewOperationModes operationMode = ViewOperationModes.Select;
        private bool usesVisual = true;
        private ViewportScalebarParameterViewModel viewportScalebarParameter = new ViewportScalebarParameterViewModel();
        private bool isChannelSelectionEnabled = true;

        /// <summary>
        /// Tool type names separated by '|', with a '|' at both ends as well, so every name, the
        /// first and the last included, is enclosed by delimiters on both sides.
        /// </summary>
        private string visibleTools = "|RectRoiGraphics|TextBoxGraphics|ArrowGraphics|RectangleGraphics|CircleGraphics|BezierGraphics|ScaleBarGraphics|";

        private bool isOverlayFormatChooserVisible;
        private bool isRulerVisible;
        private ImageDimensionViewCollection extendedDimensions;
        /// <summary>
        /// Fallback setting that the DisplaySetting getter creates on first read while no document
        /// setting has been assigned. It is never passed to StartListening, so its changes do not
        /// redraw the view.
        /// </summary>
        private DisplaySetting localDisplaySetting;
        /// <summary>
        /// Display setting of the document or of the plug-in's render container.
        /// InternalSetDisplaySetting starts listening to it, and its changes lead to
        /// OnMappingAspectChanged.
        /// </summary>
        private DisplaySetting displaySetting;
        private ViewerPlugin viewerPlugin;
        /// <summary>
        /// Identifier of the plug-in that currently exists. InitializePluginCore replaces the
        /// plug-in only when the factory reports a different identifier.
        /// </summary>
        private string viewerPluginSource;
        private PixelPositionInfo pickedPixelInfo;
        private PixelPositionInfo pixelPositionInfo;
        private string pickPixelInfoText;
        /// <summary>
        /// While it is true, OnObservedObjectPropertyChanged ignores every notification. It is set
        /// during data synchronisation and disposal, and while one play control switches the other
        /// off.
        /// </summary>
        private bool lockIncomingEvents;
        /// <summary>
        /// While it is true, SetCurrentBlockDisplaySetting returns without selecting a channel
        /// range. It is set while follow-acquisition moves the block index.
        /// </summary>
        private bool lockBlockDisplaySetting;
        private bool isEnabledDimensions = true;
        private bool isZoomEnabled = true;
        private bool areToolsEnabled = true;
        private Point viewportOrigin;
        private UserInteractionInfo userInteractionInfo;
        private bool isFrontViewVisible;
        private bool isViewportScalebarVisible;
        private bool isNavigatorVisible;
        private bool supportsChannelSplitting;
        private string enabledTools;
        private bool followAcquisition;
        private bool allowFollowAcquisition;
        private bool isReusePossible;
        /// <summary>
        /// Previous and current bounds reported by configuration changes while an acquisition is
        /// followed. TryToUpdateViewAspectForFollowAcquisition falls back to the previous bounds
        /// when no sub-blocks exist yet for the current ones.
        /// </summary>
        private SubsetBounds lastBoundsForFollowAcquisition;
        private SubsetBounds currentBoundsForFollowAcquisition;
        /// <summary>
        /// Combined time axis across all blocks. InitializeTotalTimeDefinition replaces it with one
        /// whose upper value is the sum of all block SizeT values when the blocks carry time
        /// series.
        /// </summary>
        private TotalTimeDefinition totalTimeDefinition = new TotalTimeDefinition(0, 1);
        /// <summary>
        /// Guards against re-entering UpdateTotalTimeOnTimeCurrentChanged while that method changes
        /// the block index or the total time.
        /// </summary>
        private bool updateTotalTimeLocked;
        private bool isFocusBarVisible;
        private double actualSharpness;
        private double maximumSharpness;
        private bool isFocusRoiVisible;
        private bool isFocusRoiEnabled;
        /// <summary>
        /// When true, a zoom change away from the auto-zoom factor leaves IsAutoZoom set instead of
        /// turning it off.
        /// </summary>
        private bool lockAutoZoom;
        /// <summary>
        /// Work deferred while the view was inactive. UpdateInvalidatedProperties runs this work
        /// and clears the flags when the view is activated.
        /// </summary>
        private InvalidatedProperties invalidatedProperties;
        /// <summary>
        /// Toggled by ResetFocusBar. Its value carries no meaning; only the change notification
        /// does.
        /// </summary>
        private bool isFocusBarMaxiumSharpnessReset;
        private RelayCommand rotateLabelLeftCommand;
        private RelayCommand rotateLabelRightCommand;
        /// <summary>
        /// Backing delegates for the custom MouseDown, MouseDoubleClick, MouseUp, MouseMove,
        /// MouseLeave, KeyDown and KeyUp events. The public On* input methods invoke them with the view
        /// point and the WPF event data, and do nothing when no handler is attached.
        /// </summary>
        private ViewMouseButtonEventHandler MouseDownInternalEventHandler;
        private ViewMouseButtonEventHandler MouseDoubleClickInternalEventHandler;
        private ViewMouseButtonEventHandler MouseUpInternalEventHandler;
        private ViewMouseEventHandler MouseMoveInternalEventHandler;
        private ViewMouseEventHandler MouseLeaveInternalEventHandler;
        private ViewKeyEventHandler KeyDownInternalEventHandler;
        private ViewKeyEventHandler KeyUpInternalEventHandler;

        /// <summary>
        /// Initializes a new instance of the ImageViewModel class.
        /// </summary>
        /// <param name="initiallyActive">
        /// If set <c>true</c> the image view is initially active, otherwise it is false.
        /// </param>
        protected ImageViewModel(bool initiallyActive)
            : base(initiallyActive)
        {
            // Without an application context the field initialisers stay in force instead of the
            // stored user options for rulers, auto-fit and interpolation.
            if (ApplicationContext.Current != null)
            {
                this.isRulerVisible = ApplicationOptions.ShowRulers;
                this.isAutoZoom = ApplicationOptions.AutoFit;
                this.isInterpolationEnabled = ApplicationOptions.UseInterpolationForImageDisplay;
            }

            // Subscribes to the view aspect's property changes. They arrive in
            // OnObservedObjectPropertyChanged, where play state, modification ids and block
            // changes are handled.
            this.StartWeakListening(this.viewAspect);
            // Registers the 3D options page as collapsed for this base view.
            this.OptionsVisibilities.RegisterDataContext("Graphics3D", Visibility.Collapsed);
        }

        #region Events

        /// <summary>
        /// Occurs when the user presses a mouse button down upon the image area.
        /// </summary>
        public event ViewMouseButtonEventHandler MouseDown
        {
            add
            {
                this.MouseDownInternalEventHandler += value;
            }

            remove
            {
                this.MouseDownInternalEventHandler -= value;
            }
        }

        /// <summary>
        /// Occurs when the user double clicks upon the image area.
        /// </summary>
        public event ViewMouseButtonEventHandler MouseDoubleClick
        {
            add
            {
                this.MouseDoubleClickInternalEventHandler += value;
            }

            remove
            {
                this.MouseDoubleClickInternalEventHandler -= value;
            }
        }

        /// <summary>
        /// Occurs when the user release a mouse button down upon the image area.
        /// </summary>
        public event ViewMouseButtonEventHandler MouseUp
        {
            add
            {
                this.MouseUpInternalEventHandler += value;
            }

            remove
            {
                this.MouseUpInternalEventHandler -= value;
            }
        }

        /// <summary>
        /// Occurs when the user moves the mouse across the image area.
        /// </summary>
        public event ViewMouseEventHandler MouseMove
        {
            add
            {
                this.MouseMoveInternalEventHandler += value;
            }

            remove
            {
                this.MouseMoveInternalEventHandler -= value;
            }
        }

        /// <summary>
        /// Occurs when the mouse leave the image area.
        /// </summary>
        public event ViewMouseEventHandler MouseLeave
        {
            add
            {
                this.MouseLeaveInternalEventHandler += value;
            }

            remove
            {
                this.MouseLeaveInternalEventHandler -= value;
            }
        }

        /// <summary>
        /// Occurs when the user press a key down upon the image area.
        /// </summary>
        public event ViewKeyEventHandler KeyDown
        {
            add
            {
                this.KeyDownInternalEventHandler += value;
            }

            remove
            {
                this.KeyDownInternalEventHandler -= value;
            }
        }

        /// <summary>
        /// Occurs when the user releases a key upon the image area.
        /// </summary>
        public event ViewKeyEventHandler KeyUp
        {
            add
            {
                this.KeyUpInternalEventHandler += value;
            }

            remove
            {
                this.KeyUpInternalEventHandler -= value;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the DimensionViewAspect which controls what image bounds will be
        /// displayed in the view.
        /// </summary>
        public DimensionViewAspect ViewAspect
        {
            get
            {
                return this.viewAspect;
            }
        }

        /// <summary>
        /// Information about the last user interaction, e.g. mouse position, mouse button
        /// pressed, etc.
        /// </summary>
        public UserInteractionInfo UserInteractionInfo
        {
            get
            {
                if (this.userInteractionInfo == null)
                {
                    this.userInteractionInfo = new UserInteractionInfo();
                }

                return this.userInteractionInfo;
            }
        }

        /// <summary>
        /// Gets the collection of dimensions.
        /// </summary>
        public ImageDimensionViewCollection Dimensions
        {
            get
            {
                return this.viewAspect.Dimensions;
            }
        }

        /// <summary>
        /// Gets the collection of extended dimension views. This ensures that the T dimension contains some valid display values.
        /// </summary>
        /// <value>The extended dimension views.</value>
        public ImageDimensionViewCollection ExtendedDimensions
        {
            get
            {
                // Total time is merged in only when the definition spans a range. Otherwise the
                // plain dimension collection is returned and nothing is cached.
                if (this.IsTotalTimeAvailable)
                {
                    // Built once and cached until InvalidateExtendedDimensions clears it after the
                    // dimensions or the total-time definition change.
                    if (this.extendedDimensions == null)
                    {
                        this.extendedDimensions = new ImageDimensionViewCollection();
                        foreach (ImageDimensionView dimensionView in this.viewAspect.Dimensions)
                        {
                            this.extendedDimensions.Add(dimensionView);
                        }

                        // The combined time axis is added last, after the document's own dimension
                        // views.
                        this.extendedDimensions.Add(this.totalTimeDefinition);
                        // An existing player is pointed at the new collection so that playback
                        // steps through the total time axis as well.
                        if (this.player != null)
                        {
                            this.player.Dimensions = this.extendedDimensions;
                        }
                    }

                    return this.extendedDimensions;
                }

                return this.Dimensions;
            }
        }

        /// <summary>
        /// Gets the total time definition.
        /// </summary>
        /// <value>The total time definition.</value>
        public TotalTimeDefinition TotalTimeDefinition
        {
            get
            {
                return this.totalTimeDefinition;
            }
        }

        /// <summary>
        /// Gets a value indicating whether total time is available.
        /// </summary>
        /// <value><c>true</c> if this instance is total time available; otherwise, <c>false</c>.</value>
        public bool IsTotalTimeAvailable
        {
            get
            {
                // A null definition counts as unavailable, and so does one whose maximum equals
                // its minimum.
                return this.totalTimeDefinition != null && this.totalTimeDefinition.Maximum - this.totalTimeDefinition.Minimum > 0;
            }
        }

        /// <summary>
        /// Gets or sets the collection of display settings.
        /// </summary>
        public DisplaySetting DisplaySetting
        {
            get
            {
                // While no document setting is assigned, reads fall back to a lazily created local
                // setting, so the getter never returns null.
                if (this.displaySetting == null)
                {
                    ////Lazy initialization
                    if (this.localDisplaySetting == null)
                    {
                        this.localDisplaySetting = new DisplaySetting();
                    }

                    return this.localDisplaySetting;
                }

                return this.displaySetting;
            }

            set
            {
                // The field is assigned here and again inside InternalSetDisplaySetting. Derived
                // views react to a new setting by overriding that method.
                this.displaySetting = value;
                this.InternalSetDisplaySetting(value);
            }
        }

        /// <summary>
        /// Gets or sets the state of the mouse relative to this view.
        /// </summary>
        public ViewOperationModes OperationMode
        {
            get
            {
                return this.operationMode;
            }

            set
            {
                // Assigning the current mode does nothing. A real change calls
                // OnOperationModeChanged with the old and new values, and the base raises the
                // notification there.
                if (this.operationMode != value)
                {
                    ViewOperationModes oldValue = this.operationMode;
                    this.operationMode = value;
                    this.OnOperationModeChanged(oldValue, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the view depends on Visuals or not.
        /// </summary>
        public bool UsesVisual
        {
            get
            {
                return this.usesVisual;
            }

            set
            {
                // Turning visuals off first drops the existing element and raises Visual. Turning
                // them on builds nothing here; the Visual getter does that lazily.
                if (!value && this.visual != null)
                {
                    ////Visual must be removed
                    this.SetVisual(null);
                }

                this.usesVisual = value;
            }
        }

        /// <summary>
        /// Gets the range of bounds currently available.
        /// </summary>
        /// <remarks>
        /// This may be greater or equal to the image accessor bounds.
        /// </remarks>
        public SubsetBounds ImageDocumentBounds
        {
            get
            {
                return this.imageDocumentBounds;
            }

            set
            {
                SubsetBounds oldValue = this.imageDocumentBounds;
                SubsetBounds newValue = value;
                // Compares by content through Matches, so assigning equal bounds in a different
                // object raises nothing. On a change, the hook runs before the notification.
                if (!oldValue.Matches(newValue))
                {
                    this.imageDocumentBounds = value;
                    this.OnImageDocumentBoundsChanged();
                    this.OnPropertyChanged("ImageDocumentBounds");
                }
            }
        }

        /// <summary>
        /// Gets or sets the point that specifies the top-left corner of the viewport.
        /// </summary>
        public Point ViewportOrigin
        {
            get
            {
                return this.viewportOrigin;
            }

            set
            {
                // Raises the notification on every assignment, even when the same point is
                // assigned again.
                this.viewportOrigin = value;
                this.OnPropertyChanged("ViewportOrigin");
            }
        }

        /// <summary>
        /// Gets the range of bounds actually used to create the raw bitmap data.
        /// </summary>
        public SubsetBounds ImageAccessorBounds
        {
            get
            {
                return this.imageAccessorBounds;
            }
        }

        /// <summary>
        /// Gets the current image accessor.
        /// </summary>
        public ImageAccessor CurrentImageAccessor
        {
            get
            {
                // Created lazily from the document for the current accessor bounds. It stays null
                // when Data is not an ImageDocument.
                if (this.currentImageAccessor == null)
                {
                    ImageDocument imageDocument = this.Data as ImageDocument;
                    if (imageDocument != null)
                    {
                        ImageAccessor imageAccessor = imageDocument.CreateAccessor(this.imageAccessorBounds);
                        // Going through SetCurrentImageAccessor also hands the accessor to the
                        // view aspect, the histogram and the overlay.
                        this.SetCurrentImageAccessor(imageAccessor);
                    }
                }

                return this.currentImageAccessor;
            }
        }

        /// <summary>
        /// Gets or sets the channel color modes supported by this view.
        /// </summary>
        public ChannelColorModes SupportedChannelColorModes
        {
            get
            {
                return this.supportedColorModes;
            }

            set
            {
                if (this.supportedColorModes != value)
                {
                    this.supportedColorModes = value;
                    this.OnPropertyChanged("SupportedChannelColorModes");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether channel splitting is supported.
        /// </summary>
        public bool CanSplitChannels
        {
            get
            {
                return this.supportsChannelSplitting;
            }

            protected set
            {
                if (this.supportsChannelSplitting != value)
                {
                    this.supportsChannelSplitting = value;
                    this.OnPropertyChanged("CanSplitChannels");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the display channels are split <c>true</c> or
        /// overlapped <c>false</c>.
        /// </summary>
        public virtual bool AreChannelsSplit
        {
            get
            {
                // The base view never splits channels and ignores assignments. Derived views can
                // override both accessors.
                return false;
            }

            set
            {
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the image is displayed in auto-zoom mode or not.
        /// </summary>
        public bool IsAutoZoom
        {
            get
            {
                return this.isAutoZoom;
            }

            set
            {
                // Enabling auto-zoom fits the image at once. Disabling it leaves the current zoom
                // as it is.
                if (value != this.isAutoZoom)
                {
                    this.isAutoZoom = value;
                    this.OnPropertyChanged("IsAutoZoom");
                    if (this.isAutoZoom)
                    {
                        this.FitToView();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the auto zoom factor.
        /// </summary>
        public double AutoZoomFactor
        {
            get
            {
                // Recomputed on every read from the current extent and full viewport, so it
                // reflects the present sizes rather than the stored field.
                return this.GetAutoZoomFactor();
            }

            set
            {
                if (this.autoZoomFactor != value)
                {
                    this.autoZoomFactor = value;
                    this.OnPropertyChanged("AutoZoomFactor");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the auto zoom functionality is locked or not.
        /// </summary>
        public bool LockAutoZoom
        {
            get
            {
                return this.lockAutoZoom;
            }

            set
            {
                this.lockAutoZoom = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the navigator is visible.
        /// </summary>
        public bool IsNavigatorVisible
        {
            get
            {
                return this.isNavigatorVisible;
            }

            set
            {
                if (this.isNavigatorVisible != value)
                {
                    this.isNavigatorVisible = value;
                    this.OnPropertyChanged("IsNavigatorVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the scale bar in the viewport is visible.
        /// </summary>
        public bool IsViewportScalebarVisible
        {
            get
            {
                return this.isViewportScalebarVisible;
            }

            set
            {
                if (this.isViewportScalebarVisible != value)
                {
                    this.isViewportScalebarVisible = value;
                    this.OnPropertyChanged("IsViewportScalebarVisible");
                }
            }
        }

        /// <summary>
        /// Gets the viewport scalebar parameter.
        /// </summary>
        public ViewportScalebarParameterViewModel ViewportScalebarParameter
        {
            get
            {
                return this.viewportScalebarParameter;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the overlay format chooser is visisble.
        /// </summary>
        public bool IsOverlayFormatChooserVisible
        {
            get
            {
                return this.isOverlayFormatChooserVisible;
            }

            set
            {
                if (this.isOverlayFormatChooserVisible != value)
                {
                    this.isOverlayFormatChooserVisible = value;
                    this.OnPropertyChanged("IsOverlayFormatChooserVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether rulers will be drawn.
        /// </summary>
        public bool IsRulerVisible
        {
            get
            {
                return this.isRulerVisible;
            }

            set
            {
                if (this.isRulerVisible != value)
                {
                    this.isRulerVisible = value;
                    this.OnPropertyChanged("IsRulerVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether the image interpolation is enabled.
        /// </summary>
        public bool IsInterpolationEnabled
        {
            get
            {
                return this.isInterpolationEnabled;
            }

            set
            {
                if (this.isInterpolationEnabled != value)
                {
                    this.isInterpolationEnabled = value;
                    this.OnPropertyChanged("IsInterpolationEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets information about the pixel that el picked.
        /// </summary>
        public PixelPositionInfo PickedPixelInfo
        {
            get
            {
                return this.pickedPixelInfo;
            }

            set
            {
                this.pickedPixelInfo = value;
                this.OnPropertyChanged("PickedPixelInfo");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the channel selection radio buttons are enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is channel selection enabled; otherwise, <c>false</c>.</value>
        public bool IsChannelSelectionEnabled
        {
            get
            {
                return this.isChannelSelectionEnabled;
            }

            set
            {
                this.isChannelSelectionEnabled = value;
                this.OnPropertyChanged("IsChannelSelectionEnabled");
            }
        }

        /// <summary>
        /// Gets an object representing the pixel position info.
        /// </summary>
        public PixelPositionInfo PixelPositionInfo
        {
            get
            {
                if (this.pixelPositionInfo == null)
                {
                    this.pixelPositionInfo = new PixelPositionInfo();
                }

                return this.pixelPositionInfo;
            }
        }

        /// <summary>
        /// Gets or sets the explanation what we have to do for picking pixel values.
        /// </summary>
        public string PickPixelInfoText
        {
            get
            {
                return this.pickPixelInfoText;
            }

            set
            {
                if (this.pickPixelInfoText != value)
                {
                    this.pickPixelInfoText = value;
                    this.OnPropertyChanged("PickPixelInfoText");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the zoom value equals 1.0 or not.
        /// </summary>
        public bool IsZoom100
        {
            get
            {
                // Uses exact comparison, so a zoom within rounding of 1 but not equal to 1 counts
                // as not 100%.
                return this.zoom == 1.0;
            }

            set
            {
                // Only true does anything. Assigning false never moves the zoom away from 100%.
                if (value && this.zoom != 1.0)
                {
                    this.Zoom = 1.0;
                    this.OnPropertyChanged("IsZoom100");
                }
            }
        }

        /// <summary>
        /// Gets the minimum zoom value.
        /// </summary>
        public double MinZoom
        {
            get
            {
                // Passes the stored minimum through AdjustMinZoom, so derived views can change the
                // floor used for clamping.
                return this.AdjustMinZoom(this.minZoom);
            }
        }

        /// <summary>
        /// Gets the maximum zoom value.
        /// </summary>
        public double MaxZoom
        {
            get
            {
                return this.maxZoom;
            }
        }

        /// <summary>
        /// Gets the minimum zoom value as a relative value between 0.0 and 100.0.
        /// </summary>
        public double MinZoomRelative
        {
            get
            {
                // Log base 2 times 10, so each step of 10 doubles the zoom. A zoom of 1 maps to 0,
                // and the default minimum 0.02 maps to about -56.4.
                return Math.Log(this.MinZoom, 2.0) * 10.0;
            }
        }

        /// <summary>
        /// Gets the maximum zoom value as a relative value between 0.0 and 100.0.
        /// </summary>
        public double MaxZoomRelative
        {
            get
            {
                // With the default maximum of 20 this is log2(20) * 10, about 43.2.
                return Math.Log(this.MaxZoom, 2.0) * 10.0;
            }
        }

        /// <summary>
        /// Gets or sets the current zoom value.
        /// </summary>
        public double Zoom
        {
            get
            {
                return this.zoom;
            }

            set
            {
                // Values within DoubleUtility's tolerance of the current zoom are ignored
                // entirely, including all notifications and OnZoomChanged.
                if (!Zenlelio.Micro.Utilities.DoubleUtility.AreClose(value, this.zoom))
                {
                    double oldZoom = this.zoom;
                    // A zoom other than the fit factor ends auto-zoom unless LockAutoZoom is set.
                    // FitToView assigns exactly that factor, so auto-zoom stays on.
                    if (this.IsAutoZoom && !Zenlelio.Micro.Utilities.DoubleUtility.AreClose(value, this.AutoZoomFactor) && !this.lockAutoZoom)
                    {
                        this.IsAutoZoom = false;
                    }

                    // Clamped into [MinZoom, MaxZoom]. With a minimum of 0.02 and a maximum of 20,
                    // assigning 50 stores 20 and assigning 0.001 stores 0.02.
                    this.zoom = Math.Max(this.MinZoom, value);
                    this.zoom = Math.Min(this.MaxZoom, this.zoom);
                    this.OnPropertyChanged("Zoom");

                    this.OnPropertyChanged("IsZoom100");

                    this.OnPropertyChanged("ZoomRelative");

                    this.UpdateObjectiveZoomHint();

                    // CanIncreaseZoom and CanZoomRectangle are raised only when the zoom reaches
                    // or leaves the maximum. For example, 16 * 1.25 = 20 reaches it. A
                    // zoom-rectangle mode that is running then falls back to Select.
                    if ((oldZoom == this.MaxZoom) != (this.zoom == this.MaxZoom))
                    {
                        if (this.OperationMode == ViewOperationModes.ZoomRect)
                        {
                            this.OperationMode = ViewOperationModes.Select;
                        }

                        this.OnPropertyChanged("CanIncreaseZoom");

                        if ((this.viewCapabilities & ViewCapabilities.ZoomRectangle) != 0)
                        {
                            this.OnPropertyChanged("CanZoomRectangle");
                        }
                    }

                    // The same applies at the minimum. InvalidateRequerySuggested makes WPF
                    // re-query CanExecute of commands whose availability depends on the zoom.
                    if ((oldZoom == this.MinZoom) != (this.zoom == this.MinZoom))
                    {
                        this.OnPropertyChanged("CanDecreaseZoom");
                        CommandManager.InvalidateRequerySuggested();
                    }

                    // Runs after clamping and after all notifications, so derived views see the
                    // final zoom and can compare it with oldZoom.
                    this.OnZoomChanged(oldZoom);
                }
            }
        }

        /// <summary>
        /// Gets or sets the current zoom value as a relative value between 0.0 and 100.0.
        /// </summary>
        public double ZoomRelative
        {
            get
            {
                return Math.Log(this.zoom, 2) * 10;
            }

            set
            {
                // Assignments after disposal are ignored.
                if (this.IsDisposed)
                {
                    return;
                }

                // Inverse of the getter: 10 gives 2 and -10 gives 0.5. The Zoom setter then clamps
                // the result.
                this.Zoom = Math.Pow(2, value / 10);
                // Raised even when the Zoom setter raised nothing, for example when the result was
                // within tolerance of the current zoom, so bound controls re-read the actual
                // value.
                this.OnPropertyChanged("ZoomRelative");
            }
        }

        /// <summary>
        /// Gets or sets the objective zoom hint.
        /// </summary>
        public int ObjectiveZoomHint
        {
            get
            {
                return this.objectiveZoomHint;
            }

            set
            {
                if (this.objectiveZoomHint != value)
                {
                    this.objectiveZoomHint = value;
                    this.OnPropertyChanged("ObjectiveZoomHint");
                }
            }
        }

        /// <summary>
        /// Gets or sets the overlay.
        /// </summary>
        public LayersViewModel Overlay
        {
            get
            {
                // Created on first read with its View pointing back to this instance. Later
                // assignments set the same back-reference on the new overlay.
                if (this.overlay == null)
                {
                    this.overlay = new LayersViewModel();
                    this.overlay.View = this;
                }

                return this.overlay;
            }

            set
            {
                if (this.overlay != value)
                {
                    LayersViewModel oldValue = this.overlay;
                    this.overlay = value;
                    if (this.overlay != null)
                    {
                        this.overlay.View = this;
                    }

                    // The hook receives the replaced overlay so that derived views can detach from
                    // it.
                    this.OnOverlayChanged(oldValue);
                    this.OnPropertyChanged("Overlay");
                }
            }
        }

        /// <summary>
        /// Gets the player object controlling the auto-animation.
        /// </summary>
        public ImagePlayer Player
        {
            get
            {
                // Created lazily with the extended dimensions and a speed chosen from the data
                // size. After disposal the getter returns null instead of creating a player.
                if (this.player == null)
                {
                    ////Lazy initialization:
                    if (this.IsDisposed)
                    {
                        return null;
                    }

                    this.player = new ImagePlayer();
                    this.player.Dimensions = this.ExtendedDimensions;
                    this.SetDefaultPlayerSpeed();
                }

                return this.player;
            }

            set
            {
                if (this.IsDisposed)
                {
                    return;
                }

                // A replacement player assigned here does not receive the dimensions or a default
                // speed.
                this.player = value;
                this.OnPropertyChanged("Player");
            }
        }

        /// <summary>
        /// Gets or sets the viewport rectangle for the image.
        /// The size is constrained by both the size of the viewport and the client area
        /// of the Graphic it is shown within.
        /// </summary>
        public Rect Viewport
        {
            get
            {
                // Before the view reports a size, the image size clipped to the primary screen
                // area serves as the viewport. A 4000 x 3000 image on a 1920 x 1080 screen gives
                // 0, 0, 1920, 1080.
                if (this.viewport.IsEmpty && this.ImageAccessorBounds != null && this.ImageAccessorBounds.SizeX > 0 && this.ImageAccessorBounds.SizeY > 0)
                {
                    var viewport_ = new Rect(0, 0, this.ImageAccessorBounds.SizeX, this.ImageAccessorBounds.SizeY);
                    viewport_.Intersect(new Rect(0, 0, SystemParameters.FullPrimaryScreenWidth, SystemParameters.FullPrimaryScreenHeight));
                    return viewport_;
                }

                return this.viewport;
            }

            set
            {
                if (this.IsDisposed)
                {
                    return;
                }

                // The first non-empty viewport assigned while auto-zoom is on triggers a fit once
                // the value is stored, because the fit factor cannot be computed while the
                // viewport is empty.
                bool updateViewport = this.fullViewport.IsEmpty && !value.IsEmpty && this.IsAutoZoom;

                this.fullViewport = value;
                Rect newValue = value;
                // With data loaded, width and height are clipped to the image extent. A 1200 x 900
                // area for an 800 x 600 extent stores 800 x 600 here, while fullViewport keeps
                // 1200 x 900.
                if (this.Data != null && this.ImageAccessorBounds.SizeX != 0)
                {
                    Size extent = this.GetExtent();
                    newValue = new Rect(value.Left, value.Top, Math.Min(value.Width, extent.Width), Math.Min(value.Height, extent.Height));
                }

                if (this.viewport != newValue)
                {
                    this.viewport = newValue;
                    this.OnViewportChanged();
                    this.OnPropertyChanged("Viewport");
                }

                if (updateViewport)
                {
                    this.FitToView();
                }
            }
        }

        /// <summary>
        /// Gets the visual representing this instance.
        /// </summary>
        public FrameworkElement Visual
        {
            get
            {
                // Inactive or disposed views expose no visual. Deactivation also releases the
                // existing one.
                if (!this.IsActive)
                {
                    return null;
                }

                if (this.IsDisposed)
                {
                    return null;
                }

                // Built on first read when visuals are used and no recalculation is already
                // running.
                if (!this.recalcVisualPending && this.usesVisual && this.visual == null)
                {
                    this.RecalcVisual();
                }

                return this.visual;
            }
        }

        /// <summary>
        /// Gets or sets the unit and calibration information.
        /// </summary>
        public Scaling Scaling
        {
            get
            {
                if (this.scaling == null)
                {
                    // A default Scaling is created lazily, so reads do not return null even after
                    // SynchronizeImageScaling assigned null.
                    this.scaling = new Scaling();
                }

                return this.scaling;
            }

            set
            {
                if (this.scaling != value)
                {
                    this.scaling = value;
                    this.OnPropertyChanged("Scaling");
                    this.OnScalingChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this image view has the inner zoom crosshair.
        /// </summary>
        public bool IsInnerZoom
        {
            get
            {
                return this.isInnerZoom;
            }

            set
            {
                this.isInnerZoom = value;
                this.OnPropertyChanged("IsInnerZoom");
                this.OnIsInnerZoomChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this view is a 3d view or not.
        /// </summary>
        public bool Is3D
        {
            get
            {
                // True for Image3dViewModel and any class derived from it.
                return this is Image3dViewModel;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the inner zoom is allowed or not.
        /// </summary>
        public bool CanInnerZoom
        {
            get
            {
                return (this.viewCapabilities & ViewCapabilities.InnerZoom) != 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the zoom rectangle is available.
        /// </summary>
        public bool CanZoomRectangle
        {
            get
            {
                // Requires both the capability bit and room to zoom in further. The Zoom setter
                // raises this property when the zoom reaches or leaves the maximum.
                return (this.viewCapabilities & ViewCapabilities.ZoomRectangle) != 0 && this.CanIncreaseZoom;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can increase the currect zoom.
        /// </summary>
        public bool CanIncreaseZoom
        {
            get
            {
                // Exact comparison works here because the Zoom setter stores MaxZoom itself when
                // it clamps at the upper end.
                return this.Zoom != this.MaxZoom;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can decrease the current zoom.
        /// </summary>
        public bool CanDecreaseZoom
        {
            get
            {
                // The Zoom setter likewise stores MinZoom itself when it clamps at the lower end.
                return this.Zoom != this.MinZoom;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can show a range indicator.
        /// Is <c>true</c> for 2D image views.
        /// </summary>
        public bool CanShowRangeIndicator
        {
            get
            {
                return (this.viewCapabilities & ViewCapabilities.RangeIndicator) != 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can show a navigator.
        /// Is <c>true</c> for 2D image views.
        /// </summary>
        public bool CanShowNavigator
        {
            get
            {
                return (this.viewCapabilities & ViewCapabilities.Navigator) != 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the pan functionality is present.
        /// </summary>
        public bool CanPan
        {
            get
            {
                return (this.viewCapabilities & ViewCapabilities.Pan) != 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a pixel position tool is present.
        /// </summary>
        public bool CanPickPixelValues
        {
            get
            {
                return (this.viewCapabilities & ViewCapabilities.PickPixelValues) != 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the interpolation is changeable
        /// </summary>
        public bool CanChangeInterpolation
        {
            get
            {
                return (this.viewCapabilities & ViewCapabilities.ChangeInterpolation) != 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can show a gray scale channel.
        /// </summary>
        public bool CanShowGrayScaleChannel
        {
            get
            {
                return (this.viewCapabilities & ViewCapabilities.ShowGrayScaleChannel) != 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can switch to Merge mode.
        /// </summary>
        public bool CanSetModeMerge
        {
            get
            {
                return (this.viewCapabilities & ViewCapabilities.MergeAnnotations) != 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can switch to Split mode.
        /// </summary>
        public bool CanSetModeSplit
        {
            get
            {
                return (this.viewCapabilities & ViewCapabilities.SplitAnnotations) != 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can switch to Cut mode.
        /// </summary>
        public bool CanSetModeCut
        {
            get
            {
                return (this.viewCapabilities & ViewCapabilities.CutAnnotations) != 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can copy the display setting.
        /// </summary>
        public bool CanCopyDisplaySetting
        {
            get
            {
                // Copy, export and both imports are offered whenever the document carries a
                // display setting. Paste depends on the clipboard instead.
                return this.HasDisplaySetting();
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can paste the display setting.
        /// </summary>
        public bool CanPasteDisplaySetting
        {
            get
            {
                // Reads the clipboard text every time the property is evaluated.
                return this.DoesClipboardContainDisplaySetting();
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can paste the display setting including channel colors.
        /// </summary>
        public bool CanPasteDisplaySettingIncludingColor
        {
            get
            {
                return this.DoesClipboardContainDisplaySetting();
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can export the display setting.
        /// </summary>
        public bool CanExportDisplaySetting
        {
            get
            {
                return this.HasDisplaySetting();
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can import the display setting.
        /// </summary>
        public bool CanImportDisplaySetting
        {
            get
            {
                return this.HasDisplaySetting();
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can import the display setting including channel colors.
        /// </summary>
        public bool CanImportDisplaySettingIncludingColor
        {
            get
            {
                return this.HasDisplaySetting();
            }
        }

        /// <summary>
        /// Gets or sets the enabled tools.
        /// </summary>
        public string EnabledTools
        {
            get
            {
                return this.enabledTools;
            }

            set
            {
                this.enabledTools = value;
            }
        }

        /// <summary>
        /// Gets or sets the visible tools.
        /// </summary>
        public string VisibleTools
        {
            get
            {
                return this.visibleTools;
            }

            set
            {
                this.visibleTools = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance should follow the aquisition.
        /// </summary>
        public bool FollowAcquisition
        {
            get
            {
                return this.followAcquisition;
            }

            set
            {
                if (this.followAcquisition != value)
                {
                    this.followAcquisition = value;
                    this.OnPropertyChanged("FollowAcquisition");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the follow aquisition callback in the options panel is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if the setting for the follow aquisition callback is visible.; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// The image viewer view that is used to display a aquisition image in the image viewer will set this
        /// property to <c>false</c> to hide this callback because it must be always active.
        /// </remarks>
        public bool AllowFollowAcquisition
        {
            get
            {
                return this.allowFollowAcquisition;
            }

            set
            {
                if (this.allowFollowAcquisition != value)
                {
                    this.allowFollowAcquisition = value;
                    this.OnPropertyChanged("AllowFollowAcquisition");
                    // Enabling the option loads the stored default for following an acquisition.
                    // Disabling it leaves FollowAcquisition as it was.
                    if (ApplicationContext.Current != null && this.allowFollowAcquisition)
                    {
                        this.FollowAcquisition = ApplicationOptions.FollowAcquisition;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the dimension navigator is enabled or not.
        /// </summary>
        public bool IsEnabledDimensions
        {
            get
            {
                return this.isEnabledDimensions;
            }

            set
            {
                this.isEnabledDimensions = value;
                this.OnPropertyChanged("IsEnabledDimensions");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the zoom is enabled or not.
        /// </summary>
        public bool IsZoomEnabled
        {
            get
            {
                return this.isZoomEnabled;
            }

            set
            {
                if (this.isZoomEnabled != value)
                {
                    this.isZoomEnabled = value;
                    this.OnPropertyChanged("IsZoomEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the tools are enabled or not.
        /// </summary>
        public bool AreToolsEnabled
        {
            get
            {
                return this.areToolsEnabled;
            }

            set
            {
                if (this.areToolsEnabled != value)
                {
                    this.areToolsEnabled = value;
                    this.OnPropertyChanged("AreToolsEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the front view is visible
        /// </summary>
        public bool IsFrontViewVisible
        {
            get
            {
                return this.isFrontViewVisible;
            }

            set
            {
                if (this.isFrontViewVisible != value)
                {
                    this.isFrontViewVisible = value;
                    this.OnPropertyChanged("IsFrontViewVisible");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether show apply dialog or not.
        /// </summary>
        public bool IsReusePossible
        {
            get
            {
                return this.isReusePossible;
            }
        }

        /// <summary>
        /// Gets the current viewer plugin.
        /// </summary>
        public object ViewerPlugin
        {
            get
            {
                return this.Plugin;
            }
        }

        /// <summary>
        /// Gets or sets the identifier string of the viewer plugin.
        /// </summary>
        public string ViewerPluginSource
        {
            get
            {
                return this.viewerPluginSource;
            }

            protected set
            {
                this.viewerPluginSource = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can set the T-Image to the next one.
        /// </summary>
        public bool CanSetNextTImage
        {
            get
            {
                // Contains guards the lookup by name, so a document without a T dimension reports
                // false instead of failing.
                if (this.Dimensions.Contains(ImageDimension.T.ToString()))
                {
                    ImageDimensionView dimension = this.Dimensions[ImageDimension.T.ToString()];
                    if (dimension != null)
                    {
                        // True while the current index is below the maximum. SetNextTImage clamps
                        // to the same bound.
                        return dimension.Current < dimension.Maximum;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can set the Z-Image to the previous one.
        /// </summary>
        public bool CanSetPreviousZImage
        {
            get
            {
                if (this.Dimensions.Contains(ImageDimension.Z.ToString()))
                {
                    ImageDimensionView dimension = this.Dimensions[ImageDimension.Z.ToString()];
                    if (dimension != null)
                    {
                        return dimension.Current > dimension.Minimum;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can set the Z-Image to the next one.
        /// </summary>
        public bool CanSetNextZImage
        {
            get
            {
                if (this.Dimensions.Contains(ImageDimension.Z.ToString()))
                {
                    ImageDimensionView dimension = this.Dimensions[ImageDimension.Z.ToString()];
                    if (dimension != null)
                    {
                        return dimension.Current < dimension.Maximum;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can set the T-Image to the previous one.
        /// </summary>
        public bool CanSetPreviousTImage
        {
            get
            {
                if (this.Dimensions.Contains(ImageDimension.T.ToString()))
                {
                    ImageDimensionView dimension = this.Dimensions[ImageDimension.T.ToString()];
                    if (dimension != null)
                    {
                        return dimension.Current > dimension.Minimum;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can switch to Clone mode.
        /// </summary>
        public bool CanSetModeClone
        {
            get
            {
                return this.GetCanSetModeCloneCore();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the sharpness bar is visible.
        /// </summary>
        public bool IsFocusBarVisible
        {
            get
            {
                return this.isFocusBarVisible;
            }

            set
            {
                if (this.isFocusBarVisible != value)
                {
                    this.isFocusBarVisible = value;
                    this.OnPropertyChanged("IsFocusBarVisible");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the sharpness bar is enabled.
        /// </summary>
        public bool IsFocusBarEnabled
        {
            get
            {
                // Only documents whose DocumentType is "LiveImage" get a sharpness bar.
                ImageDocument imageDocument = this.Data as ImageDocument;
                if (imageDocument == null)
                {
                    return false;
                }

                return imageDocument.DocumentType == "LiveImage";
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the focus that is currently reached.
        /// </summary>
        public double ActualSharpness
        {
            get
            {
                return this.actualSharpness;
            }

            set
            {
                if (this.actualSharpness != value)
                {
                    this.actualSharpness = value;
                    this.OnPropertyChanged("ActualSharpness");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the maximum focus that is reached.
        /// </summary>
        public double MaximumSharpness
        {
            get
            {
                return this.maximumSharpness;
            }

            set
            {
                if (this.maximumSharpness != value)
                {
                    this.maximumSharpness = value;
                    this.OnPropertyChanged("MaximumSharpness");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the sharpness Bar maximum sharpness needs to be reset.
        /// </summary>
        public bool IsFocusBarMaxiumSharpnessReset
        {
            get
            {
                return this.isFocusBarMaxiumSharpnessReset;
            }

            set
            {
                if (this.isFocusBarMaxiumSharpnessReset != value)
                {
                    this.isFocusBarMaxiumSharpnessReset = value;
                    this.OnPropertyChanged("IsFocusBarMaxiumSharpnessReset");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the focus ROI name is visible.
        /// </summary>
        public bool IsFocusRoiVisible
        {
            get
            {
                return this.isFocusRoiVisible;
            }

            set
            {
                if (this.isFocusRoiVisible != value)
                {
                    this.isFocusRoiVisible = value;
                    this.OnPropertyChanged("IsFocusRoiVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the focus ROI checkbox is enabled.
        /// </summary>
        public bool IsFocusRoiEnabled
        {
            get
            {
                return this.isFocusRoiEnabled;
            }

            set
            {
                if (this.isFocusRoiEnabled != value)
                {
                    this.isFocusRoiEnabled = value;
                    this.OnPropertyChanged("IsFocusRoiEnabled");
                }
            }
        }

        /// <summary>
        /// Gets the rotate label left command.
        /// </summary>
        public ICommand RotateLabelLeftCommand
        {
            get
            {
                if (this.rotateLabelLeftCommand == null)
                {
                    // Created once and then reused, so bindings keep the same command instance.
                    // Each execution turns the label by 90 degrees.
                    this.rotateLabelLeftCommand = new RelayCommand(_ => this.RotateLabelLeft());
                }

                return this.rotateLabelLeftCommand;
            }
        }

        /// <summary>
        /// Gets the rotate label right command.
        /// </summary>
        public ICommand RotateLabelRightCommand
        {
            get
            {
                if (this.rotateLabelRightCommand == null)
                {
                    this.rotateLabelRightCommand = new RelayCommand(_ => this.RotateLabelRight());
                }

                return this.rotateLabelRightCommand;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the maximum zoom value is valid or not.
        /// </summary>
        [Obsolete("The MaxZoom is always valid. This property is ignored. See bug 22049.")]
        internal bool MaxZoomValid
        {
            get
            {
                return true;
            }

            set
            {
                // Any assignment throws InvalidOperationException. The getter reports true
                // regardless.
                throw new InvalidOperationException("The MaxZoom is always valid. This property is ignored. See bug 22049.");
            }
        }

        /// <summary>
        /// Gets or sets the viewer plugin.
        /// </summary>
        protected ViewerPlugin Plugin
        {
            get
            {
                return this.viewerPlugin;
            }

            set
            {
                // Only a different instance triggers OnPluginChanged and notifications under both
                // names, because ViewerPlugin exposes the same object.
                if (this.viewerPlugin != value)
                {
                    this.viewerPlugin = value;
                    this.OnPluginChanged();
                    this.OnPropertyChanged("Plugin");
                    this.OnPropertyChanged("ViewerPlugin");
                }
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Renders the view.
        /// </summary>
        /// <param name="drawingContext">
        /// The drawing context to render.
        /// </param>
        /// <param name="renderContext">
        /// The render Context.
        /// </param>
        public void Render(DrawingContext drawingContext, RenderContext renderContext)
        {
            this.RenderCore(drawingContext, renderContext);
        }

        /// <summary>
        /// Renders the adorner layer of the current image view.
        /// </summary>
        /// <param name="drawingContext">
        /// The drawing context to render.
        /// </param>
        /// <param name="renderContext">
        /// The render context.
        /// </param>
        public void RenderAdornerLayer(DrawingContext drawingContext, RenderContext renderContext)
        {
            this.RenderAdornerLayerCore(drawingContext, renderContext);
        }

        /// <summary>
        /// Gets a list of handles of the selected element(s) or <c>null</c>
        /// if no elements are selected.        
        /// </summary>
        /// <returns>
        /// A list of handles.
        /// </returns>
        public HandleCollection GetHandles()
        {
            return this.GetHandlesCore();
        }

        /// <summary>
        /// Increases the zoom value by some factor.
        /// </summary>
        public void IncreaseZoom()
        {
            // Multiplies by 1.25, so two steps from 1 give 1.5625. DecreaseZoom divides by the
            // same factor, and the Zoom setter clamps both results.
            this.Zoom *= 1.25;
        }

        /// <summary>
        /// Decreases the zoom value by some factor.
        /// </summary>
        public void DecreaseZoom()
        {
            this.Zoom /= 1.25;
        }

        /// <summary>
        /// Set the Zoom to 100%.
        /// </summary>
        public void SetNormalView()
        {
            this.Zoom = 1;
        }

        /// <summary>
        /// Sets Z-Image to previous one.
        /// </summary>
        public override void SetPreviousZImage()
        {
            if (this.Dimensions.Contains(ImageDimension.Z.ToString()))
            {
                ImageDimensionView dimension = this.Dimensions[ImageDimension.Z.ToString()];
                if (dimension != null)
                {
                    // Steps back one index but never below the minimum: at 1 with a minimum of 1
                    // it stays at 1.
                    dimension.Current = Math.Max(dimension.Minimum, dimension.Current - 1);
                }
            }
        }

        /// <summary>
        /// Sets Z-Image to next one.
        /// </summary>
        public override void SetNextZImage()
        {
            if (this.Dimensions.Contains(ImageDimension.Z.ToString()))
            {
                ImageDimensionView dimension = this.Dimensions[ImageDimension.Z.ToString()];
                if (dimension != null)
                {
                    // Stops at the maximum: from 7 with a maximum of 7 nothing moves. The T
                    // variants below follow the same rule.
                    dimension.Current = Math.Min(dimension.Maximum, dimension.Current + 1);
                }
            }
        }

        /// <summary>
        /// Sets T-Image to previous one.
        /// </summary>
        public override void SetPreviousTImage()
        {
            if (this.Dimensions.Contains(ImageDimension.T.ToString()))
            {
                ImageDimensionView dimension = this.Dimensions[ImageDimension.T.ToString()];
                if (dimension != null)
                {
                    dimension.Current = Math.Max(dimension.Minimum, dimension.Current - 1);
                }
            }
        }

        /// <summary>
        /// Sets T-Image to next one.
        /// </summary>
        public override void SetNextTImage()
        {
            if (this.Dimensions.Contains(ImageDimension.T.ToString()))
            {
                ImageDimensionView dimension = this.Dimensions[ImageDimension.T.ToString()];
                if (dimension != null)
                {
                    dimension.Current = Math.Min(dimension.Maximum, dimension.Current + 1);
                }
            }
        }

        /// <summary>
        /// Sets the mode to pan.
        /// </summary>
        public void SetModePan()
        {
            this.OperationMode = ViewOperationModes.Pan;
        }

        /// <summary>
        /// Sets the mode to no operation.
        /// </summary>
        public void SetModeNone()
        {
            this.OperationMode = ViewOperationModes.None;
        }

        /// <summary>
        /// Sets the mode to zoom rectangle.
        /// </summary>
        public void SetModeZoomRectangle()
        {
            this.OperationMode = ViewOperationModes.ZoomRect;
        }

        /// <summary>
        /// Sets the mode to select.
        /// </summary>
        public void SetModeSelect()
        {
            // Clears any shape category queued for drawing before switching the mode. SetModeClone
            // does the same.
            this.Overlay.NextNewShapeCategory = null;
            this.OperationMode = ViewOperationModes.Select;
        }

        /// <summary>
        /// Sets the mode to Clone.
        /// </summary>
        public void SetModeClone()
        {
            this.Overlay.NextNewShapeCategory = null;
            this.OperationMode = ViewOperationModes.Clone;
        }

        /// <summary>
        /// Sets the mode to split.
        /// </summary>
        public void SetModeSplit()
        {
            this.OperationMode = ViewOperationModes.SplitAnnotations;
        }

        /// <summary>
        /// Sets the mode to cut.
        /// </summary>
        public void SetModeCut()
        {
            this.OperationMode = ViewOperationModes.CutAnnotations;
        }

        /// <summary>
        /// Sets the mode to merge.
        /// </summary>
        public void SetModeMerge()
        {
            this.OperationMode = ViewOperationModes.MergeAnnotations;
        }

        /// <summary>
        /// Sets the mode to rotate.
        /// </summary>
        public void SetModeRotate()
        {
            this.OperationMode = ViewOperationModes.Rotate;
        }

        /// <summary>
        /// Sets the mode to Fly.
        /// </summary>
        public void SetModeFly()
        {
            this.OperationMode = ViewOperationModes.OrthoFly;
        }

        /// <summary>
        /// Sets the mode to "pick pixel values".
        /// </summary>
        public void SetModePickPixelValues()
        {
            this.OperationMode = ViewOperationModes.PickPixel;
        }

        /// <summary>
        /// Sets the zoom value to 1.0.
        /// </summary>
        public void SetZoom100()
        {
            this.Zoom = 1.0;
        }

        /// <summary>
        /// Sets the zoom value to 2.0.
        /// </summary>
        public void SetZoom200()
        {
            this.Zoom = 2.0;
        }

        /// <summary>
        /// Performs an auto zoom action.
        /// </summary>
        public void FitToView()
        {
            // Assigns the computed fit factor, which the Zoom setter recognises as the auto-zoom
            // factor, so auto-zoom is not switched off.
            this.Zoom = this.GetAutoZoomFactor();
        }

        /// <summary>
        /// Sets a zoom value to show the image to a specified magnification.
        /// </summary>
        /// <param name="selectedMagnification">The magnification factor.</param>
        public void SetObjectiveZoom(double selectedMagnification)
        {
            // The zoom is the ratio of the requested to the recorded objective magnification. The
            // hint then overwrites the one the Zoom setter just computed and is truncated after
            // adding 0.1, so 2.5 gives 2 and 39.99 gives 40.
            this.Zoom = this.CalculateObjectiveZoom(selectedMagnification);
            this.ObjectiveZoomHint = (int)(selectedMagnification + 0.1);
        }

        /// <summary>
        /// Returns true if the given magnification can be set.
        /// </summary>
        /// <param name="selectedMagnification">The magnification factor.</param>
        /// <returns>True if the zoom value that corresponds to this magnification can be set.</returns>
        public bool CanSetObjectiveZoom(double selectedMagnification)
        {
            // Uses the same ratio as SetObjectiveZoom and accepts it only inside the current zoom
            // range. With a 10x objective, asking for 40 needs a zoom of 4, which the default
            // maximum of 20 allows.
            double zoom = this.CalculateObjectiveZoom(selectedMagnification);
            return zoom <= this.MaxZoom && zoom >= this.MinZoom;
        }

        /// <summary>
        /// Selects every object in the overlay.
        /// </summary>
        public void SelectAll()
        {
            // Does nothing unless the view is in Select mode.
            if (this.OperationMode != ViewOperationModes.Select)
            {
                return;
            }

            this.Overlay.Command.SelectAll();
        }

        /// <summary>
        /// Gets a value indicating whether the specified dimension is a visual dimension.
        /// </summary>
        /// <param name="dimension">
        /// The dimension.
        /// </param>
        /// <returns>A value indicating whether the specified dimension is a visual dimension.</returns>
        public bool GetIsVisualDimension(ImageDimension dimension)
        {
            // A dimension counts as visual if the view always shows it whole, or if it is
            // switchable and currently switched on.
            return this.GetIsVisualDimensionCore(dimension) || this.GetIsVisualDimensionCurrently(dimension);
        }

        /// <summary>
        /// Sets a document as modified.
        /// </summary>
        public void SetDocumentModified()
        {
            var document = this.Data as DocumentBase;
            if (document != null)
            {
                // Only the metadata flag is set. Data that is not a DocumentBase is ignored.
                document.IsMetadataModified = true;
            }
        }

        /// <summary>
        /// Set the base time using current date and time.
        /// </summary>
        /// <param name="baseTimeKey">The key of base time.</param>
        public void SetImageBaseTime(string baseTimeKey)
        {
            ImageDocument imageDocument = this.CurrentImageAccessor.Container as ImageDocument;
            if (imageDocument == null)
            {
                return;
            }

            DateTime time = DateTime.Now;
            // AcquisitionTime may be an array whose second element holds a DateTime, or a single
            // DateTime. Any other shape keeps the current time.
            object acquisitionTime = this.currentImageAccessor.GetData("AcquisitionTime");
            if (acquisitionTime is object[] && ((object[])acquisitionTime).Length > 1)
            {
                object[] times = (object[])acquisitionTime;
                if (times[1] is DateTime)
                {
                    time = (DateTime)times[1];
                }
            }
            else if (acquisitionTime is DateTime && acquisitionTime != null)
            {
                time = (DateTime)acquisitionTime;
            }

            // The time is stored under Measurement/BaseValues with the caller's key.
            IXStorage measurementStore = imageDocument.Metadata.Information.Storage.OpenPath("Measurement/BaseValues");
            measurementStore.SetElementValue(baseTimeKey, time);
        }

        /// <summary>
        /// Set the base focus using the current Z value.
        /// </summary>
        /// <param name="baseFocusKey">The key of base focus.</param>
        public void SetImageBaseFocus(string baseFocusKey)
        {
            ImageDocument imageDocument = this.CurrentImageAccessor.Container as ImageDocument;
            if (imageDocument == null)
            {
                return;
            }

            double baseFocus = 0;
            // Same array-or-scalar shape as the acquisition time. A missing or non-double position
            // stores 0.
            object focusPosition = this.currentImageAccessor.GetData("FocusPosition");
            if (focusPosition is object[] && ((object[])focusPosition).Length > 1)
            {
                object[] positions = (object[])focusPosition;
                if (positions[1] is double)
                {
                    baseFocus = (double)positions[1];
                }
            }
            else if (focusPosition is double && focusPosition != null)
            {
                baseFocus = (double)focusPosition;
            }

            IXStorage measurementStore = imageDocument.Metadata.Information.Storage.OpenPath("Measurement/BaseValues");
            measurementStore.SetElementValue(baseFocusKey, baseFocus);
        }

        /// <summary>
        /// Toggles the visibility of the navigator.
        /// </summary>
        public void ShowNavigator()
        {
            if (this.CanShowNavigator)
            {
                // Toggles the navigator rather than only showing it, and only when the view has
                // the navigator capability.
                this.IsNavigatorVisible = !this.isNavigatorVisible;
            }
        }

        /// <summary>
        /// Copies the current display setting into the clipboard.
        /// </summary>
        public void CopyDisplaySetting()
        {
            // Uses the name "DisplaySetting", which matches the prefix that
            // DoesClipboardContainDisplaySetting tests the clipboard text for.
            string xmlString = this.DisplaySetting.GetXmlString("DisplaySetting");
            Clipboard.SetText(xmlString);

            // While Recorder is recording, the copy is recorded together with a
            // DisplaySettingDocument built from the current setting.
            if (Recorder.Instance.IsRecording)
            {
                var action = new RecordedAction("Copy", RecordedActionType.DisplaySetting, new DisplaySettingDocument(this.DisplaySetting));
                Recorder.Instance.TryRecordAction(action);
            }
        }

        /// <summary>
        /// Pastes the display setting from the clipboard.
        /// </summary>
        public void PasteDisplaySetting()
        {
            this.PasteDisplaySetting(false);
        }

        /// <summary>
        /// Pastes the display setting including channel colors from the clipboard.
        /// </summary>
        public void PasteDisplaySettingIncludingColor()
        {
            this.PasteDisplaySetting(true);
        }

        /// <summary>
        /// Exports the display setting to a file.
        /// </summary>
        public void ExportDisplaySetting()
        {
            var imageDocument = this.Data as ImageDocument;
            // Exporting needs an image document and an application context; otherwise it returns
            // without showing a dialog.
            if (imageDocument == null || ApplicationContext.Current == null)
            {
                return;
            }

            var saveFileDialog = new SaveFileDialog();

            // On first use, the remembered folder is initialised to the display-setting subfolder
            // of local application data. The same option key is passed to ShowDialog.
            string lastPath = Options.Instance.GetValue<string>("DisplaySettingPath", null);
            if (string.IsNullOrEmpty(lastPath))
            {
                string newPath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.LocalAppData), DisplaySettingDocumentCollection.SubFolder);

                ////Make sure the path is correct:
                Options.Instance.SetValue("DisplaySettingPath", newPath);
            }

            saveFileDialog.Title = Localizer.Instance.GetString("Command_ExportDisplaySetting", "Export display settings");
            string defaultExtension = ".czdsp";
            if (!defaultExtension.StartsWith(".", StringComparison.CurrentCulture))
            {
                defaultExtension = "." + defaultExtension;
            }

            string displaySettingFilter = "Display setting file|*" + defaultExtension;
            saveFileDialog.Filter = new CommonFileDialogFilterCollection(displaySettingFilter).ToString();
            saveFileDialog.FileName = "*" + defaultExtension;

            if (saveFileDialog.ShowDialog(System.Windows.Application.Current.MainWindow, "DisplaySettingPath") == true)
            {
                // Writes the display setting of the document's metadata, not the DisplaySetting
                // property, which may hold a plug-in's setting or the local one.
                var document = new DisplaySettingDocument(imageDocument.Metadata.DisplaySetting);
                document.SaveAs(saveFileDialog.FileName);

                if (Recorder.Instance.IsRecording)
                {
                    var action = new RecordedAction("Export", RecordedActionType.DisplaySetting, document);
                    Recorder.Instance.TryRecordAction(action);
                }
            }
        }

        /// <summary>
        /// Imports the display setting from a file.
        /// </summary>
        public void ImportDisplaySetting()
        {
            this.ImportDisplaySetting(false);
        }

        /// <summary>
        /// Imports the display setting including channel colors from a file.
        /// </summary>
        public void ImportDisplaySettingIncludingColor()
        {
            this.ImportDisplaySetting(true);
        }

        /// <summary>
        /// Pastes display setting from a file.
        /// </summary>
        /// <param name="fileName">The display setting file.</param>
        /// <param name="mergeColorSetting">
        /// Value indicating whether the color setting are included in the display setting.
        /// </param>
        public void PasteDisplaySettingFromFile(string fileName, bool mergeColorSetting)
        {
            var displaySettingDocument = new DisplaySettingDocument();
            // The file's setting is merged by name into the current one. Channel colours are
            // included only when mergeColorSetting is true.
            displaySettingDocument.Open(fileName, true);
            this.DisplaySetting.MergeByName(displaySettingDocument.DisplaySetting, mergeColorSetting);

            ImageDocument imageDocument = this.Data as ImageDocument;
            if (imageDocument != null)
            {
                // Marks the thumbnail stale and the metadata modified, in the same way that
                // pasting from the clipboard does.
                imageDocument.InvalidateThumbnail();
                imageDocument.IsMetadataModified = true;
            }

            if (Recorder.Instance.IsRecording)
            {
                var action = new RecordedAction("Import", RecordedActionType.DisplaySetting, displaySettingDocument);
                // The merge flag is stored with the recorded action so that a replay can use the
                // same choice.
                action.Parameters.Add(new Pair<string, object>("IsMergeColorSetting", mergeColorSetting));
                Recorder.Instance.TryRecordAction(action);
            }
        }

        /// <summary>
        /// Method is invoked when this instance is being mouse-clicked pressed.
        /// </summary>
        /// <param name="p">
        /// The point where the mouse has been pressed.
        /// </param>
        /// <param name="e">
        /// The event parameters.
        /// </param>
        public virtual void OnMouseDown(Point p, MouseButtonEventArgs e)
        {
            // Attached handlers run synchronously in subscription order. The base adds no handling
            // of its own.
            if (this.MouseDownInternalEventHandler != null)
            {
                this.MouseDownInternalEventHandler(p, e);
            }
        }

        /// <summary>
        /// Method is invoked when this instance is being double clicked.
        /// </summary>
        /// <param name="p">
        /// The point where the mouse has been pressed.
        /// </param>
        /// <param name="e">
        /// The event parameters.
        /// </param>
        public virtual void OnMouseDoubleClick(Point p, MouseButtonEventArgs e)
        {
            if (this.MouseDoubleClickInternalEventHandler != null)
            {
                this.MouseDoubleClickInternalEventHandler(p, e);
            }
        }

        /// <summary>
        /// Method is invoked when key is down.
        /// </summary>
        /// <param name="p">
        /// The point where the mouse has been pressed.
        /// </param>
        /// <param name="e">
        /// The event parameters.
        /// </param>
        public virtual void OnKeyDown(Point p, KeyEventArgs e)
        {
            if (this.KeyDownInternalEventHandler != null)
            {
                this.KeyDownInternalEventHandler(p, e);
            }
        }

        /// <summary>
        /// Method is invoked when key is up.
        /// </summary>
        /// <param name="p">
        /// The point where the mouse has been pressed.
        /// </param>
        /// <param name="e">
        /// The event parameters.
        /// </param>
        public virtual void OnKeyUp(Point p, KeyEventArgs e)
        {
            if (this.KeyUpInternalEventHandler != null)
            {
                this.KeyUpInternalEventHandler(p, e);
            }
        }

        /// <summary>
        /// Invalidates a potentially cached bitmap.
        /// </summary>
        /// <param name="newDecoderData">The new decoder data to use.</param>
        public void InvalidateDecodedData(object newDecoderData)
        {
            // Reading the property creates the accessor if none exists yet, so the invalidation
            // reaches an accessor whenever Data is an image document.
            ImageAccessor imageAccessor = this.CurrentImageAccessor;
            if (imageAccessor != null)
            {
                imageAccessor.InvalidateDecodedData(newDecoderData);
            }
        }

        /// <summary>
        /// Method is invoked when this instance is being mouse-clicked released.
        /// </summary>
        /// <param name="p">
        /// The point where the mouse has been released.
        /// </param>
        /// <param name="e">
        /// The event parameters.
        /// </param>
        public virtual void OnMouseUp(Point p, MouseButtonEventArgs e)
        {
            if (this.MouseUpInternalEventHandler != null)
            {
                this.MouseUpInternalEventHandler(p, e);
            }
        }

        /// <summary>
        /// Method is invoked when the mouse is being moved across this instance.
        /// </summary>
        /// <param name="p">
        /// The point where the mouse has been moved.
        /// </param>
        /// <param name="e">
        /// The event parameters.
        /// </param>
        public virtual void OnMouseMove(Point p, MouseEventArgs e)
        {
            if (this.MouseMoveInternalEventHandler != null)
            {
                this.MouseMoveInternalEventHandler(p, e);
            }
        }

        /// <summary>
        /// Method is invoked when the mouse leave this instance.
        /// </summary>
        /// <param name="p">
        /// The point where the mouse has been moved.
        /// </param>
        /// <param name="e">
        /// The event parameters.
        /// </param>
        public virtual void OnMouseLeave(Point p, MouseEventArgs e)
        {
            if (this.MouseLeaveInternalEventHandler != null)
            {
                this.MouseLeaveInternalEventHandler(p, e);
            }
        }

        /// <summary>
        /// Sets the zoom range dynamically.
        /// </summary>
        /// <param name="minZoom">The new minZoom.</param>
        /// <param name="maxZoom">The new maxZoom.</param>
        public void SetZoomRange(double minZoom, double maxZoom)
        {
            // Both limits are stored first and the zoom is moved afterwards, so the clamp inside
            // Zoom uses the new range. A zoom of 5 with a new range of 0.1 to 4 ends at 4, and the
            // move can end auto-zoom.
            double newZoom = this.zoom;

            if (this.minZoom != minZoom)
            {
                this.minZoom = minZoom;
                this.OnPropertyChanged("MinZoom");
                this.OnPropertyChanged("MinZoomRelative");
            }

            if (this.maxZoom != maxZoom)
            {
                this.maxZoom = maxZoom;
                this.OnPropertyChanged("MaxZoom");
                this.OnPropertyChanged("MaxZoomRelative");
            }

            // Clamps with the raw arguments, while the Zoom setter clamps against MinZoom after
            // AdjustMinZoom.
            newZoom = Math.Max(this.zoom, minZoom);
            newZoom = Math.Min(newZoom, maxZoom);

            if (newZoom != this.Zoom)
            {
                this.Zoom = newZoom;
            }
        }

        /// <summary>
        /// Resets the focus bar.
        /// </summary>
        public void ResetFocusBar()
        {
            // Each call raises IsFocusBarMaxiumSharpnessReset exactly once, whatever its previous
            // value was.
            this.IsFocusBarMaxiumSharpnessReset = !this.IsFocusBarMaxiumSharpnessReset;
        }

        /// <summary>
        /// Sets the minimum zoom to the shorter extent side divided by imageRegionSize and then
        /// jumps to it. A 1000 x 800 extent and a region of 4000 give 800 / 4000 = 0.2.
        /// </summary>
        internal void SetMinZoomFromSize(double imageRegionSize)
        {
            Size extent = this.GetExtent();
            double size = Math.Min(extent.Width, extent.Height);
            double minZoom = size / imageRegionSize;

            if (this.minZoom != minZoom)
            {
                this.minZoom = minZoom;
                this.OnPropertyChanged("MinZoom");
                this.OnPropertyChanged("MinZoomRelative");
            }

            // The Zoom setter clamps this value against MinZoom, which AdjustMinZoom may change.
            this.Zoom = this.minZoom;
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Called when the data is changed.
        /// </summary>
        /// <param name="oldData">
        /// The old Data.
        /// </param>
        /// <param name="newData">
        /// The new Data.
        /// </param>
        protected override void OnDataChanged(object oldData, object newData)
        {
            base.OnDataChanged(oldData, newData);
            // Reuse depends on the new document's type and metadata, so it is recomputed first.
            this.SetReuseability();

            DocumentBase oldDocument = oldData as DocumentBase;
            if (oldDocument != null)
            {
                // The old document's property events are detached before anything else, so it no
                // longer drives this view.
                oldDocument.PropertyChanged -= this.DocumentPropertyChanged;
            }

            if (newData == null)
            {
                // With no new data, the view keeps its previous bounds, settings and plug-in; only
                // the subscription is dropped.
                return;
            }

            ImageDocument imageDocument = newData as ImageDocument;

            try
            {
                // Both locks stay set until the finally block. Intermediate visual invalidations
                // are skipped, and view-aspect, display-setting and total-time notifications are
                // ignored while the state is rebuilt piece by piece.
                this.lockInvalidateVisual = true;
                this.lockIncomingEvents = true;
                // The view aspect is detached as well, so the dimension changes made during
                // synchronisation do not call back into this class. It is reattached once scaling
                // and the display setting are in place.
                this.StopListening(this.viewAspect);

                DocumentBase newDocument = newData as DocumentBase;
                if (newDocument != null)
                {
                    newDocument.PropertyChanged += this.DocumentPropertyChanged;
                }

                if (imageDocument != null)
                {
                    // Bounds come first, then the total-time definition from the per-block subset
                    // definitions, because the later steps read both.
                    this.ImageDocumentBounds = imageDocument.Bounds;
                    this.InitializeTotalTimeDefinition(imageDocument.ImageSubsetDefinitions);
                }

                this.SynchronizeImageScaling();
                this.SynchronizeImageDisplaySetting();

                this.StartListening(this.viewAspect);
                // Fresh bounds make the next step build the accessor bounds for the new document
                // rather than keep the previous document's.
                this.imageAccessorBounds = new SubsetBounds();

                this.UpdateImageAccessorBoundsBasedOnViewAspect();
                this.UpdatePluginOptionPageVisibility();
                if (imageDocument != null)
                {
                    // The plug-in is chosen before the dimension UI is built, because GetExtent
                    // and the auto-zoom factor computed there consult it.
                    this.InitializePlugin();
                    this.UpdateDimensionNavigationUI(imageDocument.Bounds);
                }
            }
            finally
            {
                this.lockInvalidateVisual = false;
                this.lockIncomingEvents = false;
            }

            // The hook and the follow-up work below run with the locks released, so their
            // notifications and invalidation take effect.
            this.OnDocDataChanged();

            this.UpdateDimensionsAvailabilityDependingOnCurrentBlock(this.Dimensions);

            if (this.overlay != null)
            {
                this.overlay.SendScalingPropertiesChanged();
            }

            this.InvalidateVisual();
            // Runs after the visual is invalidated and fits the minimum zoom to the new extent.
            this.AdjustZoomRange();

            if (this.player != null)
            {
                // An existing player gets a speed suited to the new data size. A player created
                // later gets one on its first read.
                this.SetDefaultPlayerSpeed();
            }
        }

        /// <summary>
        /// Method is invoked when the image document bounds are changed.
        /// </summary>
        protected virtual void OnImageDocumentBoundsChanged()
        {
        }

        /// <summary>
        /// Method is invoked when the operation mode is changed.
        /// </summary>
        /// <param name="oldValue">
        /// The old value.
        /// </param>
        /// <param name="newValue">
        /// The new value.
        /// </param>
        protected virtual void OnOperationModeChanged(ViewOperationModes oldValue, ViewOperationModes newValue)
        {
            this.OnPropertyChanged("OperationMode");
        }

        /// <summary>
        /// Recalculates the visual and marks the view as modified.
        /// </summary>
        protected void InvalidateVisual()
        {
            // Inactive views do nothing here. Their visual is rebuilt when Visual is read again
            // after activation.
            if (!this.IsActive || this.lockInvalidateVisual)
            {
                return;
            }

            if (this.usesVisual)
            {
                this.RecalcVisual();
            }

            // Runs even for views that do not use visuals, so views that render without them are
            // still marked modified.
            this.SetModified();
        }

        /// <summary>
        /// Recalculates the visual representing this instance.
        /// </summary>
        protected abstract void RecalcVisualCore();

        /// <summary>
        /// Sets the visual representing this instance.
        /// </summary>
        /// <param name="visual">
        /// The new visual element.
        /// </param>
        protected void SetVisual(FrameworkElement visual)
        {
            if (this.visual != visual)
            {
                this.visual = visual;
                this.OnPropertyChanged("Visual");
            }
        }

        /// <summary>
        /// Gets the full viewport value.
        /// </summary>
        /// <value>
        /// The full viewport value.
        /// </value>
        protected Rect GetFullViewport()
        {
            return this.fullViewport;
        }

        /// <summary>
        /// Updates the ImageAccessorBounds based on the ViewAspect properties.
        /// </summary>
        protected void UpdateImageAccessorBoundsBasedOnViewAspect()
        {
            // X and Y are always taken over in full from the document bounds. The other dimensions
            // are decided one by one below.
            SubsetBounds bounds = new SubsetBounds();
            bounds.StartX = this.imageDocumentBounds.StartX;
            bounds.StartY = this.imageDocumentBounds.StartY;
            bounds.SizeX = this.imageDocumentBounds.SizeX;
            bounds.SizeY = this.imageDocumentBounds.SizeY;

            foreach (ImageDimensionRange range in this.imageDocumentBounds)
            {
                ImageDimension dimension = range.Dimension;

                // Visual dimensions keep their full document range, and the others are cut to one
                // plane. With T 0..9 and Z 0..4 and the view at T index 3 and Z index 2, the
                // accessor gets T start 3 size 1 and Z start 2 size 1, while C keeps its full
                // range.
                if (this.GetIsVisualDimension(dimension))
                {
                    bounds.SetStart(dimension, this.imageDocumentBounds.GetStart(dimension));
                    bounds.SetSize(dimension, this.imageDocumentBounds.GetSize(dimension));
                }
                else
                {
                    ////Special case: We want a dimension view even if the dimension is not contained in the document
                    if (this.viewAspect.Dimensions.Contains(dimension.ToString()))
                    {
                        // The dimension view's current index is used when such a view exists.
                        // Otherwise the document's start is used, so dimensions without a view
                        // show their first plane.
                        bounds.SetStart(dimension, this.viewAspect.GetCurrentIndex(dimension));
                    }
                    else
                    {
                        bounds.SetStart(dimension, this.imageDocumentBounds.GetStart(dimension));
                    }

                    bounds.SetSize(dimension, 1);
                }
            }

            // For more than one block, or for scenes that are not shown together, the X and Y
            // range is narrowed to the sub-blocks of the selected plane.
            if (bounds.Contains(ImageDimension.B) && bounds.SizeB > 1)
            {
                this.AdjustImageAccessorWidthAndHeight(bounds);
            }
            else if (bounds.Contains(ImageDimension.S) && !this.GetIsVisualDimension(ImageDimension.S))
            {
                this.AdjustImageAccessorWidthAndHeight(bounds);
            }

            // SetImageAccessorBounds drops the old accessor, and a new one is created at once for
            // image documents.
            this.SetImageAccessorBounds(bounds);
            ImageDocument imageDocument = this.Data as ImageDocument;
            if (imageDocument != null)
            {
                this.SetCurrentImageAccessor(imageDocument.CreateAccessor(this.ImageAccessorBounds));
            }
        }

        /// <summary>
        /// Adjusts the image accessor bounds width and height to optimize performance when dealing
        /// with data not taking advantage of the support for sparsely populated images
        /// because the subblock widths and heights are evenly sized (typical for AIM Cell Explorer).
        /// </summary>
        /// <param name="bounds">The original "camera" bounds.</param>
        protected void AdjustImageAccessorWidthAndHeight(SubsetBounds bounds)
        {
            Stopwatch sw = Stopwatch.StartNew();

            ImageDocument document = this.Data as ImageDocument;
            if (document != null)
            {
                // Only sub-blocks inside the chosen plane count. When none are found, the bounds
                // stay unchanged.
                ImageSubBlockCollection subsetCollection = document.SubBlocks.GetSubset(bounds);
                if ((subsetCollection != null) && (subsetCollection.Count > 0))
                {
                    ////note: We need to extrapolate the subset bounds to the "camera" bounds
                    SubsetBounds subsetBounds = subsetCollection.GetBounds();

                    // Example: bounds X from 0 with width 10000, and sub-blocks from 200 with
                    // width 3000, give start 200 and width 3000. If the bounds start at 500
                    // instead, the sub-block width drops to 2700 and the bounds width is cut to
                    // 2700. The width only ever shrinks.
                    if (bounds.StartX <= subsetBounds.StartX)
                    {
                        bounds.StartX = subsetBounds.StartX;
                    }
                    else
                    {
                        subsetBounds.SizeX -= bounds.StartX - subsetBounds.StartX;
                    }

                    if (bounds.SizeX > subsetBounds.SizeX)
                    {
                        bounds.SizeX = subsetBounds.SizeX;
                    }

                    if (bounds.StartY <= subsetBounds.StartY)
                    {
                        bounds.StartY = subsetBounds.StartY;
                    }
                    else
                    {
                        subsetBounds.SizeY -= bounds.StartY - subsetBounds.StartY;
                    }

                    if (bounds.SizeY > subsetBounds.SizeY)
                    {
                        bounds.SizeY = subsetBounds.SizeY;
                    }
                }
            }

            sw.Stop();
            // Elapsed milliseconds go to the timing log under a fixed key, even when nothing was
            // adjusted.
            TimingLog.Instance.SetAt("ImageViewModel.1", "AdjustImageAccessorWidthAndHeight", sw.Elapsed.TotalMilliseconds);
        }

        /// <summary>
        /// Gets a value indicating whether the specified dimension's visual state can be toggled by
        /// the user within this view.
        /// </summary>
        /// <param name="dimension">The image dimension.</param>
        /// <returns>true if the specified dimension can be toggled, false otherwise.</returns>
        protected bool GetCanSwitchIsVisualDimension(ImageDimension dimension)
        {
            return this.GetCanSwitchIsVisualDimensionCore(dimension);
        }

        /// <summary>
        /// Gets a value indicating whether the specified dimension is a visual dimension.
        /// </summary>
        /// <param name="dimension">
        /// The dimension.
        /// </param>
        /// <returns>
        /// A value indicating whether the specified dimension is a visual dimension.
        /// </returns>
        protected bool GetIsVisualDimensionCurrently(ImageDimension dimension)
        {
            // Only dimensions the user may toggle are looked up. The first view of that dimension
            // decides, and its IsVisualDimensionCurrently flag is the result.
            bool canShowImageDimension = this.GetCanSwitchIsVisualDimension(dimension);

            if (canShowImageDimension)
            {
                for (int i = 0; i < this.Dimensions.Count; i++)
                {
                    if (this.Dimensions[i].Dimension == dimension)
                    {
                        if (this.Dimensions[i].IsVisualDimensionCurrently)
                        {
                            return true;
                        }

                        break;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Updates the dimension viewer's UI of the current view.
        /// </summary>
        /// <param name="bounds">The Bounds.</param>
        protected void UpdateDimensionNavigationUI(SubsetBounds bounds)
        {
            // Two lists are collected from the bounds, the dimensions this view always shows whole
            // and the dimensions the user may toggle, and both go to ViewAspect.Synchronize.
            List<ImageDimension> visualDimensions = new List<ImageDimension>();
            foreach (ImageDimensionRange range in bounds)
            {
                ImageDimension dimension = range.Dimension;

                if (this.GetIsVisualDimensionCore(dimension))
                {
                    visualDimensions.Add(dimension);
                }
            }

            {
                List<ImageDimension> switchVisualDimensions = new List<ImageDimension>();
                foreach (ImageDimensionRange range in bounds)
                {
                    ImageDimension dimension = range.Dimension;

                    if (this.GetCanSwitchIsVisualDimension(dimension))
                    {
                        switchVisualDimensions.Add(dimension);
                    }
                }

                this.ViewAspect.Synchronize(bounds, visualDimensions.ToArray(), switchVisualDimensions.ToArray());
                // The extended collection is rebuilt on its next read, so it holds the
                // synchronised views.
                this.InvalidateExtendedDimensions();
                // The display setting's channel information is aligned with the container and the
                // new bounds.
                this.DisplaySetting.SynchronizeFrom(this.Data as IImageContainer, bounds);
                // Publishes a fresh fit factor for the new extent without touching Zoom.
                this.AutoZoomFactor = this.GetAutoZoomFactor();

                // Reading Player here creates it if needed. The player options page is shown only
                // when the player has dimensions to step through.
                this.OptionsVisibilities.RegisterDataContext("Player", this.Player.Dimensions.Count > 0 ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Called when the observed object for this listener changes one of its
        /// properties marked as ObservableObjectListenerActionDependent.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event data.</param>
        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnObservedObjectPropertyChanged(sender, e);

            // The base handling still runs while locked; only this class's reactions are
            // suppressed.
            if (this.lockIncomingEvents)
            {
                return;
            }

            if (sender == this.viewAspect)
            {
                switch (e.PropertyName)
                {
                    case "IsPlaying":
                        // Starting playback on the view aspect first stops total-time playback
                        // under the lock, so the resulting total-time notifications do not stop
                        // the player again.
                        if (this.viewAspect.IsPlaying)
                        {
                            if (this.IsTotalTimeAvailable)
                            {
                                ////Force the total time definition to stop playing while playing with the view aspect
                                bool oldValue = this.lockIncomingEvents;
                                this.lockIncomingEvents = true;
                                this.totalTimeDefinition.IsPlayEnabled = false;
                                this.totalTimeDefinition.IsPlaying = false;
                                this.lockIncomingEvents = oldValue;
                            }

                            this.Player.Play();
                        }
                        else
                        {
                            this.Player.StopPlay();
                        }

                        break;
                    // Active views rebuild the accessor bounds at once. Inactive views flag the
                    // work for UpdateInvalidatedProperties.
                    case "ModificationId":
                        if (this.IsActive)
                        {
                            this.UpdateImageAccessorBoundsBasedOnViewAspect();
                        }
                        else
                        {
                            this.invalidatedProperties |= InvalidatedProperties.ImageAccessorBounds;
                        }

                        break;
                    // A change of T within the view aspect keeps the combined time axis in step
                    // with the block and T.
                    case "TimeCurrentModificationId":
                        this.UpdateTotalTimeOnTimeCurrentChanged(this.Dimensions);
                        break;
                    case "BlockCurrentModificationId":
                        // Keeps the total time in step with the new block, then selects that
                        // block's channel range in the display setting.
                        if (this.IsTotalTimeAvailable)
                        {
                            this.UpdateTotalTimeOnBlockCurrentChanged(this.Dimensions);
                        }

                        this.SetCurrentBlockDisplaySetting();
                        ImageDocument imageDocument = this.Data as ImageDocument;
                        // For SIM documents, the bounds are rebuilt from a clone of the document
                        // bounds with ValidH cleared, and then the dimension UI and the accessor
                        // bounds are recomputed from them.
                        if (imageDocument != null && imageDocument.DocumentSubType == "SIM")
                        {
                            SubsetBounds simBounds = imageDocument.Bounds.Clone();
                            simBounds.ValidH = false;
                            this.ImageDocumentBounds = simBounds;
                            this.UpdateDimensionNavigationUI(this.ImageDocumentBounds);
                            this.UpdateImageAccessorBoundsBasedOnViewAspect();
                        }

                        this.UpdateDimensionsAvailabilityDependingOnCurrentBlock(this.Dimensions);
                        break;
                    case "TimePlayEnabled":
                    // Any change to T or B play enablement switches total-time playback off and
                    // disables it.
                    case "BlockPlayEnabled":
                        if (this.IsTotalTimeAvailable)
                        {
                            this.totalTimeDefinition.IsPlayEnabled = false;
                            this.totalTimeDefinition.IsPlaying = false;
                        }

                        break;
                }
            }
            else if (sender == this.displaySetting)
            {
                // Any real display-setting change redraws with the new mapping, or is deferred
                // while the view is inactive.
                if (e.PropertyName != "CurrentImageAccessor") ////This is not a real property, it is just a notification that the accessor is changed.
                {
                    if (this.IsActive)
                    {
                        this.OnMappingAspectChanged();
                    }
                    else
                    {
                        this.invalidatedProperties |= InvalidatedProperties.MappingAspect;
                    }
                }
            }
            else if (sender == this.totalTimeDefinition)
            {
                switch (e.PropertyName)
                {
                    case "Current":
                        // A move on the total time axis is translated back into a block and a T
                        // index.
                        this.UpdateViewAspectOnTotalTime(this.totalTimeDefinition.CurrentIndex);
                        break;
                    case "IsPlaying":
                        // Mirrors the view-aspect case: view-aspect playback is stopped under the
                        // lock, the play ability of the dimensions is updated, and then the player
                        // is started.
                        if (this.totalTimeDefinition.IsPlaying)
                        {
                            this.lockIncomingEvents = true;
                            this.viewAspect.IsPlaying = false;
                            this.lockIncomingEvents = false;
                            this.viewAspect.UpdatePlayAbilityOfDimensions(this.totalTimeDefinition, true);
                            this.Player.Play();
                        }
                        else
                        {
                            this.viewAspect.UpdatePlayAbilityOfDimensions(this.totalTimeDefinition, false);
                            // Stopping total-time playback also disables it, so it must be enabled
                            // again before it can restart.
                            this.totalTimeDefinition.IsPlayEnabled = false;
                            this.Player.StopPlay();
                        }

                        break;
                    case "IsPlayEnabled":
                        if (this.totalTimeDefinition.IsPlayEnabled)
                        {
                            ////Make sure no other dimensionview is active
                            if (this.viewAspect.Dimensions.Contains(ImageDimension.T.ToString()))
                            {
                                this.viewAspect.Dimensions[ImageDimension.T.ToString()].IsPlayEnabled = false;
                            }

                            if (this.viewAspect.Dimensions.Contains(ImageDimension.B.ToString()))
                            {
                                this.viewAspect.Dimensions[ImageDimension.B.ToString()].IsPlayEnabled = false;
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Gets the visibility of the channel dimension; derived views may override it.
        /// </summary>
        /// <param name="newVisibilityC">The proposed visibility.</param>
        /// <returns>The visibility to use.</returns>
        protected virtual Visibility GetVisibilityCOverride(Visibility newVisibilityC)
        {
            return newVisibilityC;
        }

        /// <summary>
        /// Gets a value indicating whether it is allowed to set the clone mode.
        /// </summary>
        /// <returns>A value indicating whether it is allowed to set the clone mode.</returns>
        protected virtual bool GetCanSetModeCloneCore()
        {
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether the specified dimension can be given in this view.
        /// </summary>
        /// <param name="dimension">
        /// The given dimension.
        /// </param>
        /// <returns>
        /// A value indicating whether the specified dimension can be given in this view.
        /// </returns>
        protected virtual bool GetIsVisualDimensionCore(ImageDimension dimension)
        {
            // X, Y, C and M always span their full range in the accessor. Derived views can
            // override this to show more dimensions whole.
            return dimension == ImageDimension.X || dimension == ImageDimension.Y || dimension == ImageDimension.C || dimension == ImageDimension.M;
        }

        /// <summary>
        /// Gets a value indicating whether the specified dimension's visual state can be toggled by
        /// the user within this view.
        /// </summary>
        /// <param name="dimension">The image dimension.</param>
        /// <returns>true if the specified dimension can be toggled, false otherwise.</returns>
        protected virtual bool GetCanSwitchIsVisualDimensionCore(ImageDimension dimension)
        {
            // In the base view, only S can be switched between being shown whole and being stepped
            // through one plane at a time.
            return dimension == ImageDimension.S;
        }

        /// <summary>
        /// Renders the scene represented by the actual visual tree if UsesVisual is set to false.
        /// </summary>
        /// <param name="drawingContext">
        /// The drawing context to render.
        /// </param>
        /// <param name="renderContext">
        /// The Render Context.
        /// </param>
        protected virtual void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
        }

        /// <summary>
        /// Renders the adorner layer of the current image view.
        /// </summary>
        /// <param name="drawingContext">
        /// The drawing context to render.
        /// </param>
        /// <param name="renderContext">
        /// The render context.
        /// </param>
        protected virtual void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
        }

        /// <summary>
        /// Called when the plugin has changed.
        /// </summary>
        protected virtual void OnPluginChanged()
        {
        }

        /// <summary>
        /// Method is invoked when a new bitmap is available.
        /// </summary>
        /// <returns>
        /// True if new bitmap is available.
        /// </returns>
        protected virtual bool OnPluginNewBitmapAvailable()
        {
            // Adopts the plug-in's render container: its bounds, display setting and scaling
            // replace the document's, and the dimension UI is rebuilt. Only then are the accessor
            // bounds recomputed and the visual invalidated. Passing false keeps the current Z
            // instead of moving it to the middle of the block. Returns false when there is no
            // plug-in or no render accessor.
            bool isNewBitmapAvailable = false;

            if (this.Plugin != null)
            {
                ImageAccessor renderImageAccessor = this.Plugin.GetRenderImageAccessor(this.ImageDocumentBounds);
                if (renderImageAccessor != null)
                {
                    isNewBitmapAvailable = true;
                    this.ImageDocumentBounds = renderImageAccessor.Container.Bounds.Clone();
                    this.DisplaySetting = renderImageAccessor.Container.Metadata.DisplaySetting;
                    this.SetCurrentBlockDisplaySetting();
                    this.Scaling = renderImageAccessor.Container.Metadata.Scaling;
                    this.UpdateDimensionNavigationUI(this.ImageDocumentBounds);
                    this.UpdateDimensionsAvailabilityDependingOnCurrentBlock(this.Dimensions, false);

                    this.UpdateImageAccessorBoundsBasedOnViewAspect();
                    this.InvalidateVisual();
                }
            }

            return isNewBitmapAvailable;
        }

        /// <summary>
        /// Gets a list of handles of the selected element(s) or <c>null</c>
        /// if no elements are selected.
        /// </summary>
        /// <returns>A list of handles.</returns>
        protected virtual HandleCollection GetHandlesCore()
        {
            return null;
        }

        /// <summary>
        /// Method is called when the image accessor bounds changed.
        /// </summary>
        protected virtual void OnImageAccessorBoundsChanged()
        {
            // Redraws for the new bounds and refits when auto-zoom is on, because the extent may
            // have changed.
            this.InvalidateVisual();
            if (this.isAutoZoom)
            {
                this.FitToView();
            }
        }

        /// <summary>
        /// Method is called when the channel selection changed.
        /// </summary>
        protected virtual void OnChannelSelectionChanged()
        {
            this.InvalidateVisual();
        }

        /// <summary>
        /// Method is called when the mapping aspect changed.
        /// </summary>
        protected virtual void OnMappingAspectChanged()
        {
            this.InvalidateVisual();
        }

        /// <summary>
        /// Method is called when the Zoom property is changed.
        /// </summary>
        protected virtual void OnZoomChanged(double oldZoom)
        {
        }

        /// <summary>
        /// Method is called when the inner zoom state changed.
        /// </summary>
        protected virtual void OnIsInnerZoomChanged()
        {
        }

        /// <summary>
        /// Method is called when the view port is changed.
        /// </summary>
        protected virtual void OnViewportChanged()
        {
        }

        /// <summary>
        /// Method is called when the Data is changed.
        /// </summary>
        protected virtual void OnDocDataChanged()
        {
        }

        /// <summary>
        /// Method is called when a document property value is changed.
        /// </summary>
        /// <param name="name">
        /// The name of the property.
        /// </param>
        protected virtual void OnDocumentPropertyChanged(string name)
        {
        }

        /// <summary>
        /// Method is called when the scaling property is changed.
        /// </summary>
        protected virtual void OnScalingChanged()
        {
        }

        /// <summary>
        /// Method is called when the overlay object is changed.
        /// </summary>
        /// <param name="oldOverlay">
        /// The old Overlay.
        /// </param>
        protected virtual void OnOverlayChanged(LayersViewModel oldOverlay)
        {
        }

        /// <summary>
        /// Gets the zoom factor required to show the entire image (with the
        /// given transform) on the canvas.
        /// </summary>
        /// <returns>A value indicating the auto zoom factor.</returns>
        protected virtual double GetAutoZoomFactor()
        {
            // Fits the whole image into the full viewport: an 800 x 600 viewport and a 1600 x 1600
            // extent give min(0.5, 0.375) = 0.375.
            Size extent = this.GetExtent();
            if (extent.Width != 0 && extent.Height != 0)
            {
                Rect viewport = this.GetFullViewport();
                if (!viewport.IsEmpty)
                {
                    double x = viewport.Width / (double)extent.Width;
                    double y = viewport.Height / (double)extent.Height;
                    double zoom = Math.Min(x, y);
                    // The fit never goes below MinZoom but may exceed MaxZoom; the Zoom setter
                    // clamps that case.
                    zoom = Math.Max(this.MinZoom, zoom);
                    return zoom;
                }
            }

            // Returns 1 while the extent or the viewport is still unknown.
            return 1;
        }

        /// <summary>
        /// Gets the extent of the image.
        /// </summary>
        /// <returns>The extent of the image.</returns>
        protected virtual Size GetExtent()
        {
            // The extent is the accessor's X and Y size, and a plug-in may replace it with a size
            // of its own.
            Size extent = this.ImageAccessorBounds == null ? new Size(0, 0) : new Size(this.ImageAccessorBounds.SizeX, this.ImageAccessorBounds.SizeY);
            if (this.Plugin != null)
            {
                extent = this.Plugin.ChangeExtent(extent);
            }

            return extent;
        }

        /// <summary>
        /// Gets the zoom value that is used internally to keep the image inside the view.
        /// </summary>
        /// <param name="minZoom">The given minZoom value.</param>
        /// <returns>The zoom value that is used internally to keep the image inside the view.</returns>
        protected virtual double AdjustMinZoom(double minZoom)
        {
            return minZoom;
        }

        /// <summary>
        /// Returns the internal image accessor that is used to calculate the display setting information.
        /// </summary>
        /// <param name="currentImageAccessor">The current accessor.</param>
        /// <returns>The internal image accessor.</returns>
        protected virtual ImageAccessor GetHistogramImageAccessor(ImageAccessor currentImageAccessor)
        {
            return currentImageAccessor;
        }

        /// <summary>
        /// Method is called when the DisplaySetting property is changed.
        /// </summary>
        /// <param name="displaySetting">
        /// The new value.
        /// </param>
        protected virtual void InternalSetDisplaySetting(DisplaySetting displaySetting)
        {
            // Listening starts on every assignment. OnObservedObjectPropertyChanged reacts only
            // while the sender is this exact instance.
            this.displaySetting = displaySetting;
            this.StartListening(this.displaySetting);
            this.OnPropertyChanged("DisplaySetting");

            if (this.currentImageAccessor != null)
            {
                // Passing null as the old accessor forces the new setting to receive a histogram
                // accessor even though the accessor itself did not change.
                this.UpdateHistogramImageAccessor(null, this.currentImageAccessor);
            }
        }

        /// <summary>
        /// Called in order to initialize the overlay for the given bounds.
        /// </summary>
        /// <param name="imageDocument">
        /// The image document.
        /// </param>
        protected virtual void InitializeOverlay(ImageDocument imageDocument)
        {
            if (imageDocument != null)
            {
                this.Overlay.Initialize(imageDocument);
                // Layers flagged NoInteraction force the mode None. Otherwise the current mode is
                // kept.
                this.OperationMode = this.Overlay.ActiveLayer.LayerFlags == GraphicLayerFlags.ElementsNoAction ? ViewOperationModes.None : this.operationMode;
            }
        }

        /// <summary>
        /// Called when this view becomes active.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();
            // The plug-in handler is removed before it is added, so repeated activations never
            // attach it twice.
            this.Overlay.OnViewActivated(this);
            this.OnPropertyChanged("Visual");
            if (this.Plugin != null)
            {
                this.Plugin.NewBitmapAvailable -= this.OnPluginNewBitmapAvailable;
                this.Plugin.NewBitmapAvailable += this.OnPluginNewBitmapAvailable;
                this.Plugin.OnChangeViewModel(this);
                // The plug-in may supply its own container. Its bounds then replace the document
                // bounds before the dimension UI is rebuilt.
                ImageAccessor renderImageAccessor = this.Plugin.GetRenderImageAccessor(this.ImageDocumentBounds);
                if (renderImageAccessor != null)
                {
                    this.ImageDocumentBounds = renderImageAccessor.Container.Bounds.Clone();
                    this.UpdateDimensionNavigationUI(this.ImageDocumentBounds);
                    this.UpdateDimensionsAvailabilityDependingOnCurrentBlock(this.Dimensions);
                }
            }

            // Work deferred while the view was inactive is replayed after the plug-in bounds are
            // in place.
            this.UpdateInvalidatedProperties();

            // Multi-block documents reselect the current block's channel range and refresh the
            // histogram accessor.
            if (this.ImageDocumentBounds != null && this.ImageDocumentBounds.IsMultiBlock)
            {
                this.SetCurrentBlockDisplaySetting();
                this.UpdateHistogramImageAccessor(null, this.CurrentImageAccessor);
            }
        }

        /// <summary>
        /// Called just before this instance is deactivated.
        /// </summary>
        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            // The visual is released on deactivation and is built again on the next read of Visual
            // after reactivation.
            this.SetVisual(null);
            this.Overlay.OnViewDeactivated();
            this.OnPropertyChanged("Visual");
            if (this.Plugin != null)
            {
                // The view receives plug-in bitmap notifications only while it is active.
                this.Plugin.NewBitmapAvailable -= this.OnPluginNewBitmapAvailable;
            }
        }

        /// <summary>
        /// Method that is called when the display setting is about to be disposed.
        /// </summary>
        protected override void OnDispose()
        {
            // Incoming events are blocked first, so the teardown below cannot trigger updates
            // before the fields are cleared.
            this.lockIncomingEvents = true;
            this.StopListening(this.displaySetting);
            this.StopListening(this.player);
            DocumentBase document = this.Data as DocumentBase;
            if (document != null)
            {
                document.PropertyChanged -= this.DocumentPropertyChanged;
            }

            this.visual = null;
            this.viewAspect = null;
            this.displaySetting = null;
            this.player = null;
        }

        /// <summary>
        /// Gets the print visual.
        /// </summary>
        /// <returns>The print visual.</returns>
        protected override Visual GetPrintVisual()
        {
            return new System.Windows.Controls.Button();
        }

        /// <summary>
        /// Method is called when the inspected document's DocumentData is changed.
        /// </summary>
        /// <param name="bounds">The changed document data bounds.</param>
        /// <param name="hints">The flags indicating which kind of data changed.</param>
        protected override void OnDocumentDataChanged(SubsetBounds bounds, DataChangeHints hints)
        {
            base.OnDocumentDataChanged(bounds, hints);

            if (this.IsDisposed)
            {
                return;
            }

            ImageDocument imageDocument = this.Data as ImageDocument;
            if (imageDocument != null)
            {
                bool invalidateVisual = false;
                bool doFollowAquisition = false;

                // Pixel data changes refresh the histogram and notify accessor consumers, except
                // when the accessor is a single pixel wide.
                if (hints.HasFlag(DataChangeHints.Data))
                {
                    if (this.currentImageAccessor.Bounds.SizeX > 1)
                    {
                        ////Color instruments can no longer use one pixel images.
                        this.UpdateHistogramImageAccessor(null, this.currentImageAccessor);
                        this.OnPropertyChanged("CurrentImageAccessor");
                    }

                    this.OnPropertyChanged("DocumentDataPixels");
                    invalidateVisual = true;
                    doFollowAquisition = true;
                }

                // Configuration changes rebuild everything that depends on the bounds, in order:
                // bounds (through the plug-in if there is one), dimension UI, total time, block
                // availability, then a fresh accessor.
                if (hints.HasFlag(DataChangeHints.Configuration))
                {
                    this.ImageDocumentBounds = this.GetRenderBounds(imageDocument);
                    this.UpdateDimensionNavigationUI(this.imageDocumentBounds);
                    this.InitializeTotalTimeDefinition(imageDocument.ImageSubsetDefinitions);
                    this.UpdateDimensionsAvailabilityDependingOnCurrentBlock(this.Dimensions);
                    // With the cached accessor dropped, the update below creates one for the new
                    // layout.
                    this.currentImageAccessor = null;
                    this.UpdateImageAccessorBoundsBasedOnViewAspect();
                    invalidateVisual = true;
                    doFollowAquisition = true;
                }

                // Parameter changes refresh the scaling and display setting and re-evaluate the
                // subtype-specific options pages.
                if (hints.HasFlag(DataChangeHints.Parameters))
                {
                    this.Scaling = imageDocument.Metadata.Scaling;
                    this.SynchronizeImageDisplaySetting();
                    this.UpdatePluginOptionPageVisibility();
                }

                // Overlay and label changes reload the overlay from the document.
                if (hints.HasFlag(DataChangeHints.OverlayChanged) || hints.HasFlag(DataChangeHints.LabelAndOverlay))
                {
                    this.InitializeOverlay(imageDocument);
                    invalidateVisual = true;
                }

                // All flagged changes share a single InvalidateVisual at the end.
                if (invalidateVisual)
                {
                    this.InvalidateVisual();
                }

                // Following runs last, after the bounds and the accessor are current, and only for
                // data or configuration changes.
                if (doFollowAquisition)
                {
                    this.DoFollowAcquisition(bounds, hints);
                }
            }
        }

        /// <summary>
        /// Moves the view to the plane just written during an acquisition, but only while the view
        /// is active and FollowAcquisition is set. Configuration changes update the remembered
        /// current and previous bounds. A change of block discards the previous bounds, so a
        /// fallback never jumps back into another block.
        /// </summary>
        protected void DoFollowAcquisition(SubsetBounds bounds, DataChangeHints hints)
        {
            if (!this.IsActive || !this.FollowAcquisition)
            {
                return;
            }

            ImageDocument imageDocument = this.Data as ImageDocument;
            if (imageDocument != null)
            {
                bool syncViewAspect = false;
                if (hints.HasFlag(DataChangeHints.Configuration) && bounds != null)
                {
                    // Identical bounds reported twice leave the history unchanged, so the previous
                    // bounds remain the last different ones.
                    if (this.currentBoundsForFollowAcquisition == null || !this.currentBoundsForFollowAcquisition.Matches(bounds))
                    {
                        this.lastBoundsForFollowAcquisition = this.currentBoundsForFollowAcquisition;
                        this.currentBoundsForFollowAcquisition = bounds;

                        ////if we get the storage image display hint the current bounds are reset with the last block index:

                        if (this.lastBoundsForFollowAcquisition != null && this.lastBoundsForFollowAcquisition.StartB != bounds.StartB)
                        {
                            //// do not use the lastBounds that used the block index and not the last block T index:
                            this.lastBoundsForFollowAcquisition = null;
                        }
                    }

                    syncViewAspect = true;
                }

                if (hints.HasFlag(DataChangeHints.Data))
                {
                    syncViewAspect = true;
                }

                if (syncViewAspect)
                {
                    this.TryToUpdateViewAspectForFollowAcquisition(imageDocument);
                }
            }
        }

        /// <summary>
        /// Called when the Data is signalized closed.
        /// </summary>
        protected override void OnDocumentClosed()
        {
            base.OnDocumentClosed();
            DocumentBase document = this.Data as DocumentBase;
            if (document != null)
            {
                document.PropertyChanged -= this.DocumentPropertyChanged;
            }

            if (this.visual != null)
            {
                this.visual.RenderTransform = null;
                this.visual = null;
            }

            // Reading Player creates one if none exists, then playback is stopped.
            this.Player.StopPlay();

            this.OnPropertyChanged("Visual");
        }

        /// <summary>
        /// Sets the image accessor bounds.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        protected void SetImageAccessorBounds(SubsetBounds bounds)
        {
            // The extent is measured before and after the swap. Only a real size change recomputes
            // the zoom range, so stepping through planes of equal size keeps MinZoom.
            Size oldExtent = this.GetExtent();

            this.imageAccessorBounds = bounds;
            // The cached accessor is dropped. The caller creates the new one, or
            // CurrentImageAccessor does on its next read.
            this.currentImageAccessor = null;

            Size newExtent = this.GetExtent();
            if (oldExtent.Width != newExtent.Width || oldExtent.Height != newExtent.Height)
            {
                this.AdjustZoomRange();
            }

            this.OnImageAccessorBoundsChanged();

            // Zoom is raised directly, bypassing the setter, so auto-zoom and the Can*
            // notifications are not touched.
            if (this.zoom < this.MinZoom)
            {
                this.zoom = this.MinZoom;
                this.OnPropertyChanged("Zoom");
            }

            this.OnPropertyChanged("ImageAccessorBounds");
        }

        /// <summary>
        /// Sets the current image accessor.
        /// </summary>
        /// <param name="imageAccessor">The new current image accessor.</param>
        protected void SetCurrentImageAccessor(ImageAccessor imageAccessor)
        {
            // The field is set first, so code reached from the calls below that reads
            // CurrentImageAccessor sees the new accessor instead of creating another.
            ImageAccessor oldAccessor = this.currentImageAccessor;

            this.currentImageAccessor = imageAccessor;
            this.viewAspect.SetCurrentImageAccessor(imageAccessor);
            this.SetCurrentImageAccessorCore(oldAccessor, imageAccessor);

            this.OnPropertyChanged("CurrentImageAccessor");
        }

        /// <summary>
        /// Sets the current image accessor.
        /// </summary>
        /// <param name="oldImageAccessor">The old image accessor.</param>
        /// <param name="newImageAccessor">The new current image accessor.</param>
        protected virtual void SetCurrentImageAccessorCore(ImageAccessor oldImageAccessor, ImageAccessor newImageAccessor)
        {
            // Switch the accessor for histogram calculations back to 2D
            this.UpdateHistogramImageAccessor(oldImageAccessor, newImageAccessor);
            // Layers are reset only when an overlay already exists, so no overlay is created here.
            if (overlay != null)
            {
                this.overlay.ResetLayers(newImageAccessor);
            }
        }

        /// <summary>
        /// Updates the histogram image accessor.
        /// </summary>
        /// <param name="currentImageAccessor">The current image accessor.</param>
        /// <param name="newImageAccessor">The new image accessor.</param>
        protected void UpdateHistogramImageAccessor(ImageAccessor currentImageAccessor, ImageAccessor newImageAccessor)
        {
            // When a plug-in has a render accessor for these bounds, the histogram always uses it.
            // Otherwise the plain accessor is used, and only when it differs from the old one.
            if (this.viewerPlugin != null)
            {
                ImageAccessor renderImageAccessor = this.Plugin.GetRenderImageAccessor(newImageAccessor.Bounds);
                if (renderImageAccessor != null)
                {
                    ImageAccessor histogramImageAccessor = this.GetHistogramImageAccessor(renderImageAccessor);
                    this.DisplaySetting.SetCurrentImageAccessor(histogramImageAccessor);
                    return;
                }
            }

            if (currentImageAccessor != newImageAccessor)
            {
                // Switch the accessor for histogram calculations back to 2D
                ImageAccessor histogramImageAccessor = this.GetHistogramImageAccessor(newImageAccessor);
                this.DisplaySetting.SetCurrentImageAccessor(histogramImageAccessor);
            }
        }

        /// <summary>
        /// Sets the view capabilities (overwrites the current view mode)
        /// </summary>
        /// <param name="caps">The new view capabilities.</param>
        protected void SetCapabilities(ViewCapabilities caps)
        {
            // Replaces all bits; for example, Pan | Navigator gives 68.
            this.viewCapabilities = caps;
        }

        /// <summary>
        /// Adds the given view capabilities to the current view mode.
        /// </summary>
        /// <param name="caps">The new view capabilities.</param>
        protected void AddCapabilities(ViewCapabilities caps)
        {
            // Adds bits without clearing any: adding Navigator to Pan gives 68.
            this.viewCapabilities |= caps;
        }

        /// <summary>
        /// Removes the given view capabilities from the current view mode.
        /// </summary>
        /// <param name="caps">The removed view capabilities.</param>
        protected void RemoveCapabilities(ViewCapabilities caps)
        {
            // Clears only the given bits: removing Pan from 68 leaves 64, which is Navigator.
            this.viewCapabilities &= ~caps;
        }

        /// <summary>
        /// Gets the current abstract viewer plugin.
        /// </summary>
        /// <returns>The viewer plugin instance.</returns>
        protected object InitializePlugin()
        {
            return this.InitializePluginCore();
        }

        /// <summary>
        /// Internally gets the current abstract viewer plugin.
        /// </summary>
        /// <returns>The viewer plugin instance cast to a <see cref="ViewerPlugin"/> instance.</returns>
        protected virtual object InitializePluginCore()
        {
            ImageDocument imageDocument = this.Data as ImageDocument;
            if (imageDocument != null)
            {
                // The plug-in is replaced only when the identifier for this document differs, so
                // documents of the same kind keep the existing instance.
                string newPluginSource = ViewerPluginFactory.GetViewerPluginSource(imageDocument);

                if (newPluginSource != this.ViewerPluginSource)
                {
                    if (this.Plugin != null)
                    {
                        // The old plug-in's handler is detached before the replacement is created.
                        this.Plugin.NewBitmapAvailable -= this.OnPluginNewBitmapAvailable;
                    }

                    this.Plugin = ViewerPluginFactory.CreateImageViewerPlugin(imageDocument);
                    this.ViewerPluginSource = newPluginSource;

                    if (this.Plugin != null)
                    {
                        this.Plugin.NewBitmapAvailable += this.OnPluginNewBitmapAvailable;
                    }
                }
            }

            // Returns the current plug-in, which may be null, even when nothing changed.
            return this.Plugin;
        }

        #endregion Protected Methods

        #region Private Methods

        private void RecalcVisual()
        {
            // A nested call while RecalcVisualCore runs returns at once instead of recursing.
            if (this.recalcVisualPending)
            {
                return;
            }

            this.recalcVisualPending = true;
            this.RecalcVisualCore();
            this.recalcVisualPending = false;
        }

        private void DocumentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.IsDisposed)
            {
                return;
            }

            // Derived views see every document property change first; the base reactions follow.
            this.OnDocumentPropertyChanged(e.PropertyName);
            switch (e.PropertyName)
            {
                case "Scaling":
                    this.SynchronizeImageScaling();
                    break;
                case "DisplaySetting":
                    this.SynchronizeImageDisplaySetting();
                    break;
                case "DocumentSubType":
                    this.UpdatePluginOptionPageVisibility();
                    break;
                // Bounds changes rebuild the accessor bounds now, or on activation, but the
                // imageDocumentBounds field itself is not reassigned here; only the hook and the
                // notification run.
                case "Bounds":
                    if (this.IsActive)
                    {
                        this.UpdateImageAccessorBoundsBasedOnViewAspect();
                    }
                    else
                    {
                        this.invalidatedProperties |= InvalidatedProperties.ImageAccessorBounds;
                    }

                    this.OnImageDocumentBoundsChanged();
                    this.OnPropertyChanged("ImageDocumentBounds");
                    break;
                case "IsMetadataModified":
                    this.SetReuseability();
                    break;
            }
        }

        private void UpdateInvalidatedProperties()
        {
            if (this.invalidatedProperties == InvalidatedProperties.None)
            {
                return;
            }

            if (this.invalidatedProperties.HasFlag(InvalidatedProperties.ImageAccessorBounds))
            {
                this.UpdateImageAccessorBoundsBasedOnViewAspect();
            }

            if (this.invalidatedProperties.HasFlag(InvalidatedProperties.MappingAspect))
            {
                this.OnMappingAspectChanged();
            }

            // The flags are cleared only after both deferred updates have run.
            this.invalidatedProperties = InvalidatedProperties.None;
        }

        private void UpdatePluginOptionPageVisibility()
        {
            Visibility psf = Visibility.Collapsed;
            Visibility dft = Visibility.Collapsed;
            Visibility sim = Visibility.Collapsed;
            Visibility vivaViewer = Visibility.Collapsed;
            Visibility apoTomeViewer = Visibility.Collapsed;
            ImageDocument imageDocument = this.Data as ImageDocument;
            if (imageDocument != null)
            {
                // Subtype comparisons ignore case. PSF, DFT, SIM and the fourth subtype are
                // mutually exclusive, while SIM also shows a second options page.
                if (string.Compare(imageDocument.DocumentSubType, "PSF", true) == 0) ////True means case insensitive.
                {
                    psf = Visibility.Visible;
                }
                else if (string.Compare(imageDocument.DocumentSubType, "DFT", true) == 0) ////True means case insensitive.
                {
                    dft = Visibility.Visible;
                }
                else if (string.Compare(imageDocument.DocumentSubType, "SIM", true) == 0) ////True means case insensitive.
                {
                    sim = Visibility.Visible;
                }
                else if (string.Compare(imageDocument.DocumentSubType, "Elnerio", true) == 0) ////True means case insensitive.
                {
                    vivaViewer = Visibility.Visible;
                }

                if (string.Compare(imageDocument.DocumentSubType, "SIM", true) == 0) ////True means case insensitive.
                {
                    apoTomeViewer = Visibility.Visible;
                }

                // Runs the plug-in factory for image documents only, so a change of subtype can
                // bring in a different plug-in.
                this.InitializePluginCore();
            }

            ////Initializing a plugin source has to be done before registering any visibilities:
            this.OptionsVisibilities.RegisterDataContext("DFTViewer", dft);
            this.OptionsVisibilities.RegisterDataContext("PSFViewer", psf);
            this.OptionsVisibilities.RegisterDataContext("SIMViewer", sim);
            this.OptionsVisibilities.RegisterDataContext("VivaTomeViewer", vivaViewer);
            this.OptionsVisibilities.RegisterDataContext("ApoTomeViewer", apoTomeViewer);
        }

        private void SynchronizeImageScaling()
        {
            ImageDocument imageDocument = this.Data as ImageDocument;
            if (imageDocument != null)
            {
                this.Scaling = imageDocument.Metadata.Scaling;
            }
            else
            {
                // Non-image data assigns null, which the Scaling getter replaces with a default
                // instance on its next read.
                this.Scaling = null;
            }
        }

        private void SynchronizeImageDisplaySetting()
        {
            ImageDocument imageDocument = this.Data as ImageDocument;
            if (imageDocument != null)
            {
                // Non-image data keeps the previous display setting.
                this.DisplaySetting = imageDocument.Metadata.DisplaySetting;
            }

            // Multi-block bounds also narrow the setting to the current block's channels.
            if (this.ImageDocumentBounds.IsMultiBlock)
            {
                this.SetCurrentBlockDisplaySetting();
            }
        }

        private SubsetBounds GetRenderBounds(ImageDocument imageDocument)
        {
            if (this.Plugin != null)
            {
                // A plug-in may report bounds that differ from the document's own bounds.
                return this.Plugin.GetRenderBounds(imageDocument);
            }

            return imageDocument.Bounds;
        }

        private void OnPluginNewBitmapAvailable(object sender, EventArgs e)
        {
            this.OnPluginNewBitmapAvailable();
        }

        private void AdjustZoomRange()
        {
            Size extent = this.GetExtent();
            double size = Math.Min(extent.Width, extent.Height);

            ////Adjust the minimum zoom value:
            size = Math.Min(size, MinZoomExtent);

            // Examples: 2000 x 1000 gives min(1000, 50) / 2000 = 0.025, and 40 x 30 gives 30 / 40
            // = 0.75. An empty extent gives 0 / 1 = 0 and falls back to 0.005.
            double minZoom = size / Math.Max(1, Math.Max(extent.Width, extent.Height));
            if (minZoom <= 0)
            {
                minZoom = 0.005;
            }

            // Compares with MinZoom after AdjustMinZoom but stores the raw value. The current zoom
            // is not clamped again here.
            if (this.MinZoom != minZoom)
            {
                this.minZoom = minZoom;
                this.OnPropertyChanged("MinZoom");
                this.OnPropertyChanged("MinZoomRelative");
            }
        }

        private void SetDefaultPlayerSpeed()
        {
            int sizeT = 0;
            foreach (var item in this.ViewAspect.Dimensions)
            {
                // Adds Maximum - Minimum + 1 for every dimension view, not only T. T 1..150 and Z
                // 1..60 give 210, which is above 200, so the speed is 25; smaller data gets 5.
                sizeT += item.Maximum - item.Minimum + 1;
            }

            this.Player.Speed = (sizeT > 200) ? 25 : 5;
        }

        private void TryToUpdateViewAspectForFollowAcquisition(ImageDocument document)
        {
            // Defaults to the latest reported bounds. When there is history, those bounds are used
            // only if sub-blocks already exist for them.
            SubsetBounds lastBounds = this.currentBoundsForFollowAcquisition;

            if (this.lastBoundsForFollowAcquisition != null)
            {
                SubsetBounds currentBounds = this.currentBoundsForFollowAcquisition;
                // Looks up the sub-blocks written for the latest bounds. For untiled documents
                // with several H planes, only the last H plane is checked.
                ImageSubBlockCollection currentSubset = document.SubBlocks.GetSubset(currentBounds);
                //// Check if there is transfer corruption for the current block and take the last known good bounds if so
                if (currentSubset != null && !document.Bounds.IsTiles && document.Bounds.SizeH > 1)
                {
                    //// Only get the last subblob in H, since that is what we display, if we display the full image anyay then this might be a problem...
                    currentSubset = currentSubset.GetSubset(new SubsetBounds { StartH = document.Bounds.SizeH - 1 });
                }

                // If data is present, the latest bounds are shown; otherwise the previous bounds
                // are used.
                if (currentSubset != null && currentSubset.Count > 0)
                {
                    lastBounds = currentBounds;
                }
                else
                {
                    lastBounds = this.lastBoundsForFollowAcquisition;
                }
            }

            // Nothing is shown until a configuration change has reported bounds.
            if (lastBounds == null)
            {
                return;
            }

            // T and Z are always set. S and B are set only when views for them exist.
            this.ViewAspect.T = lastBounds.StartT;
            this.ViewAspect.Z = lastBounds.StartZ;
            if (this.ViewAspect.Dimensions.Contains(ImageDimension.S.ToString()))
            {
                this.ViewAspect.Dimensions[ImageDimension.S.ToString()].CurrentIndex = lastBounds.StartS;
            }

            ////Do not follow the acquisition if another block should be shown:
            if (this.ViewAspect.Dimensions.Contains(ImageDimension.B.ToString()))
            {
                try
                {
                    // The block is moved under lockBlockDisplaySetting, so any
                    // SetCurrentBlockDisplaySetting call during this assignment returns at once.
                    this.lockBlockDisplaySetting = true;
                    this.ViewAspect.Dimensions[ImageDimension.B.ToString()].CurrentIndex = lastBounds.StartB;
                }
                finally
                {
                    this.lockBlockDisplaySetting = false;
                }
            }
        }

        private void InitializeTotalTimeDefinition(Collection<ImageSubsetDefinition> boundsDefinition)
        {
            bool isValid = false;
            // A combined axis needs more than one block and at least one block with more than one
            // time point. Blocks with SizeT 3, 5 and 4 give TotalTimeDefinition(0, 12).
            if (boundsDefinition != null && boundsDefinition.Count > 1)
            {
                foreach (ImageSubsetDefinition def in boundsDefinition)
                {
                    if (def.SizeT > 1)
                    {
                        isValid = true;
                        break;
                    }
                }
            }

            if (!isValid)
            {
                this.totalTimeDefinition = new TotalTimeDefinition(0, 1);
            }
            else
            {
                int indexMax = 0;

                for (int defIndex = 0, count = boundsDefinition.Count; defIndex < count; defIndex++)
                {
                    ////Create the max total time definition:
                    indexMax += boundsDefinition[defIndex].SizeT;
                }

                // The old definition is detached before the replacement is created and subscribed
                // to.
                this.StopListening(this.totalTimeDefinition);
                this.totalTimeDefinition = new TotalTimeDefinition(0, indexMax);
                this.totalTimeDefinition.IsPlayEnabled = false;
                this.StartWeakListening(this.totalTimeDefinition);
            }

            this.OnPropertyChanged("TotalTimeDefinition");
            this.OnPropertyChanged("IsTotalTimeAvailable");
            this.InvalidateExtendedDimensions();
        }

        private void UpdateViewAspectOnTotalTime(int currentTotalTime)
        {
            // A total time is mapped back only when both B and T views exist.
            if (!this.Dimensions.Contains(ImageDimension.B.ToString()) || !this.Dimensions.Contains(ImageDimension.T.ToString()))
            {
                return;
            }

            ImageDocument doc = this.Data as ImageDocument;
            if (doc == null || doc.ImageSubsetDefinitions == null)
            {
                return;
            }

            // Subtracts block lengths until the remainder falls inside a block. With SizeT values
            // 3, 5 and 4, a total of 6 leaves 3 after block 0, which is less than 5, so B becomes
            // 1 and T becomes 3 + StartT. A total past every block changes nothing.
            int totalTime = currentTotalTime;
            for (int b = 0; b < doc.ImageSubsetDefinitions.Count; b++)
            {
                int numT = doc.ImageSubsetDefinitions[b].SizeT;
                if ((totalTime - numT) >= 0)
                {
                    totalTime -= numT;
                }
                else
                {
                    ////Found the block and position.
                    this.Dimensions[ImageDimension.T.ToString()].CurrentIndex = totalTime + doc.ImageSubsetDefinitions[b].StartT;
                    this.Dimensions[ImageDimension.B.ToString()].CurrentIndex = b;
                    return;
                }
            }
        }

        private void UpdateTotalTimeOnBlockCurrentChanged(ImageDimensionViewCollection dimensions)
        {
            if (!dimensions.Contains(ImageDimension.B.ToString()) || !dimensions.Contains(ImageDimension.T.ToString()))
            {
                return;
            }

            ImageDocument doc = this.Data as ImageDocument;
            if (doc == null || doc.ImageSubsetDefinitions == null)
            {
                return;
            }

            var blockDefinitions = doc.ImageSubsetDefinitions;
            int totalStartIndex = 0;
            int t = dimensions[ImageDimension.T.ToString()].CurrentIndex;
            int b = dimensions[ImageDimension.B.ToString()].CurrentIndex;

            ////If the block changed too fast, then the old t index can be to large.
            b = Math.Min(blockDefinitions.Count - 1, b);

            // Sums SizeT of the blocks before b, then adds T's offset within block b, clamped to
            // 0..SizeT-1. Blocks 3, 5, 4 with b = 2, StartT 0 and T 10 give 3 + 5 = 8; the offset
            // 10 clamps to 3, so the total is 11.
            for (int i = 0; i < b; i++)
            {
                totalStartIndex += blockDefinitions[i].SizeT;
            }

            int test = t - blockDefinitions[b].StartT;
            if (test >= blockDefinitions[b].SizeT)
            {
                test = blockDefinitions[b].SizeT - 1;
            }
            else if (test < 0)
            {
                test = 0;
            }

            totalStartIndex += test;

            this.TotalTimeDefinition.CurrentIndex = totalStartIndex;
        }

        private void UpdateDimensionsAvailabilityDependingOnCurrentBlock(ImageDimensionViewCollection dimensions)
        {
            this.UpdateDimensionsAvailabilityDependingOnCurrentBlock(dimensions, true);
        }

        private void UpdateDimensionsAvailabilityDependingOnCurrentBlock(ImageDimensionViewCollection dimensions, bool doCenterZ)
        {
            if (dimensions.Contains(ImageDimension.B.ToString()))
            {
                ImageDocument doc = this.Data as ImageDocument;
                if (doc != null && doc.ImageSubsetDefinitions != null && this.ImageAccessorBounds != null)
                {
                    // The block index is taken relative to the document's first block. An index
                    // outside the subset definitions makes every view active instead.
                    int startIndex = this.ImageAccessorBounds.StartB - doc.Bounds.StartB;
                    if (startIndex >= 0 && startIndex < doc.ImageSubsetDefinitions.Count)
                    {
                        SubsetBounds actualBounds = doc.ImageSubsetDefinitions[startIndex].Bounds;
                        if (actualBounds != null)
                        {
                            // View ranges are one-based: a block with Z start 0 and size 7 gives
                            // Minimum 1 and Maximum 7.
                            const int Offset = 1;
                            foreach (ImageDimensionView v in dimensions)
                            {
                                ImageDimension dim = v.Dimension;
                                if (dim == ImageDimension.B)
                                {
                                    v.IsActive = true;
                                    continue;
                                }

                                int start = actualBounds.GetStart(dim);
                                int size = actualBounds.GetSize(dim);
                                v.Minimum = start + Offset;
                                v.Maximum = v.Minimum + size - 1;
                                // A dimension with a single plane, where Maximum equals Minimum,
                                // is marked inactive.
                                v.IsActive = v.Maximum > v.Minimum;
                                // With centring, an active Z moves to the middle, 1 + 7 / 2 = 4.
                                // Other dimensions are only clamped into the new range.
                                if (doCenterZ && (dim == ImageDimension.Z) && v.IsActive)
                                {
                                    v.Current = v.Minimum + (size / 2);
                                }
                                else if (v.Current < v.Minimum)
                                {
                                    v.Current = v.Minimum;
                                }
                                else if (v.Current > v.Maximum)
                                {
                                    v.Current = v.Maximum;
                                }
                            }

                            return;
                        }
                    }
                }
            }

            // Without a block dimension or matching block definition, every view is active.
            foreach (ImageDimensionView v in dimensions)
            {
                v.IsActive = true;
            }
        }

        private void UpdateTotalTimeOnTimeCurrentChanged(ImageDimensionViewCollection dimensions)
        {
            // Skipped while already running and while total-time playback drives the indices.
            if (this.updateTotalTimeLocked || this.totalTimeDefinition.IsPlaying)
            {
                return;
            }

            if (!dimensions.Contains(ImageDimension.B.ToString()) || !dimensions.Contains(ImageDimension.T.ToString()))
            {
                return;
            }

            ImageDocument doc = this.Data as ImageDocument;
            if (doc == null || doc.ImageSubsetDefinitions == null)
            {
                return;
            }

            this.updateTotalTimeLocked = true;
            try
            {
                var blockDefinitions = doc.ImageSubsetDefinitions;
                int totalStartIndex = 0;
                int b = dimensions[ImageDimension.B.ToString()].CurrentIndex;
                int t = dimensions[ImageDimension.T.ToString()].CurrentIndex;

                ////If the block changed too fast, then the old t index can be to large.
                int blockCount = blockDefinitions.Count;
                b = Math.Min(blockCount - 1, b);

                for (int i = 0; i < b; i++)
                {
                    totalStartIndex += blockDefinitions[i].SizeT;
                }

                // Inside block b the total time is set directly. Past the block's end, B moves
                // forward to the first block whose range still contains T. Before its start, B
                // moves back to the first block whose StartT is not above T. In both of these
                // cases the total time is not set here.
                int test = t - blockDefinitions[b].StartT;
                if (test >= blockDefinitions[b].SizeT)
                {
                    int newBlock = b;
                    // Blocks with StartT 0, 3, 8 and SizeT 3, 5, 4, with b = 0 and T = 9: the
                    // blocks end at 3, 8 and 12, so B becomes 2. A T past every block leaves B
                    // unchanged.
                    for (int i = b; i < blockCount; i++)
                    {
                        if (t >= blockDefinitions[i].StartT + blockDefinitions[i].SizeT)
                        {
                            newBlock++;
                        }
                        else
                        {
                            dimensions[ImageDimension.B.ToString()].CurrentIndex = newBlock;
                            break;
                        }
                    }
                }
                else if (test < 0)
                {
                    int newBlock = b;
                    for (int i = b; i >= 0; i--)
                    {
                        if (t < blockDefinitions[i].StartT)
                        {
                            newBlock--;
                        }
                        else
                        {
                            dimensions[ImageDimension.B.ToString()].CurrentIndex = newBlock;
                            break;
                        }
                    }
                }
                else
                {
                    totalStartIndex += test;
                    this.TotalTimeDefinition.CurrentIndex = totalStartIndex;
                }
            }
            finally
            {
                // Released in finally, so an exception does not leave the guard set.
                this.updateTotalTimeLocked = false;
            }
        }

        private void SetCurrentBlockDisplaySetting()
        {
            if (this.lockBlockDisplaySetting)
            {
                return;
            }

            if (this.ImageDocumentBounds.IsMultiBlock)
            {
                ImageDocument imageDocument = this.Data as ImageDocument;
                if (imageDocument != null)
                {
                    Collection<ImageSubsetDefinition> definitions = imageDocument.ImageSubsetDefinitions;
                    // The block index comes from the accessor bounds. When a subset definition
                    // exists for it, that block's channel start and count are used; otherwise they
                    // come from the sub-blocks stored for the block.
                    int index = this.ImageAccessorBounds.StartB - imageDocument.Bounds.StartB;
                    int start = 0;
                    int size = 1;
                    if (definitions != null && index < definitions.Count)
                    {
                        start = definitions[index].StartC;
                        size = definitions[index].SizeC;
                    }
                    else
                    {
                        ImageSubBlockCollection collection = imageDocument.SubBlocks.GetSubset(new SubsetBounds { StartB = this.ImageAccessorBounds.StartB });
                        SubsetBounds bounds = collection.GetBounds();
                        start = bounds.StartC;
                        size = bounds.SizeC;
                    }

                    this.DisplaySetting.SelectRange(start, size);
                }
            }
        }

        private void InvalidateExtendedDimensions()
        {
            this.extendedDimensions = null;
            this.OnPropertyChanged("ExtendedDimensions");
        }

        private bool DoesClipboardContainDisplaySetting()
        {
            string text = Clipboard.GetText();
            bool result = false;
            try
            {
                // Only the prefix is checked, not whether the XML is well formed. Malformed text
                // passes here and is then dropped silently by PasteDisplaySetting.
                if (!string.IsNullOrEmpty(text) && text.StartsWith("<DisplaySetting"))
                {
                    result = true;
                }
            }
            catch (System.Xml.XmlException)
            {
                result = false;
            }

            return result;
        }

        private bool HasDisplaySetting()
        {
            ImageDocument imageDocument = this.Data as ImageDocument;
            // Both the image document and its metadata display setting are required.
            return imageDocument != null && imageDocument.Metadata.DisplaySetting != null;
        }

        private void PasteDisplaySetting(bool mergeColorSetting)
        {
            string text = Clipboard.GetText();
            DisplaySetting pastedDisplaySetting = new DisplaySetting();
            try
            {
                // The text is parsed into a separate setting first, so a failed parse leaves the
                // current setting untouched.
                pastedDisplaySetting.LoadFromXmlString(text);

                this.DisplaySetting.MergeByName(pastedDisplaySetting, mergeColorSetting);

                ImageDocument imageDocument = this.Data as ImageDocument;
                if (imageDocument != null)
                {
                    imageDocument.InvalidateThumbnail();
                    imageDocument.IsMetadataModified = true;
                }

                if (Recorder.Instance.IsRecording)
                {
                    // The action is recorded with the merged result, not with the pasted text.
                    var action = new RecordedAction("Paste", RecordedActionType.DisplaySetting, new DisplaySettingDocument(this.DisplaySetting));
                    action.Parameters.Add(new Pair<string, object>("IsMergeColorSetting", mergeColorSetting));
                    Recorder.Instance.TryRecordAction(action);
                }
            }
            catch (Exception)
            {
                /*
                 * Even though we only wrote specific data to the clipboard, we still want this function to fail silently!
                 */
            }
        }

        private void ImportDisplaySetting(bool mergeColorSetting)
        {
            // Importing is skipped without an application context, since no dialog can be shown.
            if (ApplicationContext.Current == null)
            {
                return;
            }

            var openFileDialog = new OpenFileDialog();

            // Initialises the remembered folder in the same way as the export does.
            string lastPath = Options.Instance.GetValue<string>("DisplaySettingPath", null);
            if (string.IsNullOrEmpty(lastPath))
            {
                string newPath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.LocalAppData), DisplaySettingDocumentCollection.SubFolder);

                ////Make sure the path is correct:
                Options.Instance.SetValue("DisplaySettingPath", newPath);
            }

            openFileDialog.Title = Localizer.Instance.GetString("Command_ImportDisplaySetting", "Import display settings");

            string defaultExtension = ".czdsp";
            if (!defaultExtension.StartsWith(".", StringComparison.CurrentCulture))
            {
                defaultExtension = "." + defaultExtension;
            }

            string displaySettingFilter = "Display setting file|*" + defaultExtension;
            openFileDialog.Filter = new CommonFileDialogFilterCollection(displaySettingFilter).ToString();

            if (openFileDialog.ShowDialog(System.Windows.Application.Current.MainWindow, "DisplaySettingPath") == true)
            {
                this.PasteDisplaySettingFromFile(openFileDialog.FileName, mergeColorSetting);
            }
        }

        private double CalculateObjectiveZoom(double selectedMagnification)
        {
            // Falls back to 1 when the document has no objective. When the requested magnification
            // equals the recorded one, it returns exactly 1, so 100% is hit precisely.
            double oldMagn = this.GetObjectiveMagnification();
            if (double.IsNaN(oldMagn))
            {
                oldMagn = 1;
            }

            if (DoubleUtility.AreClose(selectedMagnification, oldMagn))
            {
                return 1;
            }

            // A recorded magnification of 0 cannot be a divisor, so the current zoom is kept.
            if (oldMagn != 0)
            {
                return selectedMagnification / oldMagn;
            }
            else
            {
                return this.Zoom;
            }
        }

        private double GetObjectiveMagnification()
        {
            ImageDocument imageDocument = this.Data as ImageDocument;
            if (imageDocument != null)
            {
                InstrumentObjectiveMetadata objective = MetadataUtility.GetObjective(imageDocument.Metadata.Information);
                if (objective != null)
                {
                    return objective.NominalMagnification;
                }
            }

            return double.NaN;
        }

        private void UpdateObjectiveZoomHint()
        {
            // The hint is cleared first and is set only at exactly 100% zoom for one of the listed
            // magnifications. 2.5 maps to 2, and 63 leaves 0.
            this.ObjectiveZoomHint = 0;
            if (this.IsZoom100)
            {
                double magnification = this.GetObjectiveMagnification();
                if (!double.IsNaN(magnification))
                {
                    if (DoubleUtility.AreClose(magnification, 1))
                    {
                        this.ObjectiveZoomHint = 1;
                    }
                    else if (DoubleUtility.AreClose(magnification, 2.5))
                    {
                        this.ObjectiveZoomHint = 2;
                    }
                    else if (DoubleUtility.AreClose(magnification, 5))
                    {
                        this.ObjectiveZoomHint = 5;
                    }
                    else if (DoubleUtility.AreClose(magnification, 10))
                    {
                        this.ObjectiveZoomHint = 10;
                    }
                    else if (DoubleUtility.AreClose(magnification, 20))
                    {
                        this.ObjectiveZoomHint = 20;
                    }
                    else if (DoubleUtility.AreClose(magnification, 40))
                    {
                        this.ObjectiveZoomHint = 40;
                    }
                }
            }
        }

        private void RotateLabelLeft()
        {
            ImageDocument imageDocument = this.Data as ImageDocument;
            if (imageDocument != null)
            {
                // The angle is not wrapped: four left turns from 0 give -360.
                imageDocument.LabelRotationAngle -= 90d;
            }
        }

        private void RotateLabelRight()
        {
            ImageDocument imageDocument = this.Data as ImageDocument;
            if (imageDocument != null)
            {
                imageDocument.LabelRotationAngle += 90d;
            }
        }

        /// <summary>
        /// Checks if apply dialog for ImageResults is possible.
        /// </summary>
        private void SetReuseability()
        {
            bool isReuseable = true;
            ImageDocument doc = this.Data as ImageDocument;
            // Uses an exact type check, so subclasses of ImageDocument are never reusable.
            if (doc == null ||  doc.GetType() != typeof(ImageDocument))
            {
                isReuseable = false;
            }
            else
            {
                // Requires an "Experiment" element in the metadata storage and an application name
                // other than the one excluded here.
                isReuseable = doc.Metadata.Storage.GetElement("Experiment") != null && doc.Metadata.Information.Application.Name != "AimApplication";
                ////Reuse of results only possible of old ExperimentSetup is used
            }

            if (isReuseable)
            {
                // Reuse also needs a registered acquisition service.
                IAcquisitionService service = ApplicationServiceProvider.Instance.GetService<IAcquisitionService>();
                if (service == null)
                {
                    isReuseable = false;
                }
            }

            this.isReusePossible = isReuseable;
            this.OnPropertyChanged("IsReusePossible");
        }
        #endregion Private Methods

        #region Nested Types

        /// <summary>
        /// Represents the method that handles a key event of the view.
        /// </summary>
        /// <param name="p">The point where the mouse is.</param>
        /// <param name="e">The event parameters.</param>
        public delegate void ViewKeyEventHandler(Point p, KeyEventArgs e);

        /// <summary>
        /// Represents the method that handles a mouse button event of the view.
        /// </summary>
        /// <param name="p">The point where the mouse is.</param>
        /// <param name="e">The event parameters.</param>
        public delegate void ViewMouseButtonEventHandler(Point p, MouseButtonEventArgs e);

        /// <summary>
        /// Represents the method that handles a mouse event of the view.
        /// </summary>
        /// <param name="p">The point where the mouse is.</param>
        /// <param name="e">The event parameters.</param>
        public delegate void ViewMouseEventHandler(Point p, MouseEventArgs e);

        /// <summary>
        /// Specifies the view capabillities
        /// </summary>
        [Flags]
        protected enum ViewCapabilities
        {
            /// <summary>
            /// No special capabilities
            /// </summary>
            None = 0,

            /// <summary>
            /// The inner zoom is allowed if availab.
            /// </summary>
            InnerZoom = 1,

            /// <summary>
            /// The zoom rectangle is available.
            /// </summary>
            ZoomRectangle = 2,

            /// <summary>
            /// The pan is available.
            /// </summary>
            Pan = 4,

            /// <summary>
            /// The pixel position readout is available
            /// </summary>
            PickPixelValues = 16,

            /// <summary>
            /// The range indicator
            /// </summary>
            RangeIndicator = 32,

            /// <summary>
            /// The navigator
            /// </summary>
            Navigator = 64,

            /// <summary>
            /// The gray scale channels can be selected.
            /// </summary>
            ShowGrayScaleChannel = 128,

            /// <summary>
            /// Annotations can be merged.
            /// </summary>
            MergeAnnotations = 256,

            /// <summary>
            /// Annotations can be split.
            /// </summary>
            SplitAnnotations = 512,

            /// <summary>
            /// Annotations can be cut.
            /// </summary>
            CutAnnotations = 1024,

            /// <summary>
            /// The interpolation is changeable
            /// </summary>
            ChangeInterpolation = 8,
            // Names that callers of another version use
            CanShowCoordinates = 2048,
            CanHighlightResultsOnMouseOver = 4096,
            CanShowCursorPath = 8192,
            HasResultsOptionsTab = 16384,
            Region = 32768,
        }

        /// <summary>
        /// Flags for work deferred while the view is inactive. UpdateInvalidatedProperties replays
        /// ImageAccessorBounds and MappingAspect.
        /// </summary>
        [Flags]
        protected enum InvalidatedProperties
        {
            None = 0,
            ImageAccessorBounds = 0x01,
            MappingAspect = 0x02,
            Scaling = 0x04,
        }
        #endregion Nested Types
    }
}
