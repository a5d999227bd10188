/*
 * Groups line shapes of ShapeType.Line under one collection ID with a single draw color. The color
 * is kept as a System.Drawing.Color and converted to and from the WPF color type on each access.
 */
using System;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    /// <summary>LineShapes</summary>
    [Serializable]
    internal class LineShapes : Shapes<LineShape>
    {
        /// <summary>
        /// Stays at its default value when a constructor without a color is used.
        /// </summary>
        private System.Drawing.Color drawColor;

        /// <summary>
        /// Initializes a new instance of the <see cref="LineShapes" /> class
        /// </summary>
        /// <param name="shapesID">int</param>
        public LineShapes(int shapesID) : base(ShapeType.Line, shapesID) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LineShapes" /> class
        /// </summary>
        /// <param name="shapesID">int</param>
        /// <param name="drawColor">Color</param>
        public LineShapes(int shapesID, Color drawColor) : this(shapesID)
        {
            DrawColor = drawColor;
        }

        /// <summary>Initializes a new instance of the <see cref="LineShapes" /> class</summary>
        public LineShapes() : this(GenerateShapesID()) { }
        /// <summary>Initializes a new instance of the <see cref="LineShapes" /> class</summary>
        /// <param name="drawColor">Color</param>
        public LineShapes(Color drawColor) : this(GenerateShapesID())
        {
            DrawColor = drawColor;
        }
        /// <summary>Gets or sets DrawColor</summary>
        public Color DrawColor
        {
            // Each get builds a new WPF color from the stored value through ToMediaColor, and the
            // setter converts back through ToDrawingColor.
            get { return ToMediaColor(drawColor); }
            set { drawColor = ToDrawingColor(value); }
        }
    }
}
