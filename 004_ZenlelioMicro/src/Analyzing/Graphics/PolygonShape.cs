/*
 * Holds one polygon as an outer ring of points plus optional inner rings. SetOuterPoints and
 * AddInnerPoints store the caller's arrays by reference, and the Apply methods rewrite those
 * arrays in place through a point function. The bounding box is taken from the outer ring alone.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    /// <summary>PolygonShape</summary>
    [Serializable]
    public class PolygonShape : ShapeBase
    {
        #region Fields
        /// <summary>outerPoints</summary>
        private Point[] outerPoints;
        /// <summary>innerPoints</summary>
        private List<Point[]> innerPoints;
        #endregion
        #region Constructors
        /// <summary>Initializes a new instance of the <see cref="PolygonShape" /> class</summary>
        /// <param name="shapeID">int</param>
        public PolygonShape(int shapeID) : base(shapeID) { }
        /// <summary>Initializes a new instance of the <see cref="PolygonShape" /> class</summary>
        public PolygonShape() : this(GenerateShapeID()) { }
        #endregion
        #region Properties
        /// <summary>Gets InnerPoints</summary>
        public List<Point[]> InnerPoints
        {
            // Null until the first AddInnerPoints call. The returned list is the live one, so
            // callers can change the inner rings directly.
            get { return innerPoints; }
        }
        /// <summary>Gets OuterPoints</summary>
        public Point[] OuterPoints
        {
            get { return outerPoints; }
        }
        #endregion
        #region Methods
        /// <summary>SetOuterPoints</summary>
        /// <param name="p">Point[]</param>
        public void SetOuterPoints(Point[] p)
        {
            // The array is kept, not copied, so later Apply calls also change the caller's array;
            // passing null removes the outer ring and makes CoreCalcBoundingBox return false.
            outerPoints = p;
        }
        /// <summary>AddInnerPoints</summary>
        /// <param name="p">Point[]</param>
        public void AddInnerPoints(Point[] p)
        {
            // Creates the list on first use, so a polygon without inner rings keeps a null list.
            EnsureInnerPoints();
            innerPoints.Add(p);
        }
        /// <summary>ApplyOuterPoints</summary>
        /// <param name="op">Func<Point, Point></param>
        public void ApplyOuterPoints(Func<Point, Point> op)
        {
            if (outerPoints != null)
            {
                for (int i = 0; i < outerPoints.Length; i++)
                {
                    // Each point is replaced in place; for example, op p => new Point(p.X + 10,
                    // p.Y) turns (1,2) into (11,2).
                    outerPoints[i] = op(outerPoints[i]);
                }
            }
        }
        /// <summary>ApplyInnerPoints</summary>
        /// <param name="op">Func<Point, Point></param>
        public void ApplyInnerPoints(Func<Point, Point> op)
        {
            if (innerPoints != null)
            {
                // Arrays are changed element by element, so the list itself and its order stay the
                // same.
                foreach (Point[] polygon in innerPoints)
                {
                    for (int i = 0; i < polygon.Length; i++)
                    {
                        polygon[i] = op(polygon[i]);
                    }
                }
            }
        }
        /// <summary>ApplyAllPoints</summary>
        /// <param name="op">Func<Point, Point></param>
        public void ApplyAllPoints(Func<Point, Point> op)
        {
            // Inner rings are transformed before the outer ring.
            ApplyInnerPoints(op);
            ApplyOuterPoints(op);
        }
        /// <summary>EnsureInnerPoints</summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Ignore warning")]
        private void EnsureInnerPoints()
        {
            if (innerPoints == null)
            {
                innerPoints = new List<Point[]>();
            }
        }
        /// <summary>CoreCalcBoundingBox</summary>
        /// <param name="boundingBox">ref Rect</param>
        /// <returns>bool</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Ignore warning")]
        protected override bool CoreCalcBoundingBox(ref Rect boundingBox)
        {
            // Only the outer ring decides the box. Without an outer ring, false is returned and
            // boundingBox is left untouched.
            Point[] dataPoints = OuterPoints;
            if (dataPoints != null)
            {
                boundingBox = ShapeBoundingBoxHelper.CalcBoundingBoxPolygon(dataPoints);
                return true;
            }
            return false;
        }
        #endregion
    }
}
