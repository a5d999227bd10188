/*
 * Describes one marked point with a drawing size and a PointStyle, and reports its bounding box
 * from the point and the size. Constructors that take a point default the size to 5, while those
 * that take only an ID leave the point at (0,0) and the size at 0.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    /// <summary>PointShape</summary>
    [Serializable]
    public class PointShape : ShapeBase
    {
        #region Fields
        /// <summary>point</summary>
        private Point point;
        /// <summary>size</summary>
        private double size;
        /// <summary>style</summary>
        private PointStyle style;
        #endregion
        #region Constructors
        /// <summary>Initializes a new instance of the <see cref="PointShape" /> class</summary>
        public PointShape() : this(GenerateShapeID()) { }
        /// <summary>Initializes a new instance of the <see cref="PointShape" /> class</summary>
        /// <param name="shapeID">int</param>
        public PointShape(int shapeID) : base(shapeID) { }
        /// <summary>Initializes a new instance of the <see cref="PointShape" /> class</summary>
        /// <param name="p">Point</param>
        public PointShape(Point p) : this(GenerateShapeID(), p, 5) { }
        /// <summary>Initializes a new instance of the <see cref="PointShape" /> class</summary>
        /// <param name="shapeID">int</param>
        /// <param name="p">Point</param>
        public PointShape(int shapeID, Point p) : this(shapeID, p, 5.0d) { }
        /// <summary>Initializes a new instance of the <see cref="PointShape" /> class</summary>
        /// <param name="p">Point</param>
        /// <param name="size">double</param>
        public PointShape(Point p, double size) : this(GenerateShapeID(), p, size) { }
        /// <summary>Initializes a new instance of the <see cref="PointShape" /> class</summary>
        /// <param name="shapeID">int</param>
        /// <param name="p">Point</param>
        /// <param name="size">double</param>
        public PointShape(int shapeID, Point p, double size)
            : base(shapeID)
        {
            // The point goes through the property setter and the size is written to the field;
            // both store the value without a range check, so zero or negative sizes are accepted.
            this.Point = p;
            this.size = size;
        }
        #endregion
        #region Properties
        /// <summary>Gets or sets Point</summary>
        public Point Point
        {
            get { return point; }
            set { point = value; }
        }
        /// <summary>Gets or sets Style</summary>
        public PointStyle Style
        {
            // No constructor sets Style, so it starts at the enum's default value.
            get { return style; }
            set { style = value; }
        }
        /// <summary>Gets or sets Size</summary>
        public double Size
        {
            // Size is used here only for the bounding box, so changing it changes the next
            // computed box.
            get { return size; }
            set { size = value; }
        }
        #endregion
        #region Methods
        /// <summary>CoreCalcBoundingBox</summary>
        /// <param name="boundingBox">ref Rect</param>
        /// <returns>bool</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Ignore warning")]
        protected override bool CoreCalcBoundingBox(ref Rect boundingBox)
        {
            // Always returns true. The box comes from
            // ShapeBoundingBoxHelper.CalcBoundingBoxPointShape using the current Point and Size,
            // so the method reports success even when Size is 0.
            boundingBox = ShapeBoundingBoxHelper.CalcBoundingBoxPointShape(Point, Size);
            return true;
        }
        #endregion
    }
}
