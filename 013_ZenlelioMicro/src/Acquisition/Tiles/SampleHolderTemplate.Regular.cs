/*
 * The carrier of a sample holder template as the template editor sets it up: its category, its
 * outer bounds (placed at AnchorPoint), and, for a regular carrier (plate, slide holder), a grid of
 * equal shapes (columns x rows of one contour type and size, at fixed distances, centred in the
 * bounds or at an offset from its top left corner) that is laid out anew whenever one of these
 * values changes. Rows are named by letters (A, B, ..., Z, AA, ...), columns by numbers.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Acquisition
{
    public partial class SampleHolderTemplate
    {
        private static readonly MetadataListItemCollection ShapeTypeList = MetadataListItemCollection.ForEnum(typeof(TilesContourType));

        private SampleHolderTemplateCategory category;
        private ReferencePointLocationMode referencePointLocationMode;
        private bool isReferencePointProtected;
        private Point anchorPoint;
        private Size boundsSize;
        private bool hasRegularShapes;
        private TilesContourType shapeType = TilesContourType.Ellipse;
        private int shapeColumns = 1;
        private int shapeRows = 1;
        private double shapeWidth;
        private double shapeHeight;
        private double shapeDistanceX;
        private double shapeDistanceY;
        private double shapesOffsetX;
        private double shapesOffsetY;
        private bool areShapesCenteredX = true;
        private bool areShapesCenteredY = true;

        public SampleHolderTemplateCategory Category
        {
            get { return category; }
            set { SetRegularField(ref category, value, "Category", false); }
        }

        public ReferencePointLocationMode ReferencePointLocationMode
        {
            get { return referencePointLocationMode; }
            set { SetRegularField(ref referencePointLocationMode, value, "ReferencePointLocationMode", false); }
        }

        /// <summary>Whether the reference point may not be moved by the user.</summary>
        public bool IsReferencePointProtected
        {
            get { return isReferencePointProtected; }
            set { SetRegularField(ref isReferencePointProtected, value, "IsReferencePointProtected", false); }
        }

        /// <summary>The top left corner of the carrier's bounds; the shapes move with it.</summary>
        public Point AnchorPoint
        {
            get
            {
                return anchorPoint;
            }

            set
            {
                Vector shift = value - anchorPoint;
                if (SetRegularField(ref anchorPoint, value, "AnchorPoint", false))
                {
                    foreach (SampleHolderShape shape in Shapes)
                    {
                        shape.CenterPosition += shift;
                        for (int i = 0; i < shape.PolygonPoints.Count; i++)
                        {
                            shape.PolygonPoints[i] += shift;
                        }
                    }
                }
            }
        }

        /// <summary>The outer size of the carrier (micrometres).</summary>
        public Size BoundsSize
        {
            get { return boundsSize; }
            set { SetRegularField(ref boundsSize, value, "BoundsSize", true); }
        }

        /// <summary>Whether the shapes are the regular grid the values below describe.</summary>
        public bool HasRegularShapes
        {
            get { return hasRegularShapes; }
            set { SetRegularField(ref hasRegularShapes, value, "HasRegularShapes", true); }
        }

        /// <summary>The contour types a regular shape may have.</summary>
        public MetadataListItemCollection ShapeTypes
        {
            get { return ShapeTypeList; }
        }

        public TilesContourType ShapeType
        {
            get { return shapeType; }
            set { SetRegularField(ref shapeType, value, "ShapeType", true); }
        }

        public int ShapeColumns
        {
            get { return shapeColumns; }
            set { SetRegularField(ref shapeColumns, Math.Max(MinShapeColumns, value), "ShapeColumns", true); }
        }

        public int ShapeRows
        {
            get { return shapeRows; }
            set { SetRegularField(ref shapeRows, Math.Max(MinShapeRows, value), "ShapeRows", true); }
        }

        public int MinShapeColumns
        {
            get { return 1; }
        }

        public int MinShapeRows
        {
            get { return 1; }
        }

        public double ShapeWidth
        {
            get { return shapeWidth; }
            set { SetRegularField(ref shapeWidth, Math.Max(0, value), "ShapeWidth", true); }
        }

        public double ShapeHeight
        {
            get { return shapeHeight; }
            set { SetRegularField(ref shapeHeight, Math.Max(0, value), "ShapeHeight", true); }
        }

        /// <summary>The distance of the centres of neighbouring columns.</summary>
        public double ShapeDistanceX
        {
            get { return shapeDistanceX; }
            set { SetRegularField(ref shapeDistanceX, Math.Max(0, value), "ShapeDistanceX", true); }
        }

        /// <summary>The distance of the centres of neighbouring rows.</summary>
        public double ShapeDistanceY
        {
            get { return shapeDistanceY; }
            set { SetRegularField(ref shapeDistanceY, Math.Max(0, value), "ShapeDistanceY", true); }
        }

        /// <summary>The distance of the first column's left edge from the bounds' left edge (unless centred).</summary>
        public double ShapesOffsetX
        {
            get { return shapesOffsetX; }
            set { SetRegularField(ref shapesOffsetX, value, "ShapesOffsetX", true); }
        }

        public double ShapesOffsetY
        {
            get { return shapesOffsetY; }
            set { SetRegularField(ref shapesOffsetY, value, "ShapesOffsetY", true); }
        }

        public bool AreShapesCenteredX
        {
            get { return areShapesCenteredX; }
            set { SetRegularField(ref areShapesCenteredX, value, "AreShapesCenteredX", true); }
        }

        public bool AreShapesCenteredY
        {
            get { return areShapesCenteredY; }
            set { SetRegularField(ref areShapesCenteredY, value, "AreShapesCenteredY", true); }
        }

        /// <summary>The name shown for the template: its file's name, else its document name.</summary>
        public string DisplayName
        {
            get
            {
                string fileName = FileName;
                return string.IsNullOrEmpty(fileName) ? Name : Path.GetFileNameWithoutExtension(fileName);
            }
        }

        /// <summary>The letters naming row <paramref name="number"/> (0: A, 25: Z, 26: AA, 27: AB, ...).</summary>
        public static string ConvertNumberToAlphabetLetters(int number)
        {
            if (number < 0)
            {
                throw new ArgumentOutOfRangeException("number");
            }

            string letters = string.Empty;
            for (int n = number + 1; n > 0; n = (n - 1) / 26)
            {
                letters = (char)('A' + ((n - 1) % 26)) + letters;
            }

            return letters;
        }

        /// <summary>
        /// Sets the carrier and shape grid of the category's usual carrier: a 96-well plate
        /// (127.76 x 85.48 mm, 12 x 8 round wells of 6.4 mm at 9 mm pitch), a slide holder for three
        /// slides (76 x 26 mm each), a dish (35 mm), or one free position.
        /// </summary>
        public void SetDefaultShapeValues()
        {
            bool regular = hasRegularShapes;
            hasRegularShapes = false;
            switch (category)
            {
                case SampleHolderTemplateCategory.Microplate:
                    BoundsSize = new Size(127760, 85480);
                    ShapeType = TilesContourType.Ellipse;
                    ShapeColumns = 12;
                    ShapeRows = 8;
                    ShapeWidth = ShapeHeight = 6400;
                    ShapeDistanceX = ShapeDistanceY = 9000;
                    break;
                case SampleHolderTemplateCategory.Slide:
                    BoundsSize = new Size(127760, 85480);
                    ShapeType = TilesContourType.Rectangle;
                    ShapeColumns = 3;
                    ShapeRows = 1;
                    ShapeWidth = 26000;
                    ShapeHeight = 76000;
                    ShapeDistanceX = 36000;
                    ShapeDistanceY = 0;
                    break;
                case SampleHolderTemplateCategory.Dish:
                    BoundsSize = new Size(40000, 40000);
                    ShapeType = TilesContourType.Ellipse;
                    ShapeColumns = ShapeRows = 1;
                    ShapeWidth = ShapeHeight = 35000;
                    ShapeDistanceX = ShapeDistanceY = 0;
                    break;
                default:
                    BoundsSize = new Size(127760, 85480);
                    ShapeType = TilesContourType.Rectangle;
                    ShapeColumns = ShapeRows = 1;
                    ShapeWidth = ShapeHeight = 1000;
                    ShapeDistanceX = ShapeDistanceY = 0;
                    break;
            }

            AreShapesCenteredX = AreShapesCenteredY = true;
            ShapesOffsetX = ShapesOffsetY = 0;
            hasRegularShapes = true;
            LayOutRegularShapes();
            if (!regular)
            {
                RaisePropertyChanged("HasRegularShapes");
            }
        }

        /// <summary>The reference point on the stage: the anchor point moved by the template's reference point.</summary>
        public Point GetAbsoluteReferencePoint()
        {
            return new Point(anchorPoint.X + ReferencePoint.X, anchorPoint.Y + ReferencePoint.Y);
        }

        /// <summary>The outline of <paramref name="shape"/> after the template's rotation.</summary>
        public Geometry GetRotatedShapeGeometry(SampleHolderShape shape)
        {
            if (shape == null)
            {
                throw new ArgumentNullException("shape");
            }

            Rect bounds = new Rect(shape.CenterPosition.X - (shape.Size.Width * 0.5), shape.CenterPosition.Y - (shape.Size.Height * 0.5), shape.Size.Width, shape.Size.Height);
            Geometry geometry;
            if (shape.ContourType == TilesContourType.Polygon && shape.PolygonPoints.Count > 2)
            {
                var figure = new PathFigure(shape.PolygonPoints[0], shape.PolygonPoints.Skip(1).Select(p => (PathSegment)new LineSegment(p, true)), true);
                geometry = new PathGeometry(new[] { figure });
            }
            else if (shape.ContourType == TilesContourType.Ellipse || shape.ContourType == TilesContourType.Circle)
            {
                geometry = new EllipseGeometry(bounds);
            }
            else
            {
                geometry = new RectangleGeometry(bounds);
            }

            if (Rotation != 0)
            {
                geometry.Transform = RotateTransform;
            }

            return geometry;
        }

        /// <summary>The position of <paramref name="supportPoint"/> after the template's rotation.</summary>
        public Point GetRotatedSupportPointPosition(SupportPoint supportPoint)
        {
            if (supportPoint == null)
            {
                throw new ArgumentNullException("supportPoint");
            }

            return Rotation == 0 ? supportPoint.CenterPosition : RotateTransform.Transform(supportPoint.CenterPosition);
        }

        /// <summary>The union of the shapes' bounds (Rect.Empty without shapes).</summary>
        public Rect GetShapesBoundingRectangle()
        {
            Rect result = Rect.Empty;
            foreach (SampleHolderShape shape in Shapes)
            {
                result.Union(new Rect(shape.CenterPosition.X - (shape.Size.Width * 0.5), shape.CenterPosition.Y - (shape.Size.Height * 0.5), shape.Size.Width, shape.Size.Height));
            }

            return result;
        }

        /// <summary>The smallest width and the smallest height of the shapes (0 x 0 without shapes).</summary>
        public Size GetMinimumShapeSize()
        {
            return Shapes.Count == 0 ? new Size(0, 0) : new Size(Shapes.Min(s => s.Size.Width), Shapes.Min(s => s.Size.Height));
        }

        /// <summary>
        /// Lays the regular grid out anew (rows from the top, each from the left): shape "A1" at the
        /// top left; shapes get ids from their row and column so that support points keep them.
        /// </summary>
        private void LayOutRegularShapes()
        {
            if (!hasRegularShapes)
            {
                return;
            }

            double gridWidth = ((shapeColumns - 1) * shapeDistanceX) + shapeWidth;
            double gridHeight = ((shapeRows - 1) * shapeDistanceY) + shapeHeight;
            double left = anchorPoint.X + (areShapesCenteredX ? (boundsSize.Width - gridWidth) * 0.5 : shapesOffsetX);
            double top = anchorPoint.Y + (areShapesCenteredY ? (boundsSize.Height - gridHeight) * 0.5 : shapesOffsetY);
            Shapes.Clear();
            for (int row = 0; row < shapeRows; row++)
            {
                for (int column = 0; column < shapeColumns; column++)
                {
                    string name = ConvertNumberToAlphabetLetters(row) + (column + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    Shapes.Add(new SampleHolderShape
                    {
                        Id = name,
                        Name = name,
                        ContourType = shapeType,
                        CenterPosition = new Point(left + (column * shapeDistanceX) + (shapeWidth * 0.5), top + (row * shapeDistanceY) + (shapeHeight * 0.5)),
                        Size = new Size(shapeWidth, shapeHeight),
                        ColumnIndex = column,
                        RowIndex = row,
                    });
                }
            }
        }

        /// <summary>
        /// Reads the carrier and grid values (without laying the grid out: the shapes are read as saved).
        /// </summary>
        private void LoadCarrierValues(IXStorage st)
        {
            SampleHolderTemplateCategory categoryValue;
            category = Enum.TryParse(st.GetElementValue("Category", string.Empty), out categoryValue) ? categoryValue : SampleHolderTemplateCategory.Microplate;
            ReferencePointLocationMode locationMode;
            referencePointLocationMode = Enum.TryParse(st.GetElementValue("ReferencePointLocationMode", string.Empty), out locationMode) ? locationMode : ReferencePointLocationMode.TopLeftCorner;
            isReferencePointProtected = st.GetElementValue("IsReferencePointProtected", false);
            anchorPoint = new Point(st.GetElementValue("AnchorX", 0.0), st.GetElementValue("AnchorY", 0.0));
            boundsSize = new Size(Math.Max(0, st.GetElementValue("BoundsWidth", 0.0)), Math.Max(0, st.GetElementValue("BoundsHeight", 0.0)));
            hasRegularShapes = st.GetElementValue("HasRegularShapes", false);
            TilesContourType contourType;
            shapeType = Enum.TryParse(st.GetElementValue("ShapeType", string.Empty), out contourType) ? contourType : TilesContourType.Ellipse;
            shapeColumns = Math.Max(MinShapeColumns, st.GetElementValue("ShapeColumns", 1));
            shapeRows = Math.Max(MinShapeRows, st.GetElementValue("ShapeRows", 1));
            shapeWidth = st.GetElementValue("ShapeWidth", 0.0);
            shapeHeight = st.GetElementValue("ShapeHeight", 0.0);
            shapeDistanceX = st.GetElementValue("ShapeDistanceX", 0.0);
            shapeDistanceY = st.GetElementValue("ShapeDistanceY", 0.0);
            shapesOffsetX = st.GetElementValue("ShapesOffsetX", 0.0);
            shapesOffsetY = st.GetElementValue("ShapesOffsetY", 0.0);
            areShapesCenteredX = st.GetElementValue("AreShapesCenteredX", true);
            areShapesCenteredY = st.GetElementValue("AreShapesCenteredY", true);
        }

        private void SaveCarrierValues(IXStorage st)
        {
            st.SetElementValue("Category", category.ToString());
            st.SetElementValue("ReferencePointLocationMode", referencePointLocationMode.ToString());
            st.SetElementValue("IsReferencePointProtected", isReferencePointProtected);
            st.SetElementValue("AnchorX", anchorPoint.X);
            st.SetElementValue("AnchorY", anchorPoint.Y);
            st.SetElementValue("BoundsWidth", boundsSize.Width);
            st.SetElementValue("BoundsHeight", boundsSize.Height);
            st.SetElementValue("HasRegularShapes", hasRegularShapes);
            st.SetElementValue("ShapeType", shapeType.ToString());
            st.SetElementValue("ShapeColumns", shapeColumns);
            st.SetElementValue("ShapeRows", shapeRows);
            st.SetElementValue("ShapeWidth", shapeWidth);
            st.SetElementValue("ShapeHeight", shapeHeight);
            st.SetElementValue("ShapeDistanceX", shapeDistanceX);
            st.SetElementValue("ShapeDistanceY", shapeDistanceY);
            st.SetElementValue("ShapesOffsetX", shapesOffsetX);
            st.SetElementValue("ShapesOffsetY", shapesOffsetY);
            st.SetElementValue("AreShapesCenteredX", areShapesCenteredX);
            st.SetElementValue("AreShapesCenteredY", areShapesCenteredY);
        }

        private bool SetRegularField<T>(ref T field, T value, string propertyName, bool changesLayout)
        {
            if (Equals(field, value))
            {
                return false;
            }

            field = value;
            if (changesLayout)
            {
                LayOutRegularShapes();
            }

            RaisePropertyChanged(propertyName);
            return true;
        }
    }
}
