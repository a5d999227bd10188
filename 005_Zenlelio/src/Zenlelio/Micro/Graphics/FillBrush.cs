using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Builds the brush of a fill style: a solid brush, or a tiled hatch of lines drawn with the
    /// foreground brush over the background brush.
    /// </summary>
    public static class FillBrush
    {
        private const double TileSize = 8.0;

        /// <summary>
        /// Creates the brush of a fill style.
        /// </summary>
        /// <param name="foreground">The brush of the fill, or of the hatch lines.</param>
        /// <param name="background">The brush under the hatch lines.</param>
        /// <param name="fillStyle">The fill style.</param>
        /// <returns>The frozen brush; null for <see cref="FillStyle.None"/>.</returns>
        public static Brush Create(Brush foreground, Brush background, FillStyle fillStyle)
        {
            switch (fillStyle)
            {
                case FillStyle.None:
                    return null;
                case FillStyle.Solid:
                    return foreground;
            }

            double half = TileSize / 2;
            var lines = new GeometryGroup();
            switch (fillStyle)
            {
                case FillStyle.HorizontalLine:
                    lines.Children.Add(new LineGeometry(new Point(0, half), new Point(TileSize, half)));
                    break;
                case FillStyle.VerticalLine:
                    lines.Children.Add(new LineGeometry(new Point(half, 0), new Point(half, TileSize)));
                    break;
                case FillStyle.DownwardsDiagonal:
                    lines.Children.Add(new LineGeometry(new Point(0, 0), new Point(TileSize, TileSize)));
                    break;
                case FillStyle.UpwardsDiagonal:
                    lines.Children.Add(new LineGeometry(new Point(0, TileSize), new Point(TileSize, 0)));
                    break;
                case FillStyle.Cross:
                    lines.Children.Add(new LineGeometry(new Point(0, half), new Point(TileSize, half)));
                    lines.Children.Add(new LineGeometry(new Point(half, 0), new Point(half, TileSize)));
                    break;
                default:
                    lines.Children.Add(new LineGeometry(new Point(0, 0), new Point(TileSize, TileSize)));
                    lines.Children.Add(new LineGeometry(new Point(0, TileSize), new Point(TileSize, 0)));
                    break;
            }

            var tile = new DrawingGroup();
            if (background != null)
            {
                tile.Children.Add(new GeometryDrawing(background, null, new RectangleGeometry(new Rect(0, 0, TileSize, TileSize))));
            }

            tile.Children.Add(new GeometryDrawing(null, new Pen(foreground, 1), lines));

            var hatch = new DrawingBrush(tile)
            {
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, TileSize, TileSize),
                ViewportUnits = BrushMappingMode.Absolute,
                Viewbox = new Rect(0, 0, TileSize, TileSize),
                ViewboxUnits = BrushMappingMode.Absolute,
            };
            if (hatch.CanFreeze)
            {
                hatch.Freeze();
            }

            return hatch;
        }
    }
}
