/*
 * Provides the on-screen editing frame for a legend: a rectangle with eight round grip handles
 * that can be hit-tested, dragged and drawn. A caller sets IsMoving to true when a drag starts,
 * passes pointer movements to MoveSize, and sets IsMoving to false to commit the result. MoveSize
 * shifts whichever edges of the pending rectangle belong to the grabbed handle, and the commit
 * copies those edges into BoundingRect. While a drag is active, Draw shows the pending rectangle
 * dashed next to the committed one. Handles are rebuilt from BoundingRect, so they follow the
 * committed rectangle rather than the pending one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Data
{
    public class ChartLegendManipulator
    {
        /// <summary>
        /// The committed rectangle, which is the one hit-tested and given handles.
        /// </summary>
        private Rect boundingRect;
        /// <summary>
        /// Edges of the pending rectangle during a drag. They start equal to boundingRect's edges
        /// and may cross each other until the drag is committed.
        /// </summary>
        private double movingLeft;
        private double movingTop;
        private double movingRight;
        private double movingBottom;
        private List<LegendHandle> handleCollection;
        private Brush handleBrush;
        private Pen handlePen;
        /// <summary>
        /// Used for both radii, so every handle is a circle centred on a corner or an edge
        /// midpoint.
        /// </summary>
        private double handleRadius;
        private bool moving;
        /// <summary>
        /// Set to true whenever a move starts; only this property's setter clears it.
        /// </summary>
        private bool legendCustomModeMoved;
        private double legendAreaWidth;
        private double legendAreaHeight;

        public ChartLegendManipulator(Rect boundingRect, double handleRadius, Brush handleBrush, Pen handlePen)
        {
            this.boundingRect = boundingRect;
            this.handleBrush = handleBrush;
            this.handlePen = handlePen;
            this.handleRadius = handleRadius;
            this.movingLeft = boundingRect.Left;
            this.movingRight = boundingRect.Right;
            this.movingTop = boundingRect.Top;
            this.movingBottom = boundingRect.Bottom;
            this.moving = false;
            CreateHandles();
        }

        /// <summary>
        /// One grip: its circle geometry and the handle type that says which edges dragging it
        /// moves.
        /// </summary>
        private struct LegendHandle
        {
            private Geometry geometry;
            private ChartLegendHandleType type;

            public LegendHandle(Geometry geometry, ChartLegendHandleType type)
            {
                this.geometry = geometry;
                this.type = type;
            }

            public Geometry Geometry => geometry;
            public ChartLegendHandleType HandleType => type;

            /// <summary>
            /// Tests against the geometry's bounding box, so any point in the square around the
            /// circle counts as a hit. handleType is written in every case, with NoHandle on a
            /// miss.
            /// </summary>
            public bool HitTest(Point pt, ref ChartLegendHandleType handleType)
            {
                if (geometry == null)
                {
                    handleType = ChartLegendHandleType.NoHandle;
                    return false;
                }
                else
                {
                    if (geometry.Bounds.Contains(pt))
                    {
                        handleType = type;
                        return true;
                    }

                    handleType = ChartLegendHandleType.NoHandle;
                    return false;
                }
            }
        }

        public Rect BoundingRect
        {
            get => boundingRect;
            set
            {
                // Assigning a different rectangle also resets the pending edges, which discards
                // any drag that has not been committed.
                if (boundingRect != value)
                {
                    boundingRect = value;
                    this.movingLeft = boundingRect.Left;
                    this.movingRight = boundingRect.Right;
                    this.movingTop = boundingRect.Top;
                    this.movingBottom = boundingRect.Bottom;
                    CreateHandles();
                }
            }
        }

        public bool IsMoving
        {
            get => moving;
            set
            {
                // Committing a move swaps crossed edges so the rectangle has a non-negative size.
                // For example, left 120 and right 80 give a rect starting at 80 with width 40.
                // This also runs whenever false is assigned outside a drag.
                if (!value)
                {
                    if (movingLeft > movingRight)
                    {
                        double temp = movingLeft;
                        movingLeft = movingRight;
                        movingRight = temp;
                    }
                    if (movingTop > movingBottom)
                    {
                        double temp = movingTop;
                        movingTop = movingBottom;
                        movingBottom = temp;
                    }

                    // Written to the field rather than the property, so the pending edges are not
                    // reset; the handles catch up at the next Draw.
                    boundingRect = new Rect(movingLeft, movingTop, movingRight - movingLeft, movingBottom - movingTop);
                }

                moving = value;
                if (value)
                    this.legendCustomModeMoved = true;
            }
        }

        public bool LegendCustomModeMoved
        {
            get => legendCustomModeMoved;
            set => legendCustomModeMoved = value;
        }

        public double LegendAreaWidth
        {
            get => this.legendAreaWidth;
            set
            {
                if (this.legendAreaWidth != value)
                {
                    this.legendAreaWidth = value;
                }
            }
        }

        public double LegendAreaHeight
        {
            get => this.legendAreaHeight;
            set
            {
                if (this.legendAreaHeight != value)
                {
                    this.legendAreaHeight = value;
                }
            }
        }

        public void Draw(DrawingContext dc)
        {
            if (moving)
            {
                // A separate pen carries the dash, so handlePen itself keeps its style for the
                // solid outline and the handles.
                Pen pen = new Pen(handlePen.Brush, handlePen.Thickness);
                pen.DashStyle = DashStyles.Dash;
                // Rect built from two points encloses both, so crossed pending edges still draw as
                // a normal rectangle.
                dc.DrawRectangle(Brushes.Transparent, pen, new Rect(new Point(movingLeft, movingTop), new Point(movingRight, movingBottom)));
            }

            dc.DrawRectangle(Brushes.Transparent, handlePen, boundingRect);
            // Handles are rebuilt from boundingRect on every draw, so they match a rectangle
            // committed through IsMoving.
            CreateHandles();
            foreach (LegendHandle handle in handleCollection)
                dc.DrawGeometry(handleBrush, handlePen, handle.Geometry);
        }

        /// <summary>
        /// Handles are checked first, in creation order (corners, then edge midpoints), so a point
        /// on a grip reports that grip. Any other point inside BoundingRect reports
        /// MiddleCenterHandle, which moves the whole frame.
        /// </summary>
        public bool HitTest(Point pt, ref ChartLegendHandleType handleType)
        {
            foreach (LegendHandle legendHandle in handleCollection)
                if (legendHandle.HitTest(pt, ref handleType))
                    return true;

            if (BoundingRect.Contains(pt))
            {
                handleType = ChartLegendHandleType.MiddleCenterHandle;
                return true;
            }

            handleType = ChartLegendHandleType.NoHandle;
            return false;
        }

        /// <summary>
        /// 移动图例
        /// </summary>
        public bool MoveSize(Point beginPoint, Point endPoint, ChartLegendHandleType handleType)
        {
            // Pointer movements are ignored unless a move was started through IsMoving.
            if (moving == false)
                return false;
            // The delta is endPoint minus beginPoint and is added to the edges. Callers must
            // therefore pass the previous and current pointer positions; passing the drag origin
            // each time would add the growing offset again on every call.
            double left = endPoint.X - beginPoint.X;
            double top = endPoint.Y - beginPoint.Y;
            switch (handleType)
            {
                case ChartLegendHandleType.MiddleCenterHandle:
                    movingLeft += left;
                    movingTop += top;
                    movingRight += left;
                    movingBottom += top;
                    break;
                case ChartLegendHandleType.TopLeftHandle:
                    movingLeft += left;
                    movingTop += top;
                    break;
                case ChartLegendHandleType.TopRightHandle:
                    movingRight += left;
                    movingTop += top;
                    break;
                case ChartLegendHandleType.BottomRightHandle:
                    movingRight += left;
                    movingBottom += top;
                    break;
                case ChartLegendHandleType.BottomLeftHandle:
                    movingLeft += left;
                    movingBottom += top;
                    break;
                // Edge-midpoint handles move only one edge, along one axis.
                case ChartLegendHandleType.TopCenterHandle:
                    movingTop += top;
                    break;
                case ChartLegendHandleType.BottomCenterHandle:
                    movingBottom += top;
                    break;
                case ChartLegendHandleType.LeftCenterHandle:
                    movingLeft += left;
                    break;
                case ChartLegendHandleType.RightCenterHandle:
                    movingRight += left;
                    break;
                // NoHandle, or any unlisted type, changes nothing and reports false.
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 创建八个方框
        /// </summary>
        private void CreateHandles()
        {
            // The list is reused and refilled in place, with room for exactly eight handles.
            if (handleCollection != null)
                handleCollection.Clear();
            else
                handleCollection = new List<LegendHandle>(8);

            handleCollection.Add(new LegendHandle(new EllipseGeometry(new Point(boundingRect.Left, boundingRect.Top), handleRadius, handleRadius), ChartLegendHandleType.TopLeftHandle));
            handleCollection.Add(new LegendHandle(new EllipseGeometry(new Point(boundingRect.Right, boundingRect.Top), handleRadius, handleRadius), ChartLegendHandleType.TopRightHandle));
            handleCollection.Add(new LegendHandle(new EllipseGeometry(new Point(boundingRect.Right, boundingRect.Bottom), handleRadius, handleRadius), ChartLegendHandleType.BottomRightHandle));
            handleCollection.Add(new LegendHandle(new EllipseGeometry(new Point(boundingRect.Left, boundingRect.Bottom), handleRadius, handleRadius), ChartLegendHandleType.BottomLeftHandle));
            // The top and bottom midpoints sit at half the width; the side midpoints below sit at
            // half the height.
            handleCollection.Add(new LegendHandle(new EllipseGeometry(new Point(boundingRect.Left + boundingRect.Width / 2, boundingRect.Top), handleRadius, handleRadius), ChartLegendHandleType.TopCenterHandle));
            handleCollection.Add(new LegendHandle(new EllipseGeometry(new Point(boundingRect.Left + boundingRect.Width / 2, boundingRect.Bottom), handleRadius, handleRadius), ChartLegendHandleType.BottomCenterHandle));
            handleCollection.Add(new LegendHandle(new EllipseGeometry(new Point(boundingRect.Right, boundingRect.Top + boundingRect.Height / 2), handleRadius, handleRadius), ChartLegendHandleType.RightCenterHandle));
            handleCollection.Add(new LegendHandle(new EllipseGeometry(new Point(boundingRect.Left, boundingRect.Top + boundingRect.Height / 2), handleRadius, handleRadius), ChartLegendHandleType.LeftCenterHandle));
        }
    }
}
