/*
 * Shows three orthogonal slices of an image stack side by side inside a scroll viewer and keeps
 * the draggable cut lines, distance lines, rulers and status bar in step with an
 * ImageOrthoViewModel. Updates from the view model arrive mostly through ModificationId: its
 * change callback compares cached zoom, cut indices, cut widths and measure points with the view
 * model and repositions only what differs. User input goes the other way: thumb drags, wheel and
 * keys turn pixel movements into slice indices or zoom values written to the view model, which
 * come back later as a new ModificationId. All coordinate math shares the subset bounds
 * (CutBitmapBounds, else ImageDocumentBounds), the cached zoom, ScaleZ for the Z axis and the
 * maxX/Y/ZScaled pane sizes, so UpdateMaxScaledParameters must run after any zoom or bounds change
 * before positions are clamped.
 */
using Zenlelio.Micro;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Reflection;
using CyriTix.ViewModels;
using Zenlelio.Micro.Resources;

namespace CyriTix.Controls
{
	/// <summary>
	/// ImageOrthoViewControl.xaml
	/// </summary>
	[ViewControl("ImageOrthoView", typeof(ImageOrthoViewModel))]
	public partial class ImageOrthoViewControl : Zenlelio.Micro.CoreControls.ViewControl
	{
		/// <summary>
		/// Bound to Viewer.ModificationId in the constructor; each change runs
		/// ModificationIdChanged, which resyncs the overlay with the view model.
		/// </summary>
		public static readonly DependencyProperty ModificationIdProperty = DependencyProperty.Register("ModificationId", typeof(int), typeof(ImageOrthoViewControl), new UIPropertyMetadata(0, new PropertyChangedCallback(ModificationId_Changed)));
		/// <summary>
		/// Replaced by the view model's own instance in InitializeInternalViewer, so mouse moves
		/// write position and pixel value into the object the view model holds.
		/// </summary>
		private PixelPositionInfo pixelPositionInfo = new PixelPositionInfo();

		/// <summary>
		/// Bound to Viewer.CutLinesOpacity; the callback clamps the value to 0..1 and applies it
		/// only to the six line thumbs, not to intersection or background thumbs.
		/// </summary>
		public static readonly DependencyProperty CutLinesOpacityProperty = DependencyProperty.Register("CutLinesOpacity", typeof(double), typeof(ImageOrthoViewControl), new UIPropertyMetadata(1.0, new PropertyChangedCallback(CutLinesOpacity_Changed)));

		/// <summary>
		/// Bound to Viewer.Scaling; the callback updates ruler directions and origins, has the view
		/// model recompute its scaled Z size, resizes the panes and refits when auto zoom is on.
		/// </summary>
		public static readonly DependencyProperty ScalingProperty = DependencyProperty.Register("Scaling", typeof(Scaling), typeof(ImageOrthoViewControl), new UIPropertyMetadata(new PropertyChangedCallback(Scaling_Changed)));

        /// <summary>
        /// Visible area in image pixels, set in OnScrollChanged by dividing scroll offsets and
        /// centerGrid size by zoom; UpdateRulerScaleOrigin reads it when a ruler runs right-to-left
        /// or top-to-bottom.
        /// </summary>
        public static readonly DependencyProperty RulerViewportProperty = DependencyProperty.Register("RulerViewport", typeof(Rect), typeof(ImageOrthoViewControl), new UIPropertyMetadata(Rect.Empty));

        /// <summary>
        /// Created on first need by EnsureNavigationControl and kept for the life of the control.
        /// </summary>
        private OrthoViewNavigationControl navigationControl;

		/// <summary>
		/// Gets the navigation control.
		/// </summary>
		/// <value>The navigation control.</value>
		private OrthoViewNavigationControl NavigationControl
		{
			get
			{
				EnsureNavigationControl();
				return navigationControl;
			}
		}

		/// <summary>
		/// Creates the navigation control once and places it in row 1, column 1 of mainGrid; later
		/// calls return at once, so it is never added twice, and nothing here removes it.
		/// </summary>
		private void EnsureNavigationControl()
		{
			if (navigationControl != null)
				return;

			navigationControl = new OrthoViewNavigationControl();
			navigationControl.Uid = "OrthoViewer_NavigationUid";
			Grid.SetColumn(navigationControl, 1);
			Grid.SetRow(navigationControl, 1);
			mainGrid.Children.Add(navigationControl);
		}

		/// <summary>
		/// Looked up by name at construction and may stay null when no application context exists
		/// or a name is not registered, so every use checks for null.
		/// </summary>
		private IDataSource statusBarPixelPositionX;
		private IDataSource statusBarPixelPositionY;
		private IDataSource statusBarPixelValue;
		/// <summary>
		/// Offset of centerGrid inside scrollViewer, recomputed on each scroll change and pushed to
		/// both rulers.
		/// </summary>
		private Thickness viewportMargin;
		/// <summary>
		/// Debounce timer for auto zoom; it is non-null only while a fit is pending and is
		/// discarded after its tick.
		/// </summary>
		private DispatcherTimer autoZoomTimer;

		/// <summary>
		/// Last absolute slice indices applied to the thumbs; compared with
		/// Dimensions[...].CurrentIndex so unchanged axes are skipped.
		/// </summary>
		private int cutPositionX;
		private int cutPositionY;
		private int cutPositionZ;

		/// <summary>
		/// Cut thickness in slices, mirrored from the view model's CutWidthX/Y/Z; on screen a thumb
		/// is this width times zoom plus a border on each side.
		/// </summary>
		private int cutWidthX = 1;
		private int cutWidthY = 1;
		private int cutWidthZ = 1;

		/// <summary>
		/// Border in screen pixels on each side of a cut thumb; positions subtract it so the
		/// thumb's inner band, not its outer edge, sits on the slice.
		/// </summary>
		private int thumbBorderWidth = 4;

		/// <summary>
		/// Pane sizes in screen units at the current zoom, set by UpdateMaxScaledParameters; the
		/// UpdatePosition methods clamp drag positions against them.
		/// </summary>
		private double maxXScaled;
		private double maxYScaled;
		private double maxZScaled;

        /// <summary>
        /// Copy of the last seen CutBitmapBounds; on each CutBitmapZ change its X and Y start and
        /// size are compared with the view model's to decide whether to relayout.
        /// </summary>
        private SubsetBounds localCutBitmapBounds = new SubsetBounds();

		/// <summary>
		/// Mouse offset inside each background thumb at drag start; while dragging, the thumb is
		/// placed at the cut position minus this offset so the grab point stays under the cursor.
		/// </summary>
		private Point cutXDragStartPosition = new Point();
		private Point cutYDragStartPosition = new Point();
		private Point cutZDragStartPosition = new Point();

