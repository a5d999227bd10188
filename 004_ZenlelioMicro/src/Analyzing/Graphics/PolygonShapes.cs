using System;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    /// <summary>PolygonShapes</summary>
    [Serializable]
    internal class PolygonShapes : DrawColorShapesBase<PolygonShape>
    {
        #region Constrcutors
        /// <summary>Initializes a new instance of the <see cref="PolygonShapes" /> class</summary>
        public PolygonShapes() : this(GenerateShapesID()) { }
        /// <summary>Initializes a new instance of the <see cref="PolygonShapes" /> class</summary>
        /// <param name="shapesID">int</param>
        public PolygonShapes(int shapesID) : base(ShapeType.Polygon, shapesID) { }
        /// <summary>Initializes a new instance of the <see cref="PolygonShapes" /> class</summary>
        /// <param name="shapesID">int</param>
        /// <param name="drawColor">Color</param>
        public PolygonShapes(int shapesID, Color drawColor)
            : base(ShapeType.Polygon, shapesID, drawColor)
        {
        }
        /// <summary>Initializes a new instance of the <see cref="PolygonShapes" /> class</summary>
        /// <param name="drawColor">Color</param>
        public PolygonShapes(Color drawColor) : this(GenerateShapesID(), drawColor) { }
        /// <summary>Initializes a new instance of the <see cref="PolygonShapes" /> class</summary>
        /// <param name="shapesID">int</param>
        /// <param name="drawColor">Color</param>
        /// <param name="fillColor">Color</param>
        public PolygonShapes(int shapesID, Color drawColor, Color fillColor)
            : base(ShapeType.Polygon, shapesID, drawColor, fillColor)
        {
        }
        /// <summary>Initializes a new instance of the <see cref="PolygonShapes" /> class</summary>
        /// <param name="drawColor">Color</param>
        /// <param name="fillColor">Color</param>
        public PolygonShapes(Color drawColor, Color fillColor)
            : this(GenerateShapesID(), drawColor, fillColor) { }
        #endregion
    }
}
