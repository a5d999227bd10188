/*
 * Lets the reference point be dragged only as a whole. The context-0 handle adds the delta,
 * already permitted, rotated and barrier-clipped by the base MoveHandle, to the center. In Edit
 * mode, a mouse down resets GeometryChanged and remembers where the drag began.
 */
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Manipulator class for the reference point graphics element.
    /// </summary>
    [GraphicManipulatorAttribute("ReferencePointGraphicsManipulator", "ReferencePointGraphics")]
    public class ReferencePointGraphicsManipulator : GraphicManipulator
    {
        /// <summary>
        /// Null when the element is not a ReferencePointGraphics, in which case MoveHandleCore
        /// returns without moving anything.
        /// </summary>
        private ReferencePointGraphics referencePointGraphics = null;
        /// <summary>
        /// Creates a new reference point graphics manipulator.
        /// </summary>
        /// <param name="graphicElement">The reference point graphics element.</param>
        public ReferencePointGraphicsManipulator(GraphicElement graphicElement)
            : base(graphicElement)
        {
            referencePointGraphics = Element as ReferencePointGraphics;
        }

        /// <summary>
        /// Ensures default move as first handle of reference point graphics.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <returns>true when handle was a default move handle.</returns>
        protected override bool IsMovingHandleCore(Handle handle)
        {
            // Handles owned by another element, or with any context other than 0, are not moving
            // handles.
            if (handle != null && handle.Owner == Element && (int)handle.OwnerContext == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Performs the move operation.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <param name="dragStartPoint">The drag start point.</param>
        /// <param name="dx">The shif in x.</param>
        /// <param name="dy">The shift in y.</param>
        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {
            // Returns early for a zero delta, so the center setters run only when there is a real
            // shift.
            if (referencePointGraphics == null || handle == null || (dx == 0 && dy == 0))
            {
                return;
            }

            int context = (int)handle.OwnerContext;

            // Any context other than 0 is ignored, so the reference point has no resize handles.
            switch (context)
            {
                case 0:
                    referencePointGraphics.CenterX += dx;
                    referencePointGraphics.CenterY += dy;
                    break;
            }
        }

        /// <summary>
        /// Translates a mouse down event into a start drag point.
        /// </summary>
        /// <param name="point">The point on the panel where the mouse was clicked.</param>
        /// <param name="e">The mouse event arguments.</param>
        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            switch (OperationMode)
            {
                case GraphicOperationMode.EditGraphics:
                    // Reset at each Edit-mode press; OnMouseUp sets it again when the release
                    // point differs from the press point.
                    GeometryChanged = false;
                    if (CurrentDragHandle != null)
                    {
                        // Keeps the previous start point when no drag handle is current.
                        CurrentDragStartPoint = point;
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
