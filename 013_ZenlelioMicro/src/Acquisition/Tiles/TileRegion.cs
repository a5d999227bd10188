/*
 * A region of the sample holder that is acquired as a grid of overlapping tiles: its outline
 * (rectangle, ellipse or polygon around a centre, in stage micrometres), the Z set for it, and
 * the support points through which its local focus surface runs. The sample holder hands it the
 * tile dimension and overlap; from them it works out its columns, rows and tile centres (a grid
 * centred on the region that covers the outline's bounds).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Acquisition
{
    public class TileRegion : IPositionedRegion, IXPersistable, INotifyPropertyChanged
    {
        private static long lastId;

        private IList<Point> polygonPoints = new List<Point>();
        private TileDimension tileDimension;
        private string name;
        private Point centerPosition;
        private Size contourSize;
        private double z;
        private bool isUsedForAcquisition;
        private bool isProtected;
        private bool isTilesCalculationEnabled = true;
        private TilesAnchorMode anchorMode;
        private TileRegionCategory category;

        public event PropertyChangedEventHandler PropertyChanged;

        public TileRegion()
        {
            Id = Interlocked.Increment(ref lastId);
            Name = string.Empty;
            TemplateShapeId = string.Empty;
            ContourType = TilesContourType.Rectangle;
            IsUsedForAcquisition = true;
            SupportPoints = new SupportPointCollection(this);
        }

        public long Id { get; private set; }

        public string Name
        {
            get { return name; }
            set { SetField(ref name, value, "Name"); }
        }

        /// <summary>
        /// The scene number of the region (1-based; 0 when not set).
        /// </summary>
        public int ScanIndex { get; set; }

        public TilesContourType ContourType { get; set; }

        /// <summary>
        /// Whether support points outside the region's contour belong to it.
        /// </summary>
        public bool AreSupportPointsOutsideContourAllowed { get; set; }

        public Point CenterPosition
        {
            get { return centerPosition; }
            set { SetField(ref centerPosition, value, "CenterPosition"); }
        }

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

        public Size ContourSize
        {
            get
            {
                return contourSize;
            }

            set
            {
                if (SetField(ref contourSize, value, "ContourSize"))
                {
                    RecalculateTiles();
                }
            }
        }

        /// <summary>
        /// The outline's corners (only for <see cref="TilesContourType.Polygon"/>).
        /// </summary>
        public IList<Point> PolygonPoints
        {
            get { return polygonPoints; }
            set { polygonPoints = value != null ? new List<Point>(value) : new List<Point>(); }
        }

        public double Z
        {
            get { return z; }
            set { SetField(ref z, value, "Z"); }
        }

        public bool IsUsedForAcquisition
        {
            get { return isUsedForAcquisition; }
            set { SetField(ref isUsedForAcquisition, value, "IsUsedForAcquisition"); }
        }

        /// <summary>
        /// True when the region belongs to a shape of the sample holder template and may not be
        /// moved, sized or deleted by the user.
        /// </summary>
        public bool IsProtected
        {
            get { return isProtected; }
            set { SetField(ref isProtected, value, "IsProtected"); }
        }

        /// <summary>
        /// The id of the sample holder template shape the region was made for (empty: none).
        /// </summary>
        public string TemplateShapeId { get; set; }

        /// <summary>
        /// The category the region is sorted into (null: none).
        /// </summary>
        public TileRegionCategory Category
        {
            get { return category; }
            set { SetField(ref category, value, "Category"); }
        }

        /// <summary>
        /// Which point of the region <see cref="GetAnchorPosition"/> and <see cref="SetAnchorPosition"/>
        /// name: the top left corner of its bounds, or its centre (the contour's points are placed
        /// around the centre).
        /// </summary>
        public TilesAnchorMode AnchorMode
        {
            get { return anchorMode; }
            set { SetField(ref anchorMode, value, "AnchorMode"); }
        }

        /// <summary>
        /// While false, changes of the outline or the tile layout do not announce new tile counts;
        /// setting it true announces them once (set false while several properties change at once).
        /// </summary>
        public bool IsTilesCalculationEnabled
        {
            get
            {
                return isTilesCalculationEnabled;
            }

            set
            {
                if (SetField(ref isTilesCalculationEnabled, value, "IsTilesCalculationEnabled") && value)
                {
                    RecalculateTiles();
                }
            }
        }

        /// <summary>
        /// Switches the tile announcements back on without announcing anew.
        /// </summary>
        internal void SetTilesCalculationEnabledQuietly()
        {
            isTilesCalculationEnabled = true;
        }

        /// <summary>
        /// The number of tiles of the region's grid.
        /// </summary>
        public int TilesCount
        {
            get { return Columns * Rows; }
        }

        public SupportPointCollection SupportPoints { get; private set; }

        /// <summary>
        /// The overlap of neighbouring tiles, a fraction of the tile size.
        /// </summary>
        public double Overlap { get; set; }

        /// <summary>
        /// The number of tile columns; setting it sizes the outline's width to that many tiles.
        /// </summary>
        public int Columns
        {
            get { return tileDimension.IsEmpty() ? 0 : TilesHelper.GetTileCountFromSize(ContourSize.Width, tileDimension.Width, Overlap); }
            set { ContourSize = new Size(TilesHelper.GetSizeFromTileCount(value, tileDimension.Width, Overlap), ContourSize.Height); }
        }

        /// <summary>
        /// The number of tile rows; setting it sizes the outline's height to that many tiles.
        /// </summary>
        public int Rows
        {
            get { return tileDimension.IsEmpty() ? 0 : TilesHelper.GetTileCountFromSize(ContourSize.Height, tileDimension.Height, Overlap); }
            set { ContourSize = new Size(ContourSize.Width, TilesHelper.GetSizeFromTileCount(value, tileDimension.Height, Overlap)); }
        }

        /// <summary>
        /// The tiles row by row from the top, each row from the left.
        /// </summary>
        public IList<TileCollection> TileRows
        {
            get
            {
                int columns = Columns;
                int rows = Rows;
                double stepX = tileDimension.Width * (1 - Overlap);
                double stepY = tileDimension.Height * (1 - Overlap);
                double left = CenterPosition.X - ((columns - 1) * stepX * 0.5);
                double top = CenterPosition.Y - ((rows - 1) * stepY * 0.5);
                var tileRows = new List<TileCollection>(rows);
                for (int row = 0; row < rows; row++)
                {
                    var tiles = new TileCollection();
                    for (int column = 0; column < columns; column++)
                    {
                        tiles.Add(new Tile(column, row, left + (column * stepX), top + (row * stepY), tileDimension.Width, tileDimension.Height, (row * columns) + column + 1));
                    }

                    tileRows.Add(tiles);
                }

                return tileRows;
            }
        }

        public Point GetAnchorPosition()
        {
            return anchorMode == TilesAnchorMode.TopLeft ? GetTopLeftPosition() : CenterPosition;
        }

        public double GetAnchorPositionX()
        {
            return GetAnchorPosition().X;
        }

        public double GetAnchorPositionY()
        {
            return GetAnchorPosition().Y;
        }

        /// <summary>
        /// Moves the region so that its anchor point (see <see cref="AnchorMode"/>) lies at
        /// <paramref name="anchorPosition"/>; a polygon's corners move with it.
        /// </summary>
        public void SetAnchorPosition(Point anchorPosition)
        {
            Point anchor = GetAnchorPosition();
            double dx = anchorPosition.X - anchor.X;
            double dy = anchorPosition.Y - anchor.Y;
            if (dx == 0 && dy == 0)
            {
                return;
            }

            for (int i = 0; i < polygonPoints.Count; i++)
            {
                polygonPoints[i] = new Point(polygonPoints[i].X + dx, polygonPoints[i].Y + dy);
            }

            CenterPosition = new Point(CenterPosition.X + dx, CenterPosition.Y + dy);
        }

        public void SetAnchorPositionX(double x)
        {
            SetAnchorPosition(new Point(x, GetAnchorPositionY()));
        }

        public void SetAnchorPositionY(double y)
        {
            SetAnchorPosition(new Point(GetAnchorPositionX(), y));
        }

        /// <summary>
        /// True when the stage position (<paramref name="x"/>, <paramref name="y"/>) lies inside the
        /// region's outline.
        /// </summary>
        public bool IntersectsContour(double x, double y)
        {
            double halfWidth = ContourSize.Width * 0.5;
            double halfHeight = ContourSize.Height * 0.5;
            double dx = x - CenterPosition.X;
            double dy = y - CenterPosition.Y;
            if (Math.Abs(dx) > halfWidth || Math.Abs(dy) > halfHeight)
            {
                return false;
            }

            if (ContourType == TilesContourType.Ellipse || ContourType == TilesContourType.Circle)
            {
                return halfWidth > 0 && halfHeight > 0 && ((dx * dx) / (halfWidth * halfWidth)) + ((dy * dy) / (halfHeight * halfHeight)) <= 1.0;
            }

            if (ContourType == TilesContourType.Polygon && polygonPoints.Count > 2)
            {
                // Even-odd rule: a ray to the right crosses the outline an odd number of times.
                bool inside = false;
                for (int i = 0, j = polygonPoints.Count - 1; i < polygonPoints.Count; j = i++)
                {
                    Point a = polygonPoints[i];
                    Point b = polygonPoints[j];
                    if ((a.Y > y) != (b.Y > y) && x < ((b.X - a.X) * (y - a.Y) / (b.Y - a.Y)) + a.X)
                    {
                        inside = !inside;
                    }
                }

                return inside;
            }

            return true;
        }

        /// <summary>
        /// Announces the region's tile grid anew (columns, rows, tile count), unless the calculation
        /// is switched off.
        /// </summary>
        public void RecalculateTiles()
        {
            if (!isTilesCalculationEnabled)
            {
                return;
            }

            OnPropertyChanged("Columns");
            OnPropertyChanged("Rows");
            OnPropertyChanged("TilesCount");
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
                case TilesContourType.Circle:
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
            RecalculateTiles();
        }

        private bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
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
            return Clone(true);
        }

        /// <summary>
        /// A copy (see <see cref="Clone()"/>); with <paramref name="withTemplateShape"/> false the copy
        /// belongs to no template shape.
        /// </summary>
        public TileRegion Clone(bool withTemplateShape)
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
                IsProtected = IsProtected,
                TemplateShapeId = withTemplateShape ? TemplateShapeId : string.Empty,
                Category = Category,
                AnchorMode = AnchorMode,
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
