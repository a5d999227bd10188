/*
 * Lets the cross hairs be dragged only as a whole. The context-0 handle shifts the center by the
 * delta that the base MoveHandle has already checked, rotated and clipped. A mouse down in Edit
 * mode clears GeometryChanged and stores the drag start point for later steps.
 */
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Manipulator class for the cross hairs graphics element.
    /// </summary>
    [GraphicManipulatorAttribute( "CircleGraphicsManipulator", "CrossHairsGraphics" )]
    public class CrossHairsGraphicsManipulator : GraphicManipulator
    {
        /// <summary>
        /// Null when the element is not a CrossHairsGraphics; MoveHandleCore then does nothing.
        /// </summary>
        private CrossHairsGraphics crossHairsGraphics = null;
        /// <summary>
        /// Creates a new cross hairs graphics manipulator.
        /// </summary>
        /// <param name="graphicElement">The cross hairs graphics element.</param>
        public CrossHairsGraphicsManipulator( GraphicElement graphicElement )
            : base( graphicElement )
        {
            crossHairsGraphics = Element as CrossHairsGraphics;
        }

        /// <summary>
        /// Ensures default move as first handle of cross hairs graphics.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <returns>true when handle was a default move handle.</returns>
        protected override bool IsMovingHandleCore( Handle handle )
        {
            // Only the element's own context-0 handle counts as the moving handle.
            if ( handle != null && handle.Owner == Element && (int)handle.OwnerContext == 0 )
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
        protected override void MoveHandleCore( Handle handle, Point dragStartPoint, double dx, double dy )
        {
            // A zero delta returns early, so the center properties are not set at all.
            if ( crossHairsGraphics == null || handle == null || ( dx == 0 && dy == 0 ) )
            {
                return;
            }

            int context = (int)handle.OwnerContext;

            // Only context 0 is handled, so other handles cannot resize or reshape the cross hairs
            // here.
            switch ( context )
            {
                case 0:
                    crossHairsGraphics.CenterX += dx;
                    crossHairsGraphics.CenterY += dy;
                    break;
            }
        }

        /// <summary>
        /// Translates a mouse down event into a start drag point.
        /// </summary>
        /// <param name="point">The point on the panel where the mouse was clicked.</param>
        /// <param name="e">The mouse event arguments.</param>
        protected override void OnMouseDownCore( Point point, MouseEventArgs e )
        {
            switch ( OperationMode )
            {
                case GraphicOperationMode.EditGraphics:
                    // Cleared on every Edit-mode press, so only a later move or a release away
                    // from the press point sets it again.
                    GeometryChanged = false;
                    if ( CurrentDragHandle != null )
                    {
                        // Without a current drag handle, the previous start point is kept.
                        CurrentDragStartPoint = point;
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
