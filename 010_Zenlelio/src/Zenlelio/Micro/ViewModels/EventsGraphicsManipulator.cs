/*
 * Lets the user place a series of points by clicking, then drag all of them together. In drawing
 * mode each left-button release adds a point at the release position and fetches a new drawing
 * handle numbered by the current point count. A right click, a double click, or a change of
 * OperationMode while the image view is in its drawing mode ends the drawing through EndDrawing.
 * In modifying mode a drag moves every point by the same step, and a double click inside the
 * current handle's geometry removes one point. The mouse handlers share CurrentDragHandle and
 * CurrentDragStartPoint, and GeometryChanged decides whether a release keeps the handle selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels
{
    [GraphicManipulatorAttribute("EventsGraphicsManipulator", "|EventsGraphics|MarkerGraphics|")]
    public class EventsGraphicsManipulator : GraphicManipulator
    {
        #region Fields

        /// <summary>
        /// Code of the handle for the shape as a whole; only this handle's steps pass through
        /// GetHandleMoveStep.
        /// </summary>
        private const int INNER_HANDLE = 0;

        private EventsGraphics eventsGraphics = null;

        #endregion

        #region Constructors

        public EventsGraphicsManipulator(GraphicElement graphicElement) : base(graphicElement)
        {
            // Null for any element that is not an EventsGraphics, and every handler returns early
            // in that case.
            this.eventsGraphics = graphicElement as EventsGraphics;
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Gets the handle for next drawing operation.
        /// </summary>
        /// <returns>The handle.</returns>
        protected override Handle GetNextDrawingHandleCore()
        {
            if (eventsGraphics == null)
            {
                return null;
            }

            // The handle's code is the point count, which is the index the next point will take.
            return new Handle(eventsGraphics, eventsGraphics.Points.Count, null, Cursors.Cross);
        }

        /// <summary>
        /// Moves the handle.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <param name="dragStartPoint">The drag start point.</param>
        /// <param name="dx">The dx.</param>
        /// <param name="dy">The dy.</param>
        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {
            if (handle == null || eventsGraphics == null || (dx == 0 && dy == 0))
            {
                return;
            }

            // Every point shifts by the same step whichever handle is dragged, so the shape keeps
            // its layout; the handle itself is only checked for null.
            for (int i = 0; i < eventsGraphics.Points.Count; i++)
            {
                Point point              = eventsGraphics.Points[i];
                eventsGraphics.Points[i] = new Point(point.X + dx, point.Y + dy);
            }

            NotifyElementPropertyChanged(eventsGraphics, GraphicEditFlags.GEOMETRY);
        }

        /// <summary>
        /// Called when the mouse down.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="e">The System.Windows.Input.MouseEventArgs instance containing the event data.</param>
        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            if (eventsGraphics == null)
            {
                return;
            }

            // The left button starts a drag or the next point; the right button ends drawing.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                switch (OperationMode)
                {
                    case GraphicOperationMode.Drawing:
                        CurrentDragHandle = GetNextDrawingHandle();
                        break;
                    case GraphicOperationMode.Modifying:
                        GeometryChanged = false;
                        break;
                    default:
                        break;
                }

                if (CurrentDragHandle != null)
                {
                    CurrentDragStartPoint = point;

                    if (Container != null)
                    {
                        // The cursor follows the handle for the whole drag and is reset on release
                        // or when drawing ends.
                        Container.Cursor = CurrentDragHandle.Cursor;
                    }
                }
            }
            else if(e.RightButton == MouseButtonState.Pressed)
            {
                switch (OperationMode)
                {
                    case GraphicOperationMode.Drawing:
                        // A right click with no points yet places one at the click, so a shape
                        // ended this way has at least one point.
                        if (eventsGraphics.Points.Count < 1)
                        {
                            eventsGraphics.Points.Add(point);
                        }
                        EndDrawing(e);
                        break;
                    case GraphicOperationMode.Modifying:
                        
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Called when the mouse is moving.
        /// </summary>
        /// <param name="point">The position of mouse relative to the modification plane in which the mouse is moving.</param>
        /// <param name="e">A Windows.Input.MouseEventArgs which information all the input events.</param>
        protected override void OnMouseMoveCore(Point point, MouseEventArgs e)
        {
            // The step since the last position; in drawing mode it only advances the start point,
            // because points are added on release, not while moving.
            double dx = point.X - CurrentDragStartPoint.X;
            double dy = point.Y - CurrentDragStartPoint.Y;

            switch (OperationMode)
            {
                case GraphicOperationMode.Modifying:
                    if (CurrentDragHandle != null)
                    {
                        if ((int)CurrentDragHandle.OwnerContext == INNER_HANDLE)
                        {
                            GetHandleMoveStep(ref dx, ref dy);
                        }

                        Container.Cursor = CurrentDragHandle.Cursor;

                        MoveHandle(CurrentDragHandle, CurrentDragStartPoint, dx, dy);
                    }
                    break;
                case GraphicOperationMode.Drawing:
                    break;
                default:
                    break;
            }
            // Advancing by the step that may have been adjusted carries any travel not applied
            // into the next move.
            CurrentDragStartPoint = new Point(CurrentDragStartPoint.X + dx, CurrentDragStartPoint.Y + dy);

            if (dx != 0 || dy != 0)
            {
                GeometryChanged = true;
            }
             
        }

        /// <summary>
        /// Called when the mouse up.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="e">The System.Windows.Input.MouseButtonEventArgs instance containing the event data.</param>
        protected override void OnMouseUpCore(Point point, MouseButtonEventArgs e)
        {
            if (eventsGraphics == null)
            {
                return;
            }
            // Right-button releases are marked handled and ignored, because the press has already
            // ended the drawing.
            if(e.ChangedButton == MouseButton.Right)
            {
                e.Handled = true;
                return;
            }

            switch (OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    // With a reference element the shape is copied whole and shifted so its centre
                    // is at the release point, and no point is recorded.
                    if(ReferenceElement != null)
                    {
                        eventsGraphics.CopyAllPropertiesFrom(ReferenceElement);
                        TranslateTransform translate = new TranslateTransform(point.X - eventsGraphics.CenterX, point.Y - eventsGraphics.CenterY);
                        eventsGraphics.Transform(translate);
                    }
                    else
                    {
                        // A point is recorded only while a handle is active; the new handle then
                        // carries the next index, so each release adds exactly one point.
                        if (CurrentDragHandle != null)
                        {
                            // record the anchor point.
                            eventsGraphics.Points.Add(point);
                        }

                        CurrentDragHandle     = GetNextDrawingHandle();
                        CurrentDragStartPoint = point;

                        if (CurrentDragHandle != null && Container != null)
                        {
                            // Set the cursor shape accordingly.
                            Container.Cursor = CurrentDragHandle.Cursor;
                        }
                    }

                    break;
                case GraphicOperationMode.Modifying:
                    // The handle is cleared only after a real drag; a click without movement keeps
                    // it, and the double-click handler needs it to remove a point.
                    if (GeometryChanged)
                    {
                        CurrentDragHandle = null;
                    }

                    if (Container != null)
                    {
                        Container.Cursor = null;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called when the mouse double click.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="e">The System.Windows.Input.MouseButtonEventArgs instance containing the event data.</param>
        protected override void OnMouseDoubleClickCore(Point point, MouseButtonEventArgs e)
        {
            if (eventsGraphics == null)
            {
                return;
            }

            switch (OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    // Each click of a double click has already added a point on release; the last
                    // one is dropped, but a single point is never removed.
                    if (eventsGraphics.Points.Count > 1)
                    {
                        // Remove the last point considering that it is the first one of the double-clicking
                        eventsGraphics.Points.RemoveAt(eventsGraphics.Points.Count - 1);
                    }

                    EndDrawing(e);
                    break;
                case GraphicOperationMode.Modifying:
                    if (CurrentDragHandle != null)
                    {
                        int innerIndex = (int)CurrentDragHandle.OwnerContext;

                        // The point at one below the handle's code is removed only if the click
                        // falls inside the handle's geometry and more than one point remains.
                        if (CurrentDragHandle.Geometry != null && CurrentDragHandle.Geometry.FillContains(point)
                            && eventsGraphics.Points.Count > 1)
                        {
                            eventsGraphics.Points.RemoveAt(innerIndex - 1);
                        }

                        CurrentDragHandle = null;
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called when the property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case "OperationMode":
                    if (View != null)
                    {
                        // Views other than ImageViewModel count as Hand mode, so the drawing is
                        // ended only for an image view in its drawing mode.
                        Imaging.View.ViewOperationModes operationMode = Imaging.View.ViewOperationModes.Hand;

                        if (View is Imaging.ViewModels.ImageViewModel)
                        {
                            operationMode = (View as Imaging.ViewModels.ImageViewModel).OperationMode;
                        }

                        if (operationMode == Imaging.View.ViewOperationModes.Drawing && eventsGraphics != null && !eventsGraphics.IsDrawingFinished)
                        {
                            EndDrawing(null);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Ends the drawing.
        /// </summary>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void EndDrawing(MouseEventArgs e)
        {
            if (this.eventsGraphics == null)
            {
                return;
            }

            OperationMode = GraphicOperationMode.Modifying;
            CurrentDragHandle = null;

            // Releasing mouse capture and clearing the cursor return the pointer to normal; e is
            // null when this is called from OnPropertyChanged, so nothing is marked handled then.
            Mouse.Capture(null);

            if (e != null)
            {
                e.Handled = true;
            }

            if (Container != null)
            {
                Container.Cursor = null;
            }

            // Both the geometry and the bounding box are reported before the element is marked
            // finished.
            NotifyElementPropertyChanged(eventsGraphics, GraphicEditFlags.GEOMETRY | GraphicEditFlags.BOUNDING_BOX);
            SetDrawingFinished(true);
        }

        #endregion
    }
}
