/*
 * Groups point shapes of ShapeType.Point under one collection ID and one draw color, which is held
 * as a System.Drawing.Color and converted to the WPF color type on each get and set.
 */
using System;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    /// <summary>PointShapes</summary>
    [Serializable]
    internal class PointShapes : Shapes<PointShape>
    {
        /// <summary>
        /// Left at its default value by the constructors that take no color.
        /// </summary>
        private System.Drawing.Color drawColor;
        
        /// <summary>Initializes a new instance of the <see cref="PointShapes" /> class</summary>
        /// <param name="shapesID">int</param>
        public PointShapes(int shapesID) : base(ShapeType.Point, shapesID) { }
        /// <summary>Initializes a new instance of the <see cref="PointShapes" /> class</summary>
        public PointShapes() : this(GenerateShapesID()) { }
        /// <summary>Initializes a new instance of the <see cref="PointShapes" /> class</summary>
        /// <param name="shapesID">int</param>
        /// <param name="drawColor">Color</param>
        public PointShapes(int shapesID, Color drawColor):this(shapesID)
        {
            // The value is set through the property so that the WPF color is converted before it
            // is stored.
            DrawColor = drawColor;
        }

        /// <summary>Initializes a new instance of the <see cref="PointShapes" /> class</summary>
        /// <param name="drawColor">Color</param>
        public PointShapes(Color drawColor) : this(GenerateShapesID(), drawColor)
        {
        }

        /// <summary>Gets or sets DrawColor</summary>
        public Color DrawColor
        {
            // Returns a newly converted value on each get; no WPF color is cached.
            get { return ToMediaColor(drawColor); }
            set { drawColor = ToDrawingColor(value); }
        }
    }
}
