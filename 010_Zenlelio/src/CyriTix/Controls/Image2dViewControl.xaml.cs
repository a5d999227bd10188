/*
 * Hosts a two-dimensional image view model in a scrollable, zoomable WPF view and keeps the view
 * and the model in step. A new viewer, or the view becoming active, wires the image pane, the
 * optional rulers, preview, navigator, scale bar and scaling wizard, and the weak property-changed
 * subscriptions. Deactivation undoes this. Zoom is applied through one shared scale transform on
 * the image content and the scroll offsets are adjusted around it. One shared translate transform
 * shifts every layer so that the start of the current image subset lands at the origin.
 * Pixel-value tooltips, status bar data sources, a debounced auto-zoom timer and preview-refresh
 * requests draw on the same viewer state.
 */
namespace CyriTix.Controls
{
    using Zenlelio.Micro;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Resources;
    using System.Windows.Threading;
    using System.Xml.Serialization;
    using TextAlignment = System.Windows.TextAlignment;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Graphics;
    using CyriTix.View;
    using CyriTix.ViewModels;
    using Zenlelio.Micro.Interfaces;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Resources;
    using Zenlelio.Micro.Security;
    using Zenlelio.Micro.ViewModels;

    /// <summary>
    /// Provides the default image viewer.
    /// </summary>
    [ViewControl("Image2dViewModel", typeof(Image2dViewModel))]
    public partial class Image2dViewControl : ViewControl
    {
        private Point currentDragStartPoint;

        private Point initDragStartPoint;

        private GraphicElement currentGraphicElement;

        private RectangleGraphics selectionRectangle;

        private RectangleGraphics zoomRectangle;

        private Point selectionStartPoint;

        private Point selectionEndPoint;

        private PolygonGraphics editPolygon;

        private PolylineGraphics editPolyline;

        /// <summary>
        /// Built lazily by ShowPixelValueToolTip and set back to null by ClosePixelValueToolTip, so
        /// the next show builds a fresh tooltip with the current bounds and scaling.
        /// </summary>
        private ToolTip pixelValueToolTip = null;

        /// <summary>
        /// Replaced by the viewer's PixelPositionInfo in InitializeInternalViewer; the tooltip then
        /// takes its bounds, scaling and document key from the active viewer.
        /// </summary>
        private PixelPositionInfo pixelPositionInfo = new PixelPositionInfo();

        /// <summary>
        /// One instance serves as the render transform of the layers, temp canvas, auto-measure
        /// layer and live image pane, so setting X and Y once moves all four together.
        /// </summary>
        private TranslateTransform translateTransform = new TranslateTransform();

        /// <summary>
        /// Applied as the LayoutTransform of the image content, so the zoom also enlarges the
        /// laid-out size the scroll viewer scrolls over, not just the rendering.
        /// </summary>
        private ScaleTransform scaleTransform = new ScaleTransform();

        private Rect lastViewport = Rect.Empty;

        // Flag if the action <Copy selected elements to clipboard> is ready. 
        private bool copyReady;

        // Flag if the action selects the Mouse for the clipboard is active. 
        private bool copyStarted;

        // Flag if the action selects a ROI are for copy to the clipboard is active. 
        private bool copyROIStarted;

        private IGraphicElementHost hitGraphicControl;

        private Handle hitHandle;

        /// <summary>
        /// Starts as KeyFlag.None, meaning no modifier is recorded.
        /// </summary>
        private KeyFlag keyPressed = KeyFlag.None;

        private bool temporaryPan = false;

        private ViewOperationModes previousModeForTemporaryPan;

        /// <summary>
        /// Defaults to the Selecting mode.
        /// </summary>
        private ViewOperationModes modeSelectingWhilePan = ViewOperationModes.Selecting;

        /// <summary>
        /// The three status bar sources are looked up by name in InitializeStatusBarDataSources and
        /// stay null when no application context exists.
        /// </summary>
        private IDataSource statusBarPixelPositionX;

        private IDataSource statusBarPixelPositionY;

        private IDataSource statusBarPixelValue;

        /// <summary>
        /// Created on the first ApplyAutoZoom call and reused on later calls.
        /// </summary>
        private DispatcherTimer autoZoomTimer;

        /// <summary>
        /// Holds a point in viewport coordinates; ZoomChanged keeps the image point under it fixed
        /// when the interaction mode is TransformWindowLevelCenterWidth.
        /// </summary>
        private Point? mouseWheelZoomReferencePoint = null;

        private GraphicElement lastElement = null;

        // Weak event listener so that there is no memory leak
        private WeakEventHandler weakEventHandler = null;

