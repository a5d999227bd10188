/*
 * Places and moves a single-point marker. In drawing mode a left press creates a drag handle, and
 * the next mouse-up puts the marker at the release point and ends drawing at once, so one click
 * draws it; mouse moves in between change nothing. In edit mode each move between press and
 * release shifts the marker by the offset since the last move through MoveHandleCore, and the
 * container shows the handle's cursor until release. CurrentDragStartPoint advances after each
 * move so that offsets are never applied twice.
 */
namespace Zenlelio.Micro.ViewModels
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    using Zenlelio.Micro.Graphics;

    /// <summary>
    /// Class encapsulates functions to manipulate Marker graphics.
    /// </summary>
    public class MarkerGraphicsManipulator : GraphicManipulator
    {
        /// <summary>
        /// Null when the element is not a MarkerGraphics; then no handle is created and no move or
        /// placement touches the marker.
        /// </summary>
        private MarkerGraphics markerGraphics;

        /// <summary>
        /// Initializes a new instance of the <see cref="MarkerGraphicsManipulator"/> class.
        /// </summary>
        /// <param name="graphicElement">Graphic element to manipulate.</param>
        public MarkerGraphicsManipulator(GraphicElement graphicElement)
            : base(graphicElement)
        {
            this.markerGraphics = graphicElement as MarkerGraphics;
        }

        /// <summary>
        /// Get the next handle for drawing step.
        /// </summary>
        /// <returns>Returns the handle.</returns>
        protected override Handle GetNextDrawingHandleCore()
        {
            if (null == this.markerGraphics)
            {
                return null;
            }

            // Any handle works, for MarkerGraphics only move mode (mouse drag) is implemented.
            Handle handle = new Handle(this.markerGraphics, 1, null, Cursors.Cross);
            return handle;
        }

        /// <summary>
        /// Move the specified handle to target position.
        /// </summary>
        /// <param name="handle">Handle to move.</param>
        /// <param name="dragStartPoint">The start point to move from.</param>
        /// <param name="dx">X offset.</param>
        /// <param name="dy">Y offset.</param>
        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {
            // A zero offset returns early, so no change notification is sent for a move that goes
            // nowhere.
            if (null == handle || null == this.markerGraphics || (dx == 0 && dy == 0))
            {
                return;
            }

            this.markerGraphics.X += dx;
            this.markerGraphics.Y += dy;

            // Only the position changes, so the bounds flag is sent without Resize.
            this.NotifyElementPropertyChanged(this.markerGraphics, GraphicEditFlags.LimitMovementToContainerBounds);
        }

        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            if (null == this.markerGraphics)
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                switch (this.OperationMode)
                {
                    case GraphicOperationMode.Drawing:
                        // In draw mode determine which handle has been hit
                        this.CurrentDragHandle = this.GetNextDrawingHandle();
                        break;
                    case GraphicOperationMode.EditGraphics:
                        // Cleared on each press so that OnMouseMoveCore can record whether this
                        // drag moved the marker; OnMouseUpCore reads it.
                        this.GeometryChanged = false;
                        break;
                }

                if (null != this.CurrentDragHandle)
                {
                    // The cursor is taken from the handle as the drag starts and is reset on
                    // mouse-up or when drawing ends.
                    this.CurrentDragStartPoint = point;
                    if (null != this.Container)
                    {
                        this.Container.Cursor = this.CurrentDragHandle.Cursor;
                    }
                }
            }
        }

        protected override void OnMouseMoveCore(Point point, MouseEventArgs e)
        {
            double dx = point.X - this.CurrentDragStartPoint.X;
            double dy = point.Y - this.CurrentDragStartPoint.Y;

            switch (this.OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    // Drawing ignores movement; the marker's position is set only on mouse-up.
                    break;
                case GraphicOperationMode.EditGraphics:
                    // The handle kept after a click without movement drags nothing once the button
                    // is released.
                    if (null != this.CurrentDragHandle && this.IsCaptured)
                    {
                        // Only context 0 goes through GetHandleMoveStep, which receives dx and dy
                        // by reference before the move.
                        if ((int)this.CurrentDragHandle.OwnerContext == 0)
                        {
                            this.GetHandleMoveStep(ref dx, ref dy);
                        }

                        this.Container.Cursor = this.CurrentDragHandle.Cursor;
                        this.MoveHandle(this.CurrentDragHandle, this.CurrentDragStartPoint, dx, dy);
                    }

                    break;
            }

            // Advancing by dx and dy after any GetHandleMoveStep change keeps the next offset
            // relative to where this step left off.
            this.CurrentDragStartPoint = new Point(this.CurrentDragStartPoint.X + dx, this.CurrentDragStartPoint.Y + dy);
            if (dx != 0 || dy != 0)
            {
                this.GeometryChanged = true;
            }
        }

        protected override void OnMouseUpCore(Point point, MouseButtonEventArgs e)
        {
            if (null == this.markerGraphics)
            {
                return;
            }

            switch (this.OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    if (null != this.CurrentDragHandle)
                    {
                        // The marker is placed at the release point, not the press point. With no
                        // handle the marker keeps its position, but drawing still ends.
                        this.markerGraphics.X = point.X;
                        this.markerGraphics.Y = point.Y;
                    }

                    this.EndDrawing(e);
                    break;
                case GraphicOperationMode.EditGraphics:
                    // The handle is kept after a click that moved nothing and cleared once the
                    // marker has been dragged.
                    if (this.GeometryChanged)
                    {
                        // The edit operation is done
                        this.CurrentDragHandle = null;
                    }

                    if (null != this.Container)
                    {
                        this.Container.Cursor = null;
                    }

                    break;
            }
        }

        private void EndDrawing(MouseEventArgs e)
        {
            if (null == this.markerGraphics)
            {
                return;
            }

            // Leaving Drawing mode sends later mouse events through the edit branches. Capture is
            // released and the event is marked handled, so WPF handlers that skip handled events
            // ignore it.
            this.OperationMode = GraphicOperationMode.EditGraphics;
            this.CurrentDragHandle = null;
            Mouse.Capture(null);
            if (e != null)
            {
                e.Handled = true;
            }

            if (null != this.Container)
            {
                this.Container.Cursor = null;
            }

            // The final notification carries both the bounds and resize flags before
            // SetDrawingFinished reports completion.
            this.NotifyElementPropertyChanged(this.markerGraphics, GraphicEditFlags.LimitMovementToContainerBounds | GraphicEditFlags.Resize);
            this.SetDrawingFinished(true);
        }
    }
}
