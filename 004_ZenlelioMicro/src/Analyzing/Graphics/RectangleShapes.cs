using System;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    /// <summary>RectangleShapes</summary>
    [Serializable]
    internal class RectangleShapes : DrawColorShapesBase<RectangleShape>
    {
        #region Constructors
        /// <summary>Initializes a new instance of the <see cref="RectangleShapes" /> class</summary>
        /// <param name="shapesID">int</param>
        public RectangleShapes(int shapesID) : base(ShapeType.Rectangle, shapesID) { }
        /// <summary>Initializes a new instance of the <see cref="RectangleShapes" /> class</summary>
        public RectangleShapes() : this(GenerateShapesID()) { }
        /// <summary>Initializes a new instance of the <see cref="RectangleShapes" /> class</summary>
        /// <param name="shapesID">int</param>
        /// <param name="drawColor">Color</param>
        public RectangleShapes(int shapesID, Color drawColor)
            : base(ShapeType.Rectangle, shapesID, drawColor)
        {
        }
        /// <summary>Initializes a new instance of the <see cref="RectangleShapes" /> class</summary>
        /// <param name="drawColor">Color</param>
        public RectangleShapes(Color drawColor) : this(GenerateShapesID(), drawColor) { }
        /// <summary>Initializes a new instance of the <see cref="RectangleShapes" /> class</summary>
        /// <param name="shapesID">int</param>
        /// <param name="drawColor">Color</param>
        /// <param name="fillColor">Color</param>
        public RectangleShapes(int shapesID, Color drawColor, Color fillColor)
            : base(ShapeType.Rectangle, shapesID, drawColor, fillColor)
        {
        }
        /// <summary>Initializes a new instance of the <see cref="RectangleShapes" /> class</summary>
        /// <param name="drawColor">Color</param>
        /// <param name="fillColor">Color</param>
        public RectangleShapes(Color drawColor, Color fillColor)
            : this(GenerateShapesID(), drawColor, fillColor) { }
        #endregion
    }
}
