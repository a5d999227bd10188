/*
 * A region of the sample holder that is acquired as a grid of overlapping tiles: its outline
 * (rectangle, ellipse or polygon around a centre, in stage micrometres), the Z set for it, and
 * the support points through which its local focus surface runs. The sample holder hands it the
 * tile dimension and overlap; from them it works out its columns, rows and tile centres (a grid
 * centred on the region that covers the outline's bounds).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Acquisition
{
    public class TileRegion : IPositionedRegion, IXPersistable
    {
        private static long lastId;

        private IList<Point> polygonPoints = new List<Point>();
        private TileDimension tileDimension;

        public TileRegion()
        {
            Id = Interlocked.Increment(ref lastId);
            Name = string.Empty;
            ContourType = TilesContourType.Rectangle;
            IsUsedForAcquisition = true;
            SupportPoints = new SupportPointCollection(this);
        }

        public long Id { get; private set; }

        public string Name { get; set; }

        /// <summary>
        /// The scene number of the region (1-based; 0 when not set).
        /// </summary>
        public int ScanIndex { get; set; }

        public TilesContourType ContourType { get; set; }

        public Point CenterPosition { get; set; }

        public double X
        {
            get { return CenterPosition.X; }
        }

        public double Y
        {
            get { return CenterPosition.Y; }
        }

        /// <summary>
        /// The top left corner of the region's bounds.
        /// </summary>
        public Point GetTopLeftPosition()
        {
            return new Point(CenterPosition.X - (ContourSize.Width / 2), CenterPosition.Y - (ContourSize.Height / 2));
        }

        public Size ContourSize { get; set; }

        /// <summary>
        /// The outline's corners (only for <see cref="TilesContourType.Polygon"/>).
        /// </summary>
        public IList<Point> PolygonPoints
        {
            get { return polygonPoints; }
        }

        public double Z { get; set; }

        public bool IsUsedForAcquisition { get; set; }

        public SupportPointCollection SupportPoints { get; private set; }

        /// <summary>
        /// The overlap of neighbouring tiles, a fraction of the tile size.
        /// </summary>
        public double Overlap { get; private set; }

        public int Columns
        {
            get { return tileDimension.IsEmpty() ? 0 : TilesHelper.GetTileCountFromSize(ContourSize.Width, tileDimension.Width, Overlap); }
        }

        public int Rows
        {
            get { return tileDimension.IsEmpty() ? 0 : TilesHelper.GetTileCountFromSize(ContourSize.Height, tileDimension.Height, Overlap); }
        }

        /// <summary>
        /// The tiles row by row from the top, each row from the left.
        /// </summary>
        public IEnumerable<IList<Tile>> TileRows
        {
            get
            {
                int columns = Columns;
                int rows = Rows;
                double stepX = tileDimension.Width * (1 - Overlap);
                double stepY = tileDimension.Height * (1 - Overlap);
                double left = CenterPosition.X - ((columns - 1) * stepX * 0.5);
                double top = CenterPosition.Y - ((rows - 1) * stepY * 0.5);
                for (int row = 0; row < rows; row++)
                {
                    var tiles = new List<Tile>(columns);
                    for (int column = 0; column < columns; column++)
                    {
                        tiles.Add(new Tile(column, row, left + (column * stepX), top + (row * stepY), tileDimension.Width, tileDimension.Height, (row * columns) + column + 1));
                    }

                    yield return tiles;
                }
            }
        }

        /// <summary>
        /// Sets the outline from its bounds and, for a polygon, its corners.
        /// </summary>
        public void SetFullGeometry(Rect bounds, IList<Point> points)
        {
            CenterPosition = new Point(bounds.X + (bounds.Width * 0.5), bounds.Y + (bounds.Height * 0.5));
            ContourSize = bounds.Size;
            polygonPoints = points != null ? new List<Point>(points) : new List<Point>();
        }

        /// <summary>
        /// The outline as a geometry in stage coordinates.
        /// </summary>
        public Geometry GetContourGeometry()
        {
            Rect bounds = new Rect(CenterPosition.X - (ContourSize.Width * 0.5), CenterPosition.Y - (ContourSize.Height * 0.5), ContourSize.Width, ContourSize.Height);
            switch (ContourType)
            {
                case TilesContourType.Ellipse:
                    return new EllipseGeometry(CenterPosition, ContourSize.Width * 0.5, ContourSize.Height * 0.5);
                case TilesContourType.Polygon:
                    if (polygonPoints.Count > 2)
                    {
                        var figure = new PathFigure(polygonPoints[0], polygonPoints.Skip(1).Select(p => (PathSegment)new LineSegment(p, true)), true);
                        return new PathGeometry(new[] { figure });
                    }

                    return new RectangleGeometry(bounds);
                default:
                    return new RectangleGeometry(bounds);
            }
        }

        /// <summary>
        /// True when the region has support points to interpolate a focus surface through.
        /// </summary>
        public bool HasSurfaceInterpolation()
        {
            return SupportPoints.Count > 0;
        }

        /// <summary>
        /// The Z of the region's focus surface at <paramref name="point"/>; the region's Z when it
        /// has no support points.
        /// </summary>
        public double GetZPositionFromSurface(Point point)
        {
            FocusSurface surface = FocusSurface.Fit(SupportPoints);
            return surface != null ? surface.GetZ(point) : Z;
        }

        /// <summary>
        /// Takes the tile dimension and overlap of the sample holder.
        /// </summary>
        internal void SetTileLayout(TileDimension dimension, double overlap)
        {
            tileDimension = dimension;
            Overlap = overlap;
        }

        public void LoadFromXml(IXStorage st)
        {
            Name = st.GetElementValue("Name", string.Empty);
            ScanIndex = st.GetElementValue("ScanIndex", 0);
            TilesContourType contourType;
            ContourType = Enum.TryParse(st.GetElementValue("ContourType", "Rectangle"), out contourType) ? contourType : TilesContourType.Rectangle;
            CenterPosition = new Point(st.GetElementValue("CenterX", 0.0), st.GetElementValue("CenterY", 0.0));
            ContourSize = new Size(Math.Max(0, st.GetElementValue("Width", 0.0)), Math.Max(0, st.GetElementValue("Height", 0.0)));
            Z = st.GetElementValue("Z", 0.0);
            IsUsedForAcquisition = st.GetElementValue("IsUsedForAcquisition", true);

            polygonPoints = new List<Point>();
            IXStorage points = st.GetElement("Points");
            if (points != null)
            {
                foreach (IXStorage point in points.GetElements("Point"))
                {
                    polygonPoints.Add(new Point(point.GetElementValue("X", 0.0), point.GetElementValue("Y", 0.0)));
                }
            }

            SupportPoints.Clear();
            IXStorage supportPoints = st.GetElement("SupportPoints");
            if (supportPoints != null)
            {
                foreach (IXStorage point in supportPoints.GetElements("SupportPoint"))
                {
                    SupportPoints.Add(new SupportPoint(point.GetElementValue("X", 0.0), point.GetElementValue("Y", 0.0), point.GetElementValue("Z", 0.0)));
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("Name", Name);
            st.SetElementValue("ScanIndex", ScanIndex);
            st.SetElementValue("ContourType", ContourType.ToString());
            st.SetElementValue("CenterX", CenterPosition.X);
            st.SetElementValue("CenterY", CenterPosition.Y);
            st.SetElementValue("Width", ContourSize.Width);
            st.SetElementValue("Height", ContourSize.Height);
            st.SetElementValue("Z", Z);
            st.SetElementValue("IsUsedForAcquisition", IsUsedForAcquisition);

            IXStorage points = st.AddElement("Points");
            foreach (Point p in polygonPoints)
            {
                IXStorage point = points.AddElement("Point");
                point.SetElementValue("X", p.X);
                point.SetElementValue("Y", p.Y);
            }

            IXStorage supportPoints = st.AddElement("SupportPoints");
            foreach (SupportPoint p in SupportPoints)
            {
                IXStorage point = supportPoints.AddElement("SupportPoint");
                point.SetElementValue("X", p.X);
                point.SetElementValue("Y", p.Y);
                point.SetElementValue("Z", p.Z);
            }
        }

        /// <summary>
        /// A copy with the same outline, Z and support points (and a new id).
        /// </summary>
        public object Clone()
        {
            var clone = new TileRegion
            {
                Name = Name,
                ScanIndex = ScanIndex,
                ContourType = ContourType,
                CenterPosition = CenterPosition,
                ContourSize = ContourSize,
                Z = Z,
                IsUsedForAcquisition = IsUsedForAcquisition,
            };
            clone.polygonPoints = new List<Point>(polygonPoints);
            foreach (SupportPoint p in SupportPoints)
            {
                clone.SupportPoints.Add((SupportPoint)p.Clone());
            }

            clone.SetTileLayout(tileDimension, Overlap);
            return clone;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "TileRegion '{0}' (Id {1}, {2} at ({3}; {4}), {5}x{6}, {7}x{8} tiles)",
                Name, Id, ContourType, CenterPosition.X, CenterPosition.Y, ContourSize.Width, ContourSize.Height, Columns, Rows);
        }
    }
}
