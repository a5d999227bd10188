/*
 * Drives the drawing and editing of a caliper made of three lines: BaseLine1, a NormalLine from a
 * point on BaseLine1 to the cursor, and BaseLine2 through the NormalLine's far end, parallel to
 * BaseLine1. Drawing has two phases, switched by baselineDrawn: one press, move and release
 * stretches BaseLine1, and a second drag places the normal line and BaseLine2 through
 * DrawGraphicElement. In editing, each handle drag goes to a lazily created
 * LineGraphicsManipulator for the line that owns the handle. In most cases the other lines are
 * then rebuilt with GeometryHelper so all three stay linked. A caliper-level handle with context 0
 * moves all three lines together, and every change ends in Element.SetModified.
 */
using System;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Graphics;
using System.ServiceModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input; 
using System.Windows.Controls;
namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Tags the class with a manipulator name and a pipe-delimited list of graphic type names.
    /// </summary>
    [GraphicManipulator("CaliperGraphicsManipulator", "|CaliperGraphics|CoordinateSystemGraphics|")]
    public class CaliperGraphicsManipulator : GraphicManipulator
    {
        /// <summary>
        /// False while only BaseLine1 follows the mouse; set once a release lands more than 2
        /// units, counted as |dx| + |dy|, from BaseLine1's start, and never reset in this class.
        /// </summary>
        bool baselineDrawn = false;
        CaliperGraphics caliperGraphics;
        public CaliperGraphicsManipulator(GraphicElement graphicElement)
            : base(graphicElement)
        {
            // The as cast leaves this null for any other element type; GetNextDrawingHandleCore,
            // MoveHandleCore and DrawGraphicElement return early in that case, but the mouse
            // handlers do not check for it.
            caliperGraphics = Element as CaliperGraphics;
        }

        /// <summary>
        /// Created on the first read of NormalLineManipulator and bound to the NormalLine object
        /// present at that moment; assigning a new caliperGraphics.NormalLine later does not
        /// rebuild it.
        /// </summary>
        GraphicManipulator normalLineManipulator = null;
        protected GraphicManipulator NormalLineManipulator
        {
            get
            {
                if (normalLineManipulator == null)
                {
                    normalLineManipulator = new LineGraphicsManipulator(caliperGraphics.NormalLine);
                }
                return normalLineManipulator;
            }
        }

        /// <summary>
        /// Bound the same way to the BaseLine1 object present on first read.
        /// </summary>
        GraphicManipulator baseLine1Manipulator = null;
        protected GraphicManipulator BaseLine1Manipulator
        {
            get
            {
                if (baseLine1Manipulator == null)
                {
                    baseLine1Manipulator = new LineGraphicsManipulator(caliperGraphics.BaseLine1);
                }
                return baseLine1Manipulator;
            }
        }

        /// <summary>
        /// Bound the same way to the BaseLine2 object present on first read.
        /// </summary>
        GraphicManipulator baseLine2Manipulator = null;
        protected GraphicManipulator BaseLine2Manipulator
        {
            get
            {
                if (baseLine2Manipulator == null)
                {
                    baseLine2Manipulator = new LineGraphicsManipulator(caliperGraphics.BaseLine2);
                }
                return baseLine2Manipulator;
            }
        }

        /// <summary>
        /// While BaseLine1 is still being drawn, this only makes sure BaseLine1 exists, advances
        /// its own manipulator and offers no caliper handle. Afterwards it creates NormalLine and
        /// BaseLine2 if they are missing and hands out the normal line's next drawing handle, so
        /// the second drag moves the normal line.
        /// </summary>
        protected override Handle GetNextDrawingHandleCore()
        {
            if (caliperGraphics == null) return null;
            if (!baselineDrawn)
            {
                if (caliperGraphics.BaseLine1 == null)
                {
                    caliperGraphics.BaseLine1 = new LineGraphics();
                }
                BaseLine1Manipulator.GetNextDrawingHandle();
                return null;
            }

            if (caliperGraphics.NormalLine == null)
            {
                caliperGraphics.NormalLine = new LineGraphics();
            }

            if (caliperGraphics.BaseLine2 == null)
            {
                caliperGraphics.BaseLine2 = new LineGraphics();
            }

            return NormalLineManipulator.GetNextDrawingHandle();
        }

        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {
            // A zero delta changes nothing, so it neither notifies nor marks the element modified.
            if (caliperGraphics == null || handle == null || (dx == 0 && dy == 0))
            {
                return;
            }
            // OwnerContext must hold a boxed int, the handle's index within its owner; unboxing
            // any other value throws.
            int hp = (int)handle.OwnerContext;
            // ownerGp records which line owns the handle: 0 for BaseLine1, 1 for NormalLine, 2 for
            // BaseLine2, and -1 for any other owner, which is treated as a handle of the caliper
            // as a whole.
            int ownerGp = -1;
            if (handle.Owner == caliperGraphics.BaseLine1)
            {
                ownerGp = 0;
            }
            else if (handle.Owner == caliperGraphics.NormalLine)
            {
                ownerGp = 1;
            }
            else if (handle.Owner == caliperGraphics.BaseLine2)
            {
                ownerGp = 2;
            }
            if (ownerGp < 0)
            {
                // Context 0 translates the whole caliper: with dx 4 and dy -2, every endpoint of
                // all three lines shifts by (4, -2), so lengths, angles and spacing are kept.
                if (hp == 0)
                {
                    caliperGraphics.BaseLine1.X1 += dx;
                    caliperGraphics.BaseLine1.Y1 += dy;
                    caliperGraphics.BaseLine1.X2 += dx;
                    caliperGraphics.BaseLine1.Y2 += dy;

                    caliperGraphics.BaseLine2.X1 += dx;
                    caliperGraphics.BaseLine2.Y1 += dy;
                    caliperGraphics.BaseLine2.X2 += dx;
                    caliperGraphics.BaseLine2.Y2 += dy;

                    caliperGraphics.NormalLine.X1 += dx;
                    caliperGraphics.NormalLine.Y1 += dy;
                    caliperGraphics.NormalLine.X2 += dx;
                    caliperGraphics.NormalLine.Y2 += dy;
                    NotifyElementPropertyChanged(caliperGraphics, GraphicEditFlags.Translated);
                    Element.SetModified();
                    return;
                }
                // Any other context on a caliper-level handle moves nothing but still marks the
                // element modified.
                Element.SetModified();
                return;
            }

            LineGeometry curNormalLingGeometry;
            LineGraphics baseLine1 = caliperGraphics.BaseLine1;
            LineGraphics normalLine = caliperGraphics.NormalLine;
            LineGraphics baseLine2 = caliperGraphics.BaseLine2;
            Point startPoint = new Point();
            Point endPoint = new Point();
            switch (ownerGp)
            {
                // BaseLine1 is dragged and becomes the fixed reference. The normal line keeps its
                // end at (X2, Y2) and gets a new start from NormalPoint on BaseLine1. BaseLine2 is
                // rebuilt by ParallelLinePoint parallel to BaseLine1 through that end.
                case 0:
                    {
                        BaseLine1Manipulator.MoveHandle(handle, dragStartPoint, dx, dy);
                        if (baseLine1 != null && normalLine != null)
                        {
                            GeometryHelper.NormalPoint(new Point(baseLine1.X1, baseLine1.Y1),
                                new Point(baseLine1.X2, baseLine1.Y2),
                                new Point(normalLine.X2, normalLine.Y2), out startPoint); 
                            normalLine.X1 = startPoint.X;
                            normalLine.Y1 = startPoint.Y;

                            GeometryHelper.ParallelLinePoint(new Point(baseLine1.X1, baseLine1.Y1),
                                new Point(baseLine1.X2, baseLine1.Y2),
                                 new Point(normalLine.X2, normalLine.Y2), out startPoint, out endPoint); 
                            if (baseLine2 != null)
                            {
                                baseLine2.X1 = startPoint.X;
                                baseLine2.Y1 = startPoint.Y;
                                baseLine2.X2 = endPoint.X;
                                baseLine2.Y2 = endPoint.Y;
                            }
                        }

                        NotifyElementPropertyChanged(caliperGraphics, GraphicEditFlags.Geometry);
                        break;
                    }
                case 1:
                    {
                        // The normal line's segment is captured before its manipulator moves it,
                        // because handle 0 rebuilds the line from this old direction.
                        curNormalLingGeometry = new LineGeometry(new Point(normalLine.X1, normalLine.Y1), new Point(normalLine.X2, normalLine.Y2));
                        NormalLineManipulator.MoveHandle(handle, dragStartPoint, dx, dy);
                        switch (hp)
                        {
                            case 0:
                                // Handle 0: the normal line is replaced by the segment
                                // ParallelLinePoint gives parallel to the old line through
                                // dragStartPoint, the drag point before this move; both base lines
                                // are left as they are.
                                GeometryHelper.ParallelLinePoint(curNormalLingGeometry.StartPoint, curNormalLingGeometry.EndPoint, dragStartPoint,  out startPoint, out endPoint); 
                                normalLine.X1 = startPoint.X;
                                normalLine.Y1 = startPoint.Y;
                                normalLine.X2 = endPoint.X;
                                normalLine.Y2 = endPoint.Y;
                                NotifyElementPropertyChanged(caliperGraphics, GraphicEditFlags.Geometry);
                                break;
                            case 1:
                                {
                                    // Handle 1: BaseLine2 is the reference. The normal line's end
                                    // is reset from NormalPoint for its start on BaseLine2, and
                                    // BaseLine1 is rebuilt parallel to BaseLine2 through the
                                    // normal line's start. These steps assume all three lines
                                    // exist.
                                    GeometryHelper.NormalPoint(new Point(baseLine2.X1, baseLine2.Y1),
                                        new Point(baseLine2.X2, baseLine2.Y2),
                                        new Point(normalLine.X1, normalLine.Y1), out startPoint); 

                                    normalLine.X2 = startPoint.X;
                                    normalLine.Y2 = startPoint.Y;

                                    GeometryHelper.ParallelLinePoint(new Point(baseLine2.X1, baseLine2.Y1),
                                        new Point(baseLine2.X2, baseLine2.Y2),
                                        new Point(normalLine.X1, normalLine.Y1),
                                        out startPoint, out endPoint); 

                                    baseLine1.X1 = startPoint.X;
                                    baseLine1.Y1 = startPoint.Y;
                                    baseLine1.X2 = endPoint.X;
                                    baseLine1.Y2 = endPoint.Y;

                                    NotifyElementPropertyChanged(caliperGraphics, GraphicEditFlags.Geometry);
                                    break;
                                }
                            case 2:
                                // Handle 2 follows the same steps as a BaseLine1 drag: BaseLine1
                                // stays fixed, and the normal start and BaseLine2 are rebuilt from
                                // the normal line's end.
                                if (baseLine1 != null && normalLine != null)
                                {
                                    GeometryHelper.NormalPoint(new Point(baseLine1.X1, baseLine1.Y1),
                                        new Point(baseLine1.X2, baseLine1.Y2),
                                        new Point(normalLine.X2, normalLine.Y2),  out startPoint); 
                                    normalLine.X1 = startPoint.X;
                                    normalLine.Y1 = startPoint.Y;

                                    GeometryHelper.ParallelLinePoint(new Point(baseLine1.X1, baseLine1.Y1),
                                        new Point(baseLine1.X2, baseLine1.Y2),
                                        new Point(normalLine.X2, normalLine.Y2),
                                        out startPoint, out endPoint); 
                                    if (baseLine2 != null)
                                    {
                                        baseLine2.X1 = startPoint.X;
                                        baseLine2.Y1 = startPoint.Y;
                                        baseLine2.X2 = endPoint.X;
                                        baseLine2.Y2 = endPoint.Y;
                                    }
                                }
                                NotifyElementPropertyChanged(caliperGraphics, GraphicEditFlags.Geometry);
                                break;
                        }
                        break;
                    }
                case 2:
                    {
                        // BaseLine2 is dragged, mirroring case 0 with the roles swapped. The
                        // normal line keeps its start, its end is reset from NormalPoint on
                        // BaseLine2, and BaseLine1 is rebuilt parallel to BaseLine2 through that
                        // start; no null checks are made here.
                        BaseLine2Manipulator.MoveHandle(handle, dragStartPoint, dx, dy);
                        GeometryHelper.NormalPoint(new Point(baseLine2.X1, baseLine2.Y1),
                            new Point(baseLine2.X2, baseLine2.Y2),
                            new Point(normalLine.X1, normalLine.Y1), out startPoint);

                        normalLine.X2 = startPoint.X;
                        normalLine.Y2 = startPoint.Y;

                        GeometryHelper.ParallelLinePoint(new Point(baseLine2.X1, baseLine2.Y1),
                            new Point(baseLine2.X2, baseLine2.Y2),
                            new Point(normalLine.X1, normalLine.Y1), out startPoint, out endPoint);

                        baseLine1.X1 = startPoint.X;
                        baseLine1.Y1 = startPoint.Y;
                        baseLine1.X2 = endPoint.X;
                        baseLine1.Y2 = endPoint.Y;

                        NotifyElementPropertyChanged(caliperGraphics, GraphicEditFlags.Geometry);
                        break;
                    }
            }
            // Reached by every owned-handle case, including a NormalLine context outside 0 to 2,
            // where only what the line manipulator moved has changed.
            Element.SetModified();
        }

        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            // Only a left press starts or prepares a drag; other buttons leave the drag state
            // untouched.
            if (e.LeftButton != MouseButtonState.Pressed) return;

            switch (OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    // Phase one: the press starts BaseLine1 and takes its drawing handle as the
                    // drag handle.
                    if (!baselineDrawn)
                    {
                        if (caliperGraphics.BaseLine1 == null)
                        {
                            caliperGraphics.BaseLine1 = new LineGraphics();
                        }
                        CurrentDragHandle = BaseLine1Manipulator.GetNextDrawingHandle();
                    }
                    else
                    {
                        if (caliperGraphics.NormalLine == null)
                        {
                            caliperGraphics.NormalLine = new LineGraphics();
                        }

                        if (caliperGraphics.BaseLine2 == null)
                        {
                            caliperGraphics.BaseLine2 = new LineGraphics();
                        }
                        // An all-zero NormalLine is taken as not yet placed, so it and BaseLine2
                        // both collapse onto the press point before the drag stretches them; any
                        // normal line whose four coordinates are all zero is reset this way.
                        if (caliperGraphics.NormalLine.X1 == 0
                            && caliperGraphics.NormalLine.X2 == 0
                            && caliperGraphics.NormalLine.Y1 == 0
                            && caliperGraphics.NormalLine.Y2 == 0)
                        {
                            caliperGraphics.NormalLine.X1 = point.X;
                            caliperGraphics.NormalLine.Y1 = point.Y;

                            caliperGraphics.NormalLine.X2 = point.X;
                            caliperGraphics.NormalLine.Y2 = point.Y;

                            caliperGraphics.BaseLine2.X1 = point.X;
                            caliperGraphics.BaseLine2.Y1 = point.Y;

                            caliperGraphics.BaseLine2.X2 = point.X;
                            caliperGraphics.BaseLine2.Y2 = point.Y;
                        }
                        CurrentDragHandle = NormalLineManipulator.GetNextDrawingHandle();
                    }
                    break;
                case GraphicOperationMode.Editing:
                    // Cleared at each press so that GeometryChanged afterwards reports only
                    // whether this drag moved anything.
                    GeometryChanged = false;
                    break;
            }
            // This method sets a handle only while drawing; the drag start is recorded only when
            // some handle is active.
            if (CurrentDragHandle != null)
            {
                CurrentDragStartPoint = point;
            }
        }

        protected override void OnMouseMoveCore(Point point, MouseEventArgs e)
        {
            // The delta is measured from the last applied drag point, not from the press point, so
            // each move is incremental.
            double dex = point.X - CurrentDragStartPoint.X;
            double dey = point.Y - CurrentDragStartPoint.Y;
            switch (OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    DrawGraphicElement(point);
                    break;
                case GraphicOperationMode.Editing:
                    if (CurrentDragHandle != null)
                    {
                        // Only context-0 handles pass through GetHandleMoveStep, which may change
                        // dex and dey by reference before they are applied.
                        if ((int)CurrentDragHandle.OwnerContext == 0)
                        {
                            GetHandleMoveStep(ref dex, ref dey);
                        }
                        MoveHandle(CurrentDragHandle, CurrentDragStartPoint, dex, dey);
                    }
                    break;
            }
            // The drag point advances by the delta as GetHandleMoveStep may have altered it, so
            // any part held back stays in the next move's delta instead of being lost. While
            // drawing, the delta is unchanged and this simply tracks the cursor.
            CurrentDragStartPoint = new Point(CurrentDragStartPoint.X + dex, CurrentDragStartPoint.Y + dey);
            if (dex != 0 || dey != 0)
            {
                GeometryChanged = true;
            }
        }

        protected override void OnMouseUpCore(Point point, MouseButtonEventArgs e)
        {
            switch (OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    if (baselineDrawn)
                    {
                        // Phase two ends once the release is more than 2 units from the normal
                        // line's start, counted as |dx| + |dy|. With the start at (10, 10), a
                        // release at (11, 12) gives 3 and finishes, while (11, 11) gives 2 and
                        // does not.
                        double dd = Math.Abs(caliperGraphics.NormalLine.X1 - point.X) + Math.Abs(caliperGraphics.NormalLine.Y1 - point.Y);
                        if (dd > 2)
                        {
                            OperationMode = GraphicOperationMode.Editing;
                            CurrentDragHandle = null;
                            NotifyElementPropertyChanged(caliperGraphics, GraphicEditFlags.Resource | GraphicEditFlags.Geometry);
                            this.SetDrawingFinished(true);
                            return;
                        }
                    }

                    // Reached in phase one, and also in phase two when the release stayed within 2
                    // of the normal start. The same test against BaseLine1's start decides whether
                    // the base line is long enough to move on.
                    double dx = Math.Abs(caliperGraphics.BaseLine1.X1 - point.X) + Math.Abs(caliperGraphics.BaseLine1.Y1 - point.Y);
                    if (dx > 2)
                    {
                        baselineDrawn = true;
                        // The flag is set first so that the next drawing handle belongs to the
                        // second phase rather than to BaseLine1.
                        CurrentDragHandle = GetNextDrawingHandle();
                    }
                    else if(ReferenceElement !=null)
                    {
                        // A release within 2 of BaseLine1's start copies the reference caliper and
                        // shifts it by the release point minus its BaseLine1 start. A start at (5,
                        // 5) released at (20, 30) moves every line by (15, 25), and drawing
                        // finishes. Without a ReferenceElement, such a release does nothing and
                        // drawing continues.
                        caliperGraphics.CopyAllPropertiesFrom(ReferenceElement);
                        TranslateTransform tt = new TranslateTransform(point.X - caliperGraphics.BaseLine1.X1, point.Y - caliperGraphics.BaseLine1.Y1);
                        caliperGraphics.Transform(tt);
                    
                        OperationMode = GraphicOperationMode.Editing;
                        CurrentDragHandle = null;
                        NotifyElementPropertyChanged(caliperGraphics, GraphicEditFlags.Resource | GraphicEditFlags.Geometry);
                        this.SetDrawingFinished(true);
                    }

                    break;
                case GraphicOperationMode.Editing:
                    break;
            }
        }

        void DrawGraphicElement(Point currentPoint)
        {
            // Acts only in drawing mode on a caliper, and returns when none of the three lines
            // exists yet.
            if (caliperGraphics == null || OperationMode != GraphicOperationMode.Drawing) return;
            if ((caliperGraphics.BaseLine1 == null) && (caliperGraphics.BaseLine2 == null) && (caliperGraphics.NormalLine == null)) return;
            Point sp = new Point();
            Point ep = new Point();
            LineGraphics baseLine1 = caliperGraphics.BaseLine1;
            if (!baselineDrawn)
            {
                // Phase one: only BaseLine1's end follows the cursor.
                baseLine1.X2 = currentPoint.X;
                baseLine1.Y2 = currentPoint.Y;
            }
            else
            {
                LineGraphics normalLine = caliperGraphics.NormalLine;
                LineGraphics baseLine2 = caliperGraphics.BaseLine2;

                // Phase two: the cursor is the normal line's end, its start is NormalPoint's
                // result on BaseLine1, and BaseLine2 is the ParallelLinePoint line to BaseLine1
                // through the cursor, so BaseLine1 stays put while the caliper width follows the
                // mouse. sp is copied into the normal line before the second call overwrites it.
                GeometryHelper.NormalPoint(new Point(baseLine1.X1, baseLine1.Y1),
                    new Point(baseLine1.X2, baseLine1.Y2),
                    currentPoint, out sp);

                normalLine.X1 = sp.X;
                normalLine.Y1 = sp.Y;
                normalLine.X2 = currentPoint.X;
                normalLine.Y2 = currentPoint.Y;

                GeometryHelper.ParallelLinePoint(new Point(baseLine1.X1, baseLine1.Y1),
                    new Point(baseLine1.X2, baseLine1.Y2),
                    currentPoint, out sp, out ep);

                baseLine2.X1 = sp.X;
                baseLine2.Y1 = sp.Y;
                baseLine2.X2 = ep.X;
                baseLine2.Y2 = ep.Y;
            }
            // Marks the element modified on every drawing update, but raises no property-changed
            // notification; that is sent when drawing finishes.
            Element.SetModified();
        }
    }
}
