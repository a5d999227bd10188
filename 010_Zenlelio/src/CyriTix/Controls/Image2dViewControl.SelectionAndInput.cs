/*
 * Connects the image viewer's mouse and keyboard events to zooming, panning, pixel readout and
 * overlay shape editing. Shape state is reached by walking the visual tree. Each layer item's
 * container holds a layer control. Inside it, the first items host lists element containers, and
 * each container's first child is an IGraphicElementHost. Selection, viewport and render scale are
 * read from or pushed to those hosts. Polygon cut, split and merge take the overlay's selected
 * elements, let GeometryHelper build replacements, copy render properties onto them and swap them
 * in through the overlay command. Key down and key up share the keyPressed flags, copyReady and
 * the current GraphicManipulator, which key down recreates when the selection changes.
 */
using System;
using HandleContext = Zenlelio.Micro.Graphics.GraphicElement.HandleContext;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Graphics;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.ViewModels;

namespace CyriTix.Controls {
	/// <summary>
	///     Interaction logic for Image2dViewControl.xaml
	/// </summary>
	public partial class Image2dViewControl: ViewControl {
		/// <summary>
		/// Builds a fresh collection from the hosts' IsSelected flags and assigns it to the
		/// overlay, so the overlay selection becomes exactly what the hosts report.
		/// </summary>
		private void SynchronizeSelectedElementsFromGUI() {
			var selected = new GraphicElementCollection();

			SynchronizeSelectedElementsFromLayersControl(this.layersControl, selected);

			this.InternalViewer.Overlay.SelectedElements = selected;
		}

		/// <summary>
		/// Collects selected elements across all layers into the shared collection: for each layer
		/// container it finds the nested elements control and adds its selected elements.
		/// </summary>
		private void SynchronizeSelectedElementsFromLayersControl(ItemsControl layersControl, GraphicElementCollection collection) {
			if (layersControl == null)
				return;

			foreach (GraphicLayer layer in layersControl.Items) {
				var graphicLayerControl = this.GetGraphicLayerControl(layer);

				if (graphicLayerControl != null)
					SynchronizeSelectedElementsFromElementsControl(this.FindFirstGraphicElementsControl(graphicLayerControl), collection);
			}
		}

		/// <summary>
		/// Adds the content of every host whose IsSelected is set, and the Contains check keeps an
		/// element from being added twice. Items whose container has not been generated yet give
		/// null from ContainerFromItem and are skipped.
		/// </summary>
		private static void SynchronizeSelectedElementsFromElementsControl(ItemsControl elementsControl, GraphicElementCollection graphicElementCollection) {
			if (elementsControl == null)
				return;

			foreach (GraphicElement gElement in elementsControl.Items) {
				var frameworkElement = elementsControl.ItemContainerGenerator.ContainerFromItem(gElement) as FrameworkElement;

				if (frameworkElement != null && VisualTreeHelper.GetChildrenCount(frameworkElement) > 0) {
					// The host must be the first visual child of the item container; any other
					// layout gives null here and the item is skipped.
					var ghost = VisualTreeHelper.GetChild(frameworkElement, 0) as IGraphicElementHost;

					if (ghost != null && ghost.IsSelected && !graphicElementCollection.Contains(ghost.Content as GraphicElement))
						graphicElementCollection.Add(ghost.Content as GraphicElement);
				}
			}
		}

