/*
 * Drives a multi-caliper shape through creation and editing in response to mouse events. In Create
 * mode, presses first work on the single base line. Once a release lands far enough from the base
 * line's start, each press appends a normal line and a companion line at the same index in
 * BaseLines, and DrawGraphicElement keeps that pair fitted to the cursor. A right release drops
 * the pair still following the cursor and switches to Edit. In Edit mode, mouse moves pass small
 * step-by-step deltas to MoveHandleCore, which moves the whole shape, the base line or one normal
 * line, then re-fits the lines that depend on it with GeometryHelper. The shared baselineDrawn
 * flag decides whether presses and moves act on the base line or on normal lines.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;
using System.Windows.Media;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// The second argument lists two type names, but the constructor keeps only elements that are
    /// MultiCalipersGraphics; for anything else the field stays null and the methods that test it
    /// return early.
    /// </summary>
    [GraphicManipulator("MultiCaliperGraphicsManipulator", "|MultiCalipersGraphics|MultiDistanceGraphics|")]
    public class MultiCaliperGraphicsManipulator : GraphicManipulator
    {
        /// <summary>
        /// Flag indicates whether the base line has been drawn or not.
        /// </summary>
        private bool baselineDrawn;
        /// <summary>
        /// Typed view of Element, or null when Element is another type; every path that uses it has
        /// tested it for null first.
        /// </summary>
        private MultiCalipersGraphics multiCaliperGraphics;
        /// <summary>
        /// Created on first use and then reused, so drawing and dragging the base line share one
        /// manipulator bound to the BaseLine object present at that time.
        /// </summary>
        private GraphicManipulator baseLineManipulator;

        public MultiCaliperGraphicsManipulator(GraphicElement graphicElement) : base(graphicElement)
        {
            multiCaliperGraphics = Element as MultiCalipersGraphics;
        }

        protected GraphicManipulator BaseLineManipulator
        {
            get
            {
                if (baseLineManipulator == null)
                {
                    baseLineManipulator = new LineGraphicsManipulator(multiCaliperGraphics.BaseLine);
                }
                return baseLineManipulator;
            }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            // Any switch into Edit mode, including the ones made at the end of creation, marks the
            // base line as finished. GetNextDrawingHandleCore and DrawGraphicElement then treat it
            // as done from then on.
            if (propertyName.Equals("OperationMode") && OperationMode == GraphicOperationMode.EditGraphics)
            {
                baselineDrawn = true;
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Get next graphic element for creating.
        /// </summary>
        /// <returns></returns>
        protected override Handle GetNextDrawingHandleCore()
        {
            if (multiCaliperGraphics == null)
            {
                return null;
            }

            // if base line is no drawn
            if (!baselineDrawn)
            {
                // Until the base line is finished, drawing handles come from the base line's own
                // manipulator, so presses in Create mode work on BaseLine.
                return BaseLineManipulator.GetNextDrawingHandle();
            }

            //Add a new line graphics to represent the new graph element
            LineGraphics newLineLine = new LineGraphics();
            newLineLine.CopyRenderPropertiesFrom(multiCaliperGraphics);
            newLineLine.IsMeasurementVisible = multiCaliperGraphics.IsMeasurementVisible;

            // The new normal line copies the shape's render settings and measurement visibility;
            // handle 1 is hidden and handle 0 shown.
            if (newLineLine.VisibleHandles.Contains(1))
            {
                newLineLine.VisibleHandles.Remove(1);
            }

            newLineLine.VisibleHandles.Add(0);
            multiCaliperGraphics.NormalLines.Add(newLineLine);

            // The companion line goes into BaseLines at the same index as the new normal line, and
            // it starts with no text. MoveHandleCore and DrawGraphicElement rely on NormalLines[i]
            // and BaseLines[i] being a pair.
            LineGraphics newBaseLine = new LineGraphics();
            newBaseLine.TextCollection.Clear();
            multiCaliperGraphics.BaseLines.Add(newBaseLine);

            return new LineGraphicsManipulator(newLineLine).GetNextDrawingHandle();
        }

        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {         
            // A zero delta returns before SetModified, so a move that changes nothing does not
            // mark the element modified.
            if (multiCaliperGraphics == null || handle == null || (dx == 0.0 && dy == 0.0))
            {
                return;
            }

            // OwnerContext is unboxed to int and read as the handle's role. On a handle owned by
            // neither the base line nor a normal line, 0 moves the whole shape. On a normal line,
            // 0 or 1 shifts it and 2 re-fits it to the base line.
            int mode = (int) handle.OwnerContext;
            bool isBaseLineHandle = false;
            if (handle.Owner == multiCaliperGraphics.BaseLine)
            {
                isBaseLineHandle = true;
            }

            // lineIndex stays -1 for base line handles and for handles whose owner is not in
            // NormalLines; the second case is the whole-shape handle.
            int lineIndex = -1;
            if (!isBaseLineHandle)
            {
                for (int i = 0; i < multiCaliperGraphics.NormalLines.Count; i++)
                {
                    if (handle.Owner == multiCaliperGraphics.NormalLines[i])
                    {
                        lineIndex = i;
                        break;
                    }
                }
            }

            if (lineIndex < 0 && !isBaseLineHandle)
            {
                // Only mode 0 is acted on here; other modes on such a handle move nothing but
                // still reach SetModified.
                if (mode == 0)
                {
                    multiCaliperGraphics.BaseLine.X1 += dx;
                    multiCaliperGraphics.BaseLine.Y1 += dy;
                    multiCaliperGraphics.BaseLine.X2 += dx;
                    multiCaliperGraphics.BaseLine.Y2 += dy;

                    // The base line, every normal line and every companion line get the same
                    // offset, so the shape keeps its form; null entries are skipped.
                    foreach (LineGraphics lineGraphics in multiCaliperGraphics.NormalLines)
                    {
                        if (lineGraphics != null)
                        {
                            lineGraphics.X1 += dx;
                            lineGraphics.Y1 += dy;
                            lineGraphics.X2 += dx;
                            lineGraphics.Y2 += dy;
                        }
                    }

                    foreach (LineGraphics lineGraphics in multiCaliperGraphics.BaseLines)
                    {
                        if (lineGraphics != null)
                        {
                            lineGraphics.X1 += dx;
                            lineGraphics.Y1 += dy;
                            lineGraphics.X2 += dx;
                            lineGraphics.Y2 += dy;
                        }
                    }

                    NotifyElementPropertyChanged(multiCaliperGraphics, GraphicEditFlags.GeometryChanged);
                }
            }
            else
            {
                Point baseLineP1 = new Point();
                Point baseLineP2 = new Point();
                if (isBaseLineHandle)
                {
                    // The base line is moved first, so the loop re-fits every pair against its new
                    // position. Each normal line keeps its end X2,Y2, and its start is set to the
                    // point NormalPoint gives on the new base line. Its companion is then rebuilt
                    // from ParallelLinePoint through that same end. BaseLines must hold at least
                    // as many entries as NormalLines, since both are read at index i.
                    BaseLineManipulator.MoveHandle(handle, dragStartPoint, dx, dy);

                    Point baseLinePt1 = new Point(multiCaliperGraphics.BaseLine.X1, multiCaliperGraphics.BaseLine.Y1);
                    Point baseLinePt2 = new Point(multiCaliperGraphics.BaseLine.X2, multiCaliperGraphics.BaseLine.Y2);
                    for (int i = 0; i < multiCaliperGraphics.NormalLines.Count; i++)
                    {
                        LineGraphics normalLine = multiCaliperGraphics.NormalLines[i] as LineGraphics;
                        LineGraphics baseLine = multiCaliperGraphics.BaseLines[i] as LineGraphics;

                        if (normalLine != null && baseLine != null)
                        {
                            Point normalP2 = new Point(normalLine.X2, normalLine.Y2);
                            // baseLineP1 is reused: NormalPoint's result is copied into the normal
                            // line before ParallelLinePoint overwrites it.
                            GeometryHelper.NormalPoint(baseLinePt1, baseLinePt2, normalP2, out baseLineP1);
                            normalLine.X1 = baseLineP1.X;
                            normalLine.Y1 = baseLineP1.Y;

                            GeometryHelper.ParallelLinePoint(baseLinePt1, baseLinePt2, normalP2, out baseLineP1, out baseLineP2);
                            baseLine.X1 = baseLineP1.X;
                            baseLine.Y1 = baseLineP1.Y;
                            baseLine.X2 = baseLineP2.X;
                            baseLine.Y2 = baseLineP2.Y;
                        }
                    }
                }
                else
                {
                    // find the pair for normal line and base line with lineIndex.

                    if (lineIndex < 0)
                    {
                        return;
                    }

                    // the current moving normal line
                    LineGraphics normalLine = multiCaliperGraphics.NormalLines[lineIndex] as LineGraphics;
                    LineGraphics baseLine = multiCaliperGraphics.BaseLines[lineIndex] as LineGraphics;

                    LineGraphicsManipulator lineManipulator = new LineGraphicsManipulator(normalLine);

                    // The geometry is captured before MoveHandle, so the re-fit in modes 0 and 1
                    // uses the line as it was before this step.
                    LineGeometry lineGeometry = new LineGeometry(new Point(normalLine.X1, normalLine.Y1),
                        new Point(normalLine.X2, normalLine.Y2));

                    lineManipulator.MoveHandle(handle, dragStartPoint, dx, dy);
                    
                    switch (mode)
                    {
                        case 0:
                        case 1:
                            // Modes 0 and 1 replace the endpoints MoveHandle produced with the two
                            // points ParallelLinePoint derives from the old line and the pointer
                            // position this step reaches: dragStartPoint, the cursor position from
                            // the previous move, advanced by the delta.
                            GeometryHelper.ParallelLinePoint(lineGeometry.StartPoint, lineGeometry.EndPoint, new Point(dragStartPoint.X + dx, dragStartPoint.Y + dy),
                                                             out baseLineP1, out baseLineP2);

                            normalLine.X1 = baseLineP1.X;
                            normalLine.Y1 = baseLineP1.Y;
                            normalLine.X2 = baseLineP2.X;
                            normalLine.Y2 = baseLineP2.Y;
                            break;

                        case 2:
                            // Mode 2 keeps the normal line's end and re-anchors its start on the
                            // base line, then rebuilds the paired companion line through that end.
                            // This is the same re-fit done for every pair after a base line move.
                            Point baseLinePt1 = new Point(multiCaliperGraphics.BaseLine.X1, multiCaliperGraphics.BaseLine.Y1);
                            Point baseLinePt2 = new Point(multiCaliperGraphics.BaseLine.X2, multiCaliperGraphics.BaseLine.Y2);
                            Point normalP2 = new Point(normalLine.X2, normalLine.Y2);
                            GeometryHelper.NormalPoint(baseLinePt1, baseLinePt2, normalP2, out baseLineP1);
                            normalLine.X1 = baseLineP1.X;
                            normalLine.Y1 = baseLineP1.Y;

                            GeometryHelper.ParallelLinePoint(baseLinePt1, baseLinePt2, normalP2, out baseLineP1, out baseLineP2);
                            baseLine.X1 = baseLineP1.X;
                            baseLine.Y1 = baseLineP1.Y;
                            baseLine.X2 = baseLineP2.X;
                            baseLine.Y2 = baseLineP2.Y;
                            break;
                    }
                }

                // Both the base line and normal line paths report TextChanged, while the
                // whole-shape move above reports GeometryChanged.
                NotifyElementPropertyChanged(multiCaliperGraphics, GraphicEditFlags.TextChanged);
            }

            Element.SetModified();
        }

        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            // Right presses are ignored; the right button acts only on release, in OnMouseUpCore.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            switch (OperationMode)
            {
                case GraphicOperationMode.Create:
                    // Before the base line is finished this works on BaseLine; afterwards each
                    // left press appends a new normal line pair.
                    CurrentDragHandle = GetNextDrawingHandle();
                    break;
                case GraphicOperationMode.EditGraphics:
                    // Cleared at the start of an edit drag, so it records only whether this drag
                    // moved anything.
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
            // Deltas are measured from CurrentDragStartPoint, which advances at the end by the
            // delta actually applied, so each call passes only the movement since the previous
            // one.
            double dx = point.X - CurrentDragStartPoint.X;
            double dy = point.Y - CurrentDragStartPoint.Y;

            switch (OperationMode)
            {
                case GraphicOperationMode.Create:
                    DrawGraphicElement(point);
                    break;
                case GraphicOperationMode.EditGraphics:
                    if (CurrentDragHandle != null)
                    {
                        if ((int) CurrentDragHandle.OwnerContext == 0)
                        {
                            // Only mode 0 handles have their delta adjusted. The start point
                            // advances only by the adjusted delta, so any part left out is
                            // measured again next time. With the start at (10,10) and the cursor
                            // at (13,10), dx is 3; if it comes back as 2, the start becomes
                            // (12,10).
                            GetHandleMoveStep(ref dx, ref dy);
                        }
                        MoveHandle(CurrentDragHandle, CurrentDragStartPoint, dx, dy);
                    }
                    break;
            }

            CurrentDragStartPoint = new Point(CurrentDragStartPoint.X + dx, CurrentDragStartPoint.Y + dy);
            if (dx != 0 || dy != 0)
            {
                GeometryChanged = true;
            }
        }

        /// <summary>
        /// When user release the mouse left button.
        /// </summary>
        /// <param name="point"></param>
        protected override void OnMouseUpCore(Point point, MouseButtonEventArgs e)
        {
            // Releases matter only while creating; in Edit mode a release does nothing here.
            if (multiCaliperGraphics == null || OperationMode != GraphicOperationMode.Create)
            {
                return;
            }


            if (e.ChangedButton == MouseButton.Right)
            {
                // A right release ends drawing only when more than one normal line exists. The
                // last pair is the one still following the cursor, so it is removed. With one line
                // or none, the right release is ignored and drawing continues.
                if (multiCaliperGraphics.NormalLines != null && multiCaliperGraphics.NormalLines.Count > 1)
                {
                    multiCaliperGraphics.NormalLines.RemoveAt(multiCaliperGraphics.NormalLines.Count - 1);
                    if (multiCaliperGraphics.BaseLines != null && multiCaliperGraphics.BaseLines.Count > 1)
                    {
                        multiCaliperGraphics.BaseLines.RemoveAt(multiCaliperGraphics.BaseLines.Count - 1);
                    }

                    OperationMode = GraphicOperationMode.EditGraphics;

                    CurrentDragHandle = null;
                    NotifyElementPropertyChanged(multiCaliperGraphics, GraphicEditFlags.GeometryChanged | GraphicEditFlags.TextChanged);

                    // finish drawing
                    SetDrawingFinished(true);
                }
            }
            else
            {
                // user not finish drawing base line, the length of base line sholld bigger than two pixesl.
                if (!baselineDrawn)
                {
                    // A short release with no ReferenceElement changes nothing, and creation
                    // continues with the base line unfinished.
                    LineGraphics baseLine = multiCaliperGraphics.BaseLine;
                    // The distance is the sum of the x and y differences from the base line's
                    // start. From (100,100), a release at (101,102) gives 1+2 = 3 and finishes the
                    // base line, while (101,101) gives 2 and counts as a click.
                    double dist = Math.Abs(baseLine.X1 - point.X) + Math.Abs(baseLine.Y1 - point.Y);
                    if (dist > 2)
                    {
                        baselineDrawn = true;
                        // Finishing the base line here at once appends the first normal line pair,
                        // which then follows the cursor.
                        CurrentDragHandle = GetNextDrawingHandle();
                    }
                    else if (ReferenceElement != null)
                    {
                        // use default properties.
                        multiCaliperGraphics.CopyAllPropertiesFrom(ReferenceElement);

                        // The copied shape is moved by the offset from baseLine's start to the
                        // click point, and drawing then ends in Edit mode.
                        TranslateTransform transform = new TranslateTransform(point.X - baseLine.X1, point.Y - baseLine.Y1);
                        multiCaliperGraphics.Transform(transform);

                        //Reset mode to edit
                        OperationMode = GraphicOperationMode.EditGraphics;
                        CurrentDragHandle = null;
                        NotifyElementPropertyChanged(multiCaliperGraphics, GraphicEditFlags.GeometryChanged | GraphicEditFlags.TextChanged);
                        SetDrawingFinished(true);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every Create-mode move. Before the base line is finished it stretches the base
        /// line's end to the cursor; afterwards it re-fits the last normal line pair to the cursor.
        /// </summary>
        private void DrawGraphicElement(Point currentPoint)
        {
            if (multiCaliperGraphics == null || OperationMode != GraphicOperationMode.Create)
            {
                return;
            }

            Point normalP1 = new Point();
            Point normalP2 = new Point();

            if (!baselineDrawn)
            {
                multiCaliperGraphics.BaseLine.X2 = currentPoint.X;
                multiCaliperGraphics.BaseLine.Y2 = currentPoint.Y;
            }
            else if (multiCaliperGraphics.NormalLines.Count > 0)
            {
                Point baseP1 = new Point(multiCaliperGraphics.BaseLine.X1, multiCaliperGraphics.BaseLine.Y1);
                Point baseP2 = new Point(multiCaliperGraphics.BaseLine.X2, multiCaliperGraphics.BaseLine.Y2);

                // The last normal line runs from the point NormalPoint gives on the base line to
                // the cursor, so its free end tracks the mouse while its start stays on the base
                // line.
                GeometryHelper.NormalPoint(baseP1, baseP2, currentPoint, out normalP1);

                LineGraphics lastLine = multiCaliperGraphics.NormalLines[multiCaliperGraphics.NormalLines.Count - 1] as LineGraphics;

                lastLine.X1 = normalP1.X;
                lastLine.Y1 = normalP1.Y;
                lastLine.X2 = currentPoint.X;
                lastLine.Y2 = currentPoint.Y;


                if (multiCaliperGraphics.BaseLines.Count > 0)
                {
                    // normalP1 is reused: its value is already in the normal line before
                    // ParallelLinePoint overwrites it with the companion line's start.
                    GeometryHelper.ParallelLinePoint(baseP1, baseP2, currentPoint, out normalP1, out normalP2);
                   
                    LineGraphics lastBaseLine = multiCaliperGraphics.BaseLines[multiCaliperGraphics.BaseLines.Count - 1] as LineGraphics;
                    lastBaseLine.X1 = normalP1.X;
                    lastBaseLine.Y1 = normalP1.Y;
                    lastBaseLine.X2 = normalP2.X;
                    lastBaseLine.Y2 = normalP2.Y;
                }
            }

            // Reached on every Create-mode move past the first check, even when the base line is
            // finished and no normal line exists yet.
            Element.SetModified();
        }
    }
}