		/// <summary>
		/// Cached measure mode and points; ModificationIdChanged redraws distance lines only when
		/// these differ from the view model.
		/// </summary>
		private bool isDistanceMeasureMode = false;
		private Vector3D firstMeasure = new Vector3D();
		private Vector3D secondMeasure = new Vector3D();
		/// <summary>
		/// Zoom the layout was last built for, starting at 1.0; all coordinate math uses this field
		/// rather than InternalViewer.Zoom, so it must be updated before panes and thumbs are
		/// resized.
		/// </summary>
		private double zoom = 1.0;
		/// <summary>
		/// Makes the first scroll change on a Z stack fit the image to the view.
		/// </summary>
		private bool isFirstLoad = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageOrthoViewControl"/> class.
		/// </summary>
		public ImageOrthoViewControl()
			: this(null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageOrthoViewControl"/> class.
		/// </summary>
		public ImageOrthoViewControl(ImageOrthoViewModel viewer)
			: base(viewer)
		{
			// Named elements exist only after InitializeComponent, and the bindings below can fire
			// their callbacks at once, so this order must be kept.
			InitializeComponent();
			InitializeDistanceLines();
			InitializeStatusBarDataSources();

			// The control itself is the source with a Viewer.* path, so each binding follows a
			// replaced Viewer without being rebuilt.
			Binding binding = new Binding("Viewer.ModificationId");
			binding.Source = this;
			SetBinding(ImageOrthoViewControl.ModificationIdProperty, binding);
			binding = new Binding("Viewer.CutLinesOpacity");
			binding.Source = this;
			SetBinding(ImageOrthoViewControl.CutLinesOpacityProperty, binding);
			binding = new Binding("Viewer.Scaling");
			binding.Source = this;
			SetBinding(ImageOrthoViewControl.ScalingProperty, binding);
		}

		/// <summary>
		/// Gets or sets the modification id.
		/// </summary>
		/// <value>The modification id.</value>
		public int ModificationId
		{
			get
			{
				return (int)GetValue(ModificationIdProperty);
			}
			set
			{
				SetValue(ModificationIdProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the cut lines opacity.
		/// </summary>
		/// <value>The cut lines opacity.</value>
		public double CutLinesOpacity
		{
			get
			{
				return (double)GetValue(CutLinesOpacityProperty);
			}
			set
			{
				SetValue(CutLinesOpacityProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the scaling.
		/// </summary>
		/// <value>The scaling.</value>
		public double Scaling
		{
			get
			{
				return (double)GetValue(ScalingProperty);
			}
			set
			{
				SetValue(ScalingProperty, value);
			}
		}

		public Rect RulerViewport
		{
			get
			{
				return (Rect)GetValue(RulerViewportProperty);
			}
			set
			{
				SetValue(RulerViewportProperty, value);
			}
		}

		/// <summary>
		/// Null when Viewer is null or of another type, which is why most handlers test it first.
		/// </summary>
		private ImageOrthoViewModel InternalViewer
		{
			get
			{
				return this.Viewer as ImageOrthoViewModel;
			}
		}

		/// <summary>
		/// Called when [viewer changed].
		/// </summary>
		protected override void OnViewerChanged(ViewerBase oldViewer, ViewerBase newViewer)
		{
			// Detaches from the old viewer before attaching to the new one, so
			// OnViewPropertyChanged listens to one viewer at a time.
			base.OnViewerChanged(oldViewer, newViewer);

			UnregisterViewerPropertyChangedEvents(oldViewer);
			InitializeInternalViewer();
			RegisterViewerPropertyChangedEvents(newViewer);
		}

		private static void ModificationId_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
            ImageOrthoViewControl ctrl = d as ImageOrthoViewControl;

            ctrl.ModificationIdChanged();
		}

		private static void CutLinesOpacity_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
            ImageOrthoViewControl ctrl = d as ImageOrthoViewControl;

            ctrl.CutLinesOpacityChanged(ctrl.CutLinesOpacity);
		}

		/// <summary>
		/// Rulers first, then the view model recomputes SizeZScaled, then the panes are resized
		/// from it, and the fit runs last so it sees the new extent.
		/// </summary>
		private static void Scaling_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ImageOrthoViewControl ctrl = d as ImageOrthoViewControl;

			ctrl.OnScalingChanged();

			if (ctrl.InternalViewer == null)
				return;

			ctrl.InternalViewer.UpdateSizeZScaled();
			ctrl.UpdateMaxScaledParameters();

			if (ctrl.InternalViewer.IsAutoZoom)
			{
				ctrl.InternalViewer.FitToView();
			}
        }

        /// <summary>
        /// Called on every ModificationId change; it compares each cached value with the view model
        /// and updates only the parts that differ.
        /// </summary>
        private void ModificationIdChanged()
		{
			if (InternalViewer == null || InternalViewer.Dimensions == null)
				return;
            // A zoom change moves every cut line even when no index changed, so it forces the
            // positions to be recomputed.
            bool forceUpdate = false;

			if (zoom != InternalViewer.Zoom)
			{
				forceUpdate = true;
				// ZoomChanged needs the old zoom to keep the view centred, so it runs before the
				// field is updated; the distance lines are redrawn with false, reusing the cached
				// points because only the scale changed.
				ZoomChanged(zoom, InternalViewer.Zoom);
                zoom = InternalViewer.Zoom;

				UpdateMaxScaledParameters();
                UpdateSizeForCutXThumbs();
                UpdateSizeForCutYThumbs();
                UpdateSizeForCutZThumbs();
                UpdateDistanceLines(false);
			}

            // Runs after the thumb resizes above, since the positions read each thumb's Width or
            // Height.
            UpdateCutlinePositions(forceUpdate);

			if (cutWidthX != InternalViewer.CutWidthX)
            {
                cutWidthX = InternalViewer.CutWidthX;
                UpdateSizeForCutXThumbs();
            }
			if (cutWidthY != InternalViewer.CutWidthY)
            {
                cutWidthY = InternalViewer.CutWidthY;
                UpdateSizeForCutYThumbs();
            }
			if (cutWidthZ != InternalViewer.CutWidthZ)
            {
                cutWidthZ = InternalViewer.CutWidthZ;
                UpdateSizeForCutZThumbs();
            }

            // Entering measure mode redraws from the view model's points; while in the mode, lines
            // are redrawn only when one of the six coordinates differs from the cached ones.
            if (isDistanceMeasureMode != InternalViewer.IsDistanceMeasureMode)
            {
                isDistanceMeasureMode = InternalViewer.IsDistanceMeasureMode;
                if (isDistanceMeasureMode)
                    UpdateDistanceLines();
            }
            else if (isDistanceMeasureMode)
            {
                if (firstMeasure.X != InternalViewer.FirstMeasurePoint.X
                    || firstMeasure.Y != InternalViewer.FirstMeasurePoint.Y
                    || firstMeasure.Z != InternalViewer.FirstMeasurePoint.Z
                    || secondMeasure.X != InternalViewer.SecondMeasurePoint.X
                    || secondMeasure.Y != InternalViewer.SecondMeasurePoint.Y
                    || secondMeasure.Z != InternalViewer.SecondMeasurePoint.Z
                    )
                    UpdateDistanceLines();
            }
        }
        /// <summary>
        /// For each present axis whose index changed (or when forced), converts the absolute index
        /// to a subset-local one, clamps it, scales it by zoom (and ScaleZ for Z) and moves the
        /// thumbs and arrow markers in the two panes that show that axis as a line. Example: StartX
        /// 100, SizeX 512, index 356, zoom 2 and thumb Width 10 give x 256 and left 512; the scale
        /// is (10-8)/1 = 2, cutWidthX/2 is 0 in integer division, so the thumb is placed at 508 and
        /// its inner band spans 512 to 514.
        /// </summary>
        private void UpdateCutlinePositions(bool forceUpdate)
        {
            if (InternalViewer.Dimensions.Contains("X"))
            {
                if (cutPositionX != InternalViewer.Dimensions["X"].CurrentIndex || forceUpdate)
                {
                    cutPositionX = InternalViewer.Dimensions["X"].CurrentIndex;

                    SubsetBounds subsetBounds = (InternalViewer.CutBitmapBounds != null) ? InternalViewer.CutBitmapBounds : InternalViewer.ImageDocumentBounds;
                    int x = cutPositionX - subsetBounds.StartX;

                    x = Math.Max(0, x);
                    x = Math.Min(x, subsetBounds.SizeX - 1);

                    double left = x * zoom;
                    // While a background thumb is being dragged, it follows the cut position so
                    // the grabbed point stays under the mouse.
                    if (cutYBackgroundThumb.IsDragging) // Dragging positions are controlled by drag events themselves
                        Canvas.SetLeft(cutYBackgroundThumb, left - cutYDragStartPosition.X);
                    if (cutZBackgroundThumb.IsDragging) // Dragging positions are controlled by drag events themselves
                        Canvas.SetLeft(cutZBackgroundThumb, left - cutZDragStartPosition.X);
                    left -= thumbBorderWidth;
                    double cutZVerticalThumbScale = (cutZVerticalThumb.Width - 2*thumbBorderWidth)/cutWidthX;
                    left -= cutWidthX/2*cutZVerticalThumbScale;
                    Canvas.SetLeft(cutZVerticalThumb, left);
                    Canvas.SetLeft(cutZIntersectionThumb, left);

                    Canvas.SetLeft(cutYVerticalThumb, left);
                    Canvas.SetLeft(cutYIntersectionThumb, left);
                    // Centres the arrow markers on the vertical thumb.
                    double cutArrowLeft = left + 0.5*cutZVerticalThumb.Width - 0.5*cutYTopArrowMarker.ActualWidth;
                    Canvas.SetLeft(cutYTopArrowMarker, cutArrowLeft);
                    Canvas.SetLeft(cutYBottomArrowMarker, cutArrowLeft);
                    Canvas.SetLeft(cutZTopArrowMarker, cutArrowLeft);
                    Canvas.SetLeft(cutZBottomArrowMarker, cutArrowLeft);
                }
            }

            if (InternalViewer.Dimensions.Contains("Y"))
            {
                if (cutPositionY != InternalViewer.Dimensions["Y"].CurrentIndex || forceUpdate)
                {
                    cutPositionY = InternalViewer.Dimensions["Y"].CurrentIndex;

                    SubsetBounds subsetBounds = (InternalViewer.CutBitmapBounds != null) ? InternalViewer.CutBitmapBounds : InternalViewer.ImageDocumentBounds;
                    int y = cutPositionY - subsetBounds.StartY;

                    y = Math.Max(0, y);
                    y = Math.Min(y, subsetBounds.SizeY - 1);

                    double top = y * zoom;
                    if (cutXBackgroundThumb.IsDragging) // Dragging positions are controlled by drag events themselves
                        Canvas.SetTop(cutXBackgroundThumb, top - cutXDragStartPosition.Y);
                    if (cutZBackgroundThumb.IsDragging) // Dragging positions are controlled by drag events themselves
                        Canvas.SetTop(cutZBackgroundThumb, top - cutZDragStartPosition.Y);
                    top -= thumbBorderWidth;
                    double cutZHorizontalThumbScale = (cutZHorizontalThumb.Height - 2*thumbBorderWidth)/cutWidthY;
                    top -= cutWidthY/2*cutZHorizontalThumbScale;
                    Canvas.SetTop(cutZHorizontalThumb, top);
                    Canvas.SetTop(cutZIntersectionThumb, top);

                    Canvas.SetTop(cutXHorizontalThumb, top);
                    Canvas.SetTop(cutXIntersectionThumb, top);
                    double cutArrowTop = top + 0.5*cutZHorizontalThumb.Height - 0.5*cutZLeftArrowMarker.ActualHeight;
                    Canvas.SetTop(cutZLeftArrowMarker, cutArrowTop);
                    Canvas.SetTop(cutZRightArrowMarker, cutArrowTop);
                    Canvas.SetTop(cutXLeftArrowMarker, cutArrowTop);
                    Canvas.SetTop(cutXRightArrowMarker, cutArrowTop);
                }
            }

            if (InternalViewer.Dimensions.Contains("Z"))
            {
                if (cutPositionZ != InternalViewer.Dimensions["Z"].CurrentIndex || forceUpdate)
                {
                    cutPositionZ = InternalViewer.Dimensions["Z"].CurrentIndex;

                    SubsetBounds subsetBounds = (InternalViewer.CutBitmapBounds != null) ? InternalViewer.CutBitmapBounds : InternalViewer.ImageDocumentBounds;
                    int z = cutPositionZ - subsetBounds.StartZ;

                    z = Math.Max(0, z);
                    z = Math.Min(z, subsetBounds.SizeZ - 1);

                    // Z positions use ScaleZ so slices keep their physical spacing relative to X
                    // and Y.
                    double top = z * zoom * InternalViewer.ScaleZ;
                    if (cutYBackgroundThumb.IsDragging) // Dragging positions are controlled by drag events themselves
                        Canvas.SetTop(cutYBackgroundThumb, top - cutYDragStartPosition.Y);
                    // In the cut-X pane Z runs from right to left, so the background thumb's left
                    // edge is mirrored from its width.
                    if (cutXBackgroundThumb.IsDragging) // Dragging positions are controlled by drag events themselves
                        Canvas.SetLeft(cutXBackgroundThumb, cutXBackgroundThumb.ActualWidth - top - cutXDragStartPosition.X);
                    top -= thumbBorderWidth;
                    double cutYHorizontalThumbScale = (cutYHorizontalThumb.Height - 2*thumbBorderWidth)/cutWidthZ;
                    top -= cutWidthZ/2*cutYHorizontalThumbScale;
                    Canvas.SetTop(cutYHorizontalThumb, top);
                    Canvas.SetTop(cutYIntersectionThumb, top);

                    // Placed from the right for the same mirrored Z axis, matching the mirrored
                    // distance line in UpdateDistanceLines.
                    Canvas.SetRight(cutXVerticalThumb, top);
                    Canvas.SetRight(cutXIntersectionThumb, top);
                    double cutArrowTop = top + 0.5*cutYHorizontalThumb.Height - 0.5*cutYLeftArrowMarker.ActualHeight;
                    Canvas.SetTop(cutYLeftArrowMarker, cutArrowTop);
                    Canvas.SetTop(cutYRightArrowMarker, cutArrowTop);
                    Canvas.SetRight(cutXTopArrowMarker, cutArrowTop);
                    Canvas.SetRight(cutXBottomArrowMarker, cutArrowTop);
                }
            }
        }

		/// <summary>
		/// Reacts to view model property changes that do not go through ModificationId.
		/// </summary>
		private void OnViewPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (InternalViewer == null)
				return;

			switch (e.PropertyName)
			{
				case "SizeZScaled":
				case "ImageDocumentBounds":
					UpdateMaxScaledParameters();
					break;
				case "CutBitmapZ":
					// Only X and Y start and size are compared; if the subset moved or changed
					// size, pane sizes and all cut lines are rebuilt.
					bool forceUpdate = false;
					if (InternalViewer.CutBitmapBounds != null)
					{
						if (localCutBitmapBounds.StartX != InternalViewer.CutBitmapBounds.StartX ||
							localCutBitmapBounds.SizeX != InternalViewer.CutBitmapBounds.SizeX ||
							localCutBitmapBounds.StartY != InternalViewer.CutBitmapBounds.StartY ||
							localCutBitmapBounds.SizeY != InternalViewer.CutBitmapBounds.SizeY)
						{
							forceUpdate = true;
						}
						localCutBitmapBounds = InternalViewer.CutBitmapBounds.Clone();

					}
					if (forceUpdate)
					{
                        UpdateMaxScaledParameters();
                        UpdateCutlinePositions(true);
					}
					break;
				// Turning the navigator on creates it if needed; turning it off changes nothing
				// here.
				case "IsNavigatorVisible":
					EnsureNavigationControl();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Sets each ruler's ScaleOrigin from the scaling origin; for a reversed ruler the origin
		/// is measured from the far edge of the viewport. Example: RulerViewport.Width 600, SizeX
		/// 512 and origin 12 give 600 - (512 - 12) = 100.
		/// </summary>
		private void UpdateRulerScaleOrigin()
		{
			ImageOrthoViewModel viewer = InternalViewer;

			if (viewer == null)
				return;

			SubsetBounds subsetBounds = (viewer.CutBitmapBounds != null) ? viewer.CutBitmapBounds : viewer.ImageDocumentBounds;

			if (subsetBounds == null)
				return;

			UnitItem scalingX = viewer.Scaling["X"];

			if (scalingX != null)
			{
				if (horizontalRuler.RulerDirection == ChangeDirection.LeftToRight)
					horizontalRuler.ScaleOrigin = scalingX.Origin;
				else
				{
					if (subsetBounds != null)
						horizontalRuler.ScaleOrigin = RulerViewport.Width - (subsetBounds.SizeX - scalingX.Origin);
				}
			}
			UnitItem scalingY = viewer.Scaling["Y"];

			if (scalingY != null)
			{
				if (verticalRuler.RulerDirection == ChangeDirection.BottomToTop)
					verticalRuler.ScaleOrigin = scalingY.Origin;
				else
				{
					if (subsetBounds != null)
						verticalRuler.ScaleOrigin = RulerViewport.Height - (subsetBounds.SizeY - scalingY.Origin);
				}
			}
		}

		private void RegisterViewerPropertyChangedEvents(ViewerBase viewer)
		{
			if (viewer != null)
				viewer.PropertyChanged += OnViewPropertyChanged;
		}

		private void UnregisterViewerPropertyChangedEvents(ViewerBase viewer)
		{
			if (viewer != null)
				viewer.PropertyChanged -= OnViewPropertyChanged;
		}

		/// <summary>
		/// Shares the view model's PixelPositionInfo and creates the navigator when it is already
		/// meant to be visible.
		/// </summary>
		private void InitializeInternalViewer()
		{
			if (InternalViewer == null)
				return;

			pixelPositionInfo = InternalViewer.PixelPositionInfo;

			if (InternalViewer.IsNavigatorVisible)
				EnsureNavigationControl();
		}

		/// <summary>
		/// Redraws the distance lines from the view model's current measure points.
		/// </summary>
		private void UpdateDistanceLines()
		{
            bool updateMeasurePoints = true;
			UpdateDistanceLines(updateMeasurePoints);
		}

        /// <summary>
        /// With updateMeasurePoints false, redraws the cached points at the current zoom; nothing
        /// changes unless both points are valid and bounds exist. Coordinates are rounded to the
        /// nearest slice by adding 0.5 before the int cast. Example: point (130.6, 40.2, 5.7),
        /// starts (100, 0, 2), zoom 2, ScaleZ 3, SizeZ 10 give local (31, 40, 4); the cut-Z line
        /// starts at (62, 80), the cut-Y line at (62, 24), and the cut-X line at ((10-1-4)*3*2, 80)
        /// = (30, 80).
        /// </summary>
        private void UpdateDistanceLines(bool updateMeasurePoints)
        {
            if (InternalViewer != null && InternalViewer.IsFirstPointValid && InternalViewer.IsSecondPointValid)
            {
                if (updateMeasurePoints)
                {
                    firstMeasure.X = InternalViewer.FirstMeasurePoint.X;
                    firstMeasure.Y = InternalViewer.FirstMeasurePoint.Y;
                    firstMeasure.Z = InternalViewer.FirstMeasurePoint.Z;

                    secondMeasure.X = InternalViewer.SecondMeasurePoint.X;
                    secondMeasure.Y = InternalViewer.SecondMeasurePoint.Y;
                    secondMeasure.Z = InternalViewer.SecondMeasurePoint.Z;
                }
                SubsetBounds subsetBounds = (InternalViewer.CutBitmapBounds != null) ? InternalViewer.CutBitmapBounds : InternalViewer.ImageDocumentBounds;

                if (subsetBounds != null)
                {
                    int x1 = (int)(firstMeasure.X + 0.5) - subsetBounds.StartX;
                    int y1 = (int)(firstMeasure.Y + 0.5) - subsetBounds.StartY;
                    int z1 = (int)(firstMeasure.Z + 0.5) - subsetBounds.StartZ;

                    int x2 = (int)(secondMeasure.X + 0.5) - subsetBounds.StartX;
                    int y2 = (int)(secondMeasure.Y + 0.5) - subsetBounds.StartY;
                    int z2 = (int)(secondMeasure.Z + 0.5) - subsetBounds.StartZ;

                    cutYDistanceLine.X1 = x1 * zoom;
                    cutYDistanceLine.Y1 = z1 * zoom * InternalViewer.ScaleZ;
                    cutYDistanceLine.X2 = x2 * zoom;
                    cutYDistanceLine.Y2 = z2 * zoom * InternalViewer.ScaleZ;

                    cutZDistanceLine.X1 = x1 * zoom;
                    cutZDistanceLine.Y1 = y1 * zoom;
                    cutZDistanceLine.X2 = x2 * zoom;
                    cutZDistanceLine.Y2 = y2 * zoom;

                    // Z is mirrored in the cut-X pane, counted from its right edge.
                    cutXDistanceLine.X1 = (subsetBounds.SizeZ - 1 - z1) * InternalViewer.ScaleZ * zoom;
                    cutXDistanceLine.Y1 = y1 * zoom;
                    cutXDistanceLine.X2 = (subsetBounds.SizeZ - 1 - z2) * InternalViewer.ScaleZ * zoom;
                    cutXDistanceLine.Y2 = y2 * zoom;
                }
            }
        }
		/// <summary>
		/// Values outside 0..1 are clamped before use.
		/// </summary>
		private void CutLinesOpacityChanged(double opacity)
		{
			if (opacity < 0.0)
				opacity = 0.0;
			else if (opacity > 1.0)
				opacity = 1.0;

			cutZVerticalThumb.Opacity = opacity;
			cutZHorizontalThumb.Opacity = opacity;

			cutYVerticalThumb.Opacity = opacity;
			cutYHorizontalThumb.Opacity = opacity;

			cutXVerticalThumb.Opacity = opacity;
			cutXHorizontalThumb.Opacity = opacity;
		}

		/// <summary>
		/// Sets ruler direction from the sign of each axis' Direction (negative reverses; zero
		/// leaves the ruler as it is), then recomputes origins, since they depend on direction.
		/// </summary>
		private void OnScalingChanged()
		{
			if (InternalViewer == null)
				return;

			Scaling scaling = InternalViewer.Scaling;

			if (scaling != null)
			{
				if (scaling.Items.Contains("X"))
				{
					if (scaling["X"].Direction != 0)
						horizontalRuler.RulerDirection = (scaling["X"].Direction < 0) ? ChangeDirection.RightToLeft : ChangeDirection.LeftToRight;
				}
				if (scaling.Items.Contains("Y"))
				{
					if (scaling["Y"].Direction != 0)
						verticalRuler.RulerDirection = (scaling["Y"].Direction < 0) ? ChangeDirection.BottomToTop : ChangeDirection.TopToBottom;
				}

				UpdateRulerScaleOrigin();
			}
		}

		#region Thumbs Events Responses
			
		/// <summary>
		/// Drag handlers turn pixel deltas into slice moves. In the cut-X pane the horizontal axis
		/// is Z counted from the right, so its horizontal change is negated; in the cut-Y pane the
		/// vertical axis is Z.
		/// </summary>
		private void CutXVerticalThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			UpdatePositionZ(-e.HorizontalChange);
		}
		private void CutYVerticalThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			UpdatePositionX(e.HorizontalChange);
		}
		private void CutZVerticalThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			UpdatePositionX(e.HorizontalChange);
		}

		private void CutXHorizontalThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			UpdatePositionY(e.VerticalChange);
		}
		private void CutYHorizontalThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			UpdatePositionZ(e.VerticalChange);
		}
		private void CutZHorizontalThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			UpdatePositionY(e.VerticalChange);
		}

