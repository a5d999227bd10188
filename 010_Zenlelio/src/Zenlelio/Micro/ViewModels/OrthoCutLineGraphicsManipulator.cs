/*
 * Places and drags the start point of an ortho cut line. While drawing, each mouse move pulls the
 * start point halfway toward the cursor. While editing, the handle with OwnerContext 0 moves it by
 * the drag delta after GetHandleMoveStep. A release while drawing with a line length under 2
 * copies a reference element's settings and shifts them to the release point.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels
{
    [GraphicManipulator("OrthoCutLineGraphicsManipulator", "|OrthoCutLineGraphics|")]
    public class OrthoCutLineGraphicsManipulator : GraphicManipulator
    {
        private OrthoCutLineGraphics orthoCutLineGraphics;

        public OrthoCutLineGraphicsManipulator(GraphicElement graphicElement)
            : base(graphicElement)
        {
            orthoCutLineGraphics = Element as OrthoCutLineGraphics;
        }

        protected override Handle GetNextDrawingHandleCore()
        {
            if (orthoCutLineGraphics == null)
                return null;
            // The drawing handle always has OwnerContext 2, which MoveHandleCore ignores, so in
            // Drawing mode the line changes only through DrawGraphicElement.
            return new Handle(orthoCutLineGraphics, 2, null, Cursors.SizeAll);
        }

        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {
            if (orthoCutLineGraphics == null || handle == null)
                return;
            var ownerContext = (int) handle.OwnerContext;
            // Only OwnerContext 0 moves the start point; any other handle changes nothing here.
            switch (ownerContext)
            {
                case 0:
                    orthoCutLineGraphics.StartX = orthoCutLineGraphics.StartX + dx;
                    orthoCutLineGraphics.StartY = orthoCutLineGraphics.StartY + dy;
                    break;
            }
        }

        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            if (Element == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            switch (OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    CurrentDragHandle = GetNextDrawingHandle();
                    break;
                case GraphicOperationMode.Editing:
                    GeometryChanged = false;
                    break;
            }
            if (CurrentDragHandle != null)
                CurrentDragStartPoint = point;
        }

        protected override void OnMouseMoveCore(Point point, MouseEventArgs e)
        {
            double dx = point.X - CurrentDragStartPoint.X;
            double dy = point.Y - CurrentDragStartPoint.Y;
            switch (OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    DrawGraphicElement(point);
                    break;

                case GraphicOperationMode.Editing:
                    if (CurrentDragHandle != null)
                    {
                        var id = (int)CurrentDragHandle.OwnerContext;
                        if (id == 0)
                        {
                            // GetHandleMoveStep can change dx and dy by reference. The drag start
                            // below advances by the adjusted values, so any part of the movement
                            // not taken now stays in the next delta.
                            GetHandleMoveStep(ref dx, ref dy);
                        }
                        MoveHandle(CurrentDragHandle, CurrentDragStartPoint, dx, dy);
                    }
                    break;
            }
            // In Drawing mode dx and dy are not adjusted, so this puts the drag start exactly on
            // the cursor.
            CurrentDragStartPoint = new Point(CurrentDragStartPoint.X + dx, CurrentDragStartPoint.Y + dy);
            if (dx != 0 || dy != 0)
                GeometryChanged = true;
        }

        protected override void OnMouseUpCore(Point point, MouseButtonEventArgs e)
        {
            switch (OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    if (orthoCutLineGraphics != null)
                    {
                        double length = Math.Abs(orthoCutLineGraphics.Length);
                        // With a length under 2 and a ReferenceElement, its properties are copied
                        // and the line is shifted so its start lands on the release point. For
                        // example, a copied start of (5, 5) and a release at (20, 30) give a shift
                        // of (15, 25).
                        if (length < 2)
                        {
                            if (ReferenceElement != null)
                            {
                                orthoCutLineGraphics.CopyAllPropertiesFrom(ReferenceElement);
                                TranslateTransform transform = new TranslateTransform(point.X - orthoCutLineGraphics.StartX, point.Y - orthoCutLineGraphics.StartY);
                                orthoCutLineGraphics.Transform(transform);
                            }
                        }
                    }
                    break;
            }
        }

        private void DrawGraphicElement(Point currentPoint)
        {
            if (orthoCutLineGraphics == null || OperationMode != GraphicOperationMode.Drawing)
                return;
            // Each move covers half the remaining distance; for example, StartX 10 with the cursor
            // at 20 becomes 15, then 17.5 on the next move.
            orthoCutLineGraphics.StartX += 0.5 * (currentPoint.X - orthoCutLineGraphics.StartX);
            orthoCutLineGraphics.StartY += 0.5 * (currentPoint.Y - orthoCutLineGraphics.StartY);
        }
    }
}