		/// <summary>
		/// Returns the host from the first layer that has an elements control and a generated
		/// container with children for this element, or null when no layer qualifies.
		/// </summary>
		private IGraphicElementHost GetGraphicElementControl(GraphicElement graphicElement) {
			foreach (GraphicLayer layer in this.layersControl.Items) {
				var graphicLayerControl = this.GetGraphicLayerControl(layer);

				if (graphicLayerControl == null)
					continue;

				var graphicElementsControl = this.FindFirstGraphicElementsControl(graphicLayerControl);

				if (graphicElementsControl != null) {
					var frameworkElement = graphicElementsControl.ItemContainerGenerator.ContainerFromItem(graphicElement) as FrameworkElement;

					if (frameworkElement != null && VisualTreeHelper.GetChildrenCount(frameworkElement) > 0) {
						return VisualTreeHelper.GetChild(frameworkElement, 0) as IGraphicElementHost;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// The layer control is the first visual child of the layer's generated container, so this
		/// is null until that container exists and has children.
		/// </summary>
		private Control GetGraphicLayerControl(GraphicLayer layer) {
			var fElement = this.layersControl.ItemContainerGenerator.ContainerFromItem(layer) as FrameworkElement;

			if (fElement != null && VisualTreeHelper.GetChildrenCount(fElement) > 0)
				return VisualTreeHelper.GetChild(fElement, 0) as Control;

			return null;
		}

		/// <summary>
		/// A depth-first search that follows only the first FrameworkElement child at each level.
		/// That child is returned if it implements IGraphicElementItemsHost; otherwise the search
		/// continues inside it and never tries its siblings.
		/// </summary>
		private ItemsControl FindFirstGraphicElementsControl(FrameworkElement frameworkElement)
		{
			if (frameworkElement == null)
				return null;

			var count = VisualTreeHelper.GetChildrenCount(frameworkElement);

			for (var n = 0; n < count; n++) {
				var childFrameworkElement = VisualTreeHelper.GetChild(frameworkElement, n) as FrameworkElement;

				if (childFrameworkElement != null) {
					var itemsHost = childFrameworkElement as IGraphicElementItemsHost;

					if (itemsHost != null)
						return itemsHost as ItemsControl;
					else
						return this.FindFirstGraphicElementsControl(childFrameworkElement);
				}
			}

			return null;
		}

		/// <summary>
		/// Passes the new accessor's bounds, followed by the old ones when both accessors exist.
		/// When only the old accessor exists, nothing is updated.
		/// </summary>
		private void NotifyImageAccessorChangeForGraphics(ImageAccessor oldImageAccessor, ImageAccessor newImageAccessor) {
			if (this.InternalViewer != null && this.InternalViewer.Overlay != null)
			{
				if (newImageAccessor != null && oldImageAccessor != null)
				{
					var bounds = new[] { newImageAccessor.Bounds, oldImageAccessor.Bounds };

					GraphicsHelper.UpdateImageAccessorBounds(this.InternalViewer.Overlay.Layers, bounds);
				}
				else if (newImageAccessor != null)
				{
					var bounds = new[] { newImageAccessor.Bounds };

					GraphicsHelper.UpdateImageAccessorBounds(this.InternalViewer.Overlay.Layers, bounds);
				}
			}
		}

		/// <summary>
		/// Pushes the new viewport rectangle to every realized element host in every layer, using
		/// the same layer-to-host walk as the selection code.
		/// </summary>
		private void NotifyViewportChangeForGraphicLayers(Rect newViewport) {
			foreach (GraphicLayer layer in this.layersControl.Items) {
				var graphicLayerControl = this.GetGraphicLayerControl(layer);

				if (graphicLayerControl != null) {
					var graphicElementsControl = this.FindFirstGraphicElementsControl(graphicLayerControl);

					if (graphicElementsControl != null)
						NotifyViewportChangeForGraphicElementsControl(newViewport, graphicElementsControl);
				}
			}
		}

		private static void NotifyViewportChangeForGraphicElementsControl(Rect newViewport, ItemsControl graphicElementsControl) {
			foreach (var item in graphicElementsControl.Items) {
				var frameworkElement = graphicElementsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;

				if (frameworkElement != null && VisualTreeHelper.GetChildrenCount(frameworkElement) > 0) {
					var ghost = VisualTreeHelper.GetChild(frameworkElement, 0) as IGraphicElementHost;

					if (ghost != null)
						ghost.Viewport = newViewport;
				}
			}
		}

		/// <summary>
		/// Uses the same layer walk as the viewport case, but by index with a cast, so every item
		/// in layersControl must be a GraphicLayer.
		/// </summary>
		private void NotifyChangeRenderScaleForGraphicLayers(Double newScale) {
			if (this.layersControl == null)
				return;

			for (var n = 0; n < this.layersControl.Items.Count; n++) {
				var layer = (GraphicLayer)this.layersControl.Items[n];
				var container = this.GetGraphicLayerControl(layer);

				if (container != null) {
					var graphicElementsControl = this.FindFirstGraphicElementsControl(container);

					if (graphicElementsControl != null)
						NotifyChangeRenderScaleForGraphicElementsControl(newScale, graphicElementsControl);
				}
			}
		}

		private static void NotifyChangeRenderScaleForGraphicElementsControl(Double newScale, ItemsControl graphicElementsControl) {
			foreach (var item in graphicElementsControl.Items) {
				var frameworkElement = graphicElementsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;

				if (frameworkElement != null && VisualTreeHelper.GetChildrenCount(frameworkElement) > 0) {
					var control = VisualTreeHelper.GetChild(frameworkElement, 0) as IGraphicElementHost;

					// Only elements whose Visibility is Enabled receive the new scale; the others
					// keep their previous ContainerScale.
					if (control != null && (control.Content as GraphicElement).Visibility == Visibility.Visible)
						control.ContainerScale = newScale;
				}
			}
		}

		/// <summary>
		/// Replaces the current manipulator with one in Transform mode over the given elements,
		/// drawing into the temp container. A null collection leaves the existing manipulator
		/// untouched.
		/// </summary>
		private void CreateGraphicManipulator(GraphicElementCollection graphicElements, Dictionary<Int32, GraphicManipulator> activeGraphicManipulatorDir) {
			if (graphicElements != null) {
				this.GraphicManipulator = new GraphicElementsManipulator(graphicElements, activeGraphicManipulatorDir) {
					View = this.InternalViewer,
					Container = this.thisImage2dViewTempContainer,
					IsSelected = true,
					OperationMode = GraphicOperationMode.Transform
				};

				this.SetGraphicEditFlags(this.GraphicManipulator);
			}
		}

		private void CutPolygonWithReferenceShape(IList<Point> referenceShapePoints)
		{
			if (this.InternalViewer.Overlay.SelectedElements == null)
				return;

			var replacedGraphics = new GraphicElementCollection();
			var sourceGraphics = this.InternalViewer.Overlay.SelectedElements;
			var cutGraphics = new Dictionary<GraphicElement, GraphicElement>();

			// removes sourceGraphics in referenceShape circumstance, and adds them to cutGraphics
			GeometryHelper.CutPolygonWithReferenceShape(referenceShapePoints, sourceGraphics, replacedGraphics, cutGraphics);

			// Each resulting polygon takes the render properties of the source it came from.
			// Rotation is zeroed after the copy, so the copied rotation does not stay on the
			// result.
			foreach (var key in cutGraphics.Keys) {
				key.CopyRenderPropertiesFrom(cutGraphics[key]);
				key.Rotation = 0;
			}

			// The selection is swapped only when the helper produced replacements; otherwise the
			// overlay is left as it was.
			if (replacedGraphics.Count > 0)
				this.InternalViewer.Overlay.Command.ReplaceElements(sourceGraphics, replacedGraphics);
		}

		/// <summary>
		/// Follows the same flow as the cut, but uses the split helper to build the replacements.
		/// </summary>
		private void SplitPolygonWithReferenceShape(IList<Point> referenceShapePoints) {
			if (this.InternalViewer.Overlay.SelectedElements == null)
				return;

			var replacedGraphics = new GraphicElementCollection();
			var sourceGraphics = this.InternalViewer.Overlay.SelectedElements;
			var cutGraphics = new Dictionary<GraphicElement, GraphicElement>();

			// removes sourceGraphics in referenceShape circumstance, and adds them to cutGraphics
			GeometryHelper.SplitPolygonWithReferenceShape(referenceShapePoints, sourceGraphics, replacedGraphics, cutGraphics);

			foreach (var key in cutGraphics.Keys)
			{
				key.CopyRenderPropertiesFrom(cutGraphics[key]);
				key.Rotation = 0;
			}

			if (replacedGraphics.Count > 0)
				this.InternalViewer.Overlay.Command.ReplaceElements(sourceGraphics, replacedGraphics);
		}

		private void MergePolygonWithReferenceShape(IList<Point> referenceShapePoints)
		{
			if (this.InternalViewer.Overlay.SelectedElements == null)
				return;

			// When the manipulator supports merging, it performs the merge itself and the
			// overlay-level path below is skipped.
			if (this.GraphicManipulator != null && this.GraphicManipulator.IsMergeEnabled) {
				this.GraphicManipulator.MergeWithReferenceShape(referenceShapePoints);
				return;
			}

			var replacedGraphics = new GraphicElementCollection();
			var sourceGraphics = this.InternalViewer.Overlay.SelectedElements;
			var mergeGraphics = new Dictionary<GraphicElement, GraphicElementCollection>();

			// removes sourceGraphics in referenceShape circumstance, and adds them to mergeGraphics
			GeometryHelper.MergePolygonWithReferenceShape(referenceShapePoints, sourceGraphics, replacedGraphics, mergeGraphics);

			// Each key is a merged result shape, and its value holds the elements that went into
			// it.
			foreach (var key in mergeGraphics.Keys) {
				var elements = mergeGraphics[key];
				// search for the item in elements
				// which is part of the sourceGraphics
				// this is necessary to keep the z-order
				var ge = elements[0];

				// Falls back to the first element when none of the merged elements was part of the
				// selection.
				foreach (var element in elements) {
					if (sourceGraphics.Contains(element))
					{
						ge = element;
						break;
					}
				}

				key.CopyRenderPropertiesFrom(ge);
				key.Rotation = 0;
			}
			
			if (replacedGraphics.Count > 0)
				this.InternalViewer.Overlay.Command.ReplaceElements(sourceGraphics, replacedGraphics);
		}

		/// <summary>
		/// Forwards the move to the viewer, records it as a Move interaction, then refreshes the
		/// pixel readout. Nothing happens while no Viewer is set.
		/// </summary>
		private void OnMouseMoveImagePane(Object sender, MouseEventArgs e) {
			if (this.Viewer == null)     return;

			var element = this.imagePane;
			var pos = Mouse.GetPosition(element);

			this.InternalViewer.OnMouseMove(pos, e);

			// notify of mouse interaction
			this.InternalViewer.UserInteractionInfo.Set(UserInteractionMode.Move, Key.None, pos, wheelDelta: 0);

			this.UpdatePixelValueToolTip();
		}

		/// <summary>
		/// The status bar shows image coordinates: the pane position shifted by the accessor's
		/// StartX and StartY. For example, a pointer at 10.7 with StartX 100 gives 110.7, which is
		/// shown as 110.
		/// </summary>
		private void UpdatePixelValueToolTip()
		{
			var element = this.imagePane;
			var pos = Mouse.GetPosition(element);
			var imageAccessor = this.CurrentImageAccessor as ImageAccessor;

			if (imageAccessor != null)
				pos = new Point(pos.X + imageAccessor.Bounds.StartX, pos.Y + imageAccessor.Bounds.StartY);

			// Update pixel position info
			this.pixelPositionInfo.SetX(pos.X);
			this.pixelPositionInfo.SetY(pos.Y);

			if (this.statusBarPixelPositionX != null)
				this.statusBarPixelPositionX.Int32Value = (Int32)Math.Floor(this.pixelPositionInfo.X);

			if (this.statusBarPixelPositionY != null)
				this.statusBarPixelPositionY.Int32Value = (Int32)Math.Floor(this.pixelPositionInfo.Y);

			if (this.statusBarPixelValue != null && this.Viewer is Image2dViewModel) {
				// ReadPixel receives coordinates cast to Int32, which truncates toward zero; for
				// non-negative positions this matches the floored values shown.
				this.statusBarPixelValue.Value = (this.Viewer as Image2dViewModel).ReadPixel((Int32)pos.X, (Int32)pos.Y);

				// Update pixel position info
				this.pixelPositionInfo.Pixel = this.statusBarPixelValue.Value;
			}

			if (this.pixelValueToolTip != null && imageAccessor != null) {
				// The tooltip uses the position relative to the viewport, and it is hidden when
				// that point, shifted by the bounds offsets, falls outside the accessor bounds.
				pos = Mouse.GetPosition(this.viewport);

				var posWithOffsets = new Point(pos.X + imageAccessor.Bounds.StartX, pos.Y + imageAccessor.Bounds.StartY);

				if (!imageAccessor.Bounds.IntersectsWith(posWithOffsets)) {
					this.pixelValueToolTip.IsOpen = false;
					return;
				}

				this.pixelValueToolTip.IsOpen = true;
				// The offset is divided by the zoom, so at zoom 2 the tooltip sits 2.5 units right
				// of and below the pointer.
				this.pixelValueToolTip.HorizontalOffset = pos.X + (5.0 / this.InternalViewer.Zoom);
				this.pixelValueToolTip.VerticalOffset = pos.Y + (5.0 / this.InternalViewer.Zoom);
			}
		}

		/// <summary>
		/// Each wheel event multiplies or divides the current Zoom by 1.25: zoom 2 becomes 2.5 on a
		/// positive delta and 1.6 otherwise, and a zero delta counts as zooming out.
		/// </summary>
		private void OnPreviewMouseWheelImagePane(Object sender, MouseWheelEventArgs e) {
			var mousePos = e.GetPosition(this.imagePane);

			// notify of mouse interaction
			this.InternalViewer.UserInteractionInfo.Set(UserInteractionMode.Wheel, Key.None, mousePos, e.Delta);

			var zoomFactor = 1.0;
			var aspectRatio = (Double)this.Zoom;

			if (e.Delta > 0)
				zoomFactor = aspectRatio * 1.25;
			else
				zoomFactor = aspectRatio / 1.25;

			try {
				// The reference point is set only while the zoom is assigned and is cleared in
				// finally even if the setter throws, so it applies only to this wheel zoom.
				this.mouseWheelZoomReferencePoint = e.GetPosition(this.thisImage2dViewScrollViewer);
				
				if (this.InternalViewer != null)
					this.InternalViewer.Zoom = zoomFactor;
				else
					this.Zoom = zoomFactor;
			} finally {
				this.mouseWheelZoomReferencePoint = null;
			}

			// Marking the event handled keeps the scroll viewer from also scrolling on the same
			// wheel event.
			e.Handled = true;
		}

		/// <summary>
		/// Requests a viewport refresh after a scroll. The refresh is skipped when both the event's
		/// ExtentHeight and ExtentWidth differ from the scroll viewer's current values.
		/// </summary>
		private void OnScrollChanged(Object sender, ScrollChangedEventArgs e)
		{
			// If the extents have changed, ignore viewport request
			var isExtentChanged = (sender as ScrollViewer).ExtentHeight != e.ExtentHeight && (sender as ScrollViewer).ExtentWidth != e.ExtentWidth;

			if (isExtentChanged)
				return;

			this.RequestViewportRefresh();
		}

		/// <summary>
		/// Order matters here. The viewer gets the key first and can consume it, and a focused
		/// TextBox gets keys unhandled. After that, Escape cancels the current modes, the
		/// manipulator is refreshed and notified, and finally navigation and modifier keys are
		/// processed and the cursor is updated.
		/// </summary>
		private void OnPreviewKeyDown(Object sender, KeyEventArgs e) {
			var viewer = this.InternalViewer;

			if (viewer == null)    return;

			var element = this.imagePane;
			var pos = Mouse.GetPosition(element);

			viewer.OnKeyDown(pos, e);
			if (e.Handled)      return;

			var fe = Keyboard.FocusedElement;

			if (fe is TextBox) {
				e.Handled = false;
				return;
			}

			var key = (e.Key == Key.System) ? e.SystemKey : e.Key;

			// notify of mouse interaction
			viewer.UserInteractionInfo.Set(UserInteractionMode.KeyDown, key, pos, wheelDelta: 0);

			// Escape while the border holds mouse capture ends a rubber-band drag: it releases
			// capture and removes both rectangles from the fixed layer.
			if (key == Key.Escape && Mouse.Captured == this.thisImage2dViewBorder) {
				Mouse.Capture(null);

				viewer.Overlay.RemoveElementFromFixedLayer(this.zoomRectangle);
				viewer.Overlay.RemoveElementFromFixedLayer(this.selectionRectangle);
			}

			// clear the overlay list if visible
			if ((key == Key.Escape) && viewer.IsOverlayFormatChooserVisible)
				viewer.IsOverlayFormatChooserVisible = false;

			if ((key == Key.Escape) && viewer.Overlay.IsShapeSelectionKept && this.currentGraphicElement == null) {
				// clear the object insert flag if in insert mode without drawing already started
				viewer.Overlay.IsShapeSelectionKept = false;
				viewer.Overlay.NextNewShapeCategory = null;
			}

			// leave region of interest mode by pressing ESC
			if (key == Key.Escape &&
			    (viewer.OperationMode == ViewOperationModes.RegionOfInterest || viewer.OperationMode == ViewOperationModes.PathOfInterest || viewer.OperationMode ==ViewOperationModes.CuttingArrow)) {
				// Leaving these modes returns to Edit and pushes the overlay selection back to the
				// GUI.
				viewer.OperationMode = ViewOperationModes.Edit;
				this.SynchronizeGUIWithSelectedElements();
			}

			GraphicElementCollection previousElements = null;
			var gElementManipulator = this.GraphicManipulator as GraphicElementsManipulator;
			
			if (gElementManipulator != null)
				previousElements = gElementManipulator.Elements;

			// A new manipulator is built when something is selected and either none exists yet or
			// its element count differs from the selection count.
			if (viewer.Overlay.SelectedElements != null && viewer.Overlay.SelectedElements.Count > 0 &&
			    (this.GraphicManipulator == null ||
			     (previousElements != null && previousElements.Count != viewer.Overlay.SelectedElements.Count)))
				this.CreateGraphicManipulator(viewer.Overlay.SelectedElements, viewer.Overlay.ActiveGraphicManipulatorDictionary);

			// notify core only the mode is set to transform
			if (this.GraphicManipulator != null)
				this.GraphicManipulator.OnKeyDown(e);

			// keyboard navigation
			switch (key) {
				// move
				case Key.Left:
					// Arrow keys pan by 80% of the viewport, so 20% stays visible. For example, a
					// left edge of 100 with width 500 moves to -300 on Left and to 500 on Right.
					viewer.ViewportOrigin = new Point(viewer.Viewport.Left - (0.8 * viewer.Viewport.Width),
					                                 viewer.Viewport.Top);
					e.Handled = true;
					break;
				case Key.Right:
					viewer.ViewportOrigin = new Point(viewer.Viewport.Left + (0.8 * viewer.Viewport.Width),
					                                 viewer.Viewport.Top);
					e.Handled = true;
					break;
				case Key.Up:
					viewer.ViewportOrigin = new Point(viewer.Viewport.Left,
					                                 viewer.Viewport.Top - (0.8 * viewer.Viewport.Height));
					e.Handled = true;
					break;
				case Key.Down:
					viewer.ViewportOrigin = new Point(viewer.Viewport.Left,
					                                 viewer.Viewport.Top + (0.8 * viewer.Viewport.Height));
					e.Handled = true;
					break;

				// zoom
				case Key.Subtract:
				// The zoom keys call the viewer but leave e.Handled unchanged.
				case Key.OemMinus:
					viewer.DecreaseZoom();
					break;
				case Key.Add:
				case Key.OemPlus:
					viewer.IncreaseZoom();
					break;

				// copy
				case Key.LeftCtrl:
				case Key.RightCtrl:
					this.keyPressed |= KeyFlag.Ctrl;

					// Ctrl arms copying only while the pointer is over an internal handle of a
					// selected control; key up clears copyReady again.
					if (this.hitGraphicControl != null && this.hitGraphicControl.IsSelected &&
					    this.hitHandle != null && (HandleContext)this.hitHandle.OwnerContext == HandleContext.Internal)
						this.copyReady = true;

					break;

				// no interaction
				case Key.LeftAlt:
				case Key.RightAlt:
					this.keyPressed |= KeyFlag.Alt;
					e.Handled = true;

					break;

				// constrained move
				case Key.LeftShift:
				case Key.RightShift:
					// dont need to notify about the second shift key
					if ((this.keyPressed & KeyFlag.Shift) == KeyFlag.Shift)
						break;

					this.keyPressed |= KeyFlag.Shift;

					// In Move mode, resetting the direction and replaying a move at the drag start
					// point makes the manipulator apply the constraint immediately.
					if (viewer.OperationMode == ViewOperationModes.Move) {
						this.GraphicManipulator.ResetMoveDirection();
						this.GraphicManipulator.OnMouseMove(this.currentDragStartPoint, null);
					}
					break;
			}

			this.Cursor = this.GetActiveCursor();
		}

		/// <summary>
		/// The view model's OnKeyUp runs only when the internal viewer is an ImageViewModel. The interaction is
		/// recorded with the raw e.Key, while the switch uses the key resolved from SystemKey.
		/// </summary>
		private void OnPreviewKeyUp(Object sender, KeyEventArgs e)
		{
			var key = (e.Key == Key.System) ? e.SystemKey : e.Key;
			var element = this.imagePane;
			var pos = Mouse.GetPosition(element);
			var imageViewModel = this.InternalViewer as ImageViewModel;

			if (imageViewModel != null)
			{
				imageViewModel.OnKeyUp(pos, e);
			    if (e.Handled)          return;
			}

			// notify of mouse interaction
			this.InternalViewer.UserInteractionInfo.Set(UserInteractionMode.KeyUp, e.Key, pos, wheelDelta: 0);

			if (this.GraphicManipulator != null)
				this.GraphicManipulator.OnKeyUp(e);

			switch (key) {
				// copy
				case Key.LeftCtrl:
				case Key.RightCtrl:
					// Clearing the bit undoes the OR from key down, and releasing Ctrl also
					// cancels a pending copy.
					this.keyPressed &= ~KeyFlag.Ctrl;
					this.copyReady = false;
					break;

				// no interaction
				case Key.LeftAlt:
				case Key.RightAlt:
					this.keyPressed &= ~KeyFlag.Alt;
					break;

				// constrained move
				case Key.LeftShift:
				case Key.RightShift:
					this.keyPressed &= ~KeyFlag.Shift;
					break;
			}

            // The cursor is recomputed after the modifier flags change, so it reflects the keys
            // still held.
            this.Cursor = this.GetActiveCursor();
		}
	}
}