		/// <summary>
		/// Intersection thumbs move both cuts they join in one drag.
		/// </summary>
		private void CutXIntersectionThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			UpdatePositionZ(-e.HorizontalChange);
			UpdatePositionY(e.VerticalChange);
		}
		private void CutYIntersectionThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			UpdatePositionX(e.HorizontalChange);
			UpdatePositionZ(e.VerticalChange);
		}
		private void CutZIntersectionThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			UpdatePositionX(e.HorizontalChange);
			UpdatePositionY(e.VerticalChange);
		}

		/// <summary>
		/// Background thumbs use the same axis mapping as the intersection thumb of the same pane.
		/// </summary>
		private void CutXBackgroundThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			UpdatePositionZ(-e.HorizontalChange);
			UpdatePositionY(e.VerticalChange);
		}
		private void CutYBackgroundThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			UpdatePositionX(e.HorizontalChange);
			UpdatePositionZ(e.VerticalChange);
		}
		private void CutZBackgroundThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			UpdatePositionX(e.HorizontalChange);
			UpdatePositionY(e.VerticalChange);
		}

		/// <summary>
		/// A press on the pane jumps both cut lines to the clicked slice before dragging continues.
		/// Example: VerticalOffset 101 at zoom 2 gives y 50, clamped to the subset and shifted by
		/// StartY; Z is measured from the pane's right edge through ScaleZ and zoom.
		/// </summary>
		private void CutXBackgroundThumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
		{
			if (InternalViewer == null || InternalViewer.Dimensions == null || !InternalViewer.Dimensions.Contains("Y") || !InternalViewer.Dimensions.Contains("Z"))
				return;

			SubsetBounds subsetBounds = (InternalViewer.CutBitmapBounds != null) ? InternalViewer.CutBitmapBounds : InternalViewer.ImageDocumentBounds;

			if (subsetBounds == null)
				return;

			cutXDragStartPosition.X = e.HorizontalOffset;
			cutXDragStartPosition.Y = e.VerticalOffset;

			int y = (int)(e.VerticalOffset / zoom);
			if (y < 0)
				y = 0;
			if (y >= subsetBounds.SizeY)
				y = subsetBounds.SizeY - 1;
			y += subsetBounds.StartY;
			InternalViewer.Dimensions["Y"].CurrentIndex = y;
			
			int z = (int)((cutXBorder.Width - e.HorizontalOffset) / InternalViewer.ScaleZ / zoom);
			if (z < 0)
				z = 0;
			if (z >= subsetBounds.SizeZ)
				z = subsetBounds.SizeZ - 1;
			z += subsetBounds.StartZ;
			InternalViewer.Dimensions["Z"].CurrentIndex = z;

			// Move cursor during the drag; DragCompleted restores the cross.
			cutXBackgroundThumb.Cursor = Zenlelio.Micro.Resources.Cursors.MoveObject;
		}

		private void CutYBackgroundThumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
		{
			if (InternalViewer == null || InternalViewer.Dimensions == null || !InternalViewer.Dimensions.Contains("X") || !InternalViewer.Dimensions.Contains("Z"))
				return;

			SubsetBounds subsetBounds = (InternalViewer.CutBitmapBounds != null) ? InternalViewer.CutBitmapBounds : InternalViewer.ImageDocumentBounds;

			if (subsetBounds == null)
				return;

			cutYDragStartPosition.X = e.HorizontalOffset;
			cutYDragStartPosition.Y = e.VerticalOffset;

			int x = (int)(e.HorizontalOffset / zoom);
			if (x < 0)
				x = 0;
			if (x >= subsetBounds.SizeX)
				x = subsetBounds.SizeX - 1;
			x += subsetBounds.StartX;
			InternalViewer.Dimensions["X"].CurrentIndex = x;

			int z = (int)(e.VerticalOffset / InternalViewer.ScaleZ / zoom);
			if (z < 0)
				z = 0;
			if (z >= subsetBounds.SizeZ)
				z = subsetBounds.SizeZ - 1;
			z += subsetBounds.StartZ;
			InternalViewer.Dimensions["Z"].CurrentIndex = z;

			cutYBackgroundThumb.Cursor = Zenlelio.Micro.Resources.Cursors.MoveObject;
		}

        private void CutZBackgroundThumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
			if (InternalViewer == null || InternalViewer.Dimensions == null || !InternalViewer.Dimensions.Contains("X") || !InternalViewer.Dimensions.Contains("Y"))
				return;

			SubsetBounds subsetBounds = (InternalViewer.CutBitmapBounds != null) ? InternalViewer.CutBitmapBounds : InternalViewer.ImageDocumentBounds;

			if (subsetBounds == null)
				return;

			cutZDragStartPosition.X = e.HorizontalOffset;
			cutZDragStartPosition.Y = e.VerticalOffset;

			int x = (int)(e.HorizontalOffset / zoom);
			if (x < 0)
				x = 0;
			if (x >= subsetBounds.SizeX)
				x = subsetBounds.SizeX - 1;
			x += subsetBounds.StartX;
			InternalViewer.Dimensions["X"].CurrentIndex = x;

			int y = (int)(e.VerticalOffset / zoom);
			if (y < 0)
				y = 0;
			if (y >= subsetBounds.SizeY)
				y = subsetBounds.SizeY - 1;
			y += subsetBounds.StartY;
			InternalViewer.Dimensions["Y"].CurrentIndex = y;

			cutZBackgroundThumb.Cursor = Zenlelio.Micro.Resources.Cursors.MoveObject;
        }

		/// <summary>
		/// After a drag the background thumb snaps back to the pane origin, since
		/// UpdateCutlinePositions only offset it while dragging.
		/// </summary>
		private void CutXBackgroundThumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			Canvas.SetTop(cutXBackgroundThumb, 0);
			Canvas.SetLeft(cutXBackgroundThumb, 0);

			cutXBackgroundThumb.Cursor = System.Windows.Input.Cursors.Cross;
		}

		private void CutYBackgroundThumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			Canvas.SetTop(cutYBackgroundThumb, 0);
			Canvas.SetLeft(cutYBackgroundThumb, 0);

			cutYBackgroundThumb.Cursor = System.Windows.Input.Cursors.Cross;
		}

		private void CutZBackgroundThumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			Canvas.SetTop(cutZBackgroundThumb, 0);
			Canvas.SetLeft(cutZBackgroundThumb, 0);

			cutZBackgroundThumb.Cursor = System.Windows.Input.Cursors.Cross;
		}

		/// <summary>
		/// The thumb's offset depends on its own size, so it is repositioned whenever that size
		/// changes, using the same formula as UpdateCutlinePositions for its axis.
		/// </summary>
		private void CutXVerticalThumb_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			if (InternalViewer == null || InternalViewer.Dimensions == null || !InternalViewer.Dimensions.Contains("Z"))
				return;

			SubsetBounds subsetBounds = (InternalViewer.CutBitmapBounds != null) ? InternalViewer.CutBitmapBounds : InternalViewer.ImageDocumentBounds;

			if (subsetBounds == null)
				return;

			int z = InternalViewer.Dimensions["Z"].CurrentIndex - subsetBounds.StartZ;
			
			z = Math.Max(0, z);
			z = Math.Min(z, subsetBounds.SizeZ - 1);

			// Z is counted from the right edge in the cut-X pane, hence SetRight.
			double left = z * InternalViewer.ScaleZ * zoom - thumbBorderWidth;
			double cutXVerticalThumbScale = (cutXVerticalThumb.Width - 2 * thumbBorderWidth) / cutWidthZ;
			left -= cutWidthZ / 2 * cutXVerticalThumbScale;
			Canvas.SetRight(cutXVerticalThumb, left);
			Canvas.SetRight(cutXIntersectionThumb, left);
		}
		private void CutXHorizontalThumb_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			if (InternalViewer == null || InternalViewer.Dimensions == null || !InternalViewer.Dimensions.Contains("Y"))
				return;

			SubsetBounds subsetBounds = (InternalViewer.CutBitmapBounds != null) ? InternalViewer.CutBitmapBounds : InternalViewer.ImageDocumentBounds;

			if (subsetBounds == null)
				return;

			int y = InternalViewer.Dimensions["Y"].CurrentIndex - subsetBounds.StartY;

			y = Math.Max(0, y);
			y = Math.Min(y, subsetBounds.SizeY - 1);

			double top = y * zoom - thumbBorderWidth;
			double cutXHorizontalThumbScale = (cutXHorizontalThumb.Height - 2 * thumbBorderWidth) / cutWidthY;
			top -= cutWidthY / 2 * cutXHorizontalThumbScale;
			Canvas.SetTop(cutXHorizontalThumb, top);
			Canvas.SetTop(cutXIntersectionThumb, top);
		}
		private void CutYVerticalThumb_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			if (InternalViewer == null || InternalViewer.Dimensions == null || !InternalViewer.Dimensions.Contains("X"))
				return;

			SubsetBounds subsetBounds = (InternalViewer.CutBitmapBounds != null) ? InternalViewer.CutBitmapBounds : InternalViewer.ImageDocumentBounds;

			if (subsetBounds == null)
				return;

			int x = InternalViewer.Dimensions["X"].CurrentIndex - subsetBounds.StartX;

			x = Math.Max(0, x);
			x = Math.Min(x, subsetBounds.SizeX - 1);

			double left = x * zoom - thumbBorderWidth;
			double cutYVerticalThumbScale = (cutYVerticalThumb.Width - 2 * thumbBorderWidth) / cutWidthX;
			left -= cutWidthX / 2 * cutYVerticalThumbScale;
			Canvas.SetLeft(cutYVerticalThumb, left);
			Canvas.SetLeft(cutYIntersectionThumb, left);
		}
		private void CutYHorizontalThumb_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			if (InternalViewer == null || InternalViewer.Dimensions == null || !InternalViewer.Dimensions.Contains("Z"))
				return;

			SubsetBounds subsetBounds = (InternalViewer.CutBitmapBounds != null) ? InternalViewer.CutBitmapBounds : InternalViewer.ImageDocumentBounds;

			if (subsetBounds == null)
				return;

			int z = InternalViewer.Dimensions["Z"].CurrentIndex - subsetBounds.StartZ;

			z = Math.Max(0, z);
			z = Math.Min(z, subsetBounds.SizeZ - 1);

			double top = z * InternalViewer.ScaleZ * zoom - thumbBorderWidth;
			double cutYHorizontalThumbScale = (cutYHorizontalThumb.Height - 2 * thumbBorderWidth) / cutWidthZ;
			top -= cutWidthZ / 2 * cutYHorizontalThumbScale;
			Canvas.SetTop(cutYHorizontalThumb, top);
			Canvas.SetTop(cutYIntersectionThumb, top);
		}
		private void CutZVerticalThumb_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			if (InternalViewer == null || InternalViewer.Dimensions == null || !InternalViewer.Dimensions.Contains("X"))
				return;

			SubsetBounds subsetBounds = (InternalViewer.CutBitmapBounds != null) ? InternalViewer.CutBitmapBounds : InternalViewer.ImageDocumentBounds;

			if (subsetBounds == null)
				return;

			int x = InternalViewer.Dimensions["X"].CurrentIndex - subsetBounds.StartX;

			x = Math.Max(0, x);
			x = Math.Min(x, subsetBounds.SizeX - 1);

			double left = x * zoom - thumbBorderWidth;
			double cutZVerticalThumbScale = (cutZVerticalThumb.Width - 2 * thumbBorderWidth) / cutWidthX;
			left -= cutWidthX / 2 * cutZVerticalThumbScale;
			Canvas.SetLeft(cutZVerticalThumb, left);
			Canvas.SetLeft(cutZIntersectionThumb, left);
		}
		private void CutZHorizontalThumb_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			if (InternalViewer == null || InternalViewer.Dimensions == null || !InternalViewer.Dimensions.Contains("Y"))
				return;

			SubsetBounds subsetBounds = (InternalViewer.CutBitmapBounds != null) ? InternalViewer.CutBitmapBounds : InternalViewer.ImageDocumentBounds;

			if (subsetBounds == null)
				return;

			int y = InternalViewer.Dimensions["Y"].CurrentIndex - subsetBounds.StartY;

			y = Math.Max(0, y);
			y = Math.Min(y, subsetBounds.SizeY - 1);

			double top = y * zoom - thumbBorderWidth;
			double cutZHorizontalThumbScale = (cutZHorizontalThumb.Height - 2 * thumbBorderWidth) / cutWidthY;
			top -= cutWidthY / 2 * cutZHorizontalThumbScale;
			Canvas.SetTop(cutZHorizontalThumb, top);
			Canvas.SetTop(cutZIntersectionThumb, top);
		}
		#endregion

		#region Thumbs position change methods
		/// <summary>
		/// Adds a pixel delta to the current cut's screen position, clamps it to the pane, rounds
		/// back to a slice and writes the absolute index to the view model. Example: local index
		/// 100, zoom 2 and change +3 give 203, then 101.5 + 0.5, so 102; a change of +0.9 rounds
		/// back to 100 and the cut does not move.
		/// </summary>
		private void UpdatePositionX(double xChange)
		{
			if (xChange == 0 || InternalViewer == null || InternalViewer.Dimensions == null || !InternalViewer.Dimensions.Contains("X"))
				return;

			SubsetBounds subsetBounds = (InternalViewer.CutBitmapBounds != null) ? InternalViewer.CutBitmapBounds : InternalViewer.ImageDocumentBounds;

			if (subsetBounds == null)
				return;

			ImageDimensionView xDimension = InternalViewer.Dimensions["X"];

			int currentCutPositionX = xDimension.CurrentIndex - subsetBounds.StartX;

			// Clamped first in screen units to the pane, then again in slices to the subset.
			double left = Math.Max(currentCutPositionX * zoom + xChange, 0.0);
			left = Math.Min(left, maxXScaled - 1);
			int newCutPositionX = (int)(left / zoom + 0.5);
			newCutPositionX = Math.Min(newCutPositionX, subsetBounds.SizeX - 1);
			newCutPositionX = Math.Max(newCutPositionX, 0);
			int newIndexX = newCutPositionX + subsetBounds.StartX;
			xDimension.CurrentIndex = newIndexX;
		}
		private void UpdatePositionY(double yChange)
		{
			if (yChange == 0 || InternalViewer == null || InternalViewer.Dimensions == null || !InternalViewer.Dimensions.Contains("Y"))
				return;

			SubsetBounds subsetBounds = (InternalViewer.CutBitmapBounds != null) ? InternalViewer.CutBitmapBounds : InternalViewer.ImageDocumentBounds;

			if (subsetBounds == null)
				return;

			ImageDimensionView yDimension = InternalViewer.Dimensions["Y"];

			int currentCutPositionY = yDimension.CurrentIndex - subsetBounds.StartY;

			double top = Math.Max(currentCutPositionY * zoom + yChange, 0.0);
			top = Math.Min(top, maxYScaled - 1);
			int newCutPositionY = (int)(top / zoom + 0.5);
			newCutPositionY = Math.Min(newCutPositionY, subsetBounds.SizeY - 1);
			newCutPositionY = Math.Max(newCutPositionY, 0);
			int newIndexY = newCutPositionY + subsetBounds.StartY;
			yDimension.CurrentIndex = newIndexY;
		}
		/// <summary>
		/// Same steps as UpdatePositionX, but a Z slice spans ScaleZ * zoom screen pixels.
		/// </summary>
		private void UpdatePositionZ(double zChange)
		{
			if (zChange == 0 || InternalViewer == null || InternalViewer.Dimensions == null || !InternalViewer.Dimensions.Contains("Z"))
				return;

			SubsetBounds subsetBounds = (InternalViewer.CutBitmapBounds != null) ? InternalViewer.CutBitmapBounds : InternalViewer.ImageDocumentBounds;

			if (subsetBounds == null)
				return;

			ImageDimensionView zDimension = InternalViewer.Dimensions["Z"];

			int currentCutPositionZ = zDimension.CurrentIndex - subsetBounds.StartZ;

			double zoomedScaleZ = InternalViewer.ScaleZ * zoom;
			double right = Math.Max(currentCutPositionZ * zoomedScaleZ + zChange, 0.0);
			right = Math.Min(right, maxZScaled - 1);
			int newCutPositionZ = (int)(right / zoomedScaleZ + 0.5);
			newCutPositionZ = Math.Min(newCutPositionZ, subsetBounds.SizeZ - 1);
			newCutPositionZ = Math.Max(newCutPositionZ, 0);
			int newIndexZ = newCutPositionZ + subsetBounds.StartZ;
			zDimension.CurrentIndex = newIndexZ;
		}
		#endregion

        /// <summary>
        /// Thumb thickness is the cut width at the current zoom, rounded, plus both borders, never
        /// below 9. Example: cutWidthX 3 at zoom 1.5 gives 5 + 8 = 13.
        /// </summary>
        private void UpdateSizeForCutXThumbs()
        {
            int size = Math.Max((int)(cutWidthX*zoom + 0.5) + 2*thumbBorderWidth, 9);
            cutYVerticalThumb.Width = size;
            cutYIntersectionThumb.Width = size;
            cutZVerticalThumb.Width = size;
            cutZIntersectionThumb.Width = size;
        }

        private void UpdateSizeForCutYThumbs()
        {
            int size = Math.Max((int)(cutWidthY*zoom + 0.5) + 2*thumbBorderWidth, 9);
            cutXHorizontalThumb.Height = size;
            cutXIntersectionThumb.Height = size;
            cutZHorizontalThumb.Height = size;
            cutZIntersectionThumb.Height = size;
        }

        /// <summary>
        /// Z thickness also includes ScaleZ, which counts as 1 when there is no viewer.
        /// </summary>
        private void UpdateSizeForCutZThumbs()
        {
            double scaleZ = 1.0;
            if (InternalViewer != null)
                scaleZ = InternalViewer.ScaleZ;
            
            int size = Math.Max((int)(cutWidthZ*scaleZ*zoom + 0.5) + 2*thumbBorderWidth, 9);
            cutXVerticalThumb.Width = size;
            cutXIntersectionThumb.Width = size;
            cutYHorizontalThumb.Height = size;
            cutYIntersectionThumb.Height = size;
        }

		/// <summary>
		/// Keeps the image point at the viewport centre fixed across a zoom change. Example: offset
		/// 100, viewport 400 and old zoom 1 put the centre at pixel 300; at zoom 2 the new offset
		/// is 600 - 200 = 400. A non-positive old zoom skips the step.
		/// </summary>
		private void ZoomChanged(double oldZoom, double newZoom)
		{
			if (oldZoom > 0)
			{
				double xPixels = (scrollViewer.HorizontalOffset + scrollViewer.ViewportWidth / 2) / oldZoom;
				double yPixels = (scrollViewer.VerticalOffset + scrollViewer.ViewportHeight / 2) / oldZoom;

				double newOffsetX = (xPixels * newZoom) - (scrollViewer.ViewportWidth / 2);
				double newOffsetY = (yPixels * newZoom) - (scrollViewer.ViewportHeight / 2);

				scrollViewer.ScrollToHorizontalOffset(newOffsetX);
				scrollViewer.ScrollToVerticalOffset(newOffsetY);
			}
		}
		/// <summary>
		/// Event handler that resets the control's cursor to the arrow.
		/// </summary>
		private void SetArrowCursor(object sender, MouseEventArgs e)
		{
			Cursor = System.Windows.Input.Cursors.Arrow;
		}
		/// <summary>
		/// Unsubscribes before subscribing, so repeated Loaded events leave exactly one handler.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			UnregisterViewerPropertyChangedEvents(InternalViewer);
			RegisterViewerPropertyChangedEvents(InternalViewer);
		}
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			UnregisterViewerPropertyChangedEvents(InternalViewer);
		}
		/// <summary>
		/// Tests the panes in the order cut X, cut Y, cut Z; the first containing the mouse
		/// supplies the pixel value and position, divided by zoom to get pane pixels.
		/// </summary>
		private void OnMouseMoveImagePane(object sender, MouseEventArgs args)
		{
			if (statusBarPixelValue != null && InternalViewer != null)
			{
				Point p1 = System.Windows.Input.Mouse.GetPosition(cutXBorder);
				Point p2 = System.Windows.Input.Mouse.GetPosition(cutYBorder);
				Point p3 = System.Windows.Input.Mouse.GetPosition(cutZBorder);

				if (p1.X >= 0 && p1.X < cutXBorder.ActualWidth && p1.Y >= 0 && p1.Y < cutXBorder.ActualHeight)
				{
					int x1 = (int)(p1.X / zoom);
					int y1 = (int)(p1.Y / zoom);
					statusBarPixelValue.Value = InternalViewer.ReadPixel(x1, y1, (int)Coordinates.X);

					if (statusBarPixelPositionX != null && statusBarPixelPositionY != null)
					{
						SubsetBounds subsetBounds = (InternalViewer.CutBitmapBounds != null) ? InternalViewer.CutBitmapBounds : InternalViewer.ImageDocumentBounds;

						// In the cut-X pane the x coordinate is shifted by the subset's SizeX
						// before it is recorded.
						if (subsetBounds != null)
							x1 += subsetBounds.SizeX;
						pixelPositionInfo.SetX(x1);
						pixelPositionInfo.SetY(y1);

						statusBarPixelPositionX.Int32Value = (int)pixelPositionInfo.X;
						statusBarPixelPositionY.Int32Value = (int)pixelPositionInfo.Y;
					}
				}
				else if (p2.X >= 0 && p2.X < cutYBorder.ActualWidth && p2.Y >= 0 && p2.Y < cutYBorder.ActualHeight)
				{
					int x2 = (int)(p2.X / zoom);
					int y2 = (int)(p2.Y / zoom);
					statusBarPixelValue.Value = InternalViewer.ReadPixel(x2, y2, (int)Coordinates.Y);

					if (statusBarPixelPositionX != null && statusBarPixelPositionY != null)
					{
						pixelPositionInfo.SetX(x2);
						pixelPositionInfo.SetY(y2);

						statusBarPixelPositionX.Int32Value = (int)pixelPositionInfo.X;
						statusBarPixelPositionY.Int32Value = (int)pixelPositionInfo.Y;
					}
				}
				else if (p3.X >= 0 && p3.X < cutZBorder.ActualWidth && p3.Y >= 0 && p3.Y < cutZBorder.ActualHeight)
				{
					int x3 = (int)(p3.X / zoom);
					int y3 = (int)(p3.Y / zoom);
					statusBarPixelValue.Value = InternalViewer.ReadPixel(x3, y3, (int)Coordinates.Z);

					if (statusBarPixelPositionX != null && statusBarPixelPositionY != null)
					{
						// In the cut-Z pane y is shifted by the scaled Z height, at least 1.
						double heightZ = Math.Max(InternalViewer.SizeZScaled, 1);
						pixelPositionInfo.SetX(x3);
						pixelPositionInfo.SetY(y3 + heightZ);

						statusBarPixelPositionX.Int32Value = (int)pixelPositionInfo.X;
						statusBarPixelPositionY.Int32Value = (int)pixelPositionInfo.Y;
					}
				}
				else
				{
					// Outside all panes the value shows "--" and the position is taken in content
					// coordinates.
					statusBarPixelValue.Value = "--";

                    FrameworkElement imagePaneContent = imagePane.Content as FrameworkElement;
                    Point p4 = System.Windows.Input.Mouse.GetPosition(imagePaneContent);

					pixelPositionInfo.SetX(p4.X / zoom);
					pixelPositionInfo.SetY(p4.Y / zoom);

					if (statusBarPixelPositionX != null && statusBarPixelPositionY != null)
					{
						statusBarPixelPositionX.Int32Value = (int)pixelPositionInfo.X;
						statusBarPixelPositionY.Int32Value = (int)pixelPositionInfo.Y;
					}
				}

				// The shown pixel value is copied to the shared info in every branch.
				pixelPositionInfo.Pixel = statusBarPixelValue.Value;
			}
		}

		/// <summary>
		/// Each notch multiplies or divides the view model's zoom by 1.25; a zero Delta counts as
		/// zoom out. The zoom field is not changed here; the new zoom comes back through
		/// ModificationId.
		/// </summary>
		private void OnPreviewMouseWheelImagePane(object sender, MouseWheelEventArgs e)
		{
			if (InternalViewer == null)
				return;

			double zoom = 1.0;
			double oldZoom = InternalViewer.Zoom;

			if (e.Delta > 0)
			{
				zoom = oldZoom * 1.25;
			}
			else
			{
				zoom = oldZoom / 1.25;
			}
			InternalViewer.Zoom = zoom;
			// Marked handled so the ScrollViewer does not also scroll on the wheel.
			e.Handled = true;
		}

		/// <summary>
		/// Pushes the visible rectangle to the view model, fits once on first load, and refreshes
		/// ruler viewport, origin and margin; non-Z-stack documents stop before any of this.
		/// </summary>
		private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			if (InternalViewer == null)
				return;

			ScrollViewer sv = sender as ScrollViewer;

			if (sv == null || (sv.ExtentHeight != e.ExtentHeight && sv.ExtentWidth != e.ExtentWidth))
				return;

			if (!InternalViewer.ImageDocumentBounds.IsZStack)
				return;

			InternalViewer.Viewport = new Rect(e.HorizontalOffset, e.VerticalOffset, e.ViewportWidth, e.ViewportHeight);

			if (isFirstLoad)
			{

				// FitToView runs only once, on the first qualifying scroll change, and the panes
				// are resized for the resulting zoom.
				InternalViewer.FitToView();
				isFirstLoad = false;
                UpdateMaxScaledParameters();
            }

			// Converts scroll offsets and the centre grid size to image pixels with the cached
			// zoom.
			RulerViewport = new Rect(e.HorizontalOffset / zoom, e.VerticalOffset / zoom, centerGrid.ActualWidth / zoom, centerGrid.ActualHeight / zoom);

			UpdateRulerScaleOrigin();

			// The margin is where centerGrid's top-left lands in scrollViewer, so the rulers align
			// with the image.
			GeneralTransform gt = centerGrid.TransformToVisual(scrollViewer);
			Point pt = gt.Transform(new Point());

			viewportMargin = new Thickness(pt.X, pt.Y, 0, 0);

			UpdateViewportMarginForRuler();
		}

		private void OnScrollViewerSizeChanged(object sender, SizeChangedEventArgs e)
		{
			ApplyAutoZoom();
		}

		/// <summary>
		/// Each resize restarts a 200 ms timer, so a burst of size changes leads to a single fit.
		/// Example: ten resizes 50 ms apart trigger one tick, 200 ms after the last one.
		/// </summary>
		private void ApplyAutoZoom()
		{
			if (InternalViewer != null && InternalViewer.IsAutoZoom)
			{
				DispatcherTimer timer = autoZoomTimer;

				if (timer != null)
				{
					timer.Stop();
				}
				else
				{
					autoZoomTimer = new DispatcherTimer();
					timer = autoZoomTimer;
					timer.Interval = TimeSpan.FromMilliseconds(200);
					autoZoomTimer.Tick += AutoZoomTimer_Tick;
				}
				timer.Start();
			}
		}
		/// <summary>
		/// Stops and unhooks the timer and clears the field, so the next ApplyAutoZoom builds a
		/// fresh one. The zoom is the smaller ratio, so the whole extent fits. Example: viewer
		/// 800x600 and extent 1600x900 give 0.5 and 0.667, so 0.5; a non-positive extent leaves the
		/// zoom unchanged.
		/// </summary>
		private void AutoZoomTimer_Tick(object sender, EventArgs e)
		{
			autoZoomTimer.Stop();

			autoZoomTimer.Tick -= AutoZoomTimer_Tick;

			Size maxXYSize = InternalViewer.ViewExtent;

			double extendX = maxXYSize.Width;
			double extendY = maxXYSize.Height;

			if (extendX > 0 && extendY > 0)
			{
				double zoomX = scrollViewer.ActualWidth / extendX;
				double zoomY = scrollViewer.ActualHeight / extendY;

				InternalViewer.Zoom = (zoomX < zoomY) ? zoomX : zoomY;
			}

			autoZoomTimer = null;
		}

		private void UpdateViewportMarginForRuler()
		{
			horizontalRuler.ViewportMargin = viewportMargin.Left;
			verticalRuler.ViewportMargin = viewportMargin.Top;
		}

		/// <summary>
		/// Pane sizes come from CutBitmapZ when it is larger than 1x1, otherwise from the document
		/// bounds; the Z size is kept at least zoom and at least 1. Each border is 2 units larger
		/// than its image. The cut-Y pane is X by Z, the cut-Z pane X by Y, and the cut-X pane Z by
		/// Y.
		/// </summary>
		private void UpdateMaxScaledParameters()
		{
			if (InternalViewer == null)
				return;

			if ((InternalViewer.CutBitmapZ != null) &&
				(InternalViewer.CutBitmapZ.PixelWidth > 1) &&
				(InternalViewer.CutBitmapZ.PixelHeight > 1))
			{
				maxXScaled = Math.Max(InternalViewer.CutBitmapZ.PixelWidth * zoom, 0);
				maxYScaled = Math.Max(InternalViewer.CutBitmapZ.PixelHeight * zoom, 0);
			}
			else
			{
				maxXScaled = Math.Max(InternalViewer.ImageDocumentBounds.SizeX * zoom, 0);
				maxYScaled = Math.Max(InternalViewer.ImageDocumentBounds.SizeY * zoom, 0);
			}
			maxZScaled = Math.Max(InternalViewer.SizeZScaled * zoom, 0);
			maxZScaled = Math.Max(maxZScaled, zoom);
			maxZScaled = Math.Max(maxZScaled, 1.0);
			cutYBorder.Height = maxZScaled + 2.0;
			cutYBorder.Width = maxXScaled + 2.0;
			cutYImage.Height = maxZScaled;
			cutYImage.Width = maxXScaled;
			cutZBorder.Height = maxYScaled + 2.0;
			cutZBorder.Width = maxXScaled + 2.0;
			cutZImage.Height = maxYScaled;
			cutZImage.Width = maxXScaled;
			cutXBorder.Height = maxYScaled + 2.0;
			cutXBorder.Width = maxZScaled + 2.0;
			cutXImage.Height = maxYScaled;
			cutXImage.Width = maxZScaled;
		}

		/// <summary>
		/// Without an application context the sources stay null and the status bar is not updated.
		/// </summary>
		private void InitializeStatusBarDataSources()
		{
			if (ApplicationContext.Current != null)
			{
				statusBarPixelPositionX = ObjectNamespaceDictionary.Instance["StatusBar.PixelPositionX"] as IDataSource;
				statusBarPixelPositionY = ObjectNamespaceDictionary.Instance["StatusBar.PixelPositionY"] as IDataSource;
				statusBarPixelValue = ObjectNamespaceDictionary.Instance["StatusBar.PixelValue"] as IDataSource;
			}
		}

		private void InitializeDistanceLines()
        {
            cutXDistanceLine.Stroke = Brushes.Gold;
            cutYDistanceLine.Stroke = Brushes.Gold;
            cutZDistanceLine.Stroke = Brushes.Gold;
        }

		/// <summary>
		/// Takes focus so the key handling below applies after a context menu opens.
		/// </summary>
		private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			Focus();
		}
		/// <summary>
		/// Leaves keys to a focused TextBox. Arrow keys scroll by 80% of the viewport so some
		/// overlap stays visible; the plus and minus keys call the view model's zoom methods and
		/// are not marked handled.
		/// </summary>
		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			IInputElement focusedElement = Keyboard.FocusedElement;
			if (focusedElement is TextBox)
			{
				e.Handled = false;
				return;
			}

			ImageOrthoViewModel viewer = InternalViewer;

			if (viewer == null)
				return;
			switch (e.Key)
			{
				case Key.Left:
					scrollViewer.ScrollToHorizontalOffset(viewer.Viewport.Left - 0.8 * viewer.Viewport.Width);
					e.Handled = true;
					break;
				case Key.Right:
					scrollViewer.ScrollToHorizontalOffset(viewer.Viewport.Left + 0.8 * viewer.Viewport.Width);
					e.Handled = true;
					break;
				case Key.Up:
					scrollViewer.ScrollToVerticalOffset(viewer.Viewport.Top - 0.8 * viewer.Viewport.Height);
					e.Handled = true;
					break;
				case Key.Down:
					scrollViewer.ScrollToVerticalOffset(viewer.Viewport.Top + 0.8 * viewer.Viewport.Height);
					e.Handled = true;
					break;
				case Key.OemPlus:
				case Key.Add:
					viewer.IncreaseZoom();
					break;
				case Key.OemMinus:
				case Key.Subtract:
					viewer.DecreaseZoom();
					break;
			}
		}
	}
}
