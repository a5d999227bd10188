/*
 * Turns a mouse press on the 2D image view into the action of the current operation mode.
 * OnMouseDown lets the internal viewer handle the press first, records it and takes focus, then
 * converts the position to layers-control coordinates, snapped to the pixel centre when
 * PixelDrawing is on, and dispatches on the mode: temporary pan for the middle button, zoom
 * rectangle, shape drawing, point editing, or forwarding to the graphic manipulator. In Pixel
 * mode, and in Pan mode when an option allows it, OnMouseDownSelection picks overlay graphics by
 * plain, Ctrl or Shift click, rebuilds the manipulator when needed and hit-tests a handle, or
 * starts a selection rectangle on empty space. Fields such as hitGraphicControl, hitHandle,
 * currentDragStartPoint and GraphicManipulator persist between presses, so the EditPoints branch
 * relies on handles found by an earlier selection press.
 */
using System;
using Options = Zenlelio.Micro.Options;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Annotations;
using Zenlelio.Micro.Graphics;
using Microsoft.Win32;

using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Controls;
using CyriTix.ViewModels;
using CyriTix.View;
using Zenlelio.Micro.ViewModels;

namespace CyriTix.Controls
{
    /// <summary>
    /// Control for displaying graphic elements
    /// </summary>
    public partial class Image2dViewControl : ViewControl
    {
        #region Private methods

        /// <summary>
        /// Callback when the mouse is down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
			// The internal viewer sees the press first, in image-pane coordinates; if it marks the
			// event handled, no mode-specific work happens.
			Point position = e.GetPosition(imagePane);
			InternalViewer.OnMouseDown(position, e);
            if (e.Handled)
            {
                return;
            }

			// Records the press with no key and a zero final argument, before any of the early
			// returns below.
			InternalViewer.UserInteractionInfo.Set(UserInteractionMode.MouseDown, Key.None, position, 0);

			// test if manipulator has focus
            if (this.GraphicManipulator != null && this.GraphicManipulator.IsFocused == true)
            {
                return;
            }

            // Focus is taken only when the manipulator does not hold it, so a focused manipulator
            // keeps its keyboard input.
            this.Focus();


            // if right button pressed, forward to the ContextMenu, except in DrawRectangle, Pixel or EditPoints mode
            if (e.RightButton == MouseButtonState.Pressed && (this.InternalViewer.OperationMode != ViewOperationModes.DrawRectangle) &&
                (this.InternalViewer.OperationMode != ViewOperationModes.Pixel) &&
                (this.InternalViewer.OperationMode != ViewOperationModes.EditPoints))
            {
                // Returning here skips the mouse capture at the end, which leaves the right-button
                // press free to open the context menu. DrawRectangle, Pixel and EditPoints still
                // use right presses themselves.
                return;
            }

            Point pt = e.GetPosition(this.layersControl);
            // Snaps to the centre of the pixel under the pointer, e.g. (12.7, 3.2) becomes (12.5,
            // 3.5); when PixelDrawing is off, the raw point is used.
            Point pixelCenterPos = new Point(Math.Floor(pt.X) + 0.5, Math.Floor(pt.Y) + 0.5);
            if (!this.PixelDrawing)
            {
                pixelCenterPos = pt;
            }

            // manage global translation, the global translation is active only when pressing down the mouse wheel
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                // A middle press always pans, whatever the mode: the current mode is saved in
                // previousModeForTemporaryPan and Pan is set with the mouse captured. The early
                // return skips the mode switch below.
                currentDragStartPoint = pt;
                temporaryPan = true;
                previousModeForTemporaryPan = InternalViewer.OperationMode;
                InternalViewer.OperationMode = ViewOperationModes.Pan;
                Mouse.Capture(this.thisImage2dViewBorder);
                e.Handled = false;
                this.Cursor = GetActiveCursor();
                return;
            }

