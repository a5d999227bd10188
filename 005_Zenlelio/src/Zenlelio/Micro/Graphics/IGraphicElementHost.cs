using System.Windows;

using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Host element for graphic elements like rois, annotations, etc.
    /// </summary>
    public interface IGraphicElementHost
    {
        /// <summary>
        /// Allows to set the select state of graphic element.
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// Allows to set highlight state of a graphic element.
        /// </summary>
        bool IsHighlighted { get; set; }

        /// <summary>
        /// If a graphic element is selected colored bounds will be displayed if true.
        /// </summary>
        bool IsBoundingBoxVisible { get; set; }

        /// <summary>
        /// Allows to attach content to graphic element.
        /// </summary>
        object Content { get; set; }

        /// <summary>
        /// This property adjusts the opacity of the graphic element.
        /// </summary>
        double Opacity { get; set; }

        /// <summary>
        /// Gets/sets viewport that is used to check if3 element is inside visible region.
        /// </summary>
        Rect Viewport { get; set; }

        /// <summary>
        /// Detects if a graphic element intersects with a rectangle.
        /// </summary>
        /// <param name="rect">Rectangle that is checked for intersection.</param>
        /// <returns>True if rectangle iand element intersect.</returns>
        bool IntersectsRect(Rect rect);

        /// <summary>
        /// Will be called when an element is selected.
        /// </summary>
        void ShowSelectionFeedback();

        /// <summary>
        /// Will be called when an element is not selected.
        /// </summary>
        void HideSelectionFeedback();

        /// <summary>
        /// Checks full containment of a point.
        /// </summary>
        /// <param name="pt">Point to be checked.</param>
        /// <returns>True if containment.</returns>
        Handle HitTest(Point pt);

        /// <summary>
        /// Gets/sets relative size of the containing window.
        /// </summary>
        double ContainerScale { get; set; }
    }
}
