/*
 * The adorner of a superposed document view: a thumb at each corner of the element; dragging one
 * resizes the element about its centre (width and height change by twice the drag, so that an element
 * centred by its layout keeps its centre), never below MinimumSize.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace CyriTix.Controls
{
    public class CenterResizingAdorner : Adorner
    {
        private const double ThumbSize = 10;

        private const double MinimumSize = 20;

        private readonly VisualCollection visualChildren;

        private readonly Thumb topLeft;

        private readonly Thumb topRight;

        private readonly Thumb bottomLeft;

        private readonly Thumb bottomRight;

        public CenterResizingAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            this.visualChildren = new VisualCollection(this);
            this.topLeft = this.CreateThumb(Cursors.SizeNWSE, -1, -1);
            this.topRight = this.CreateThumb(Cursors.SizeNESW, 1, -1);
            this.bottomLeft = this.CreateThumb(Cursors.SizeNESW, -1, 1);
            this.bottomRight = this.CreateThumb(Cursors.SizeNWSE, 1, 1);
        }

        protected override int VisualChildrenCount
        {
            get { return this.visualChildren.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.visualChildren[index];
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = this.AdornedElement.RenderSize;
            double half = ThumbSize / 2;
            this.topLeft.Arrange(new Rect(-half, -half, ThumbSize, ThumbSize));
            this.topRight.Arrange(new Rect(size.Width - half, -half, ThumbSize, ThumbSize));
            this.bottomLeft.Arrange(new Rect(-half, size.Height - half, ThumbSize, ThumbSize));
            this.bottomRight.Arrange(new Rect(size.Width - half, size.Height - half, ThumbSize, ThumbSize));
            return finalSize;
        }

        /// <summary>
        /// A corner thumb; xSign and ySign tell in which direction a drag enlarges the element.
        /// </summary>
        private Thumb CreateThumb(Cursor cursor, int xSign, int ySign)
        {
            var thumb = new Thumb
            {
                Width = ThumbSize,
                Height = ThumbSize,
                Cursor = cursor,
                Background = Brushes.White,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1)
            };
            thumb.DragDelta += (sender, e) => this.Resize(xSign * e.HorizontalChange, ySign * e.VerticalChange);
            this.visualChildren.Add(thumb);
            return thumb;
        }

        private void Resize(double growX, double growY)
        {
            FrameworkElement element = this.AdornedElement as FrameworkElement;
            if (element == null)
            {
                return;
            }

            element.Width = Math.Max(MinimumSize, element.ActualWidth + (2 * growX));
            element.Height = Math.Max(MinimumSize, element.ActualHeight + (2 * growY));
        }
    }
}
