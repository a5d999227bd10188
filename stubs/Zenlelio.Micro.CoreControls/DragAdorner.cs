// Stand-in for DragAdorner of the absent control library Zenlelio.Micro.CoreControls: the picture of the dragged items that follows the mouse.
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Zenlelio.Micro.CoreControls
{
    /// <summary>
    /// An adorner that paints a rectangle of the given size with the given brush, moved by
    /// SetOffsets relative to the adorned element.
    /// </summary>
    public class DragAdorner : Adorner
    {
        private readonly Size size;
        private readonly Brush brush;
        private double left;
        private double top;

        public DragAdorner(UIElement adornedElement, Size size, Brush brush)
            : base(adornedElement)
        {
            this.size = size;
            this.brush = brush;
            IsHitTestVisible = false;
        }

        /// <summary>
        /// Moves the picture to the given position (relative to the adorned element).
        /// </summary>
        public void SetOffsets(double left, double top)
        {
            this.left = left;
            this.top = top;
            AdornerLayer layer = Parent as AdornerLayer;
            if (layer != null)
            {
                layer.Update(AdornedElement);
            }
        }

        /// <summary>
        /// Takes the picture away from its adorner layer.
        /// </summary>
        public void Detach()
        {
            AdornerLayer layer = Parent as AdornerLayer;
            if (layer != null)
            {
                layer.Remove(this);
            }
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup group = new GeneralTransformGroup();
            group.Children.Add(base.GetDesiredTransform(transform));
            group.Children.Add(new TranslateTransform(left, top));
            return group;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(brush, null, new Rect(size));
        }
    }
}
