/*
 * A group of single tile regions (positions) laid out over an outline (rectangle or ellipse
 * around a centre, stage micrometres), e.g. over a well of a sample holder template. A protected
 * array belongs to the template shape named by TemplateShapeId.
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
    public class SingleTileRegionArray : IXPersistable, IPositionedRegion
    {
        private static long lastId;

        public SingleTileRegionArray()
        {
            Id = Interlocked.Increment(ref lastId);
            Name = string.Empty;
            TemplateShapeId = string.Empty;
            ContourType = TilesContourType.Rectangle;
            IsUsedForAcquisition = true;
            SingleTileRegions = new SingleTileRegionCollection(this);
        }

        public long Id { get; private set; }

        public string Name { get; set; }

        public TilesContourType ContourType { get; set; }

        public double CenterX { get; set; }

        public double CenterY { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public bool IsUsedForAcquisition { get; set; }

        /// <summary>
        /// True when the array was made from a template shape (it goes with the shape).
        /// </summary>
        public bool IsProtected { get; set; }

        public string TemplateShapeId { get; set; }

        public SingleTileRegionCollection SingleTileRegions { get; private set; }

        public Point CenterPosition
        {
            get { return new Point(CenterX, CenterY); }
        }

        public double X
        {
            get { return CenterX; }
        }

        public double Y
        {
            get { return CenterY; }
        }

        /// <summary>
        /// The mean Z of the positions (0 without positions); setting it sets the Z of every position.
        /// </summary>
        public double Z
        {
            get
            {
                return SingleTileRegions.Count > 0 ? SingleTileRegions.Average(r => r.Z) : 0.0;
            }

            set
            {
                foreach (SingleTileRegion region in SingleTileRegions)
                {
                    region.Z = value;
                }
            }
        }

        /// <summary>
        /// True when the stage position (<paramref name="x"/>, <paramref name="y"/>) lies inside the
        /// array's outline.
        /// </summary>
        public bool IntersectsContour(double x, double y)
        {
            double halfWidth = Width * 0.5;
            double halfHeight = Height * 0.5;
            double dx = x - CenterX;
            double dy = y - CenterY;
            if (Math.Abs(dx) > halfWidth || Math.Abs(dy) > halfHeight)
            {
                return false;
            }

            return (ContourType != TilesContourType.Ellipse && ContourType != TilesContourType.Circle)
                || (halfWidth > 0 && halfHeight > 0 && ((dx * dx) / (halfWidth * halfWidth)) + ((dy * dy) / (halfHeight * halfHeight)) <= 1.0);
        }

        object ICloneable.Clone()
        {
            return Clone(true);
        }

        /// <summary>
        /// The outline as a geometry in stage coordinates.
        /// </summary>
        public Geometry GetContourGeometry()
        {
            if (ContourType == TilesContourType.Ellipse)
            {
                return new EllipseGeometry(new Point(CenterX, CenterY), Width * 0.5, Height * 0.5);
            }

            return new RectangleGeometry(new Rect(CenterX - (Width * 0.5), CenterY - (Height * 0.5), Width, Height));
        }

        /// <summary>
        /// Replaces the positions by <see cref="SingleTileRegionArrayDistributionInfo.Count"/> new ones
        /// at height <paramref name="z"/>, inside the outline shrunk by half a tile on each side (so
        /// that every tile lies inside it) and scaled by the coverage: on a grid of nearly square
        /// cells, or at random. The bias moves each position towards the centre (positive) or the
        /// border (negative).
        /// </summary>
        public void DistributeSingleTileRegions(SingleTileRegionArrayDistributionInfo info, TileDimension tileDimension, double z)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            SingleTileRegions.Clear();
            double coverage = info.Coverage > 0 && info.Coverage <= 1 ? info.Coverage : 1.0;
            double halfWidth = Math.Max(0, (Width - tileDimension.Width) * 0.5) * coverage;
            double halfHeight = Math.Max(0, (Height - tileDimension.Height) * 0.5) * coverage;
            double bias = Math.Max(-1, Math.Min(1, info.Bias));
            bool ellipse = ContourType == TilesContourType.Ellipse;

            var random = new Random();
            var offsets = new List<Point>();
            if (info.IsRandom)
            {
                int attempts = 0;
                while (offsets.Count < info.Count && attempts < 1000 * (int)Math.Min(info.Count, 10000))
                {
                    attempts++;
                    var p = new Point((random.NextDouble() * 2) - 1, (random.NextDouble() * 2) - 1);
                    if (!ellipse || (p.X * p.X) + (p.Y * p.Y) <= 1)
                    {
                        offsets.Add(p);
                    }
                }
            }
            else if (info.Count > 0)
            {
                // Grid cells in the outline's aspect ratio; for an ellipse only the cells inside it
                // count, so the grid grows until it holds enough of them.
                double aspect = halfHeight > 0 ? halfWidth / halfHeight : 1.0;
                int columns = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(info.Count * (aspect > 0 ? aspect : 1.0))));
                while (true)
                {
                    int rows = Math.Max(1, (int)Math.Ceiling(info.Count / (double)columns));
                    offsets.Clear();
                    for (int row = 0; row < rows; row++)
                    {
                        for (int column = 0; column < columns; column++)
                        {
                            var p = new Point(columns > 1 ? ((2.0 * column) / (columns - 1)) - 1 : 0, rows > 1 ? ((2.0 * row) / (rows - 1)) - 1 : 0);
                            if (!ellipse || (p.X * p.X) + (p.Y * p.Y) <= 1 + 1e-9)
                            {
                                offsets.Add(p);
                            }
                        }
                    }

                    if (offsets.Count >= info.Count || columns > 10000)
                    {
                        break;
                    }

                    columns++;
                }

                if (offsets.Count > info.Count)
                {
                    offsets.RemoveRange((int)info.Count, offsets.Count - (int)info.Count);
                }
            }

            int index = 0;
            foreach (Point p in offsets)
            {
                // A power law with exponent 2^bias (> 1 pulls towards the centre, < 1 towards the
                // border): on the radius for an ellipse, on each axis for a rectangle.
                double exponent = Math.Pow(2, bias);
                double x = p.X;
                double y = p.Y;
                if (ellipse)
                {
                    double r = Math.Sqrt((x * x) + (y * y));
                    double scale = r > 0 ? Math.Pow(r, exponent - 1) : 1;
                    x *= scale;
                    y *= scale;
                }
                else
                {
                    x = Math.Sign(x) * Math.Pow(Math.Abs(x), exponent);
                    y = Math.Sign(y) * Math.Pow(Math.Abs(y), exponent);
                }

                SingleTileRegions.Add(new SingleTileRegion
                {
                    Name = (++index).ToString(CultureInfo.InvariantCulture),
                    X = CenterX + (x * halfWidth),
                    Y = CenterY + (y * halfHeight),
                    Z = z,
                    IsUsedForAcquisition = IsUsedForAcquisition,
                });
            }

            EventHandler filled = Filled;
            if (filled != null)
            {
                filled(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised when <see cref="DistributeSingleTileRegions"/> has laid out the positions anew.
        /// </summary>
        public event EventHandler Filled;

        /// <summary>
        /// A copy with the same outline and a copy of each position (new ids); with
        /// <paramref name="withTemplateShape"/> false the copy belongs to no template shape.
        /// </summary>
        public SingleTileRegionArray Clone(bool withTemplateShape)
        {
            var clone = new SingleTileRegionArray
            {
                Name = Name,
                ContourType = ContourType,
                CenterX = CenterX,
                CenterY = CenterY,
                Width = Width,
                Height = Height,
                IsUsedForAcquisition = IsUsedForAcquisition,
                IsProtected = withTemplateShape && IsProtected,
                TemplateShapeId = withTemplateShape ? TemplateShapeId : string.Empty,
            };
            foreach (SingleTileRegion region in SingleTileRegions)
            {
                clone.SingleTileRegions.Add((SingleTileRegion)region.Clone());
            }

            return clone;
        }

        public void LoadFromXml(IXStorage st)
        {
            Name = st.GetElementValue("Name", string.Empty);
            TilesContourType contourType;
            ContourType = Enum.TryParse(st.GetElementValue("ContourType", "Rectangle"), out contourType) ? contourType : TilesContourType.Rectangle;
            CenterX = st.GetElementValue("CenterX", 0.0);
            CenterY = st.GetElementValue("CenterY", 0.0);
            Width = Math.Max(0, st.GetElementValue("Width", 0.0));
            Height = Math.Max(0, st.GetElementValue("Height", 0.0));
            IsUsedForAcquisition = st.GetElementValue("IsUsedForAcquisition", true);
            IsProtected = st.GetElementValue("IsProtected", false);
            TemplateShapeId = st.GetElementValue("TemplateShapeId", string.Empty);

            SingleTileRegions.Clear();
            IXStorage regions = st.GetElement("SingleTileRegions");
            if (regions != null)
            {
                foreach (IXStorage element in regions.GetElements("SingleTileRegion"))
                {
                    var region = new SingleTileRegion();
                    region.LoadFromXml(element);
                    SingleTileRegions.Add(region);
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("Name", Name);
            st.SetElementValue("ContourType", ContourType.ToString());
            st.SetElementValue("CenterX", CenterX);
            st.SetElementValue("CenterY", CenterY);
            st.SetElementValue("Width", Width);
            st.SetElementValue("Height", Height);
            st.SetElementValue("IsUsedForAcquisition", IsUsedForAcquisition);
            st.SetElementValue("IsProtected", IsProtected);
            st.SetElementValue("TemplateShapeId", TemplateShapeId);

            IXStorage regions = st.AddElement("SingleTileRegions");
            foreach (SingleTileRegion region in SingleTileRegions)
            {
                regions.SaveAddElementData("SingleTileRegion", region);
            }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "SingleTileRegionArray '{0}' ({1} at ({2}; {3}), {4}x{5}, {6} positions)",
                Name, ContourType, CenterX, CenterY, Width, Height, SingleTileRegions.Count);
        }
    }
}
