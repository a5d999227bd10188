using System;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    /// <summary>CrackRegionShapes</summary>
    [Serializable]
    internal class CrackRegionShapes : DrawColorShapesBase<CrackRegionShape>
    {
        /// <summary>Initializes a new instance of the <see cref="CrackRegionShapes" /> class</summary>
        /// <param name="shapesID">int</param>
        public CrackRegionShapes(int shapesID) : base(ShapeType.CrackRegion, shapesID) { }
        /// <summary>Initializes a new instance of the <see cref="CrackRegionShapes" /> class</summary>
        /// <param name="shapesID">int</param>
        /// <param name="drawColor">Color</param>
        public CrackRegionShapes(int shapesID, Color drawColor)
            : base(ShapeType.CrackRegion, shapesID, drawColor)
        {
        }
        /// <summary>Initializes a new instance of the <see cref="CrackRegionShapes" /> class</summary>
        /// <param name="shapesID">int</param>
        /// <param name="drawColor">Color</param>
        /// <param name="fillColor">Color</param>
        public CrackRegionShapes(int shapesID, Color drawColor, Color fillColor)
            : base(ShapeType.CrackRegion, shapesID, drawColor, fillColor)
        {
        }
        /// <summary>Initializes a new instance of the <see cref="CrackRegionShapes" /> class</summary>
        public CrackRegionShapes() : this(GenerateShapesID()) { }
        /// <summary>Initializes a new instance of the <see cref="CrackRegionShapes" /> class</summary>
        /// <param name="drawColor">Color</param>
        public CrackRegionShapes(Color drawColor) : this(GenerateShapesID(), drawColor) { }
        /// <summary>Initializes a new instance of the <see cref="CrackRegionShapes" /> class</summary>
        /// <param name="drawColor">Color</param>
        /// <param name="fillColor">Color</param>
        public CrackRegionShapes(Color drawColor, Color fillColor)
            : this(GenerateShapesID(), drawColor, fillColor) { }
    }
}
