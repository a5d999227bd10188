/*
 * One shape of a sample holder template (a well, a slide position), in stage micrometres: its
 * centre, size and outline, its place in the template's grid (1-based column and row), and what
 * the tiles experiment places in it.
 */
using System.Collections.Generic;
using System.Windows;

namespace Zenlelio.Micro.Acquisition
{
    public class SampleHolderShape
    {
        public SampleHolderShape()
        {
            Name = string.Empty;
            Id = string.Empty;
            ContourType = TilesContourType.Ellipse;
            PolygonPoints = new List<Point>();
        }

        public string Name { get; set; }

        public string Id { get; set; }

        public Point CenterPosition { get; set; }

        public Size Size { get; set; }

        public TilesContourType ContourType { get; set; }

        /// <summary>
        /// The outline's corners (only for <see cref="TilesContourType.Polygon"/>).
        /// </summary>
        public IList<Point> PolygonPoints { get; private set; }

        public int ColumnIndex { get; set; }

        public int RowIndex { get; set; }

        public SampleHolderShapeExperimentModes ExperimentModes { get; set; }

        /// <summary>
        /// True when <paramref name="point"/> lies inside or on the shape's outline.
        /// </summary>
        public bool IntersectsPoint(Point point)
        {
            double halfWidth = Size.Width * 0.5;
            double halfHeight = Size.Height * 0.5;
            switch (ContourType)
            {
                case TilesContourType.Ellipse:
                    if (halfWidth <= 0 || halfHeight <= 0)
                    {
                        return false;
                    }

                    double dx = (point.X - CenterPosition.X) / halfWidth;
                    double dy = (point.Y - CenterPosition.Y) / halfHeight;
                    return (dx * dx) + (dy * dy) <= 1;
                case TilesContourType.Polygon:
                    if (PolygonPoints.Count > 2)
                    {
                        return IsInsidePolygon(point);
                    }

                    goto default;
                default:
                    return point.X >= CenterPosition.X - halfWidth && point.X <= CenterPosition.X + halfWidth
                        && point.Y >= CenterPosition.Y - halfHeight && point.Y <= CenterPosition.Y + halfHeight;
            }
        }

        public override string ToString()
        {
            return string.Format("SampleHolderShape '{0}' ({1}, column {2}, row {3})", Name, ContourType, ColumnIndex, RowIndex);
        }

        /// <summary>
        /// Even-odd rule: a ray from the point crosses the outline an odd number of times.
        /// </summary>
        private bool IsInsidePolygon(Point point)
        {
            bool inside = false;
            for (int i = 0, j = PolygonPoints.Count - 1; i < PolygonPoints.Count; j = i++)
            {
                Point a = PolygonPoints[i];
                Point b = PolygonPoints[j];
                if ((a.Y > point.Y) != (b.Y > point.Y)
                    && point.X < ((b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y)) + a.X)
                {
                    inside = !inside;
                }
            }

            return inside;
        }
    }
}