        /// <summary>
        /// Read from the options only when an application context exists; otherwise it keeps its
        /// default of 0.
        /// </summary>
        private int touchAreaSensitivity = 0;

        private RulerControl horizontalRuler;

        private RulerControl verticalRuler;

        private FunctionPreviewControl functionPreviewControl;

        private NavigationControl navigationControl;

        private ViewportScalebarControl viewportScalebarControl;

        private ScalingWizardControl scalingWizardControl;

        private Canvas frontView;

        private OverlayFormatChooserControl overlayFormatChooserControl;

        private FocusBarControl focusBarControl;

        /// <summary>
        /// Marked as a plug-in host for IFocusRoi; activation re-initializes it when focus ROIs are
        /// enabled, and deactivation uninitializes it.
        /// </summary>
        [PlugInHost(typeof(IFocusRoi))]
        private IFocusRoi focusRoiViewModel;

        private SubsetBounds currentImageAccessorBounds;

        /// <summary>
        /// Initializes a new instance of the <see cref="Image2dViewControl"/> class.
        /// </summary>
        public Image2dViewControl()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image2dViewControl"/> class for a specific image document viewer view model.
        /// </summary>
        /// <param name="viewer">The <see cref="Image2dViewModel"/> to use.</param>
        public Image2dViewControl(Image2dViewModel viewer)
            : base(viewer)
        {
            // Created before InitializeComponent so that it exists before any later step can use
            // it.
            this.weakEventHandler = new WeakEventHandler(this);
            this.InitializeComponent();
            this.InitializeStatusBarDataSources();

            // Zoom scales only the image content through layout, while the overlay panes below
            // share the translation that aligns them with the image subset.
            this.imageContent.LayoutTransform = this.scaleTransform;
            this.layersControl.RenderTransform = this.translateTransform;
            this.tempCanvas.RenderTransform = this.translateTransform;
            this.autoMeasureLayer.RenderTransform = this.translateTransform;
            this.liveImagePane.RenderTransform = this.translateTransform;

            // Without an application context, such as at design time, the option lookup is skipped
            // and the sensitivity stays 0.
            if (ApplicationContext.Current != null)
            {
                this.touchAreaSensitivity = Options.Instance.GetValue("EasyTouch_Base_SelectPointPixelSensitivity", 0);
            }

            // Fills the members marked as plug-in hosts on this instance; the finalizer releases
            // them again.
            AssemblyAttributeReflector.Instance.InitializePlugIns(this);
        }

        ~Image2dViewControl()
        {
            AssemblyAttributeReflector.Instance.UninitializePlugIns(this);
        }

        /// <summary>
        /// Raised when the image view control requests a viewport change.
        /// </summary>
        public event EventHandler ViewportChangeRequested;

        #region plugins

        /// <summary>
        /// Gets or sets the plug-ins that is used by the document viewer.
        /// </summary>
        [PlugInHost("Image2dViewControl")]
        public List<object> PlugIns
        {
            get;
            set;
        }

