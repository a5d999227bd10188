namespace Zenlelio.Micro.Graphics
{
    using System.Windows.Media;

    /// <summary>
    /// Geometry helpers for graphic elements that are shown rotated.
    /// </summary>
    public static class GroupGraphicsHelper
    {
        /// <summary>
        /// The outline of <paramref name="element"/> as it is shown: its geometry turned by its
        /// rotation about its centre; null when the element has no geometry.
        /// </summary>
        public static Geometry GetTransformedGeometry(GraphicElement element)
        {
            Geometry geometry = element == null ? null : element.GetGeometry();
            if (geometry == null)
            {
                return null;
            }

            Geometry transformed = geometry.Clone();
            TransformGroup transform = new TransformGroup();
            transform.Children.Add(geometry.Transform ?? Transform.Identity);
            transform.Children.Add(element.GetRotateTransform());
            transformed.Transform = transform;
            return transformed;
        }
    }
}
