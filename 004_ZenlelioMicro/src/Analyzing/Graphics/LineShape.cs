/*
 * Holds one straight line segment as two points, set through constructors or properties, and
 * supplies its bounding box by overriding CoreCalcBoundingBox.
 */
using System;
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    /// <summary>LineShape</summary>
    [Serializable]
    public class LineShape : ShapeBase
    {
        #region Fields
        /// <summary>startPoint</summary>
        private Point startPoint;
        /// <summary>endPoint</summary>
        private Point endPoint;
        #endregion
        #region Constructors
        /// <summary>Initializes a new instance of the <see cref="LineShape" /> class</summary>
        public LineShape() : this(GenerateShapeID()) { }
        /// <summary>Initializes a new instance of the <see cref="LineShape" /> class</summary>
        /// <param name="shapeID">int</param>
        public LineShape(int shapeID) : base(shapeID) { }
        /// <summary>Initializes a new instance of the <see cref="LineShape" /> class</summary>
        /// <param name="shapeID">int</param>
        /// <param name="startPoint">Point</param>
        /// <param name="endPoint">Point</param>
        public LineShape(int shapeID, Point startPoint, Point endPoint) : base(shapeID)
        {
            // No check is made on the points, so a start equal to the end gives a zero-length
            // line; the constructors without points leave both ends at (0,0).
            this.startPoint = startPoint;
            this.endPoint = endPoint;
        }
        /// <summary>Initializes a new instance of the <see cref="LineShape" /> class</summary>
        /// <param name="startPoint">Point</param>
        /// <param name="endPoint">Point</param>
        public LineShape(Point startPoint, Point endPoint)
            : this(GenerateShapeID(), startPoint, endPoint) 
        { 
        }
        #endregion
        #region Properties
        /// <summary>Gets or sets StartPoint</summary>
        public Point StartPoint
        {
            get { return startPoint; }
            set { startPoint = value; }
        }
        /// <summary>Gets or sets EndPoint</summary>
        public Point EndPoint
        {
            // Changing either end takes effect on the next bounding box calculation, because
            // nothing is cached here.
            get { return endPoint; }
            set { endPoint = value; }
        }
        #endregion
        #region Methods
        /// <summary>CoreCalcBoundingBox</summary>
        /// <param name="boundingBox">ref Rect</param>
        /// <returns>bool</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Ignore warning")]
        protected override bool CoreCalcBoundingBox(ref Rect boundingBox)
        {
            // The box always comes from ShapeBoundingBoxHelper.CalcBoundingBoxLine over both end
            // points, and true is returned whatever the points are, so a line created without
            // points still reports a box built from two (0,0) points.
            boundingBox = ShapeBoundingBoxHelper.CalcBoundingBoxLine(startPoint, endPoint);
            return true;
        }
        #endregion
    }
}