        /// <summary>
        /// Get or sets the graphic interaction of the project.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1033:Interface methods should be callable by child types")]
        public GraphicManipulator GraphicManipulator
        {
            get
            {
                return this.InternalViewer.Overlay.GraphicManipulator;
            }

            // Assigning the current manipulator again does nothing; a different value first
            // uninitializes the old manipulator, so setting null, as deactivation does, also
            // releases the old one.
            set
            {
                if (this.InternalViewer.Overlay.GraphicManipulator != value)
                {

                    if (this.InternalViewer.Overlay.GraphicManipulator != null)
                    {
                        this.InternalViewer.Overlay.GraphicManipulator.Uninitialize();
                    }

                    this.InternalViewer.Overlay.GraphicManipulator = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the thickness that is used to pad the viewport rectangle area.
        /// </summary>
        /// <value>
        /// An object that represents the thickness of the padding that is reserved outside the text area.
        /// The default is a uniform thickness of 0.
        /// </value>
        public Thickness ViewportMargin
        {
            get
            {
                // The public properties below wrap dependency properties, so their values can be
                // bound and styled, and change callbacks can react to them.
                return (Thickness) this.GetValue(ViewportMarginProperty);
            }

            set
            {
                this.SetValue(ViewportMarginProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the viewport origin.
        /// </summary>
        /// <value>
        /// The <see cref="CyriTix.Controls.Image2dViewControl"/> origin.
        /// </value>
        public Point ViewportOrigin
        {
            get
            {
                return (Point) this.GetValue(ViewportOriginProperty);
            }

            set
            {
                this.SetValue(ViewportOriginProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the CurrentImageAccessor.
        /// </summary>
        /// <value>
        /// The CurrentImageAccessor.
        /// </value>
        public object CurrentImageAccessor
        {
            get
            {
                return this.GetValue(CurrentImageAccessorProperty);
            }

            set
            {
                this.SetValue(CurrentImageAccessorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Zoom.
        /// </summary>
        /// <value>
        /// The Zoom.
        /// </value>
        public object Zoom
        {
            get
            {
                return this.GetValue(ZoomProperty);
            }

            set
            {
                this.SetValue(ZoomProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the dimensions expander is visible.
        /// </summary>
        public Visibility DimensionsExpanderVisibility
        {
            get
            {
                return (Visibility) this.GetValue(DimensionsExpanderVisibilityProperty);
            }

            set
            {
                this.SetValue(DimensionsExpanderVisibilityProperty, value);
            }
        }

        #region NextNewShapeCategory

        /// <summary>
        /// Gets or sets the category of the next new shape.
        /// </summary>
        public string NextNewShapeCategory
        {
            get
            {
                return (string) this.GetValue(NextNewShapeCategoryProperty);
            }

            set
            {
                this.SetValue(NextNewShapeCategoryProperty, value);
            }
        }
        #endregion

        #region OperationModeProperty
        /// <summary>
        /// Gets or sets the OperationMode.
        /// </summary>
        public ViewOperationModes OperationMode
        {
            get
            {
                return (ViewOperationModes) this.GetValue(OperationModeProperty);
            }

            set
            {
                this.SetValue(OperationModeProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets a value indicatingthe visibility of the scroll bar (<see cref="System.Windows.Controls.ScrollBar"/>) located on the page based on only vertical adjustments.
        /// </summary>
        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get
            {
                return (ScrollBarVisibility) this.GetValue(HorizontalScrollBarVisibilityProperty);
            }

            set
            {
                this.SetValue(HorizontalScrollBarVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicatingthe visibility of the scroll bar (<see cref="System.Windows.Controls.ScrollBar"/>)) located on the page based on only horizontal adjustments.
        /// </summary>
        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get
            {
                return (ScrollBarVisibility) this.GetValue(VerticalScrollBarVisibilityProperty);
            }

            set
            {
                this.SetValue(VerticalScrollBarVisibilityProperty, value);
            }
        }

        #region IsMeasureEnabled
        /// <summary>
        /// Gets or sets the IsMeasureEnabled.
        /// </summary>
        public bool IsMeasureEnabled
        {
            get
            {
                return (bool) this.GetValue(IsMeasureEnabledProperty);
            }

            set
            {
                this.SetValue(IsMeasureEnabledProperty, value);
            }
        }

        #endregion

        #region Overlay

        /// <summary>
        /// Gets or sets the Overlay.
        /// </summary>
        public object Overlay
        {
            get
            {
                return this.GetValue(OverlayProperty);
            }

            set
            {
                this.SetValue(OverlayProperty, value);
            }
        }
        #endregion
        /// <summary>
        /// Gets a value indicating whether the overlay of the viewer is in pixel drawing mode.
        /// </summary>
        public bool PixelDrawing
        {
            get
            {
                // Reports false whenever the viewer or its overlay is missing, so callers don't
                // need their own null checks.
                return this.InternalViewer != null && this.InternalViewer.Overlay != null && this.InternalViewer.Overlay.PixelDrawing == true;
            }
        }

        /// <summary>
        /// Gets the control that hosts the image content.
        /// </summary>
        public Control ImageContent
        {
            get
            {
                return this.imageContent;
            }
        }

        private Image2dViewModel InternalViewer
        {
            // Null when the assigned viewer is not an Image2dViewModel, which is why many members
            // test it before use.
            get { return this.Viewer as Image2dViewModel; }
        }

        #region horizontalRulerHeight

        /// <summary>
        /// Gets the horizontalRulerHeight.
        /// </summary>
        /// <returns>horizontalRulerHeight</returns>
        public double GetHorizontalRulerActualHeight()
        {
            // Returns 0 when the ruler has not been created yet or is hidden, so layout code can
            // subtract the value without extra checks.
            if (this.horizontalRuler != null && this.horizontalRuler.IsVisible)
            {
                return this.horizontalRuler.ActualHeight;
            }
            else
            {
                return 0.0D;
            }
        }
        #endregion

        #region verticalRulerWidth
        /// <summary>
        /// Gets the verticalRulerWidth.
        /// </summary>
        /// <returns>verticalRulerWidth</returns>
        public double GetVerticalRulerActualWidth()
        {
            // Same rule as the horizontal ruler: a missing or hidden ruler counts as zero width.
            if (this.verticalRuler != null && this.verticalRuler.IsVisible)
            {
                return this.verticalRuler.ActualWidth;
            }
            else
            {
                return 0.0D;
            }
        }
        #endregion

        /// <summary>
        /// Override this method to react to changes in the viewer or its state.
        /// </summary>
        /// <param name="oldViewer">oldViewer</param>
        /// <param name="newViewer">newViewer</param>
        protected override void OnViewerChanged(ViewerBase oldViewer, ViewerBase newViewer)
        {
            base.OnViewerChanged(oldViewer, newViewer);

            // Subscribers are notified first and see both viewers cast to ImageViewModel; a viewer
            // of another type arrives as null.
            if (this.ViewerChanged != null)
            {
                this.ViewerChanged.Invoke(
                    this,
                    new ViewerChangedEventArgs
                    {
                        OldViewer = oldViewer as ImageViewModel,
                        NewViewer = newViewer as ImageViewModel
                    });
            }

            // The old viewer is deactivated and unsubscribed before the new one is wired up, so
            // events from the old model stop reaching this view.
            this.DeactiveViewer(oldViewer);
            this.InitializeInternalViewer(this.InternalViewer);
            // Called with the new viewer's data once the viewer is initialized.
            if (this.InternalViewer != null)
            {
                this.DoImagePaneSelection(this.InternalViewer.Data);
            }
        }

        /// <summary>
        /// Raised when the viewer has changed.
        /// </summary>
        public event ViewerChangedEventHandler ViewerChanged;

        /// <summary>
        /// Implement this to activate the view when its parent has been activated.
        /// </summary>
        protected override void InternalActivateView()
        {
            // This view is registered as the active command target only when its viewer holds
            // focus.
            if (this.InternalViewer != null && this.InternalViewer.IsFocused)
            {
                this.RegisterActiveCommandTarget();
            }

            // Runs before the null check; InitializeImagePane accepts a null viewer and then
            // clears the pane's data.
            this.InitializeImagePane(this.InternalViewer);

            if (this.InternalViewer != null)
            {
                // detach handler
                this.weakEventHandler.UnregisterFromViewPropertyChangedEvents(this.InternalViewer);
                this.weakEventHandler.UnregisterFromOverlayPropertyChangedEvents(this.InternalViewer.Overlay);

                // Attaches handler.
                this.weakEventHandler.RegisterToViewPropertyChangedEvents(this.InternalViewer);
                this.weakEventHandler.RegisterToOverlayPropertyChangedEvents(this.InternalViewer.Overlay);

                // The enabled state is refreshed first, so the branch below acts on the current
                // value.
                this.GetFocusRoiEnabled();
                // With focus ROIs enabled, the view model is uninitialized and then initialized
                // again, so repeated activation never stacks a second initialization; otherwise
                // the experiment events are registered.
                if (this.InternalViewer.IsFocusRoiEnabled)
                {
                    if (this.FocusRoiViewModel != null)
                    {
                        this.FocusRoiViewModel.Uninitialize();
                        this.FocusRoiViewModel.Initialize();
                    }
                }
                else
                {
                    this.RegisterToExperimentEvents();
                }

                if (this.viewportScalebarControl != null)
                {
                    // initialize Brush color 
                    this.UpdateBrushForViewportScalebar();

                    // register to ThemeManager event
                    ThemeManager.ThemeAppearanceChanged -= this.OnThemeManagerThemeAppearanceChanged;
                    ThemeManager.ThemeAppearanceChanged += this.OnThemeManagerThemeAppearanceChanged;
                }

                // raise event, that viewer is activated
                if (this.ViewActivated != null)
                {
                    this.ViewActivated(this, new EventArgs());
                }
            }

            // Before the first layout pass both sizes are 0, so the viewport is only updated once
            // the scroll viewer has been measured.
            if (this.thisImage2dViewScrollViewer.ActualWidth != 0 || this.thisImage2dViewScrollViewer.ActualHeight != 0)
            {
                this.UpdateViewportBasedOnImageAccessorBounds();
            }

            // Runs on every activation, so the overlay shows only elements of the currently
            // selected channels.
            if (this.InternalViewer != null)
            {
                SubsetOverlayOperation.ShowElementsInSelectedChannels(this.InternalViewer.Overlay);
            }

            // If live imaging is visible activate
            if (this.liveImagePane.Visibility == Visibility.Visible)
            {
                this.liveImagePane.Activate();
            }
        }

        /// <summary>
        /// Raised when the image view control is activated.
        /// </summary>
        public event EventHandler ViewActivated;

        /// <summary>
        /// Implement this to deactivate the view when it is invisible or its parent is deactivated.
        /// </summary>
        protected override void InternalDeactivateView()
        {
            // Mirrors the registration done on activation; it is skipped without an application
            // context.
            if (ApplicationContext.Current != null)
            {
                ApplicationCommandManager.Instance.UnregisterActiveCommandTarget(this);
            }

            if (this.InternalViewer != null)
            {
                if (this.focusRoiViewModel != null)
                {
                    this.focusRoiViewModel.Uninitialize();
                }

                this.UnregisterFromExperimentEvents();

                // Goes through the property setter, which uninitializes the current manipulator
                // before clearing it.
                this.GraphicManipulator = null;
            }

            this.currentGraphicElement = null;

            if (this.InternalViewer != null)
            {
                this.InternalViewer.IsOverlayFormatChooserVisible = false;
            }

            if (this.viewportScalebarControl != null)
            {
                // unregister from ThemeManager event
                ThemeManager.ThemeAppearanceChanged -= this.OnThemeManagerThemeAppearanceChanged;
            }

            // Detaching the image graphics from the viewer here is undone by InitializeImagePane
            // on the next activation.
            var document = this.imagePane.Content as ImageGraphics;
            if (document != null)
            {
                document.Data = null;
            }

            // detach handler
            if (this.Viewer != null)
            {
                this.weakEventHandler.UnregisterFromViewPropertyChangedEvents(this.Viewer);
                this.weakEventHandler.UnregisterFromOverlayPropertyChangedEvents(this.InternalViewer.Overlay);
            }

            // raise event, that viewer is deactivated
            if (this.ViewDeactived != null)
            {
                this.ViewDeactived(this, new EventArgs());
            }

            // Close the pixel value tooltip and deactivate live imaging
            this.ClosePixelValueToolTip();
            this.liveImagePane.Deactivate();
        }

        /// <summary>
        /// Raised when the image view control is deactivated.
        /// </summary>
        public event EventHandler ViewDeactived;

        /// <summary>
        /// Counterpart of the wiring in InitializeInternalViewer for a viewer that is being
        /// replaced; a null viewer is ignored, and the overlay handlers are removed only when the
        /// viewer is an ImageViewModel.
        /// </summary>
        private void DeactiveViewer(ViewerBase viewer)
        {
            if (viewer == null)
            {
                return;
            }

            viewer.Deactivate();

            // Detaches handler.
            this.weakEventHandler.UnregisterFromViewPropertyChangedEvents(viewer);
            var imageViewModel = viewer as ImageViewModel;
            if (imageViewModel != null)
            {
                this.weakEventHandler.UnregisterFromOverlayPropertyChangedEvents(imageViewModel.Overlay);
            }
        }

        /// <summary>
        /// Connects a new viewer: attaches the image pane, creates only the optional sub-controls
        /// whose visibility flags are set, applies the zoom, re-subscribes the property handlers
        /// and aligns the layers with the image subset.
        /// </summary>
        private void InitializeInternalViewer(Image2dViewModel viewer)
        {
            this.InitializeImagePane(viewer);

            if (viewer != null)
            {
                viewer.UsesVisual = false;

                // Update properties
                this.pixelPositionInfo = viewer.PixelPositionInfo;

                if (viewer.IsRulerVisible)
                {
                    this.EnsureHorizontalRuler();
                    this.EnsureVerticalRuler();

                    // The rulers must exist before OnScalingChanged, which writes their origin and
                    // direction.
                    this.OnScalingChanged();
                }

                // Function-preview 
                if (viewer.IsPreviewVisible)
                {
                    this.EnsureFunctionPreviewControl();
                }

                // A running preview also needs the preview control, even when it is not flagged as
                // visible.
                if (viewer.IsPreviewRunning)
                {
                    this.EnsureFunctionPreviewControl();
                }

                if (viewer.IsNavigatorVisible)
                {
                    this.EnsureNavigationControl();
                }

                if (viewer.IsViewportScalebarVisible)
                {
                    this.EnsureViewportScaleBar(true);
                }

                if (viewer.IsScalingWizardVisible)
                {
                    this.EnsureScalingsWizard();
                }

                // Both axes get the same factor, so zoom never distorts the aspect ratio.
                this.scaleTransform.ScaleX = this.scaleTransform.ScaleY = viewer.Zoom;

                // detach handler
                this.weakEventHandler.UnregisterFromViewPropertyChangedEvents(viewer);
                this.weakEventHandler.UnregisterFromOverlayPropertyChangedEvents(viewer.Overlay);

                // Attaches handler.
                this.weakEventHandler.RegisterToViewPropertyChangedEvents(viewer);
                this.weakEventHandler.RegisterToOverlayPropertyChangedEvents(viewer.Overlay);

                // Translating by the negative subset start makes the subset's first pixel draw at
                // 0; for example, StartX 100 and StartY 40 shift all layers by (-100, -40).
                if (viewer.ImageAccessorBounds != null)
                {
                    this.translateTransform.X = -viewer.ImageAccessorBounds.StartX;
                    this.translateTransform.Y = -viewer.ImageAccessorBounds.StartY;
                }

                // turn this on at the very end, as we don't want an immediate undo to be available without any user interaction
                viewer.Overlay.IsDocumentModificationEnabled = true;
            }
        }

        /// <summary>
        /// Calculates the coordinates for the preview window in order to reflect the real image aspects.
        /// </summary>
        private Rect GetImageDocumentBasedCoordinatesForPreview()
        {
            double height = this.FunctionPreviewControl.PreviewWindow.Height;
            double width = this.FunctionPreviewControl.PreviewWindow.Width;
            double top, left, zoom, canvasRight, canvasBottom, controlWidth, controlHeight;

            top = this.ViewportMargin.Top;
            left = this.ViewportMargin.Left;
            zoom = (double) this.Zoom;
            canvasRight = (double) this.FunctionPreviewControl.PreviewWindow.GetValue(Canvas.RightProperty);
            canvasBottom = (double) this.FunctionPreviewControl.PreviewWindow.GetValue(Canvas.BottomProperty);
            controlWidth = this.FunctionPreviewControl.ActualWidth;
            controlHeight = this.FunctionPreviewControl.ActualHeight;

            double seperateLeft = controlWidth - canvasRight - width;
            double seperateTop = controlHeight - canvasBottom - height;

            seperateLeft = (seperateLeft - left) / zoom;
            seperateTop = (seperateTop - top) / zoom;
            width = width / zoom;
            height = height / zoom;
            return new Rect(seperateLeft, seperateTop, width, height);
        }

        /// <summary>
        /// Keeps the scroll position anchored while switching zoom, then applies the new scale and
        /// refreshes the front view, scale bar and graphic layers. With no overlay it returns
        /// before any of this, so the scale transform is left unchanged.
        /// </summary>
        private void ZoomChanged(double oldZoom, double newZoom)
        {
            if (this.InternalViewer.Overlay == null)
            {
                return;
            }

            ScrollViewer scrollViewer = this.thisImage2dViewScrollViewer;

            // An old zoom of 0 or less has no valid page position to preserve, so the offsets are
            // left as they are and only the scale is applied.
            if (oldZoom > 0 && scrollViewer != null)
            {
                var ui = this.InternalViewer.UserInteractionInfo;

                if (ui.Mode == UserInteractionMode.TransformWindowLevelCenterWidth && this.mouseWheelZoomReferencePoint.HasValue)
                {
                    // zoom at mouse position
                    Point zoomPoint = this.mouseWheelZoomReferencePoint.Value;
                    // alpha and beta are the reference point's relative position in the viewport,
                    // clamped to 0 to 1. The image point under it is kept there: point X 200 in an
                    // 800-wide viewport gives alpha 0.25; with offset 200 and zoom 1 to 2, pageX
                    // is 400 and the new offset is 400 * 2 - 200 = 600, so the point stays at 200.
                    double alpha = zoomPoint.X / scrollViewer.ViewportWidth;
                    double beta = zoomPoint.Y / scrollViewer.ViewportHeight;
                    alpha = Math.Min(1, Math.Max(0, alpha));
                    beta = Math.Min(1, Math.Max(0, beta));

                    double pageX = (scrollViewer.HorizontalOffset + zoomPoint.X) / oldZoom;
                    double pageY = (scrollViewer.VerticalOffset + zoomPoint.Y) / oldZoom;

                    double offsetX = pageX * newZoom - alpha * scrollViewer.ViewportWidth;
                    double offsetY = pageY * newZoom - beta * scrollViewer.ViewportHeight;

                    scrollViewer.ScrollToHorizontalOffset(offsetX);
                    scrollViewer.ScrollToVerticalOffset(offsetY);
                }
                else
                {
                    // Without a mouse reference the viewport centre is kept fixed: offset 200,
                    // width 800 and zoom 1 to 2 give pageX 600 and new offset 600 * 2 - 400 = 800.
                    double pageX = (scrollViewer.HorizontalOffset + 0.5 * scrollViewer.ViewportWidth) / oldZoom;
                    double pageY = (scrollViewer.VerticalOffset + 0.5 * scrollViewer.ViewportHeight) / oldZoom;

                    double offsetX = pageX * newZoom - 0.5 * scrollViewer.ViewportWidth;
                    double offsetY = pageY * newZoom - 0.5 * scrollViewer.ViewportHeight;

                    scrollViewer.ScrollToHorizontalOffset(offsetX);
                    scrollViewer.ScrollToVerticalOffset(offsetY);
                }
            }

            // The scale is applied after the offsets are computed, because those formulas read the
            // offsets that belong to the old zoom.
            this.scaleTransform.ScaleX = newZoom;
            this.scaleTransform.ScaleY = newZoom;

            // The front view is only updated when it is visible and the main grid exists, and it
            // takes the ruler's font size.
            if (this.InternalViewer.IsFrontViewVisible)
            {
                if (this.mainGrid != null)
                {
                    this.InternalViewer.Overlay.UpdateFrontView(this.HorizontalRuler.FontSize);
                }
            }

            this.UpdateViewportScalebar(newZoom);
            this.NotifyChangeRenderScaleForGraphicLayers(newZoom);
        }

        /// <summary>
        /// Scrolls so that the viewport origin, given in image coordinates, becomes the top-left of
        /// the view. The subset translation is applied first and then the zoom: origin 50 with
        /// StartX 10 and zoom 2 gives a horizontal offset (50 - 10) * 2 = 80.
        /// </summary>
        private void ViewportOriginChanged()
        {
            Point o = this.ViewportOrigin;
            Point p = this.translateTransform.Transform(new Point(o.X, o.Y));
            p = this.scaleTransform.Transform(p);
            ScrollViewer scrollViewer = this.thisImage2dViewScrollViewer;

            if (scrollViewer != null)
            {
                scrollViewer.ScrollToHorizontalOffset(p.X);
                scrollViewer.ScrollToVerticalOffset(p.Y);
            }
        }

        /// <summary>
        /// Raised when IsMeasureEnabledProperty property is changed.
        /// </summary>
        public event EventHandler IsMeasureEnabledChanged;

        /// <summary>
        /// Applies the scaling of the viewer to the rulers and the viewport scale bar.
        /// </summary>
        private void OnScalingChanged()
        {
            if (this.InternalViewer == null)
            {
                return;
            }

            Scaling scaling = this.InternalViewer.Scaling;

            if (scaling != null)
            {
                UnitItem scalingX = scaling["X"];
                if (scalingX != null)
                {
                    this.HorizontalRuler.ScaleOrigin = scalingX.Origin;

                    // The sign of Direction picks the ruler direction, negative for reverse and
                    // positive for forward; a direction of 0 keeps the ruler's current direction.
                    if (scalingX.Direction != 0)
                    {
                        this.HorizontalRuler.RulerDirection = scalingX.Direction < 0 ? ChangeDirection.Descending : ChangeDirection.Ascending;
                    }
                }

                UnitItem scalingY = scaling["Y"];
                if (scalingY != null)
                {
                    this.VerticalRuler.ScaleOrigin = scalingY.Origin;

                    if (scalingY.Direction != 0)
                    {
                        this.VerticalRuler.RulerDirection = scalingY.Direction < 0 ? ChangeDirection.Descending : ChangeDirection.Ascending;
                    }
                }

                // refresh the pixel value tooltip in pick mode
                if (this.InternalViewer.OperationMode == ViewOperationModes.Picking)
                {
                    this.ClosePixelValueToolTip();
                    this.ShowPixelValueToolTip(false);
                }
            }

            // Runs even when the viewer has no scaling, so the scale bar always follows the
            // current zoom.
            this.UpdateViewportScalebar((double) this.Zoom);
        }

        /// <summary>
        /// Puts the viewer into the image pane's ImageGraphics, creating it if needed. This happens
        /// only when the pane is visible and its exact type is GraphicElementControl, so a derived
        /// type is skipped. Data and content are assigned only when they differ, so repeated calls
        /// leave an already wired pane untouched.
        /// </summary>
        private void InitializeImagePane(ImageViewModel viewer)
        {
            if (this.imagePane.Visibility != Visibility.Visible)
            {
                return;
            }

            if (this.imagePane.GetType() == typeof(GraphicElementControl))
            {
                ImageGraphics data = this.imagePane.Content as ImageGraphics;

                if (data == null)
                {
                    data = new ImageGraphics();
                }

                if (data.Data != viewer)
                {
                    data.Data = viewer;
                }

                if (this.imagePane.Content != data)
                {
                    this.imagePane.Content = data;
                }
            }
        }

        /// <summary>
        /// Gets the dimensions expander visibility.
        /// </summary>
        /// <returns>Visibility of the expander.</returns>
        private static Visibility GetDimensionsExpanderVisibility()
        {
            // Always collapsed, whatever the viewer state.
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Initializes status bar data sources.
        /// </summary>
        private void InitializeStatusBarDataSources()
        {
            if (ApplicationContext.Current != null)
            {
                // Each lookup is cast with as, so an entry that is missing or not an IDataSource
                // leaves the field null.
                this.statusBarPixelPositionX = ObjectNamespaceDictionary.Instance["StatusBar.PixelPositionX"] as IDataSource;
                this.statusBarPixelPositionY = ObjectNamespaceDictionary.Instance["StatusBar.PixelPositionY"] as IDataSource;
                this.statusBarPixelValue = ObjectNamespaceDictionary.Instance["StatusBar.PixelValue"] as IDataSource;
            }
        }

        /// <summary>
        /// Opens the <see cref="ToolTip"/> object to display the pixel value.
        /// </summary>
        /// <param name="forceOpen">If set, opens the tooltip.</param>
        private void ShowPixelValueToolTip(bool forceOpen)
        {
            if (this.InternalViewer.CurrentImageAccessor == null)
            {
                return;
            }

            if (this.pixelValueToolTip == null && this.viewport != null)
            {
                this.pixelValueToolTip = new PixelValueToolTip();
                this.pixelValueToolTip.DataContext = new System.Windows.Data.ObjectDataProvider() { ObjectInstance = this };

                // Bounds, scaling and document key are captured when the tooltip is built, which
                // is why a scaling change closes and rebuilds it.
                this.pixelPositionInfo.Bounds = this.InternalViewer.CurrentImageAccessor.Bounds;
                this.pixelPositionInfo.Scaling = this.InternalViewer.Scaling;

                if (this.InternalViewer.Data is ImageDocument)
                {
                    this.pixelPositionInfo.DocumentKey = ((ImageDocument) this.InternalViewer.Data).ToString();
                }

                // Replaces the temporary data context set just above with the pixel position info.
                this.pixelValueToolTip.DataContext = this.pixelPositionInfo;
                this.pixelValueToolTip.PlacementTarget = this.viewport;
                this.pixelPositionInfo.InfoText = this.InternalViewer.PickPixelInfoText;
                // Attached as the viewport's tooltip, so it also appears on hover; forceOpen only
                // decides whether it opens immediately.
                this.viewport.ToolTip = this.pixelValueToolTip;

                if (forceOpen == true)
                {
                    this.pixelValueToolTip.IsOpen = true;
                }
            }
        }

        private void ClosePixelValueToolTip()
        {
            if (this.pixelValueToolTip != null)
            {
                this.pixelValueToolTip.IsOpen = false;
                this.pixelValueToolTip = null;
                this.viewport.ToolTip = null;
            }
        }

        /// <summary>
        /// Debounces auto zoom: every call stops and restarts the 200 ms timer, so a burst of calls
        /// pushes the tick back until the calls stop. The handler is removed before it is added, so
        /// it is never subscribed twice. Nothing happens unless the viewer has auto zoom enabled.
        /// </summary>
        private void ApplyAutoZoom()
        {
            if (this.InternalViewer != null && this.InternalViewer.IsAutoZoom)
            {
                var dt = this.autoZoomTimer;
                if (dt == null)
                {
                    this.autoZoomTimer = new System.Windows.Threading.DispatcherTimer();
                    dt = this.autoZoomTimer;
                    dt.Interval = TimeSpan.FromMilliseconds(200);
                }
                else
                {
                    this.autoZoomTimer.Tick -= this.AutoZoomTimer_Tick;
                    dt.Stop();
                }

                this.autoZoomTimer.Tick += this.AutoZoomTimer_Tick;
                dt.Start();
            }
        }

        private void PreviewWindow_RequestRefresh(object sender, RoutedEventArgs e)
        {
            this.RequestPreviewRefresh();
        }

        /// <summary>
        /// Updates the preview rectangle of the viewer and requests the calculation of the preview.
        /// </summary>
        private void RequestPreviewRefresh()
        {
            // The rectangle is stored on the viewer even without an application context; only the
            // command execution depends on the context.
            this.InternalViewer.PreviewRect = this.GetImageDocumentBasedCoordinatesForPreview();

            if (ApplicationContext.Current != null)
            {
                // Executes the CalculatePreview routed command with the image-space preview
                // rectangle as parameter and the preview window as command target.
                ApplicationCommandManager.Instance.OpenRoutedCommand("CalculatePreview").Execute(this.InternalViewer.PreviewRect, this.FunctionPreviewControl.PreviewWindow);
            }
        }
    }
}
