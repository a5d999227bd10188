/*
 * Drags a horizontal or vertical line along its one free axis, changing only Y1 for a horizontal
 * line and X1 for a vertical one. Mouse down records the pointer in virtualPosition, each
 * MoveHandleCore step offsets it, and the line coordinate is then copied from it, clamped to the
 * bounding box when one is set. A double click jumps the line straight to the clicked coordinate.
 * Every change is reported as a geometry change and marks the element modified.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels
{
    [GraphicManipulatorAttribute("FixedOrientationLineGraphicsManipulator", "|FixedOrientationLineGraphics|")]
    public class FixedOrientationLineGraphicsManipulator : GraphicManipulator
    {
        #region Fields

        private FixedOrientationLineGraphics lineGraphics = null;

        /// <summary>
        /// Unclamped pointer position for the current drag; the line is placed from this rather
        /// than from its own clamped value, so after a drag past a bound the line stays at the
        /// bound until the pointer comes back inside. With the top bound at 0 and the press at 5,
        /// steps of -10 and +3 both leave Y1 at 0, and a further +4 gives 2.
        /// </summary>
        private Point virtualPosition = new Point(); 

        #endregion

        #region Constructors

        public FixedOrientationLineGraphicsManipulator(GraphicElement graphicElement) : base(graphicElement)
        {
            // Null if the element is not a FixedOrientationLineGraphics; MoveHandleCore checks for
            // this.
            lineGraphics = Element as FixedOrientationLineGraphics;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when the left mouse button is pressed down.
        /// </summary>
        /// <param name="point">The position of mouse relative to the modification plane in which the mouse left button is pressed.</param>
        /// <param name="e">A Windows.Input.MouseButtonEventArgs which information all the input events.</param>
        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            // The base handler runs first, then the press point seeds virtualPosition for the
            // steps that follow.
            base.OnMouseDownCore(point, e);
            virtualPosition = point;
        }

        /// <summary>
        /// Called when the mouse double click.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="e">The System.Windows.Input.MouseButtonEventArgs instance containing the event data.</param>
        protected override void OnMouseDoubleClickCore(Point point, MouseButtonEventArgs e)
        {
            // A double click sets the coordinate directly, without the bounding-box clamp used
            // while dragging.
            switch (lineGraphics.LineOrientation)
            {
                case Orientation.Horizontal:
                    lineGraphics.Y1 = point.Y;
                    break;
                case Orientation.Vertical:
                    lineGraphics.X1 = point.X;
                    break;
                default:
                    break;
            }

            NotifyElementPropertyChanged(lineGraphics, GraphicEditFlags.GEOMETRY);
            lineGraphics.SetModified();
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
            if (lineGraphics == null)
            {
                return;
            }

            // The offset builds up over every step, including travel beyond the box.
            virtualPosition.Offset(dx, dy);

            // Only the free coordinate is clamped, to Top and Bottom for a horizontal line or Left
            // and Right for a vertical one.
            if (lineGraphics.IsBoundingBoxSet)
            {
                switch (lineGraphics.LineOrientation)
                {
                    case Orientation.Horizontal:
                        if (virtualPosition.Y < lineGraphics.BoundingBox.Top)
                        {
                            lineGraphics.Y1 = lineGraphics.BoundingBox.Top;
                        }
                        else if (virtualPosition.Y > lineGraphics.BoundingBox.Bottom)
                        {
                            lineGraphics.Y1 = lineGraphics.BoundingBox.Bottom;
                        }
                        else
                        {
                            lineGraphics.Y1 = virtualPosition.Y;
                        }
                        break;
                    case Orientation.Vertical:
                        if (virtualPosition.X < lineGraphics.BoundingBox.Left)
                        {
                            lineGraphics.X1 = lineGraphics.BoundingBox.Left;
                        }
                        else if (virtualPosition.X > lineGraphics.BoundingBox.Right)
                        {
                            lineGraphics.X1 = lineGraphics.BoundingBox.Right;
                        }
                        else
                        {
                            lineGraphics.X1 = virtualPosition.X;
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (lineGraphics.LineOrientation)
                {
                    case Orientation.Horizontal:
                        lineGraphics.Y1 = virtualPosition.Y;
                        break;
                    case Orientation.Vertical:
                        lineGraphics.X1 = virtualPosition.X;
                        break;
                    default:
                        break;
                }

            }
            // The change is reported and the element marked modified even when the clamp left the
            // coordinate where it was.
            NotifyElementPropertyChanged(lineGraphics, GraphicEditFlags.GEOMETRY);
            lineGraphics.SetModified();
        }

        #endregion
    }
}
