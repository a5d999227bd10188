/*
 * Describes one axis-aligned rectangle as a top-left point plus whole-number width and height,
 * built either from those values or from a WPF Rect. It reports its bounding box through
 * ShapeBoundingBoxHelper.
 */
using System;
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    /// <summary>RectangleShape</summary>
    [Serializable]
    public class RectangleShape : ShapeBase
    {
        #region Fields
        /// <summary>topLeft</summary>
        private Point topLeft;
        /// <summary>width</summary>
        private int width;
        /// <summary>height</summary>
        private int height;
        #endregion
        #region Constructors
        /// <summary>Initializes a new instance of the <see cref="RectangleShape" /> class</summary>
        public RectangleShape() : this(GenerateShapeID()) { }
        /// <summary>Initializes a new instance of the <see cref="RectangleShape" /> class</summary>
        /// <param name="shapeID">int</param>
        public RectangleShape(int shapeID) : base(shapeID) { }
        /// <summary>Initializes a new instance of the <see cref="RectangleShape" /> class</summary>
        /// <param name="topLeft">Point</param>
        /// <param name="width">int</param>
        /// <param name="height">int</param>
        public RectangleShape(Point topLeft, int width, int height)
            : this(GenerateShapeID(), topLeft, width, height)
        {
        }
        /// <summary>Initializes a new instance of the <see cref="RectangleShape" /> class</summary>
        /// <param name="shapedID">int</param>
        /// <param name="topLeft">Point</param>
        /// <param name="width">int</param>
        /// <param name="height">int</param>
        public RectangleShape(int shapedID, Point topLeft, int width, int height) : base(shapedID)
        {
            // Width and height are stored as given, and nothing rejects zero or negative values.
            this.topLeft = topLeft;
            this.width = width;
            this.height = height;
        }
        /// <summary>Initializes a new instance of the <see cref="RectangleShape" /> class</summary>
        /// <param name="rect">Rect</param>
        public RectangleShape(Rect rect) : this(GenerateShapeID(), rect) { }
        /// <summary>Initializes a new instance of the <see cref="RectangleShape" /> class</summary>
        /// <param name="shapeID">int</param>
        /// <param name="rect">Rect</param>
        public RectangleShape(int shapeID, Rect rect) : base(shapeID)
        {
            // The Rect's corner is taken as is, but its size is cast to int, which truncates
            // toward zero. For example, a Rect at (2.5, 3) sized 10.7 by 4.2 gives top-left (2.5,
            // 3), width 10 and height 4.
            topLeft = rect.TopLeft;
            width = (int)rect.Width;
            height = (int)rect.Height;
        }
        #endregion
        #region Properties
        /// <summary>Gets or sets TopLeft</summary>
        public Point TopLeft
        {
            // The corner keeps fractional coordinates even though the size is whole-numbered.
            get { return topLeft; }
            set { topLeft = value; }
        }
        /// <summary>Gets or sets Height</summary>
        public int Height
        {
            get { return height; }
            set { height = value; }
        }
        /// <summary>Gets or sets Width</summary>
        public int Width
        {
            get { return width; }
            set { width = value; }
        }
        #endregion
        #region Methods
        /// <summary>CoreCalcBoundingBox</summary>
        /// <param name="boundingBox">ref Rect</param>
        /// <returns>bool</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Ignore warning")]
        protected override bool CoreCalcBoundingBox(ref Rect boundingBox)
        {
            // Always reports success. The box is computed from the current TopLeft, Width and
            // Height on every call, so property changes show up in the next box; a rectangle made
            // with only an ID passes (0,0), 0 and 0 to the helper.
            boundingBox = ShapeBoundingBoxHelper.CalcBoundingBoxRectangle(TopLeft, Width, Height);
            return true;
        }
        #endregion
    }
}