            // select the operation to do 
            switch (this.InternalViewer.OperationMode)
            {
                #region PixelInfoUnderMouse
                /////////////////////////////////
                // DisplayPixelInfoUnderMouse
                /////////////////////////////////
                case ViewOperationModes.PixelInfoUnderMouse:
                    // Stores the pixel information already held in pixelPositionInfo as the picked
                    // pixel, except when its Pixel value is a string.
                    if (!(pixelPositionInfo.Pixel is string))
					    InternalViewer.PickedPixelInfo = pixelPositionInfo;
                    break;
                #endregion
                #region RectangleZoom
                /////////////////////////////////
                // RectangleZoom
                /////////////////////////////////
                case ViewOperationModes.RectangleZoom:
                    // Only one zoom rectangle exists at a time: the previous one is removed from
                    // the fixed layer before a new zero-size one is anchored at the press point.
                    // Flagging it as not affecting document saving keeps this helper graphic from
                    // marking the document changed.
                    InternalViewer.Overlay.RemoveElementFromFixedLayer(zoomRectangle);
                    zoomRectangle = new RectangleGraphics();
                    zoomRectangle.DoesModificationAffectDocumentSaving = false;
                    selectionStartPoint = pt;
                    zoomRectangle.Stroke = Brushes.Blue;
                    zoomRectangle.StrokeThickness = 0; // ms dependency property value is in 3D
                    zoomRectangle.Left = pt.X;
                    zoomRectangle.Top = pt.Y;
                    zoomRectangle.Width = 0;
                    zoomRectangle.Height = 0;
                    zoomRectangle.Fill = Brushes.Gray;
                    zoomRectangle.FillStyle = FillStyle.Solid;
                    zoomRectangle.Opacity = 0.5;
                    InternalViewer.Overlay.AddElementInFixedLayer(zoomRectangle);
                    this.Cursor = GetActiveCursor();
                    break;
                #endregion
                #region Pixel
                /////////////////////////////////
                // Pixel
                /////////////////////////////////
                case ViewOperationModes.Pixel:
                    // Records that the selection press came from Pixel mode, then runs the shared
                    // click-selection logic.
                    modeSelectingWhilePan = ViewOperationModes.Pixel;
                    OnMouseDownSelection(pt, e);
                    break;
                #endregion
                #region GraphicOperation
                /////////////////////////////////
                // GraphicOperation
                /////////////////////////////////
                case ViewOperationModes.GraphicOperation:
                    if (this.GraphicManipulator != null)
                    {
                        this.GraphicManipulator.OnMouseDown(pixelCenterPos, e);
                    }
                    break;
                #endregion
                #region DrawRectangle
                /////////////////////////////////
                // DrawRectangle
                /////////////////////////////////
                case ViewOperationModes.DrawRectangle:

					// With this option on, any press in rectangle drawing also picks the pixel
					// value under the mouse.
					bool pixelInfoOnAnyClick = Options.Instance.GetValue("EasyTouch_Base_AllowPixelInfoOnAnyClick", false);
					if (pixelInfoOnAnyClick)
						InternalViewer.PickedPixelInfo = pixelPositionInfo;

                    // Deselect current selection if any
                    if (this.GraphicManipulator != null && this.GraphicManipulator.OperationMode == GraphicOperationMode.Touch)
                        this.GraphicManipulator.IsSelected = false;

                    // Draw it
                    if ((currentGraphicElement == null) && (e.LeftButton == MouseButtonState.Pressed))
                    {
                        // A new rectangle starts only if none is in progress and the left button
                        // is down; the context menu is disabled so it does not interfere while
                        // drawing.
                        BeginDrawNewGraphicElement(pixelCenterPos);
                        if (this.ContextMenu != null)
                        {
                            this.ContextMenu.IsEnabled = false;
                        }
                    }

                    if (this.GraphicManipulator != null)
                    {
                        // Copies the manipulator's selection state onto the control of the element
                        // being drawn before forwarding the press.
                        GraphicElementControl graphicElementControl = GetGraphicElementControl(currentGraphicElement) as GraphicElementControl;
                        if (graphicElementControl != null)
                        {
                            graphicElementControl.IsSelected = this.GraphicManipulator.IsSelected;
                        }
                        this.GraphicManipulator.OnMouseDown(pixelCenterPos, e);
                    }
                    else if (this.ContextMenu != null)
                    {
                        this.ContextMenu.IsEnabled = true;
                    }
                    break;
                #endregion
                #region Pan
                /////////////////////////////////
                // Pan
                /////////////////////////////////
                case ViewOperationModes.Pan:
					// Selecting graphics while panning is opt-in; without the option,
					// modeSelectingWhilePan is set to Pixel and the press only starts a pan.
					bool allowSelectingGraphicWhilePanning = Options.Instance.GetValue("EasyTouch_Base_AllowSelectingGraphicWhilePanning", false);
					if (allowSelectingGraphicWhilePanning)
					{
						modeSelectingWhilePan = ViewOperationModes.Pan;
						OnMouseDownSelection(pt, e);
					}
					else
					{
						modeSelectingWhilePan = ViewOperationModes.Pixel;
					}

                    // Anchor for the pan drag, set in both cases.
                    currentDragStartPoint = pt;
                    break;
                #endregion Pan
                #region DrawPolyline
                /////////////////////////////////
                // DrawPolyline
                /////////////////////////////////
                case ViewOperationModes.DrawPolyline:

                    // The first press creates the red polyline in the fixed layer; every press,
                    // including the first, appends the unsnapped point.
                    if (editPolyline == null)
                    {
                        editPolyline = new PolylineGraphics();

                        editPolyline.Stroke = Brushes.Red;
                        editPolyline.StrokeThickness = 0;
                        InternalViewer.Overlay.AddElementInFixedLayer(editPolyline);
                    }

                    editPolyline.Points.Add(pt);

                    break;
                #endregion DrawPolyline
                #region DrawPolygon
                /////////////////////////////////
                // DrawPolygon
                /////////////////////////////////
                case ViewOperationModes.DrawPolygon:

                    if (editPolygon == null)
                    {
                        editPolygon = new PolygonGraphics();

                        editPolygon.Stroke = Brushes.Red;
                        editPolygon.StrokeThickness = 0; // ms : dependency property value is in 3D
                        InternalViewer.Overlay.AddElementInFixedLayer(editPolygon);
                    }

                    editPolygon.Points.Add(pt);
                    break;
                #endregion DrawPolygon
                #region DrawBoxAndWhiskers
                /////////////////////////////////
                // DrawBoxAndWhiskers
                /////////////////////////////////
                case ViewOperationModes.DrawBoxAndWhiskers:

                    // Shares editPolygon with DrawPolygon, so a polygon already in progress keeps
                    // receiving points after switching between these two modes.
                    if (editPolygon == null)
                    {
                        editPolygon = new PolygonGraphics();

                        editPolygon.Stroke = Brushes.Red;
                        editPolygon.StrokeThickness = 0; // dependency property value is in 3D
                        InternalViewer.Overlay.AddElementInFixedLayer(editPolygon);
                    }

                    editPolygon.Points.Add(pt);
                    break;
                #endregion DrawBoxAndWhiskers
				#region EditPoints
				/////////////////////////////////
				// EditPoints
				/////////////////////////////////
				case ViewOperationModes.EditPoints:
					// initialize the manipulator
					if (this.GraphicManipulator == null)
						CreateGraphicManipulator(InternalViewer.Overlay.SelectedElements, this.InternalViewer.Overlay.ActiveGraphicManipulatorDictionary);

					// A right press starts dragging the handle found by an earlier selection
					// press, kept in hitGraphicControl and hitHandle, if that element supports
					// point editing.
					if (e.RightButton == MouseButtonState.Pressed)
					{
						// begin the drag of a point
						if (hitGraphicControl != null)
						{
							GraphicElement graphicElement = hitGraphicControl.Content as GraphicElement;
							if (graphicElement!=null && graphicElement.SupportEditPointsMode())
							{
								this.GraphicManipulator.CurrentDragHandle = hitHandle;
								this.GraphicManipulator.CurrentDragStartPoint = pixelCenterPos;
							}
						}
					}
					else
					{
						// test if one graphic element was hit
						IGraphicElementHost graphicElementControl2 = FindFirstGraphicElementControlAt(pt);
						// Pressing outside a selected element, or on no element at all, ends point
						// editing via EndEditPoints.
						if (graphicElementControl2 != null && graphicElementControl2.Content is GraphicElement)
						{
							currentDragStartPoint = pixelCenterPos;
							initDragStartPoint = pixelCenterPos;
							GraphicElement graphicElement = graphicElementControl2.Content as GraphicElement;

							if (graphicElement != null && InternalViewer.Overlay.SelectedElements.Contains(graphicElement))
							{
								// test if we must manage the points
								if (graphicElement.SupportEditPointsMode() && this.GraphicManipulator != null && hitHandle != null)
								{
									// The handle's OwnerContext is read as an int: 0 adds a new
									// point at the press (unless Ctrl is held), and values from 10
									// upward map to point index newIP - 10, e.g. 13 is point 3,
									// which Ctrl+press deletes. Contexts from 1 to 9 give a
									// negative index, so nothing is deleted.
									int newIP = (int)hitHandle.OwnerContext;

									// test if the add point must be added
									if (newIP == 0)
									{
										if ((keyPressed & KeyFlag.Ctrl) != KeyFlag.Ctrl)
										{
											// add a point
											GraphicManipulator.AddPoint(pixelCenterPos);

											// ensure the mode must be edit points as we created a point
											this.InternalViewer.OperationMode = ViewOperationModes.EditPointsMouseDown;
										}
									}
									else
									{
										if ((keyPressed & KeyFlag.Ctrl) == KeyFlag.Ctrl)
										{
											// if ctrl set remove the point
											int indexPoint = newIP - 10;
											if (indexPoint >= 0)
												this.GraphicManipulator.DeletePoint(indexPoint);
										}
										else
										{
											// else change the drag mode
											this.InternalViewer.OperationMode = ViewOperationModes.EditPointsMouseDown;
										}
									}
								}

								// Setting the drag handle before forwarding the press is what lets
								// the manipulator start dragging from this point.
								if (this.GraphicManipulator != null)
								{
									// Ensure the drag will be able to start
									this.GraphicManipulator.CurrentDragHandle = hitHandle;
									this.GraphicManipulator.OnMouseDown(pixelCenterPos, e);
								}
							}
							else
							{
								// end the drag of the points
								InternalViewer.Overlay.Command.EndEditPoints();
							}
						}
						else
						{
							// end the drag of the points
							InternalViewer.Overlay.Command.EndEditPoints();
						}
					}

					break;
				#endregion EditPoints
				#region EditPointsMouseDown
				/////////////////////////////////
				// EditPointsMouseDown
				/////////////////////////////////
				case ViewOperationModes.EditPointsMouseDown:
					// Once point editing has begun, presses go straight to the manipulator.
					if (this.GraphicManipulator != null)
					{
						this.GraphicManipulator.OnMouseDown(pixelCenterPos, e);
					}

					break;
				#endregion EditPointsMouseDown
			}

