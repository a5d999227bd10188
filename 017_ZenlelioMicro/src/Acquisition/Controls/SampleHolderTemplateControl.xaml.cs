/*
 * Turns mouse gestures over the view model's template visual into selection, point dragging,
 * support point placement and tooltips. A press picks an operation mode: Shift extends the
 * selection, Ctrl toggles the item under the cursor, a press on a hovered handle starts a drag,
 * and anything else starts a rubber-band rectangle. Moves then act on that mode, and a release
 * commits the rectangle or places a support point before ResetAllSelectionElements returns to the
 * idle state. The handlers share operationMode, isInMouseSelection, mouseStartPoint,
 * selectionRectangle and activePointHandle, and feedbackLayer shows at most one of the rectangle
 * or the handle ellipse. The view model is read from DataContext on Loaded and on every
 * DataContext change, and all positions are taken relative to templateViewModel.Visual.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;


namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Provides a user control that presents sample holder template data in a visual fashion.
	/// If can be used to create new templates using the visual capabilities of the control.
	/// </summary>
	public partial class SampleHolderTemplateControl : ExtendedUserControl
	{
		/// <summary>
		/// Creates a new instance of the <c>SampleHolderTemplateControl</c> class.
		/// </summary>
		public SampleHolderTemplateControl()
		{
			InitializeComponent();

			// During a rubber-band drag outside the viewport, each mouse move restarts this timer,
			// so a scroll step is applied 100 ms after the latest such move.
			scrollTimer.Interval = TimeSpan.FromMilliseconds(100);
			scrollTimer.Tick += ScrollTimer_Tick;
		}
		#region Events

		/// <summary>
		/// Event that is triggered when the user double clicks on one of the shapes of the template.
		/// </summary>
		public event EventHandler<SampleHolderShapeDoubleClickedEventArgs> ShapeDoubleClicked;

		#endregion Events

		#region DependencyProperty definitions

		/// <summary>
		/// Defines the <see cref="IsSelectionEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsSelectionEnabledProperty =
			DependencyProperty.Register("IsSelectionEnabled", typeof(bool), typeof(SampleHolderTemplateControl),
			new UIPropertyMetadata(true, OnIsSelectionEnabledChanged));

		/// <summary>
		/// Defines the <see cref="SelectionScrollViewer"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty SelectionScrollViewerProperty =
			DependencyProperty.Register("SelectionScrollViewer", typeof(ScrollViewer), typeof(SampleHolderTemplateControl),
			new UIPropertyMetadata(null));

		#endregion DependencyProperty definitions

		#region Public interface

		/// <summary>
		/// Gets or sets the <see cref="IsSelectionEnabled"/> dependency property.
		/// </summary>
		public bool IsSelectionEnabled
		{
			get
			{
				return (bool)this.GetValue(IsSelectionEnabledProperty);
			}
			set
			{
				this.SetValue(IsSelectionEnabledProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="SelectionScrollViewer"/> dependency property.
		/// </summary>
		public ScrollViewer SelectionScrollViewer
		{
			get
			{
				return (ScrollViewer)this.GetValue(SelectionScrollViewerProperty);
			}
			set
			{
				this.SetValue(SelectionScrollViewerProperty, value);
			}
		}

		#endregion Public interface	

		#region Protected interface

		/// <summary>
		/// Responds when a mouse button is pressed.
		/// </summary>
		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseDown(e);

			// do nothing if holder is not set yet or selection is not enabled or right button pressed
			if (!IsLoaded || e.RightButton == MouseButtonState.Pressed || templateViewModel == null || !IsSelectionEnabled || operationMode == OperationMode.InteractivelyAddSupportPoint)
			{
				// A right press, a missing view model, disabled selection or a pending support
				// point placement leave the current mode untouched; in placement mode the point is
				// set on mouse up instead.
				return;
			}

			// Every accepted press drops the previous mode. isInMouseSelection becomes true again
			// only in the rubber-band branch, so a release after the other branches commits no
			// rectangle.
			operationMode = OperationMode.None;
			isInMouseSelection = false;

			// get mouse position
			Point mousePosition = e.GetPosition(templateViewModel.Visual);

			// check modifiers
			bool toggle = Keyboard.IsKeyDown(Key.LeftCtrl) | Keyboard.IsKeyDown(Key.RightCtrl);
			// Shift takes precedence when both modifiers are held, and Ctrl then makes the
			// extension a toggle.
			bool add = Keyboard.IsKeyDown(Key.LeftShift) | Keyboard.IsKeyDown(Key.RightShift);

			if (add)
			{
				// extend the current selection (objects + points)
				Rect currentSelctionShapeBounds = templateViewModel.GetSelectedShapesBounds();
				// Union grows the current selection bounds to reach the click; for example, bounds
				// (10,10,20,20) and a click at (50,5) give (10,5,40,25).
				currentSelctionShapeBounds.Union(mousePosition);
				// Shapes and support points are extended separately, each from the bounds of its
				// own current selection.
				templateViewModel.SelectShapesInRectangle(currentSelctionShapeBounds, true, toggle, true);

				Rect currentSelctionPointBounds = templateViewModel.GetSelectedSupportPointsBounds();
				currentSelctionPointBounds.Union(mousePosition);
				templateViewModel.SelectSupportPointsInRectangle(currentSelctionPointBounds, true, toggle, true);
				// Returns before the mouse is captured, so no drag follows a Shift press.
				return;
			}
			else if (toggle)
			{
				// select the item under the cursor
				Rect selectionRectangle = new Rect(mousePosition.X, mousePosition.Y, 1, 1);

				// just select elements
				SelectElementsInRectangle(selectionRectangle, true, true, false);
				// A 1x1 rectangle at the cursor toggles the item there without clearing the rest
				// of the selection. This also returns before capture.
				return;
			}
			else if (activePointHandle != null)
			{
				// select item/point only to drag it somewhere
				operationMode = OperationMode.ActivePointHandleMove;

				// if the active point handle is attached to a support point then select it
				if (activePointHandle.HandleType == PointHandleType.SupportPoint)
				{
					// activePointHandle was set by UpdateActivePointHandle while hovering.
					// Reference point handles carry no point object, so only support point handles
					// have something to select here; the selection is replaced by a collection
					// holding just this point.
					SupportPoint supportPoint = activePointHandle.PointObject as SupportPoint;
					templateViewModel.SelectedSupportPoints = new ObservableCollection<SupportPoint>() { supportPoint };
				}
			}
			else
			{
				// setup selection rectangle
				operationMode = OperationMode.Selection;
				// The anchor stays fixed for the whole drag; UpdateSelectionRectangle and
				// OnPreviewMouseUp measure against it.
				mouseStartPoint = mousePosition;
				isInMouseSelection = true;
				// The rectangle starts at zero size and is sized on each move by
				// UpdateSelectionRectangle.
				selectionRectangle = new Rectangle();
				selectionRectangle.Fill = Brushes.Gold;
				selectionRectangle.Width = 0;
				selectionRectangle.Height = 0;
				// to avoid clipping of the selection rectangle when scrolling is active
				selectionRectangle.MaxWidth = templateViewModel.Visual.Width;
				selectionRectangle.MaxHeight = templateViewModel.Visual.Height;
				// Not hit-testable, so the rectangle never intercepts the mouse over the shapes
				// below it.
				selectionRectangle.IsHitTestVisible = false;
				// Left/top alignment makes the RenderTransform offset equal to a position in
				// visual coordinates.
				selectionRectangle.HorizontalAlignment = HorizontalAlignment.Left;
				selectionRectangle.VerticalAlignment = VerticalAlignment.Top;
				selectionRectangle.Opacity = 0.5;
				selectionRectangle.Stroke = Brushes.Red;
				selectionRectangle.StrokeThickness = 100;
				// Replaces any handle ellipse that was shown during hovering.
				feedbackLayer.Content = selectionRectangle;
			}

			// capture mouse to get mouse moves and mouse up event
			Mouse.Capture(templateViewModel.Visual);
		}

		/// <summary>
		/// Responds when a mouse button is released.
		/// </summary>
		protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseUp(e);

			// do nothing if selection is not enabled
			if (!IsSelectionEnabled)
			{
				// With selection disabled, a release does not change the mode or the feedback.
				return;
			}

			// handle interactive support point drawing mode
			if (operationMode == OperationMode.InteractivelyAddSupportPoint)
			{
				// This mode is entered only from OnPreviewMouseMove after its view model check,
				// and the press was ignored, so the release alone places the point at the cursor.
				templateViewModel.AddNewSupportPoint(e.GetPosition(templateViewModel.Visual));

				// reset the command and drawing mode after setting the point (if 'keep pushed' state is not enabled)
				if (!templateViewModel.IsSupportPointDrawingModeKept)
				{
					// Clearing the drawing mode stops the next move from re-entering placement
					// mode through the default branch of OnPreviewMouseMove.
					templateViewModel.CurrentSupportPointDrawingMode = SupportPointDrawingMode.None;

					Cursor = null;
					ResetAllSelectionElements();
				}
			}
			else
			{
				// True only if the press started a rubber band. A handle drag already moved its
				// point during the moves, so nothing is selected for it here.
				if (isInMouseSelection)
				{
					// get the end position of the current mouse move operation
					Point mouseEndPosition = e.GetPosition(templateViewModel.Visual);
					double x1 = mouseStartPoint.X;
					double x2 = mouseEndPosition.X;
					double y1 = mouseStartPoint.Y;
					double y2 = mouseEndPosition.Y;
					// Normalizes the drag into a rectangle with positive size; for example, start
					// (80,40) and end (20,100) give Rect(20,40,60,60).
					Rect actualSelectionRectangle = new Rect(Math.Min(x1, x2), Math.Min(y1, y2), Math.Abs(x2 - x1), Math.Abs(y2 - y1));

					// select the elements that are in the rectangle
					SelectElementsInRectangle(actualSelectionRectangle, true, false, true);
				}

				// Always runs after a non-placement release, which also releases the capture taken
				// on mouse down.
				ResetAllSelectionElements();
			}
		}

		/// <summary>
		/// Responds when a mouse is moved over a control.
		/// </summary>
		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			base.OnPreviewMouseMove(e);

			if (!IsLoaded || templateViewModel == null)
			{
				return;
			}

			// hide tooltips
			toolTip.IsOpen = false;

			// The tooltip is closed on every move, and DisplayShapeInfo reopens it only while the
			// cursor is over a shape, so it never lingers off a shape.
			if (IsSelectionEnabled)
			{
				switch (operationMode)
				{
					case OperationMode.Selection:
						// handle current mouse position in a selection operation
						UpdateSelectionRectangle(e);
						break;

					case OperationMode.ActivePointHandleMove:
						// handle current mouse position in a handle drag operation
						UpdateActivePointHandlePosition(e);
						break;

					// Placement mode is left as soon as the view model's drawing mode is no longer
					// SingleClick, for example when the command is switched off elsewhere.
					case OperationMode.InteractivelyAddSupportPoint:
						// if mode is still pending, the user has not completed the gesture, so we keep it
						// otherwise we cancel the operation
						if (templateViewModel.CurrentSupportPointDrawingMode != SupportPointDrawingMode.SingleClick)
						{
							Cursor = null;
							ResetAllSelectionElements();
						}
						break;

					default:
						// check if in support point drawing mode
						if (templateViewModel.CurrentSupportPointDrawingMode == SupportPointDrawingMode.SingleClick)
						{
							// The switch to placement mode happens on the first move after the
							// view model enters SingleClick. The cross cursor marks that the next
							// release places a point.
							operationMode = OperationMode.InteractivelyAddSupportPoint;
							Cursor = Cursors.Cross;
						}
						else
						{
							// check if there is a shape to display info about
							DisplayShapeInfo(e);

							// check if there is an element to be modified by pulling handles
							UpdateActivePointHandle(e);
						}
						break;
				}
			}
			else
			{
				// With selection disabled only tooltips are shown. No handle becomes active, so
				// nothing can be dragged.
				DisplayShapeInfo(e);
			}
		}

		/// <inheritdoc/>
		protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
		{
			base.OnMouseDoubleClick(e);

			// The reported shape is the first entry of SelectedShapes, as left by the clicks' own
			// selection handling, rather than a hit test at the cursor.
			if (IsLoaded && templateViewModel != null && templateViewModel.SelectedShapes.Count > 0)
			{
				OnShapeDoubleClicked(templateViewModel.SelectedShapes[0]);
			}
		}

		/// <inheritdoc/>
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);

			// hide tooltips
			toolTip.IsOpen = false;

			// if current operation mode is not an interactive one, reset it
			if (IsSelectionEnabled && operationMode != OperationMode.InteractivelyAddSupportPoint)
			{
				// Leaving drops any rectangle, handle or drag and releases capture. A pending
				// support point placement is kept so the user can come back and click.
				ResetAllSelectionElements();
			}
		}

		#endregion Protected interface

		#region Private implementation

		#region Private attributes

		// view model for data presentation and logic
		private TilesSampleHolderTemplateViewModel templateViewModel;

		// flag indicating that a mouse selection is in progress
		private bool isInMouseSelection;

		// the position where the mouse was pressed (anchor for the selection rectangle)
		private Point mouseStartPoint;

		// visual representation of the current selection
		private Rectangle selectionRectangle;

		// type of operation that is performed with the mouse
		private enum OperationMode
		{
			/// <summary>
			/// None is hovering, Selection is a rubber-band drag, ActivePointHandleMove drags a
			/// reference or support point, and InteractivelyAddSupportPoint waits for a release to
			/// place a support point.
			/// </summary>
			None,
			Selection,
			ActivePointHandleMove,
			InteractivelyAddSupportPoint
		}

		// the operation that is performed with the mouse
		private OperationMode operationMode;

		// type of the reference/support point that is currently attached to the mouse cursor
		private enum PointHandleType
		{
			/// <summary>
			/// ReferencePoint handles are built with a null point object, and SupportPoint handles
			/// carry the SupportPoint being moved.
			/// </summary>
			ReferencePoint,
			SupportPoint
		}

		// helper class for handling reference/support point move operations in presentation
		private class PointHandle
		{
			#region Construction and destruction

			// create a new point handle that can be associated with an item --either reference
			// point or a support point
			public PointHandle(double x, double y, double radius, PointHandleType handleType, object pointObject)
			{
				// A new handle is built on every hover move that finds a point, so each instance
				// lives only until the next move or reset.
				this.radius = radius;
				this.handleType = handleType;
				this.pointObject = pointObject;

				// create the shape that will be utilized; note that the aligmnent is set on
				// left/top to be able to use RenderTransform instead of Margin (for performance reasons)
				handleShape = new Ellipse();
				handleShape.Fill = Brushes.Yellow;
				handleShape.Opacity = 0.6;
				handleShape.Width = radius * 2;
				handleShape.Height = radius * 2;
				handleShape.HorizontalAlignment = HorizontalAlignment.Left;
				handleShape.VerticalAlignment = VerticalAlignment.Top;
				// Not hit-testable, so the mouse still reaches the template visual under the
				// handle.
				handleShape.IsHitTestVisible = false;

				// set position
				this.SetPosition(x, y);
			}

			#endregion Construction and destruction

			#region Public interface

			// visual result of this handling
			public Ellipse HandleShape
			{
				get
				{
					return handleShape;
				}
			}

			// type of point handle
			public PointHandleType HandleType
			{
				get
				{
					return handleType;
				}
			}

			// point object that is moved if handles are used
			public object PointObject
			{
				get
				{
					return pointObject;
				}
			}

			// set new position (in absolute coordinates)
			public void SetPosition(double x, double y)
			{
				// Shifts the ellipse by its radius so its center sits on (x,y); for example,
				// (100,50) with radius 7 puts the top-left corner at (93,43) with a size of 14.
				handleShape.RenderTransform = new TranslateTransform(x - radius, y - radius);
			}

			#endregion Public interface

			#region Private attributes

			// visual representation
			private Ellipse handleShape;
			// radius of the active circle
			private double radius;
			// type of the point handle
			private PointHandleType handleType;
			// hold information of the source point object
			private object pointObject;
			#endregion Private attributes
		}

		// information about the active point handle (if any)
		private PointHandle activePointHandle;

		// relative offset of the horizontal scroll area, used on automatic scrolling
		private double scrollHorizontalOffset;
		// relative offset of the vertical scroll area, used on automatic scrolling
		private double scrollVerticalOffset;

		// tooltip for showing minimal information about shapes
		private ToolTip toolTip = new ToolTip();

		// resource strings for shape filling information
		private static string tileRegionFilledInfo = Localizer.Instance.GetString("SampleHolderTemplateControl_TileRegionFilledInfo", "Filled with a tile region");
		/// <summary>
		/// These static strings are fetched once, when the type is initialized, and are shared by
		/// all instances.
		/// </summary>
		private static string singleTileRegionFilledInfo = Localizer.Instance.GetString("SampleHolderTemplateControl_SingleTileRegionFilledInfo", "Filled with positions");
		private static string bothFilledInfo = Localizer.Instance.GetString("SampleHolderTemplateControl_BothFilledInfo", "Filled with a tile region and positions");
		private static string shapeString = Localizer.Instance.GetString("SampleHolderTemplateControl_ShapeString", "Container");

		/// <summary>
		/// Created with the control, so it ticks on that control's dispatcher thread and may touch
		/// the ScrollViewer directly.
		/// </summary>
		private DispatcherTimer scrollTimer = new DispatcherTimer();

		#endregion Private attributes

		#region Private methods/events

		#region Dependency property callbacks

		// responds to changes of the IsSelectionEnabled property
		private static void OnIsSelectionEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			bool newIsEnabledValue = (bool)e.NewValue;

			SampleHolderTemplateControl templateControl = sender as SampleHolderTemplateControl;

			if (!newIsEnabledValue)
			{
				// Disabling clears both shape and support point selection in the view model;
				// enabling leaves the selection unchanged.
				templateControl.ClearSelection();
			}
		}

		#endregion Dependency property callbacks

		#region Control callbacks

		// responds to the loading of the control
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// get the view model
			templateViewModel = this.DataContext as TilesSampleHolderTemplateViewModel;

			// register to data context changes
			this.DataContextChanged -= this.OnDataContextChanged;
			// Removing before adding keeps a single subscription when Loaded fires again after the
			// control is reattached.
			this.DataContextChanged += this.OnDataContextChanged;
		}

		// responds to the unloading of the control
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// unregister data context changed callback
			this.DataContextChanged -= this.OnDataContextChanged;
		}

		// responds to the data context changed event of the control
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// A data context of another type sets the view model to null, and the null checks in
			// the mouse handlers then disable interaction.
			templateViewModel = this.DataContext as TilesSampleHolderTemplateViewModel;
		}

		#endregion Control callbacks

		// responds to the ShapeDoubleClicked event
		private void OnShapeDoubleClicked(SampleHolderShape clickedShape)
		{
			// synthesize new event arguments object and fire the event if needed
			EventHandler<SampleHolderShapeDoubleClickedEventArgs> eh = this.ShapeDoubleClicked;

			// The handler list is copied into a local first, so it cannot become null between the
			// check and the call.
			if (eh != null)
			{
				eh(this, new SampleHolderShapeDoubleClickedEventArgs(clickedShape));
			}
		}

		// update the selection rectangle according to mouse moves
		private void UpdateSelectionRectangle(MouseEventArgs e)
		{
			if (selectionRectangle == null)
			{
				// Guards against moves that arrive after a reset cleared the rectangle.
				return;
			}

			// Scrolling is scheduled first. The position below is taken relative to the visual, so
			// it stays in content coordinates even after the view has scrolled.
			HandleAutomaticScrolling(e);

			// get the mouse position
			Point end = e.GetPosition(templateViewModel.Visual);
			double x1 = mouseStartPoint.X;
			double x2 = end.X;
			double y1 = mouseStartPoint.Y;
			double y2 = end.Y;

			// get the corrected bounds of the rectangle (if the mouse is moved left/up of the start position)
			double width = 0;
			double height = 0;
			double relativeOffsetX = 0;
			double relativeOffsetY = 0;

			if (x1 < x2)
			{
				width = x2 - x1;
				// Dragging rightwards keeps the left edge on the anchor.
				relativeOffsetX = x1;
			}
			else
			{
				width = x1 - x2;
				// Dragging leftwards puts the left edge at the cursor, but never more than
				// MaxWidth left of the anchor, so the size-capped rectangle stays attached to the
				// anchor. For example, anchor 500, cursor -100 and MaxWidth 400 give width 600
				// (drawn as 400) and offset max(-100,100)=100, so the rectangle spans 100 to 500.
				relativeOffsetX = Math.Max(x2, x1 - selectionRectangle.MaxWidth);
			}

			if (y1 < y2)
			{
				height = y2 - y1;
				relativeOffsetY = y1;
			}
			else
			{
				height = y1 - y2;
				// The same rule applies vertically, using MaxHeight.
				relativeOffsetY = Math.Max(y2, y1 - selectionRectangle.MaxHeight);
			}

			// set new visual properties
			selectionRectangle.Width = width;
			selectionRectangle.Height = height;
			selectionRectangle.RenderTransform = new TranslateTransform(relativeOffsetX, relativeOffsetY);
		}

		// display a tooltip with shape supported content
		private void DisplayShapeInfo(MouseEventArgs e)
		{
			// get mouse position
			Point mousePosition = e.GetPosition(templateViewModel.Visual);

			// choose shape to display info about
			SampleHolderShape shape = templateViewModel.GetFirstIntersectingShape(mousePosition);

			// When no shape is hit, the tooltip stays closed, as the caller already closed it.
			if (shape != null)
			{
				// setup the tooltip and show it
				toolTip.IsOpen = true;
				toolTip.Content = GetShapeInfo(shape);

				// The shared tooltip is attached to the visual only once; after that only its
				// content changes.
				if (templateViewModel.Visual.ToolTip == null)
				{
					templateViewModel.Visual.ToolTip = toolTip;
				}
			}
		}

		// build shape info for the given shape
		private string GetShapeInfo(SampleHolderShape shape)
		{
			// check shape experiment modes
			bool isShapeTileRegionFilled = false;
			bool isShapeSingleTileRegionFilled = false;
			bool isShapeFilled = false;

			// A mode counts only when the shape has that flag set and the view model enables that
			// kind of fill.
			if ((shape.ExperimentModes & SampleHolderShapeExperimentModes.TileRegion) == SampleHolderShapeExperimentModes.TileRegion && templateViewModel.IsTileRegionFillEnabled)
			{
				isShapeTileRegionFilled = true;
			}

			if ((shape.ExperimentModes & SampleHolderShapeExperimentModes.SingleTileRegion) == SampleHolderShapeExperimentModes.SingleTileRegion && templateViewModel.IsSingleTileRegionFillEnabled)
			{
				isShapeSingleTileRegionFilled = true;
			}

			// Both modes together select the combined text. With the default texts, a shape with
			// both flags set and both fills enabled reads "Container <Name>: Filled with a tile
			// region and positions".
			isShapeFilled = isShapeTileRegionFilled && isShapeSingleTileRegionFilled;

			// select description string for shape filling, if any
			string filledInfo = string.Empty;

			if (isShapeFilled)
			{
				filledInfo = bothFilledInfo;
			}
			else if (isShapeTileRegionFilled)
			{
				filledInfo = tileRegionFilledInfo;
			}
			else if (isShapeSingleTileRegionFilled)
			{
				filledInfo = singleTileRegionFilledInfo;
			}

			// build string
			StringBuilder str = new StringBuilder();
			str.Append(shapeString);
			str.Append(" ");
			str.Append(shape.Name);

			// Without any fill information the text is just the prefix and the shape name.
			if (filledInfo.Length > 0)
			{
				str.Append(": ");
				str.Append(filledInfo);
			}

			return str.ToString();
		}

		// update active point handle according to the mouse cursor position
		private void UpdateActivePointHandle(MouseEventArgs e)
		{
			// determine which point handle is the one that should be activated (i.e.
			// if cursor is over the point)
			PointHandle pointHandle = null;
			// The reference point is tested first, so it wins when it overlaps a support point. An
			// invisible or protected reference point never gets a handle.
			Point mousePosition = e.GetPosition(templateViewModel.Visual);

			// active the reference point handle
			if (templateViewModel.IsReferencePointVisible && !templateViewModel.IsReferencePointProtected &&
				templateViewModel.IntersectsReferencePoint(mousePosition))
			{
				// synthesize a point handle for reference point
				Point position = templateViewModel.GetReferencePointPosition();
				// The handle is drawn at 70% of the rendered radius; for example, a render radius
				// of 10 gives an ellipse 14 units wide.
				double handleRadius = templateViewModel.ReferencePointRenderRadius * 0.7;
				pointHandle = new PointHandle(position.X, position.Y, handleRadius, PointHandleType.ReferencePoint, null);
			}
			// check if a support point is in reach
			else if (templateViewModel.IsSupportPointsModificationEnabled)
			{
				// Only support points with an empty TemplateShapeId can be dragged, and the first
				// hit in template order is taken.
				foreach (SupportPoint supportPoint in templateViewModel.Template.SupportPoints)
				{
					if (String.IsNullOrEmpty(supportPoint.TemplateShapeId) && templateViewModel.IntersectsSupportPoint(mousePosition, supportPoint))
					{
						// synthesize a point handle for support point 
						Point position = templateViewModel.GetSupportPointPosition(supportPoint);
						double handleRadius = templateViewModel.SupportPointRenderRadius * 0.7;
						pointHandle = new PointHandle(position.X, position.Y, handleRadius, PointHandleType.SupportPoint, supportPoint);
						break;
					}
				}
			}

			// check if there is something to be shown
			if (pointHandle != null)
			{
				// set the found point as active
				activePointHandle = pointHandle;
				// The handle stays active until a move finds no point or the state is reset, and
				// the next press uses it to start a drag.
				feedbackLayer.Content = pointHandle.HandleShape;
			}
			else
			{
				// With no handle, the next plain press starts a rubber band instead of a drag.
				activePointHandle = null;
				feedbackLayer.Content = null;
			}
		}

		// update the position of the active point handle, if any
		private void UpdateActivePointHandlePosition(MouseEventArgs e)
		{
			// update active point position according to the mouse cursor position and set
			// the visuals to match the point
			Point newPosition = new Point();

			switch (activePointHandle.HandleType)
			{
				case PointHandleType.ReferencePoint:
					// The handle is placed at the position the view model reports after the
					// update, which need not equal the raw cursor position.
					newPosition = UpdateReferencePointPosition(e);
					break;
				case PointHandleType.SupportPoint:
					newPosition = UpdateSupportPointPosition(e, activePointHandle.PointObject as SupportPoint);
					break;
				default:
					break;
			}

			// accomodate visual
			activePointHandle.SetPosition(newPosition.X, newPosition.Y);
		}

		/// <summary>
		/// Sets the visuals of the point handle to match the reference point.
		/// </summary>
		/// <param name="e">Mouse event information.</param>
		/// <returns>New position of the reference point.</returns>
		private Point UpdateReferencePointPosition(MouseEventArgs e)
		{
			templateViewModel.UpdateReferencePointPosition(e.GetPosition(templateViewModel.Visual));

			return templateViewModel.GetReferencePointPosition();
		}

		/// <summary>
		/// Sets the visuals of the point handle to match the support point.
		/// </summary>
		/// <param name="e">Mouse event information.</param>
		/// <param name="supportPoint">The support point information object to be used.</param>
		/// <returns>New position of the support point.</returns>
		private Point UpdateSupportPointPosition(MouseEventArgs e, SupportPoint supportPoint)
		{
			templateViewModel.UpdateSupportPointPosition(e.GetPosition(templateViewModel.Visual), supportPoint);

			return templateViewModel.GetSupportPointPosition(supportPoint);
		}

		// reset current selection
		private void ClearSelection()
		{
			// The property callback can run before Loaded has set the view model, hence the null
			// check.
			if (templateViewModel != null)
			{
				templateViewModel.ClearSelectedShapes();
				templateViewModel.ClearSelectedSupportPoints();
			}
		}

		// perform the selection against the in-control defined selection (list of selected elements)
		// according to the specified selection rectangle
		private void SelectElementsInRectangle(Rect rectangle, bool select, bool toggle, bool clearCurrentSelection)
		{
			// The same rectangle and flags are applied to shapes and support points alike.
			templateViewModel.SelectShapesInRectangle(rectangle, select, toggle, clearCurrentSelection);
			templateViewModel.SelectSupportPointsInRectangle(rectangle, select, toggle, clearCurrentSelection);
		}

		// after each operation assumes a clean state
		private void ResetAllSelectionElements()
		{
			// Returns to the idle state. It is called after a release, on mouse leave, and when
			// support point placement ends or is cancelled, and it releases the capture taken on
			// press.
			Mouse.Capture(null);
			isInMouseSelection = false;
			operationMode = OperationMode.None;
			feedbackLayer.Content = null;
			selectionRectangle = null;
			activePointHandle = null;
		}

		#region Automatic scrolling

		/// <summary>
		/// Called on each rubber-band move; it computes target scroll offsets for a cursor outside
		/// the viewport and leaves the scrolling itself to the timer.
		/// </summary>
		private void HandleAutomaticScrolling(MouseEventArgs e)
		{
			// get the associated scrollviewer
			ScrollViewer sv = SelectionScrollViewer;

			if (sv == null)
			{
				// Without an assigned ScrollViewer there is no automatic scrolling.
				return;
			}

			// Measured relative to the ScrollViewer, so negative values mean left of or above the
			// viewport.
			Point mousePosition = e.GetPosition(sv);

			// check horizontal direction
			scrollHorizontalOffset = 0;

			if (mousePosition.X < 0)
			{
				// For example, offset 200 and cursor X -30 give a target of 170.
				scrollHorizontalOffset = sv.HorizontalOffset + mousePosition.X;
			}
			else if (mousePosition.X > sv.ViewportWidth && sv.HorizontalOffset < sv.ExtentWidth - sv.ViewportWidth)
			{
				// This applies only when the view is not already at the right end; for example,
				// offset 200, viewport 500 and cursor X 540 give 240.
				scrollHorizontalOffset = sv.HorizontalOffset + (mousePosition.X - sv.ViewportWidth);
			}

			// check vertical direction
			scrollVerticalOffset = 0;

			if (mousePosition.Y < 0)
			{
				// The vertical target is computed the same way as the horizontal one.
				scrollVerticalOffset = sv.VerticalOffset + mousePosition.Y;
			}
			else if (mousePosition.Y > sv.ViewportHeight && sv.VerticalOffset < sv.ExtentHeight - sv.ViewportHeight)
			{
				scrollVerticalOffset = sv.VerticalOffset + (mousePosition.Y - sv.ViewportHeight);
			}

			// trigger operation
			scrollTimer.Stop();

			// Only positive targets schedule a scroll; a target of zero or below, such as offset
			// 20 with cursor X -30, schedules nothing.
			if (scrollHorizontalOffset > 0 || scrollVerticalOffset > 0)
			{
				// After Stop the timer is never enabled, so it restarts on every move, and the
				// tick comes 100 ms after the latest move.
				if (!scrollTimer.IsEnabled)
				{
					scrollTimer.Start();
				}
			}

		}

		private void ScrollTimer_Tick(object sender, EventArgs e)
		{
			// Each tick performs one scroll step and stops the timer; further steps need further
			// mouse moves.
			scrollTimer.Stop();

			// get the associated scrollviewer
			ScrollViewer sv = SelectionScrollViewer;

			// operate scrolling
			if (scrollHorizontalOffset > 0)
			{
				sv.ScrollToHorizontalOffset(scrollHorizontalOffset);
			}

			if (scrollVerticalOffset > 0)
			{
				sv.ScrollToVerticalOffset(scrollVerticalOffset);
			}
		}

		#endregion Automatic scrolling
		#endregion Private methods/events
		#endregion Private implementation
	}

	/// <summary>
	/// Provides data for the ShapeDoubleClicked event.
	/// </summary>
	public class SampleHolderShapeDoubleClickedEventArgs : EventArgs
	{
		/// <summary>
		/// Instantiates a new instance of the SampleHolderShapeDoubleClickedEventArgs class.
		/// </summary>
		public SampleHolderShapeDoubleClickedEventArgs(SampleHolderShape clickedShape)
		{
			this.ClickedShape = clickedShape;
		}

		/// <summary>
		/// Gets the shape that has been double clicked.
		/// </summary>
		public SampleHolderShape ClickedShape { get; private set; }
	}
}
