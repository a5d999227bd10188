/*
 * Wraps an ITextShapes together with an offset handed to ShapesOffsetShimBase, and forwards every
 * text, size and colour member to the wrapped object on each call, holding no state of its own.
 */
using System.Windows;
using Zenlelio.Micro.Graphics;
using CyriTix;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    internal class TextShapesOffsetShim : ShapesOffsetShimBase, ITextShapes
    {
        public TextShapesOffsetShim(ITextShapes textShapes, Point offset)
            : base(textShapes, offset)
        {
        }

        /// <summary>
        /// Re-casts the base Shapes on every access; an object that is not an ITextShapes makes it
        /// throw InvalidCastException.
        /// </summary>
        private ITextShapes TextShapes { get { return (ITextShapes)this.Shapes; } }

        public IAccessElements<ITextShape> ShapeCollection
        {
            get { return this.TextShapes.ShapeCollection; }
        }

        public bool ScaleTextSize
        {
            get { return this.TextShapes.ScaleTextSize; }
        }

        public float Points
        {
            get { return this.TextShapes.Points; }
        }

        public System.Windows.Media.Color DrawColor
        {
            // The fill and outline members come from IFilledOutlineShapes, which ITextShapes
            // includes.
            get { return this.TextShapes.DrawColor; }
        }

        public bool DrawOutline
        {
            get { return this.TextShapes.DrawOutline; }
        }

        public System.Windows.Media.Color FillColor
        {
            get { return this.TextShapes.FillColor; }
        }

        public bool DrawFilled
        {
            get { return this.TextShapes.DrawFilled; }
        }

        /// <summary>
        /// Both ref arguments go straight through, so whatever the wrapped method writes into them
        /// reaches the caller, and its bool result is returned unchanged.
        /// </summary>
        public bool GetMinMaxPoints(ref float minPoints, ref float maxPoints)
        {
            return this.TextShapes.GetMinMaxPoints(ref minPoints, ref maxPoints);
        }
    }
}
