/*
 * Drives a length caliper of a normal line joining two base lines, giving single-line work to one
 * line manipulator per sub-line and then re-linking the three lines. Drawing has two stages: the
 * first drag stretches the normal line while both base lines sit as points at its ends, and once
 * normalineDrawn is set the next drag moves the normal line to the points
 * GeometryHelper.ParallelLinePoint returns for the cursor, with the base line ends following. A
 * release far enough from the start, or a right-button release, ends the second stage and switches
 * to edit mode. In edit mode MoveHandleCore finds which sub-line owns the dragged handle, moves it
 * and recomputes the others from it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// An element that is not LengthGraphics leaves lengthGraphics null, and the drawing, handle
    /// and release methods then return at once.
    /// </summary>
    [GraphicManipulator("LengthGraphicsManipulator", "|LengthGraphics|")]
    public class LengthGraphicsManipulator: GraphicManipulator
    {
        /// <summary>
        /// Set by the first release that lands more than 2 units from the normal line's start;
        /// after that, presses, moves and releases in draw mode work on the second stage.
        /// </summary>
        private bool normalineDrawn = false;
        private LengthGraphics lengthGraphics;
        private GraphicManipulator normalLineManipulator;
        private GraphicManipulator baseLine1Manipulator;
        private GraphicManipulator baseLine2Manipulator;

        public LengthGraphicsManipulator(GraphicElement graphicElement) : base(graphicElement)
        {
            this.lengthGraphics = this.Element as LengthGraphics;
        }

        #region properties

        /// <summary>
        /// Created on first use and cached, so it stays bound to whichever NormalLine existed at
        /// that moment; the line has to exist before the first access.
        /// </summary>
        protected GraphicManipulator NormalLineManipulator
        {
            get
            {
                if (this.normalLineManipulator == null)
                {
                    this.normalLineManipulator = new LineGraphicsManipulator(this.lengthGraphics.NormalLine);
                }
                return this.normalLineManipulator;
            }
        }

        protected GraphicManipulator BaseLine1Manipulator
        {
            get
            {
                if (this.baseLine1Manipulator == null)
                {
                    this.baseLine1Manipulator = new LineGraphicsManipulator(this.lengthGraphics.BaseLine1);
                }
                return this.baseLine1Manipulator;
            }
        }

        protected GraphicManipulator BaseLine2Manipulator
        {
            get
            {
                if (this.baseLine2Manipulator == null)
                {
                    this.baseLine2Manipulator = new LineGraphicsManipulator(this.lengthGraphics.BaseLine2);
                }
                return this.baseLine2Manipulator;
            }
        }
        #endregion
        #region GraphicManipulator
        protected override Handle GetNextDrawingHandleCore()
        {
            if (this.lengthGraphics == null)
                return null;

            if (!this.normalineDrawn)
            {
                if (this.lengthGraphics.NormalLine == null)
                {
                    this.lengthGraphics.NormalLine = new LineGraphics();
                    this.lengthGraphics.NormalLine.VisibleHandles.Add(0);
                }
                // The first stage's handle comes from the normal line's own manipulator.
                return this.NormalLineManipulator.GetNextDrawingHandle();
            }

            if (this.lengthGraphics.BaseLine1 == null)
            {
                this.lengthGraphics.BaseLine1 = new LineGraphics();
                // Setting the field directly binds the cached manipulator to the line just
                // created, replacing any made earlier for another line.
                this.baseLine1Manipulator = new LineGraphicsManipulator(this.lengthGraphics.BaseLine1);
            }
            if (this.lengthGraphics.BaseLine2 == null)
            {
                this.lengthGraphics.BaseLine2 = new LineGraphics();
                this.baseLine2Manipulator = new LineGraphicsManipulator(this.lengthGraphics.BaseLine2);
            }
            // A non-null handle lets OnMouseDownCore record the drag start; the draw-mode move
            // itself uses only the cursor position.
            return this.BaseLine1Manipulator.GetNextDrawingHandle();
        }

        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy) 
        {
            if (this.lengthGraphics == null || handle == null)
                return;

            int brType = (int)handle.OwnerContext;
            int lineFlag = -1;

            if (handle.Owner == this.lengthGraphics.NormalLine)
                lineFlag = 0;
            else if (handle.Owner == this.lengthGraphics.BaseLine1)
                lineFlag = 1;
            else if (handle.Owner == this.lengthGraphics.BaseLine2)
                lineFlag = 2;

            // move object
            if (lineFlag < 0)
            {
                // Only context 0 on the caliper itself translates all three lines, every endpoint
                // by dx and dy; other contexts change no geometry but still mark the element
                // modified.
                if (brType == 0)
                {
                    this.lengthGraphics.BaseLine1.X1 += dx;
                    this.lengthGraphics.BaseLine1.Y1 += dy;
                    this.lengthGraphics.BaseLine1.X2 += dx;
                    this.lengthGraphics.BaseLine1.Y2 += dy;

                    this.lengthGraphics.BaseLine2.X1 += dx;
                    this.lengthGraphics.BaseLine2.Y1 += dy;
                    this.lengthGraphics.BaseLine2.X2 += dx;
                    this.lengthGraphics.BaseLine2.Y2 += dy;

                    this.lengthGraphics.NormalLine.X1 += dx;
                    this.lengthGraphics.NormalLine.Y1 += dy;
                    this.lengthGraphics.NormalLine.X2 += dx;
                    this.lengthGraphics.NormalLine.Y2 += dy;
                    
                    this.NotifyElementPropertyChanged(this.lengthGraphics, GraphicEditFlags.Layout);
                }
                this.Element.SetModified();
                return;
            }

            LineGraphics normalLine = this.lengthGraphics.NormalLine;
            LineGraphics baseLine1 = this.lengthGraphics.BaseLine1;
            LineGraphics baseLine2 = this.lengthGraphics.BaseLine2;
            Point point = new Point();
            Point pp2 = new Point();

            switch (lineFlag)
            {
                case 0:  // move normalLine
                    // Captured before the normal line's manipulator moves the handle, so context 0
                    // below works from the pre-move line and the drag start point.
                    LineGeometry nline = new LineGeometry(new Point(normalLine.X1, normalLine.Y1), new Point(normalLine.X2, normalLine.Y2));
                    this.NormalLineManipulator.MoveHandle(handle, dragStartPoint, dx, dy);
                    switch (brType)
                    {
                        case 0:
                            // Both normal line ends are replaced by the helper's points, and the
                            // base line ends follow them while the base line starts stay put.
                            GeometryHelper.ParallelLinePoint(nline.StartPoint, nline.EndPoint, dragStartPoint, out point, out pp2);
                            normalLine.X1 = point.X;
                            normalLine.Y1 = point.Y;
                            normalLine.X2 = pp2.X;
                            normalLine.Y2 = pp2.Y;

                            baseLine1.X2 = point.X;
                            baseLine1.Y2 = point.Y;
                            baseLine2.X2 = pp2.X;
                            baseLine2.Y2 = pp2.Y;
                            break;
                        case 1:
                            Point l1p1 = new Point(baseLine2.X1, baseLine2.Y1);
                            Point l1p2 = new Point (baseLine2.X2, baseLine2.Y2);
                            Point p2 = new Point(normalLine.X1, normalLine.Y1);

                            GeometryHelper.NormalPoint(l1p1, l1p2, p2, out point);

                            baseLine2.X2 = point.X;
                            baseLine2.Y2 = point.Y;
                            normalLine.X2 = point.X;
                            normalLine.Y2 = point.Y;

                            GeometryHelper.ParallelLinePoint(l1p1, l1p2, p2, out point, out pp2);
                            baseLine1.X1 = point.X;
                            baseLine1.Y1 = point.Y;
                            baseLine1.X2 = pp2.X;
                            baseLine1.Y2 = pp2.Y;
                            break;

                        case 2:
                            Point l2p1 = new Point(baseLine1.X1, baseLine1.Y1);
                            Point l2p2 = new Point(baseLine1.X2, baseLine1.Y2);
                            Point p3 = new Point(normalLine.X2, normalLine.Y2);
                            GeometryHelper.NormalPoint(l2p1, l2p2, p3, out point);

                            baseLine1.X2 = point.X;
                            baseLine1.Y2 = point.Y;
                            normalLine.X1 = point.X;
                            normalLine.Y1 = point.Y;

                            GeometryHelper.ParallelLinePoint(l2p1, l2p2, p3, out point, out pp2);
                            baseLine2.X1 = point.X;
                            baseLine2.Y1 = point.Y;
                            baseLine2.X2 = pp2.X;
                            baseLine2.Y2 = pp2.Y;
                            break;
                    }
                    break;
                case 1: // move baseline1
                    switch (brType)
                    {
                        case 0:
                        // On a base line, contexts 0 and 2 shift all three lines by the same
                        // delta, moving the whole caliper.
                        case 2:
                            this.NormalLineManipulator.MoveElement(dx, dy);
                            this.BaseLine1Manipulator.MoveElement(dx, dy);
                            this.BaseLine2Manipulator.MoveElement(dx, dy);
                            break;
                        case 1:
                            Vector v1 = new Vector(baseLine2.X2 - baseLine2.X1, baseLine2.Y2 - baseLine2.Y1);
                            double length = v1.Length;

                            this.BaseLine1Manipulator.MoveHandle(handle, dragStartPoint, dx, dy);
                            
                            Point l11p = new Point(baseLine1.X1, baseLine1.Y1);
                            Point l22p = new Point(baseLine2.X1, baseLine2.Y1);
                            Point l22p1 = new Point(baseLine2.X2, baseLine2.Y2);

                            GeometryHelper.ParallelLineDistance(l11p, l22p, l22p1, length, out point, out pp2);

                            baseLine1.X2 = point.X;
                            baseLine1.Y2 = point.Y;
                            baseLine2.X2 = pp2.X;
                            baseLine2.Y2 = pp2.Y;
                            normalLine.X1 = baseLine1.X2;
                            normalLine.Y1 = baseLine1.Y2;
                            normalLine.X2 = baseLine2.X2;
                            normalLine.Y2 = baseLine2.Y2;
                            break;
                    }
                    break;
                case 2: // move baseline2
                    switch (brType)
                    {
                        case 0:
                        case 2:
                            this.NormalLineManipulator.MoveElement(dx, dy);
                            this.BaseLine1Manipulator.MoveElement(dx, dy);
                            this.BaseLine2Manipulator.MoveElement(dx, dy);
                            break;
                        case 1:
                            Vector v1 = new Vector(baseLine1.X2 - baseLine1.X1, baseLine1.Y2 - baseLine1.Y1);
                            double length = v1.Length;

                            this.BaseLine2Manipulator.MoveHandle(handle, dragStartPoint, dx, dy);

                            Point l1p1 = new Point(baseLine1.X1, baseLine1.Y1);
                            Point l1p2 = new Point(baseLine1.X2, baseLine1.Y2);
                            Point l2p1 = new Point(baseLine2.X1, baseLine2.Y1);
                            GeometryHelper.ParallelLineDistance(l1p1, l2p1, l1p2, length, out point, out pp2);

                            baseLine1.X2 = point.X;
                            baseLine1.Y2 = point.Y;
                            baseLine2.X2 = pp2.X;
                            baseLine2.Y2 = pp2.Y;
                            normalLine.X1 = baseLine1.X2;
                            normalLine.Y1 = baseLine1.Y2;
                            normalLine.X2 = baseLine2.X2;
                            normalLine.Y2 = baseLine2.Y2;
                            break;
                    }
                    break;
            }
            // Every sub-line edit ends with one layout notification for the whole caliper and
            // marks it modified.
            this.NotifyElementPropertyChanged(this.lengthGraphics, GraphicEditFlags.Layout);
            this.Element.SetModified();
        }

        #endregion
        #region MouseEvent
        
        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            // A press with any button other than the left changes nothing here, though a
            // right-button release still ends the second drawing stage in OnMouseUpCore.
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            switch (this.OperationMode)
            {
                case GraphicOperationMode.DrawElement:
                    this.CurrentDragHandle = GetNextDrawingHandle();
                    break;

                case GraphicOperationMode.EditElement:
                    this.GeometryChanged = false;
                    break;
            }
            if (this.CurrentDragHandle != null)
                this.CurrentDragStartPoint = point;
        }

        protected override void OnMouseMoveCore(Point point, MouseEventArgs e)
        {
            // Drawing always follows the raw cursor; in edit mode only context 0 handles are
            // stepped, and the step's return value is ignored.
            double dx = point.X - this.CurrentDragStartPoint.X;
            double dy = point.Y - this.CurrentDragStartPoint.Y;
            switch (this.OperationMode)
            {
                case GraphicOperationMode.DrawElement:
                    DrawGraphicElement(point);
                    break;
                case GraphicOperationMode.EditElement:
                    if (this.CurrentDragHandle != null)
                    {
                        if ((int)this.CurrentDragHandle.OwnerContext == 0)
                            GetHandleMoveStep(ref dx, ref dy);

                        MoveHandle(this.CurrentDragHandle, this.CurrentDragStartPoint, dx, dy);
                    }
                    break;
            }
            // The next move measures from where this one ended.
            this.CurrentDragStartPoint = new Point(this.CurrentDragStartPoint.X + dx, this.CurrentDragStartPoint.Y + dy);

            if (dx != 0 || dy != 0)
                this.GeometryChanged = true;
        }

        protected override void OnMouseUpCore(Point point, MouseButtonEventArgs e)
        {
            if (this.lengthGraphics == null || this.OperationMode != GraphicOperationMode.DrawElement)
                return;

            double value;
            if (this.normalineDrawn)
            {
                value = Math.Abs(this.lengthGraphics.BaseLine1.X1 - point.X) + Math.Abs(this.lengthGraphics.BaseLine1.Y1 - point.Y);
                if (value > 2 || e.ChangedButton == MouseButton.Right)
                {
                    this.OperationMode = GraphicOperationMode.EditElement;
                    this.CurrentDragHandle = null;
                    this.NotifyElementPropertyChanged(this.lengthGraphics, GraphicEditFlags.Layout | GraphicEditFlags.Geometry);
                    this.SetDrawingFinished(true);
                    return;
                }
            }

            value = Math.Abs(this.lengthGraphics.NormalLine.X1 - point.X) + Math.Abs(this.lengthGraphics.NormalLine.Y1 - point.Y);
            if (value > 2)
            {
                this.normalineDrawn = true;
                this.CurrentDragStartPoint = new Point(this.lengthGraphics.NormalLine.X2, this.lengthGraphics.NormalLine.Y2);
            }
            else if (this.ReferenceElement != null)
            {
                // After a click without a real drag, with a ReferenceElement present, the caliper
                // copies that element and is shifted so its normal line starts at the click, then
                // drawing ends. With no ReferenceElement nothing changes and draw mode continues.
                this.lengthGraphics.CopyAllPropertiesFrom(this.ReferenceElement);
                TranslateTransform t = new TranslateTransform(point.X - this.lengthGraphics.NormalLine.X1, point.Y - this.lengthGraphics.NormalLine.Y1);
                this.lengthGraphics.Transform(t);
                this.OperationMode = GraphicOperationMode.EditElement;
                this.CurrentDragHandle = null;
                this.NotifyElementPropertyChanged(this.lengthGraphics, GraphicEditFlags.Layout | GraphicEditFlags.Geometry);
                this.SetDrawingFinished(true);
            }
        }
        #endregion

        #region helper
        private void DrawGraphicElement(Point currentPoint)
        {
            if (this.lengthGraphics == null || this.OperationMode != GraphicOperationMode.DrawElement)
                return;

            LineGraphics normalLine = this.lengthGraphics.NormalLine;
            LineGraphics baseLine1 = this.lengthGraphics.BaseLine1;
            LineGraphics baseLine2 = this.lengthGraphics.BaseLine2;
            Point point = new Point();
            Point pp2 = new Point();

            if (!this.normalineDrawn)
            {
                normalLine.X2 = currentPoint.X;
                normalLine.Y2 = currentPoint.Y;

                if (baseLine1 == null)
                    baseLine1 = this.lengthGraphics.BaseLine1 = new LineGraphics();
                if (baseLine2 == null)
                    baseLine2 = this.lengthGraphics.BaseLine2 = new LineGraphics();

                baseLine1.X1 = normalLine.X1;
                baseLine1.Y1 = normalLine.Y1;
                baseLine1.X2 = normalLine.X1;
                baseLine1.Y2 = normalLine.Y1;
                baseLine2.X1 = normalLine.X2;
                baseLine2.Y1 = normalLine.Y2;
                baseLine2.X2 = normalLine.X2;
                baseLine2.Y2 = normalLine.Y2;
            }
            else
            {
                // Second stage: only the base line ends follow the normal line, so the base line
                // starts stay where the first stage left them and each normal line end stays
                // joined to a base line end.
                GeometryHelper.ParallelLinePoint(new Point(normalLine.X1, normalLine.Y1), new Point(normalLine.X2, normalLine.Y2),
                    currentPoint, out point, out pp2);
                normalLine.X1 = point.X;
                normalLine.Y1 = point.Y;
                normalLine.X2 = pp2.X;
                normalLine.Y2 = pp2.Y;

                baseLine1.X2 = point.X;
                baseLine1.Y2 = point.Y;
                baseLine2.X2 = pp2.X;
                baseLine2.Y2 = pp2.Y;
            }
            this.Element.SetModified();
        }
        #endregion

    }
}
