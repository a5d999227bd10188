/*
 * Wraps an IRectangleShapes together with an offset, both handed to ShapesOffsetShimBase, and
 * answers each member by reading the wrapped object on every call, keeping no state of its own.
 */
using System.Windows;
using Zenlelio.Micro.Graphics;
using CyriTix;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    internal class RectangleShapesOffsetShim : ShapesOffsetShimBase, IRectangleShapes
    {
        public RectangleShapesOffsetShim(IRectangleShapes rectangleShapes, Point offset)
            : base(rectangleShapes, offset)
        {
        }

        /// <summary>
        /// Casts the base class's Shapes back on each access; an object that does not implement
        /// IRectangleShapes makes it throw InvalidCastException.
        /// </summary>
        private IRectangleShapes RectangleShapes { get { return (IRectangleShapes)this.Shapes; } }

        public IAccessElements<IRectangleShape> ShapeCollection
        {
            get { return this.RectangleShapes.ShapeCollection; }
        }

        public System.Windows.Media.Color DrawColor
        {
            // Colour and flag values come from the wrapped object's IFilledOutlineShapes members,
            // which IRectangleShapes includes.
            get { return this.RectangleShapes.DrawColor; }
        }

        public bool DrawOutline
        {
            get { return this.RectangleShapes.DrawOutline; }
        }

        public System.Windows.Media.Color FillColor
        {
            get { return this.RectangleShapes.FillColor; }
        }

        public bool DrawFilled
        {
            get { return this.RectangleShapes.DrawFilled; }
        }
    }
}
