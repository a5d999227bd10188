namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// An array of single tile regions laid out inside a rectangle.
    /// </summary>
    public class SingleTileRegionArrayRectangleGraphics : RectangleGraphics
    {
        public SingleTileRegionArrayRectangleGraphics()
            : base("SingleTileRegionArrayRectangleGraphics")
        {
        }

        /// <summary>
        /// The brush of the outline of single tile region arrays in overview images.
        /// </summary>
        public static System.Windows.Media.Brush ContourStrokeBrush
        {
            get { return System.Windows.Media.Brushes.Orange; }
        }
    }
}
