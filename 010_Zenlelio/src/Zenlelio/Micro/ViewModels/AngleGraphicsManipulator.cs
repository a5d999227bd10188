/*
 * Draws an angle as two lines in two stages and then lets the user drag either line's endpoints or
 * the whole angle. While drawing, the first drag stretches the first line's end. For a
 * disconnected angle, a further press sets where the second line starts, and the next drag
 * stretches the second line's end. Mouse-up decides, by distance from a line's start, whether a
 * stage is finished, whether to move on, or whether a bare click should copy a reference angle to
 * the click point. Drawing handles come from lazily built line manipulators. Edit drags are routed
 * by the handle's owner (the angle or one of its lines), and in a connected angle the two starts
 * move together.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels
{
    using LinearHandle = Zenlelio.Micro.Graphics.GraphicElement.HandleContext;
    /// <summary>
    /// 支持新建
    /// </summary>
    [GraphicManipulator("AngleGraphicsManipulator", "|AngleGraphics|DisconnectedAngleGraphics|ConnectedAngleGraphics|")]
    public class AngleGraphicsManipulator : GraphicManipulator
    {
        /// <summary>
        /// firstLineDrawn becomes true once the first release lands more than 2 units from the
        /// first line's start. secondLineStarted marks that the second line is being drawn: it is
        /// set at once for a connected angle, and on the next press otherwise.
        /// </summary>
        private bool firstLineDrawn;
        private bool secondLineStarted;

        private AngleGraphics angleGraphics;
        /// <summary>
        /// True only while a whole-angle move sends its change notification, so code reacting to
        /// that notification can read MoveAngle to tell it apart from an endpoint drag.
        /// </summary>
        private bool isAngleMoving;
        private bool textMovedByUser;

        private GraphicManipulator firstLineManipulator;
        private GraphicManipulator secondLineManipulator;

        public AngleGraphicsManipulator(GraphicElement graphicElement)
            : base(graphicElement)
        {
            angleGraphics = Element as AngleGraphics;
        }

        #region public property
        public bool MoveAngle
        {
            get { return isAngleMoving; }
        }

        public bool TextMovedByUser
        {
            get { return textMovedByUser; }
        }
        #endregion public property

        #region protected property
        /// <summary>
        /// Built on first access from the line the angle holds at that time and reused afterwards.
        /// It is used only to supply drawing handles.
        /// </summary>
        protected GraphicManipulator FirstLineManipulator
        {
            get
            {
                if (firstLineManipulator == null)
                {
                    firstLineManipulator = new LineGraphicsManipulator(angleGraphics.FirstLine);
                }

                return firstLineManipulator;
            }
        }

        protected GraphicManipulator SecondLineManipulator
        {
            get
            {
                if (secondLineManipulator == null)
                {
                    secondLineManipulator = new LineGraphicsManipulator(angleGraphics.SecondLine);
                }

                return secondLineManipulator;
            }
        }
        #endregion protected property

        #region protected method
        protected override Handle GetNextDrawingHandleCore()
        {
            // Re-read Element each time so the handle comes from the current element.
            angleGraphics = Element as AngleGraphics;

            if (angleGraphics == null)
                return null;

            // Handles come from the first line until it is finished, and from the second line
            // afterwards.
            if (!firstLineDrawn)
                return FirstLineManipulator.GetNextDrawingHandle();

            return SecondLineManipulator.GetNextDrawingHandle();
        }

        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {
            if (angleGraphics == null || handle == null)
                return;

            // The id is read as an int and interpreted by owner: as LineID for handles owned by
            // the angle itself, and as LinearHandle for handles owned by one of its lines.
            int handleId = (int)handle.OwnerContext;
            if (handle.Owner == angleGraphics)
            {
                // LineID.Both shifts all four endpoints by the same delta, moving the angle
                // without changing its shape.
                if (handleId == (int)LineID.Both)
                {
                    isAngleMoving = true;
                    angleGraphics.FirstLine.X1 += dx;
                    angleGraphics.FirstLine.Y1 += dy;
                    angleGraphics.SecondLine.X1 += dx;
                    angleGraphics.SecondLine.Y1 += dy;

                    angleGraphics.FirstLine.X2 += dx;
                    angleGraphics.FirstLine.Y2 += dy;
                    angleGraphics.SecondLine.X2 += dx;
                    angleGraphics.SecondLine.Y2 += dy;

                    NotifyElementPropertyChanged(angleGraphics, GraphicEditFlags.Start);
                    isAngleMoving = false;
                }
            }
            else if (handle.Owner == angleGraphics.FirstLine)
            {
                switch ((LinearHandle)handleId)
                {
                    // In a connected angle, moving the first line's start also moves the second
                    // line's start, keeping the shared vertex joined. The end point always moves
                    // alone.
                    case LinearHandle.P1:
                        angleGraphics.FirstLine.X1 += dx;
                        angleGraphics.FirstLine.Y1 += dy;
                        if (angleGraphics.AngleType == ConnectionType.Connected)
                        {
                            angleGraphics.SecondLine.X1 += dx;
                            angleGraphics.SecondLine.Y1 += dy;
                        }
                        break;

                    case LinearHandle.P2:
                        angleGraphics.FirstLine.X2 += dx;
                        angleGraphics.FirstLine.Y2 += dy;
                        break;
                }

                NotifyElementPropertyChanged(angleGraphics, GraphicEditFlags.StartEnd);
            }
            else if (handle.Owner == angleGraphics.SecondLine)
            {
                switch ((LinearHandle)handleId)
                {
                    case LinearHandle.P1:
                        // The mirror of the first-line case: in a connected angle the vertex moves
                        // both starts.
                        if (angleGraphics.AngleType == ConnectionType.Connected)
                        {
                            angleGraphics.FirstLine.X1 += dx;
                            angleGraphics.FirstLine.Y1 += dy;
                        }
                        angleGraphics.SecondLine.X1 += dx;
                        angleGraphics.SecondLine.Y1 += dy;
                        break;

                    case LinearHandle.P2:
                        angleGraphics.SecondLine.X2 += dx;
                        angleGraphics.SecondLine.Y2 += dy;
                        break;
                }

                NotifyElementPropertyChanged(angleGraphics, GraphicEditFlags.StartEnd);
            }

            // Runs for every non-null handle, even when no branch matched its owner or id.
            Element.SetModified();
        }

        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            // Only left-button presses start drawing or editing.
            if (angleGraphics == null || e.LeftButton != MouseButtonState.Pressed)
                return;

            switch (OperationMode)
            {
                // 新建
                case GraphicOperationMode.Drawing:
                    Container.Cursor = Cursors.Cross;
                    // A connected angle does not wait for another press. Its second line counts as
                    // started once the first line is done, so the next drag draws it directly.
                    if (angleGraphics.AngleType == ConnectionType.Connected)
                    {
                        secondLineStarted = true;
                    }
                    // For a disconnected angle, the press after the first line sets the second
                    // line's start at the press point.
                    if (firstLineDrawn && !secondLineStarted)
                    {
                        secondLineStarted = true;
                        angleGraphics.SecondLine.X1 = point.X;
                        angleGraphics.SecondLine.Y1 = point.Y;
                    }

                    CurrentDragHandle = GetNextDrawingHandle();
                    break;
                // 编辑
                case GraphicOperationMode.Editing:
                    GeometryChanged = false;
                    break;
            }

            if (CurrentDragHandle != null)
            {
                CurrentDragStartPoint = point;
            }
        }

        protected override void OnMouseMoveCore(Point point, MouseEventArgs e)
        {
            if (angleGraphics == null)
                return;

            double dx = point.X - CurrentDragStartPoint.X;
            double dy = point.Y - CurrentDragStartPoint.Y;

            if (!GetHandleMoveStep(ref dx, ref dy))
                return;

            point.X = CurrentDragStartPoint.X + dx;
            point.Y = CurrentDragStartPoint.Y + dy;

            switch (OperationMode)
            {
                // 新建
                case GraphicOperationMode.Drawing:
                    // Between finishing the first line and pressing for the second (disconnected
                    // only), moves are ignored. Otherwise each move stretches the free end of the
                    // line being drawn.
                    if (!firstLineDrawn || secondLineStarted)
                    {
                        if (!firstLineDrawn)
                        {
                            angleGraphics.FirstLine.X2 = point.X;
                            angleGraphics.FirstLine.Y2 = point.Y;
                        }
                        else
                        {
                            angleGraphics.SecondLine.X2 = point.X;
                            angleGraphics.SecondLine.Y2 = point.Y;
                        }

                        Element.SetModified();
                    }
                    break;
                // 编辑
                case GraphicOperationMode.Editing:
                    if (CurrentDragHandle != null)
                    {
                        MoveHandle(CurrentDragHandle, CurrentDragStartPoint, dx, dy);

                        if (dx != 0.0 || dy != 0.0)
                        {
                            GeometryChanged = true;
                        }
                    }
                    break;
            }

            // The drag start becomes the adjusted point itself, so the next delta is incremental.
            CurrentDragStartPoint = point;
        }

        protected override void OnMouseUpCore(Point point, MouseButtonEventArgs e)
        {
            if (angleGraphics == null || OperationMode != GraphicOperationMode.Drawing)
                return;

            if (firstLineDrawn)
            {
                // Distance here is the sum of the x and y gaps. With the second line starting at
                // (10,10), a release at (11,12) gives 1+2=3, which is over 2, so the angle is
                // finished. A release within 2 falls through to the first-line test below.
                double testValue1 = Math.Abs(angleGraphics.SecondLine.X1 - point.X) + Math.Abs(angleGraphics.SecondLine.Y1 - point.Y);
                if (testValue1 > 2.0)
                {
                    OperationMode = GraphicOperationMode.Editing;
                    CurrentDragHandle = null;

                    if (Container != null)
                    {
                        Container.Cursor = null;
                    }

                    NotifyElementPropertyChanged(angleGraphics, GraphicEditFlags.All);

                    SetDrawingFinished(true);
                    return;
                }
            }

            double testValue2 = Math.Abs(angleGraphics.FirstLine.X1 - point.X) + Math.Abs(angleGraphics.FirstLine.Y1 - point.Y);
            if (testValue2 > 2.0)
            {
                // A first line longer than 2 units is kept and drawing continues with the second
                // line. The drag start is reset to the first line's start.
                firstLineDrawn = true;
                CurrentDragStartPoint = new Point(angleGraphics.FirstLine.X1, angleGraphics.FirstLine.Y1);
                return;
            }

            // A release within 2 units of the first line's start counts as a click. If a
            // ReferenceElement exists, its properties are copied and the angle is shifted so its
            // first line's start lands on the click: a reference start of (0,0) and a click at
            // (200,150) give a translation of (200,150). Without a reference element the mode
            // stays Drawing.
            if (ReferenceElement != null)
            {
                // 大小太小，自动赋默认值
                angleGraphics.CopyAllPropertiesFrom(ReferenceElement);

                TranslateTransform transform = new TranslateTransform(point.X - angleGraphics.FirstLine.X1,
                    point.Y - angleGraphics.FirstLine.Y1);
                angleGraphics.Transform(transform);

                OperationMode = GraphicOperationMode.Editing;
                CurrentDragHandle = null;
                NotifyElementPropertyChanged(angleGraphics, GraphicEditFlags.All);

                // 新建结束
                SetDrawingFinished(true);
            }
        }
        #endregion protected method
    }
}
