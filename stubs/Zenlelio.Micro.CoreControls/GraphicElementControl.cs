// Stand-in for GraphicElementControl of the absent control library Zenlelio.Micro.CoreControls: shows one graphic element (its Content).
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.CoreControls
{
    /// <summary>
    /// Hosts one graphic element; selection and hit tests go to the element's own geometry and handles.
    /// </summary>
    public class GraphicElementControl : ContentControl, IGraphicElementHost
    {
        private double containerScale = 1.0;

        public bool IsSelected { get; set; }

        public bool IsHighlighted { get; set; }

        public bool IsBoundingBoxVisible { get; set; }

        public Rect Viewport { get; set; }

        public double ContainerScale
        {
            get { return this.containerScale; }
            set { this.containerScale = value; }
        }

        public bool IntersectsRect(Rect rect)
        {
            GraphicElement element = Content as GraphicElement;
            return element != null && element.IntersectsRect(rect);
        }

        public void ShowSelectionFeedback()
        {
            IsBoundingBoxVisible = true;
        }

        public void HideSelectionFeedback()
        {
            IsBoundingBoxVisible = false;
        }

        public Handle HitTest(Point pt)
        {
            GraphicElement element = Content as GraphicElement;
            return element == null ? null : GraphicElement.HitTest(element.GetHandles(), pt);
        }
    }
}