			// Capturing the mouse on the border sends later moves and releases to it even outside
			// the view; Handled stays false so the event keeps routing.
			Mouse.Capture(this.thisImage2dViewBorder);
			e.Handled = false;
		}

		/// <summary>
		/// Shared click-selection logic for Pixel mode, and for Pan mode when enabled; it ends
		/// either in GraphicOperation mode with a manipulator, or with a selection rectangle
		/// started or the selection cleared.
		/// </summary>
		private void OnMouseDownSelection(Point pt, MouseButtonEventArgs e)
		{
			// Same pixel-centre snapping as in OnMouseDown, redone here from the raw
			// layers-control point.
			Point pixelCenterPos = new Point(Math.Floor(pt.X) + 0.5, Math.Floor(pt.Y) + 0.5);
			if (!this.PixelDrawing)
			{
				pixelCenterPos = pt;
			}

			IGraphicElementHost graphicElementControl = FindFirstGraphicElementControlAt(pt);

			if (graphicElementControl != null)
			{
				currentDragStartPoint = pixelCenterPos;
				initDragStartPoint = pixelCenterPos;

				GraphicElement ge = graphicElementControl.Content as GraphicElement;

				// Ctrl toggles: an unselected element is added, but only if it belongs to the
				// active layer. An already-selected one only has its control's IsSelected cleared
				// here; the collection itself is not changed in this method.
				if ((keyPressed & KeyFlag.Ctrl) == KeyFlag.Ctrl)
				{
					if (InternalViewer.Overlay.SelectedElements == null)
					{
						InternalViewer.Overlay.SelectedElements = new GraphicElementCollection();
					}

					if (!InternalViewer.Overlay.SelectedElements.Contains(ge))
					{
						if (InternalViewer.Overlay.ActiveLayer.Elements.Contains(ge))
						{
							// add element to selection
							currentGraphicElement = ge;
							InternalViewer.Overlay.SelectedElements.Add(ge);

							// Update UI
							SynchronizeGUIWithSelectedElements();
							CreateGraphicManipulator(InternalViewer.Overlay.SelectedElements, InternalViewer.Overlay.ActiveGraphicManipulatorDictionary);
						}
					}
					else if (InternalViewer.Overlay.SelectedElements.Contains(ge))
					{
						currentGraphicElement = ge;
						// remove element from selection
						graphicElementControl.IsSelected = false;
					}
				}
				else if ((keyPressed & KeyFlag.Shift) == KeyFlag.Shift)
				{
					if (InternalViewer.Overlay.SelectedElements == null)
					{
						InternalViewer.Overlay.SelectedElements = new GraphicElementCollection();
					}

					if (!InternalViewer.Overlay.SelectedElements.Contains(ge))
					{
						if (InternalViewer.Overlay.ActiveLayer.Elements.Contains(ge))
						{
							currentGraphicElement = ge;

							// Shift extends the selection to everything within the union of the
							// clicked element's bounds and all selected bounds. For example,
							// clicked (10,10)-(20,20) with a selected (0,5)-(5,8) gives
							// Rect(0,5,20,15), and the elements found there replace the selection.
							double minLeft = ge.Bounds.Left;
							double minTop = ge.Bounds.Top;
							double maxRight = ge.Bounds.Right;
							double maxBottom = ge.Bounds.Bottom;

							foreach (GraphicElement agObj in InternalViewer.Overlay.SelectedElements)
							{
								minLeft = Math.Min(minLeft, agObj.Bounds.Left);
								minTop = Math.Min(minTop, agObj.Bounds.Top);
								maxRight = Math.Max(maxRight, agObj.Bounds.Right);
								maxBottom = Math.Max(maxBottom, agObj.Bounds.Bottom);
							}

							// search intersection into the viewer and set it to the currentViewer
							Rect rect = new Rect(minLeft, minTop, maxRight - minLeft, maxBottom - minTop);

							GraphicElementCollection selection = new GraphicElementCollection();
							FindIntersectionInGraphicLayersControl(this.layersControl, rect, selection, false);
							InternalViewer.Overlay.SelectedElements = selection;
							CreateGraphicManipulator(InternalViewer.Overlay.SelectedElements, InternalViewer.Overlay.ActiveGraphicManipulatorDictionary);
						}
					}
				}
				else
				{
					// A plain click makes an unselected element the only selection. Clicking an
					// already-selected element keeps the whole selection and updates the active
					// layer from it.
					if (InternalViewer.Overlay.SelectedElements == null ||
					    !InternalViewer.Overlay.SelectedElements.Contains(ge))
					{
						graphicElementControl.IsSelected = true;

						GraphicElementCollection selected = new GraphicElementCollection();
						selected.Add(ge);
						InternalViewer.Overlay.SelectedElements = selected;

						currentGraphicElement = ge;

						// Update UI
						SynchronizeGUIWithSelectedElements();
					}
					else if (InternalViewer.Overlay.SelectedElements.Contains(ge))
					{
						graphicElementControl.IsSelected = true;
						InternalViewer.Overlay.SetActiveLayerFromSelection(InternalViewer.Overlay.SelectedElements, InternalViewer.Overlay.IsActiveLayerAutomaticSet);
					}
				}

				// A right press selects but starts no drag: the manipulator and current element
				// are dropped, while SelectedElements is kept.
				if (e.RightButton == MouseButtonState.Pressed)
				{
					GraphicManipulator = null;
					currentGraphicElement = null;
					return;
				}

				// Create the adorner over the rendered surface
				if (InternalViewer.Overlay.SelectedElements != null && InternalViewer.Overlay.SelectedElements.Count > 0)
				{
					// Despite its name, recreateManipulator stays true only when the existing
					// manipulator's Elements equals SelectedElements with the same count and the
					// same items in order; any difference sets it false and forces a new
					// manipulator. A manipulator that is not a GraphicElementsManipulator leaves
					// adornerElements null, which also forces one.
					bool recreateManipulator = true;
					if (GraphicManipulator != null)
					{
						GraphicElementCollection adornerElements = null;
						GraphicElementsManipulator graphicElementsManipulator = this.GraphicManipulator as GraphicElementsManipulator;

						if (graphicElementsManipulator != null)
							adornerElements = graphicElementsManipulator.Elements;

						// Test if we have the same items
						if (adornerElements != InternalViewer.Overlay.SelectedElements ||
						    (adornerElements != null && adornerElements.Count != InternalViewer.Overlay.SelectedElements.Count))
						{
							recreateManipulator = false;
						}
						else if (adornerElements != null)
						{
							for (int i = 0; i < adornerElements.Count; i++)
							{
								if (adornerElements[i] != InternalViewer.Overlay.SelectedElements[i])
								{
									recreateManipulator = false;
									break;
								}
							}
						}
					}

					if (GraphicManipulator == null || !recreateManipulator)
					{
						if (GraphicManipulator != null)
							GraphicManipulator.IsSelected = false;

						CreateGraphicManipulator(InternalViewer.Overlay.SelectedElements, this.InternalViewer.Overlay.ActiveGraphicManipulatorDictionary);
					}

					// Hit-tests again after the selection changes, so hitGraphicControl and
					// hitHandle reflect this press for later presses, such as the EditPoints
					// right-press drag.
					hitGraphicControl = FindFirstGraphicElementControlAt(pt);

					if (hitGraphicControl == null)
					{
						if (viewport.ToolTip != null && viewport.ToolTip is ToolTip)
						{
							((ToolTip)viewport.ToolTip).IsOpen = false;
						}
					}
					else
					{
						if (hitGraphicControl.IsSelected)
						{
							hitHandle = hitGraphicControl.HitTest(pt);
							GraphicElement ge2 = hitGraphicControl.Content as GraphicElement;

							if (ge2 != null && ge2.IsTouchGUI)
							{
								// For touch graphics, a handle counts if its context is non-zero,
								// or if it is zero and the element can move.
								if (hitHandle != null && ((int)hitHandle.OwnerContext != 0 || ((int)hitHandle.OwnerContext == 0 && ge2.IsMovingEnabled)))
								{
									// for touch screen, we increase the hit area around the pointer if no edit point handle is found
									if (touchAreaSensitivity != 0 && (int)hitHandle.OwnerContext <= 0)
									{
										/// surrounding this location (with our pre-set offsets)
										for (double xVariance = -touchAreaSensitivity; xVariance <= touchAreaSensitivity; xVariance += 0.5)
										{
											// Probes a square grid around the press in 0.5 steps,
											// skipping the centre; e.g. a sensitivity of 1 tries
											// offsets -1, -0.5, 0, 0.5 and 1 on each axis, 24
											// points in all. The search stops at the first probe
											// whose handle has a positive context.
											for (double yVariance = -touchAreaSensitivity; yVariance <= touchAreaSensitivity; yVariance += 0.5)
											{
												if (xVariance != 0 || yVariance != 0) // 0,0 is before
												{
													Point newPoint = new Point(pt.X + xVariance, pt.Y + yVariance);
													var probeHandle = hitGraphicControl.HitTest(newPoint);
													if (probeHandle != null && (int)probeHandle.OwnerContext > 0)
													{
														hitHandle = probeHandle;
														break;
													}
												}
											}
											if (hitHandle != null && (int)hitHandle.OwnerContext > 0)
											{
												break;
											}
										}
									}

									GraphicManipulator.CurrentDragHandle = hitHandle;
								}
							}
							else
							{
								// For non-touch graphics, the handle found at the exact point,
								// possibly null, becomes the drag handle.
								GraphicManipulator.CurrentDragHandle = hitHandle;
							}

							if (hitHandle != null)
							{
								// Stores the hit handle's context on the element and marks it
								// modified.
								ge2.HitHandleContext = hitHandle.OwnerContext;
								ge2.SetModified();
							}
						}
					}

					// From here on, presses go to the GraphicOperation branch of OnMouseDown; the
					// manipulator receives this first press at the snapped position.
					InternalViewer.OperationMode = ViewOperationModes.GraphicOperation;

					GraphicManipulator.OnMouseDown(pixelCenterPos, e);

					return;
				}
			}
			else
			{
				// Empty space: the selection rectangle is allowed unless this option, on by
				// default, is turned off.
				bool test = Options.Instance.GetValue("EasyTouch_Base_TestAllowSelectionRectangle", true);
				// if not found start rectangle selection
				if (test && e.LeftButton == MouseButtonState.Pressed)
				{
					// The previous selection rectangle is removed from the fixed layer. The new
					// zero-size one is anchored at the press and placed in the Selection layer,
					// which is created if needed and made visible.
					InternalViewer.Overlay.RemoveElementFromFixedLayer(selectionRectangle);
					selectionRectangle = new RectangleGraphics();
					selectionStartPoint = pt;
					selectionRectangle.Stroke = Brushes.Red;
					selectionRectangle.StrokeThickness = 0; // ms : dependency property value is in 3D
					selectionRectangle.Left = pt.X;
					selectionRectangle.Top = pt.Y;
					selectionRectangle.Width = 0;
					selectionRectangle.Height = 0;
					selectionRectangle.Fill = Brushes.Gold;
					selectionRectangle.FillStyle = FillStyle.Solid;
					selectionRectangle.Opacity = 0.5;
					selectionRectangle.DoesModificationAffectDocumentSaving = false;

					// managing selectionrectangle as previous
					GraphicLayer selectionLayer = InternalViewer.Overlay.Layers.EnsureLayer(GraphicLayerUsage.Selection);
					selectionLayer.Elements.FreezeEvents(true);
					selectionLayer.Elements.Add(selectionRectangle);
					selectionLayer.Visibility = Visibility.Visible;

					// Starting a rectangle deselects and drops the current manipulator and
					// element.
					if (GraphicManipulator != null)
					{
						GraphicManipulator.IsSelected = false;
					}
					GraphicManipulator = null;
					currentGraphicElement = null;
				}
				else if (e.RightButton == MouseButtonState.Pressed || (!test && e.LeftButton == MouseButtonState.Pressed))
				{
					// A right press, or a left press when rectangle selection is disabled, clears
					// the selection by assigning a new empty collection.
					InternalViewer.Overlay.SelectedElements = new GraphicElementCollection();
					GraphicManipulator = null;
					currentGraphicElement = null;

					// Update UI
					SynchronizeGUIWithSelectedElements();
				}
			}
		}


		#endregion Private methods
    }
}
