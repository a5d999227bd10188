/*
 * The drop marker shown while an experiment block is dragged along the block list: a short
 * vertical bar with small arrow heads at the place where the block will land. SetOffsets places
 * the bar's top in list coordinates and redraws it.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Zenlelio.Micro.Acquisition.Controls
{
    internal class ExperimentBlockDropAdorner : Adorner
    {
        private const double MarkerHeight = 40.0;
        private const double ArrowSize = 4.0;
        private static readonly Pen MarkerPen = CreateMarkerPen();
        private double left;
        private double top;

        public ExperimentBlockDropAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // The marker lies under the pointer during the drag, so it must not take the drop.
            this.IsHitTestVisible = false;
        }

        public void SetOffsets(double left, double top)
        {
            this.left = left;
            this.top = top;
            this.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var upper = new Point(this.left, this.top);
            var lower = new Point(this.left, this.top + MarkerHeight);
            drawingContext.DrawLine(MarkerPen, upper, lower);
            drawingContext.DrawLine(MarkerPen, new Point(this.left - ArrowSize, this.top - ArrowSize), upper);
            drawingContext.DrawLine(MarkerPen, new Point(this.left + ArrowSize, this.top - ArrowSize), upper);
            drawingContext.DrawLine(MarkerPen, new Point(this.left - ArrowSize, lower.Y + ArrowSize), lower);
            drawingContext.DrawLine(MarkerPen, new Point(this.left + ArrowSize, lower.Y + ArrowSize), lower);
        }

        private static Pen CreateMarkerPen()
        {
            var pen = new Pen(Brushes.DodgerBlue, 2.0);
            pen.Freeze();
            return pen;
        }
    }
}
