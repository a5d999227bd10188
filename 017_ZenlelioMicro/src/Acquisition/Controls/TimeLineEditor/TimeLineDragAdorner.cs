/*
 * Draws a half-transparent copy of a timeline phase control that follows the mouse while the phase
 * is dragged. The constructor renders the control's DataContext through the given template in a
 * single ContentPresenter and adds the adorner to the control's adorner layer at once. Setting
 * MousePosition asks the layer to update, and the layer then applies GetDesiredTransform, which
 * moves the copy by that offset. Detach must be called when the drag ends to remove the copy from
 * the layer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor
{
    internal class TimeLineDragAdorner : Adorner
    {
        private readonly ContentPresenter adorningContentPresenter;
        private readonly AdornerLayer layer;
        private Point mousePosition;

        public TimeLineDragAdorner(TimeLinePhaseControl uiElement, DataTemplate template)
            : base(uiElement)
        {
            this.adorningContentPresenter = new ContentPresenter();
            this.adorningContentPresenter.Content = uiElement.DataContext;
            this.adorningContentPresenter.ContentTemplate = template;
            // A value of 0.5 draws the dragged copy half-transparent, so the timeline under it
            // stays visible.
            this.adorningContentPresenter.Opacity = 0.5;

            
            this.layer = AdornerLayer.GetAdornerLayer(uiElement);
            layer.Add(this);
            // The copy sits under the cursor, so it must not take hit tests. Otherwise it would
            // catch mouse events meant for the drop targets beneath it.
            this.IsHitTestVisible = false;
        }

        public Point MousePosition
        {
            get { return this.mousePosition; }

            set
            {
                // The layer is only asked to update when the position really changes, which skips
                // redundant layout passes while the mouse is still.
                if (this.mousePosition != value)
                {
                    this.mousePosition = value;
                    this.layer.Update(this.AdornedElement);
                }
            }
        }

        internal TimeLinePhaseDataType Data { get; set; }
        internal DataTemplate Template { get; set; }

        public void Detach()
        {
            this.layer.Remove(this);
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));

            
            // The mouse offset is added after the base transform, so it is measured from the
            // adorned element's own position. For example, MousePosition (30, 5) draws the copy 30
            // units right of and 5 units below the element.
            result.Children.Add(new TranslateTransform(MousePosition.X, MousePosition.Y));
            return result;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.adorningContentPresenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The width comes from the control's Width property, while the height comes from its
            // measured DesiredSize.
            return new Size((this.AdornedElement as TimeLinePhaseControl).Width, (this.AdornedElement as TimeLinePhaseControl).DesiredSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            this.adorningContentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
