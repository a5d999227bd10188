/*
 * Draws a measurement overlay over a frame: horizontal and vertical grid lines, concentric circles
 * and a center cross, each with its own brush, thickness and dash style. Property setters store
 * values and raise OnVisualPropertyChanged, while FrameSize, Rows, GridWidth and GridHeight also
 * keep the row and column counts and the cell size in step with one another. RenderCore shifts
 * everything by OffsetX and OffsetY, then draws lines, circles and cross in that order.
 * IntersectsRectCore rebuilds the same shapes as frozen geometries for hit testing. Lines are laid
 * out either from the top-left corner in whole-cell steps or outward from the frame center, and
 * circles appear only in center mode; settings are saved to and loaded from a "Geometry" storage
 * element and can be copied from another instance.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Fills in the GraphicElement hooks for storage, rendering, hit testing and copying; every
    /// shape is built in frame coordinates with the origin at the frame's top-left corner, and the
    /// offsets are applied only afterwards.
    /// </summary>
    public class GridGraphics : GraphicElement
    {
        /// <summary>
        /// Number of horizontal cells, counted from the frame by InitializeGridSize and
        /// OnGridHeightChanged, or set through Rows, which then resizes the cell height; only the
        /// top-left layout reads it, drawing rows + 1 lines.
        /// </summary>
        int rows;
        /// <summary>
        /// Number of vertical cells, recounted from frame and cell width by InitializeGridSize and
        /// OnGridWidthChanged; the top-left layout draws columns + 1 lines.
        /// </summary>
        int columns;
        /// <summary>
        /// How many concentric circles center mode draws; circle i has radius i times the step
        /// chosen in DrawCircles.
        /// </summary>
        int circlesCount = 1;

        bool horizontalLinesVisible = true;
        bool verticalLinesVisible = true;
        bool circlesVisible = true;
        bool crossVisible = true;

        double crossStrokeThickness = 2;
        /// <summary>
        /// Each stroke has two fields: the brush as handed to the setter, used only to detect a
        /// change, and a frozen copy that the getter returns and that drawing and saving use.
        /// </summary>
        Brush crossFrozenStroke = Brushes.Red.GetAsFrozen() as Brush;
        Brush crossStroke = Brushes.Red;
        /// <summary>
        /// None hides that part entirely, because GetPen then returns no pen.
        /// </summary>
        LineDrawStyle crossLineDrawStyle = LineDrawStyle.Solid;

        /// <summary>
        /// Thicknesses are in screen units by default: GetPen divides them by the render scale, and
        /// zero or less means a hairline.
        /// </summary>
        double gridStrokeThickness = 1;
        Brush gridFrozenStroke = Brushes.Red.GetAsFrozen() as Brush;
        Brush gridStroke = Brushes.Red;
        LineDrawStyle gridLineDrawStyle = LineDrawStyle.Solid;

        double circleStrokeThickness = 1;
        Brush circleFrozenStroke = Brushes.Red.GetAsFrozen() as Brush;
        Brush circleStroke = Brushes.Red;
        LineDrawStyle circleLineDrawStyle = LineDrawStyle.Solid;

        Size frameSize;
        /// <summary>
        /// Cell width and height in frame units, 30 by 30 until changed; a zero or negative side
        /// stops the center-mode loops and makes circles fall back to a frame-based step.
        /// </summary>
        Size gridSize = new Size(30D, 30D);

        /// <summary>
        /// Shift applied to everything drawn, pushed as a translation in RenderCore and applied in
        /// reverse to the hit-test rectangle.
        /// </summary>
        double offsetX;
        double offsetY;

        /// <summary>
        /// Chooses the layout: TopLeft steps lines from the corner, and Center steps outward from
        /// the frame middle and is the only mode with circles; any other value draws no grid lines.
        /// </summary>
        OriginPosition startPoisition = OriginPosition.Center;

        /// <summary>
        /// Registers under the name GridGraphics and marks the element's metadata as having lines.
        /// </summary>
        public GridGraphics() : base("GridGraphics")
        {
            this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines));
            // With zoom-following turned off, GetPen divides each thickness by the render scale so
            // lines keep the same on-screen width at any zoom.
            StrokeZoomWithImage = false;
            DoesModificationAffectDocumentSaving = false;
        }

        #region Public properties

        public int Rows
        {
            get { return rows; }

            // A new row count also rewrites the cell height through OnRowsChanged, so the frame is
            // split into exactly that many rows, and GridSize already reflects this before
            // listeners are told.
            set 
            {
                if (rows != value)
                {
                    rows = value;
                    this.OnRowsChanged();
                    this.OnVisualPropertyChanged("Rows"); 
                }
            }
        }

        public int Columns
        {
            get { return columns; }

            // Only stores the count and notifies; the cell width is left unchanged, and a later
            // InitializeGridSize or GridWidth change overwrites this count.
            set
            {
                if (columns != value)
                {
                    columns = value;
                    this.OnVisualPropertyChanged("Columns");
                }
            }
        }

        /// <summary>
        /// Zero or a negative count draws no circles, since the circle loops run from 1 up to this
        /// count.
        /// </summary>
        public int CirclesCount
        {
            get { return circlesCount; }

            set
            {
                if (circlesCount != value)
                {
                    circlesCount = value;
                    this.OnVisualPropertyChanged("CirclesCount");
                }
            }
        }

        public bool HorizontalLinesVisible
        {
            get { return horizontalLinesVisible; }
            
            set
            {
                if (horizontalLinesVisible != value)
                {
                    horizontalLinesVisible = value;
                    this.OnVisualPropertyChanged("HorizontalLinesVisible");
                }
            }
        }

        public bool VerticalLinesVisible
        {
            get { return verticalLinesVisible; }
           
            set
            {
                if (verticalLinesVisible != value)
                {
                    verticalLinesVisible = value;
                    this.OnVisualPropertyChanged("VerticalLinesVisible");
                }
            }
        }

        public bool CirclesVisible
        {
            get { return circlesVisible; }

            set
            {
                if (circlesVisible != value)
                {
                    circlesVisible = value;
                    this.OnVisualPropertyChanged("CirclesVisible");
                }
            }
        }

        public bool CrossVisible
        {
            get { return crossVisible; }

            set
            {
                if (crossVisible != value)
                {
                    crossVisible = value;
                    this.OnVisualPropertyChanged("CrossVisible");
                }
            }
        }

        public double CrossStrokeThickness
        {
            get { return crossStrokeThickness; }
            set 
            {
                if (crossStrokeThickness != value)
                {
                    crossStrokeThickness = value;
                    this.OnVisualPropertyChanged("CrossStrokeThickness"); 
                }
            }
        }

        public Brush CrossStroke
        {
            // Returns the frozen copy, never the brush that was set, so callers cannot alter the
            // drawn stroke through it.
            get { return crossFrozenStroke; }

            // The value must not be null, since its CanFreeze is read. A freezable brush is copied
            // frozen; one that cannot be frozen as it is, such as an animated brush, is first
            // snapshotted with CloneCurrentValue so drawing uses a fixed value.
            set
            {
                if (crossStroke != value)
                {
                    crossStroke = value;
                    if (crossStroke.CanFreeze)
                    {
                        crossFrozenStroke = crossStroke.GetAsFrozen() as Brush;
                    }
                    else
                    {
                        crossFrozenStroke = crossStroke.CloneCurrentValue().GetAsFrozen() as Brush;
                    }
                    this.OnVisualPropertyChanged("CrossStroke");
                }
            }
        }

        public LineDrawStyle CrossLineDrawStyle
        {
            get { return crossLineDrawStyle; }

            set
            {
                if (crossLineDrawStyle != value)
                {
                    crossLineDrawStyle = value;
                    this.OnVisualPropertyChanged("CrossLineDrawStyle");
                }
            }
        }


        public double GridStrokeThickness
        {
            get { return gridStrokeThickness; }

            set
            {
                if (gridStrokeThickness != value)
                {
                    gridStrokeThickness = value;
                    this.OnVisualPropertyChanged("GridStrokeThickness");
                }
            }
        }

        public Brush GridStroke
        {
            // Same frozen-copy scheme as CrossStroke.
            get { return gridFrozenStroke; }

            set
            {
                if (gridStroke != value)
                {
                    gridStroke = value;
                    if (gridStroke.CanFreeze)
                    {
                        gridFrozenStroke = gridStroke.GetAsFrozen() as Brush;
                    }
                    else
                    {
                        gridFrozenStroke = gridStroke.CloneCurrentValue().GetAsFrozen() as Brush;
                    }
                    this.OnVisualPropertyChanged("GridStroke");
                }
            }
        }

        public LineDrawStyle GridLineDrawStyle
        {
            get { return gridLineDrawStyle; }

            set
            {
                if (gridLineDrawStyle != value)
                {
                    gridLineDrawStyle = value;
                    this.OnVisualPropertyChanged("GridLineDrawStyle");
                }
            }
        }


        public double CircleStrokeThickness
        {
            get { return circleStrokeThickness; }

            set
            {
                if (circleStrokeThickness != value)
                {
                    circleStrokeThickness = value;
                    this.OnVisualPropertyChanged("CircleStrokeThickness");
                }
            }
        }

        public Brush CircleStroke
        {
            // Same frozen-copy scheme as CrossStroke.
            get { return circleFrozenStroke; }

            set
            {
                if (circleStroke != value)
                {
                    circleStroke = value;
                    if (circleStroke.CanFreeze)
                    {
                        circleFrozenStroke = circleStroke.GetAsFrozen() as Brush;
                    }
                    else
                    {
                        circleFrozenStroke = circleStroke.CloneCurrentValue().GetAsFrozen() as Brush;
                    }
                    this.OnVisualPropertyChanged("CircleStroke");
                }
            }
        }

        public LineDrawStyle CircleLineDrawStyle
        {
            get { return circleLineDrawStyle; }

            set
            {
                if (circleLineDrawStyle != value)
                {
                    circleLineDrawStyle = value;
                    this.OnVisualPropertyChanged("CircleLineDrawStyle");
                }
            }
        }

        /// <summary>
        /// Changing the width alone recounts columns by rounding frame width over cell width: 200 /
        /// 30 is 6.67, plus 0.5 truncates to 7. GridSize, by contrast, replaces both sides without
        /// recounting.
        /// </summary>
        public double GridWidth
        {
            get { return gridSize.Width; }

            set
            {
                if (gridSize.Width != value)
                {
                    gridSize.Width = value;
                    this.OnGridWidthChanged();
                    this.OnVisualPropertyChanged("GridWidth");
                }
            }
        }

        /// <summary>
        /// Rows are recounted the same way: a 100 high frame with 30 high cells gives 3.33 + 0.5,
        /// truncated to 3.
        /// </summary>
        public double GridHeight
        {
            get { return gridSize.Height; }

            set
            {
                if (gridSize.Height != value)
                {
                    gridSize.Height = value;
                    this.OnGridHeightChanged();
                    this.OnVisualPropertyChanged("GridHeight");
                }
            }
        }

        public Size GridSize
        {
            get { return gridSize; }

            set
            {
                // Size compares by value, so assigning an equal size raises nothing; the row and
                // column counts are left untouched here.
                if (gridSize != value)
                {
                    gridSize = value;
                    this.OnVisualPropertyChanged("GridSize");
                }
            }
        }

        public Size FrameSize
        {
            get { return frameSize; }

            set
            {
                // A new frame first clamps the cell and recounts rows and columns through
                // InitializeGridSize, so listeners notified afterwards see consistent values.
                if (frameSize != value)
                {
                    frameSize = value;
                    InitializeGridSize();
                    this.OnVisualPropertyChanged("FrameSize");
                }
            }
        }

        public OriginPosition StartPoisition
        {
            get { return startPoisition; }

            set
            {
                if (startPoisition != value)
                {
                    startPoisition = value;
                    this.OnVisualPropertyChanged("StartPoisition");
                }
            }
        }

        public double OffsetX
        {
            get { return offsetX; }

            set
            {
                if (offsetX != value)
                {
                    offsetX = value;
                    this.OnVisualPropertyChanged("OffsetX");
                }
            }
        }

        public double OffsetY
        {
            get { return offsetY; }

            set
            {
                if (offsetY != value)
                {
                    offsetY = value;
                    this.OnVisualPropertyChanged("OffsetY");
                }
            }
        }

        #endregion

        #region GraphicElement methods overriden

        /// <summary>
        /// Values go through the public setters, so each change raises a notification and runs the
        /// same side effects as an edit. Order matters: Rows runs OnRowsChanged, which sets the
        /// cell height from the frame, and the GridSize read after it then replaces that height
        /// with the stored one. FrameSize and the offsets are not part of the stored state.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Without a Geometry element the current settings stay as they are.
            var item = st.GetElement("Geometry");

            if (item != null)
            {
                // The current value is passed along with each key, so the loaded state starts from
                // what the element already holds.
                Rows = item.GetElementValue("Rows", Rows);
                Columns = item.GetElementValue("Columns", Columns);
                CirclesCount = item.GetElementValue("CirclesCount", CirclesCount);
                GridSize = PropertyConverter.GetSizeFromString(item.GetElementValue("GridSize", string.Empty), GridSize);
                HorizontalLinesVisible = item.GetElementValue("HorizontalLinesVisible", HorizontalLinesVisible);
                VerticalLinesVisible = item.GetElementValue("VerticalLinesVisible", VerticalLinesVisible);
                CirclesVisible = item.GetElementValue("CirclesVisible", CirclesVisible);
                CrossVisible = item.GetElementValue("CrossVisible", CrossVisible);
                CrossStrokeThickness = item.GetElementValue("CrossStrokeThickness", CrossStrokeThickness);
                CrossStroke = PropertyConverter.GetBrushFromInvariantString(item.GetElementValue("CrossStroke", string.Empty), CrossStroke);
                CrossLineDrawStyle = PropertyConverter.GetLineDrawStyleFromInvariantString(item.GetElementValue("CrossLineDrawStyle", string.Empty), CrossLineDrawStyle);
                GridStrokeThickness = item.GetElementValue("GridStrokeThickness", GridStrokeThickness);
                GridStroke = PropertyConverter.GetBrushFromInvariantString(item.GetElementValue("GridStroke", string.Empty), GridStroke);
                GridLineDrawStyle = PropertyConverter.GetLineDrawStyleFromInvariantString(item.GetElementValue("GridLineDrawStyle", string.Empty), GridLineDrawStyle);
                CircleStrokeThickness = item.GetElementValue("CircleStrokeThickness", CircleStrokeThickness);
                CircleStroke = PropertyConverter.GetBrushFromInvariantString(item.GetElementValue("CircleStroke", string.Empty), CircleStroke);
                CircleLineDrawStyle = PropertyConverter.GetLineDrawStyleFromInvariantString(item.GetElementValue("CircleLineDrawStyle", string.Empty), CircleLineDrawStyle);
                // The default is the Center name as text, so a missing entry reads as Center
                // before the string is converted.
                StartPoisition = PropertyConverter.GetEnumFromString(item.GetElementValue("StartPoisition", OriginPosition.Center.ToString()), StartPoisition);
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // Writes the same keys that LoadFromXmlCore reads; brushes are written from their
            // frozen copies, and enums and sizes as invariant strings.
            IXStorage item = st.OpenElement("Geometry");

            item.SetElementValue("Rows", Rows);
            item.SetElementValue("Columns", Columns);
            item.SetElementValue("CirclesCount", CirclesCount);
            item.SetElementValue("GridSize", PropertyConverter.GetInvariantStringFromSize(GridSize));
            item.SetElementValue("HorizontalLinesVisible", HorizontalLinesVisible);
            item.SetElementValue("VerticalLinesVisible", VerticalLinesVisible);
            item.SetElementValue("CirclesVisible", CirclesVisible);
            item.SetElementValue("CrossVisible", CrossVisible);
            item.SetElementValue("CrossStrokeThickness", CrossStrokeThickness);
            item.SetElementValue("CrossStroke", PropertyConverter.GetInvariantStringFromBrush(crossFrozenStroke));
            item.SetElementValue("CrossLineDrawStyle", PropertyConverter.GetInvariantStringFromEnum(CrossLineDrawStyle));
            item.SetElementValue("GridStrokeThickness", GridStrokeThickness);
            item.SetElementValue("GridStroke", PropertyConverter.GetInvariantStringFromBrush(gridFrozenStroke));
            item.SetElementValue("GridLineDrawStyle", PropertyConverter.GetInvariantStringFromEnum(GridLineDrawStyle));
            item.SetElementValue("CircleStrokeThickness", CircleStrokeThickness);
            item.SetElementValue("CircleStroke", PropertyConverter.GetInvariantStringFromBrush(circleFrozenStroke));
            item.SetElementValue("CircleLineDrawStyle", PropertyConverter.GetInvariantStringFromEnum(CircleLineDrawStyle));
            item.SetElementValue("StartPoisition", PropertyConverter.GetInvariantStringFromEnum(StartPoisition));
        }

        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // The offset is pushed as a transform so the drawing helpers can work in unshifted
            // frame coordinates; the Pop at the end must match this push.
            TranslateTransform translateTransform = new TranslateTransform(this.OffsetX, this.OffsetY);
            drawingContext.PushTransform(translateTransform);
            // Grid first, then circles, then the cross, so the cross is painted over the other
            // two.
            DrawGrid(drawingContext, renderContext);
            DrawCircles(drawingContext, renderContext);
            DrawCross(drawingContext, renderContext);
            drawingContext.Pop();
        }

        protected override bool IntersectsRectCore(Rect rect)
        {
            // The test rectangle is moved by the negated offsets, bringing it into the same
            // unshifted space the geometries are built in; this undoes RenderCore's translation.
            RectangleGeometry hitTestRectangle = new RectangleGeometry(rect, 0D, 0D, new TranslateTransform(-this.OffsetX, -this.OffsetY));
            IntersectionDetail intersectionDetail = IntersectionDetail.Empty;

            GeometryGroup geometryGroup = new GeometryGroup();

            Geometry horizontalLinesGeometry = GetHorizontalLinesGeometry();
            Geometry verticalLinesGeometry = GetVerticalLinesGeometry();
            Geometry circlesGeometry = GetCirclesGeometry();
            Geometry crossGeometry = GetCrossGeometry();

            // Helpers return null when the layout mode has no such shape, and those are left out
            // of the group.
            if (horizontalLinesGeometry != null)
                geometryGroup.Children.Add(horizontalLinesGeometry);
            if (verticalLinesGeometry != null)
                geometryGroup.Children.Add(verticalLinesGeometry);
            if (circlesGeometry != null)
                geometryGroup.Children.Add(circlesGeometry);
            if (crossGeometry != null)
                geometryGroup.Children.Add(crossGeometry);

            // Thin lines have no area, so the group is widened with a 5 unit pen, giving each line
            // a 2.5 unit band on either side that the rectangle can hit; any overlap or
            // containment makes the detail non-Empty.
            PathGeometry pathGeometry = geometryGroup.GetWidenedPathGeometry(new Pen(null, 5D));
            pathGeometry.Freeze();
            intersectionDetail = pathGeometry.FillContainsWithDetail(hitTestRectangle);

            return intersectionDetail != IntersectionDetail.Empty;
        }

        /// <summary>
        /// Copies settings straight into fields, so no change notifications fire for them; the
        /// brushes instead go through their setters so fresh frozen copies are made.
        /// </summary>
        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            GridGraphics sourceGridGraphics = sourceElement as GridGraphics;
            if (sourceGridGraphics != null)
            {
                circlesCount = sourceGridGraphics.CirclesCount;
                horizontalLinesVisible = sourceGridGraphics.HorizontalLinesVisible;
                verticalLinesVisible = sourceGridGraphics.VerticalLinesVisible;
                circlesVisible = sourceGridGraphics.CirclesVisible;
                crossVisible = sourceGridGraphics.CrossVisible;
                crossStrokeThickness = sourceGridGraphics.CrossStrokeThickness;
                CrossStroke = sourceGridGraphics.CrossStroke;
                crossLineDrawStyle = sourceGridGraphics.CrossLineDrawStyle;
                gridStrokeThickness = sourceGridGraphics.GridStrokeThickness;
                GridStroke = sourceGridGraphics.GridStroke;
                gridLineDrawStyle = sourceGridGraphics.GridLineDrawStyle;
                circleStrokeThickness = sourceGridGraphics.CircleStrokeThickness;
                CircleStroke = sourceGridGraphics.CircleStroke;
                circleLineDrawStyle = sourceGridGraphics.CircleLineDrawStyle;
                gridSize = sourceGridGraphics.GridSize;
                startPoisition = sourceGridGraphics.StartPoisition;
                frameSize = sourceGridGraphics.FrameSize;
                Visibility = sourceGridGraphics.Visibility;
            }
        }

        protected override void CopyRenderPropertiesFromCore(GraphicElement referenceElement)
        {
            // Render properties and geometry are the same state here, so both copy paths share one
            // implementation.
            this.CopyGeometryFromCore(referenceElement);
        }

        #endregion

        #region Drawing helper methods

        /// <summary>
        /// Builds a frozen pen for one part of the overlay. LineDrawStyle.None yields null, which
        /// WPF drawing calls treat as no stroke. A positive thickness is divided by the render
        /// scale unless strokes zoom with the image: thickness 2 at scale 4 gives 0.5, which shows
        /// as 2 on screen. Zero or negative thickness becomes 1 / scale, one unit on screen. Dashed
        /// styles take their pattern from SharedResources, and round joins plus freezing finish the
        /// pen.
        /// </summary>
        private Pen GetPen(Brush stroke, double strokeThickness, LineDrawStyle lineStyle, RenderContext renderContext)
        {
            if (lineStyle == LineDrawStyle.None)
            {
                return null;
            }

            Pen pen = null;
            if (strokeThickness > 0D)
            {
                if (StrokeZoomWithImage == true)
                {
                    pen = new Pen(stroke, strokeThickness);
                }
                else
                {
                    pen = new Pen(stroke, strokeThickness / renderContext.Scale);
                }
            }
            else
            {
                pen = new Pen(stroke, 1D / renderContext.Scale);
            }

            if (lineStyle != LineDrawStyle.Solid)
            {
                pen.DashStyle = SharedResources.GetDashStyle(lineStyle);
            }

            pen.LineJoin = PenLineJoin.Round;
            pen.Freeze();
            return pen;
        }

        /// <summary>
        /// Picks the row-line geometry for the current layout; any mode other than TopLeft or
        /// Center has none and yields null.
        /// </summary>
        private Geometry GetHorizontalLinesGeometry()
        {
            Size size = this.FrameSize;

            if (StartPoisition == OriginPosition.TopLeft)
            {
                return GetHorizontalLinesGeometryStartingFromTopLeft();
            }
            else
            {
                if (StartPoisition == OriginPosition.Center)
                {
                    return GetHorizontalLinesGeometryStartingFromCenter();
                }
            }

            return null;
        }

        /// <summary>
        /// Same choice for the column lines.
        /// </summary>
        private Geometry GetVerticalLinesGeometry()
        {
            Size size = this.FrameSize;

            if (StartPoisition == OriginPosition.TopLeft)
            {
                return GetVerticalLinesGeometryStartingFromTopLeft();
            }
            else
            {
                if (StartPoisition == OriginPosition.Center)
                {
                    return GetVerticalLinesGeometryStartingFromCenter();
                }
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the circles that DrawCircles paints, for hit testing, with the same radius step
        /// and the same center-only rule.
        /// </summary>
        private Geometry GetCirclesGeometry()
        {
            Size frameSize = this.FrameSize;

            if (this.StartPoisition == OriginPosition.Center)
            {
                // The step is the smaller cell side: with 30 by 40 cells and three circles the
                // radii are 30, 60 and 90.
                double circleRadiusIncrementWithCircleCount = Math.Min(this.GridSize.Width, this.GridSize.Height);
                if (circleRadiusIncrementWithCircleCount <= 0 && this.CirclesCount > 0)
                {
                    // When the cells have no positive size, the largest circle reaches half the
                    // larger frame side: a 400 by 300 frame with 4 circles gives 400 / 8 = 50 and
                    // radii 50 to 200. The CirclesCount > 0 check keeps the divisor from being
                    // zero.
                    circleRadiusIncrementWithCircleCount = Math.Max(this.FrameSize.Width, this.FrameSize.Height) / (2 * circlesCount);
                }

                // A step that is still not positive, such as zero-sized cells with no circles
                // requested, returns null so the hit test skips circles.
                if (circleRadiusIncrementWithCircleCount > 0)
                {
                    Point imageCenter = new Point(this.FrameSize.Width / 2D, this.FrameSize.Height / 2D);
                    GeometryGroup geometryGroup = new GeometryGroup();

                    for (int i = 1; i <= this.circlesCount; i++)
                    {
                        double radius = circleRadiusIncrementWithCircleCount * i;
                        EllipseGeometry ellipseGeometry = new EllipseGeometry(imageCenter, radius, radius);
                        geometryGroup.Children.Add(ellipseGeometry);
                    }

                    geometryGroup.Freeze();
                    return geometryGroup;
                }
            }

            return null;
        }

        /// <summary>
        /// Two separate open, unfilled figures through the frame center, one horizontal and one
        /// vertical, matching what DrawCross paints.
        /// </summary>
        private Geometry GetCrossGeometry()
        {
            Size frameSize = this.FrameSize;
            Point imageCenter = new Point(this.FrameSize.Width / 2D, this.FrameSize.Height / 2D);
            StreamGeometry streamGeometry = new StreamGeometry();

            using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
            {
                streamGeometryContext.BeginFigure(new Point(0, imageCenter.Y), false, false);
                streamGeometryContext.LineTo(new Point(this.FrameSize.Width, imageCenter.Y), true, true);
                streamGeometryContext.BeginFigure(new Point(imageCenter.X, 0), false, false);
                streamGeometryContext.LineTo(new Point(imageCenter.X, this.FrameSize.Height), true, true);
            }

            streamGeometry.Freeze();
            return streamGeometry;
        }

        /// <summary>
        /// Fits the cell to the frame and recounts. A cell larger than the frame shrinks to the
        /// frame, or to 1 if that frame side is not positive, so with positive sides each count is
        /// at least 1. Counts round to nearest: a 200 by 100 frame with 30 by 30 cells gives 7
        /// columns and 3 rows, and a 20 high frame first shrinks the cell height to 20, giving 1
        /// row.
        /// </summary>
        private void InitializeGridSize()
        {
            if (frameSize != Size.Empty)
            {
                if (frameSize.Height < gridSize.Height)
                {
                    gridSize.Height = (frameSize.Height > 0D) ? frameSize.Height : 1D;
                }
                if (frameSize.Width < gridSize.Width)
                {
                    gridSize.Width = (frameSize.Width > 0D) ? frameSize.Width : 1D;
                }
                // The zero checks keep the division from producing infinity before the int cast.
                rows = (gridSize.Height == 0D) ? 0 : (int)((frameSize.Height / gridSize.Height) + 0.5D);
                columns = (gridSize.Width == 0D) ? 0 : (int)((frameSize.Width / gridSize.Width) + 0.5D);
            }
        }

        /// <summary>
        /// Lines sit at 0, one cell, two cells and so on up to rows cells, rows + 1 in total: frame
        /// 100, cell 30, rows 3 gives 0, 30, 60 and 90. A zero row count yields null.
        /// </summary>
        private Geometry GetHorizontalLinesGeometryStartingFromTopLeft()
        {
            if (rows != 0)
            {
                StreamGeometry streamGeometry = new StreamGeometry();
                using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
                {
                    for (int j = 0; j <= rows; j++)
                    {
                        double heightPosition = GridSize.Height * j;
                        // Rounding in the count can place the last line past the frame: a 100 high
                        // frame with 40 high cells counts 3 rows, and the fourth line at 120 is
                        // dropped here.
                        if (heightPosition <= FrameSize.Height)
                        {
                            streamGeometryContext.BeginFigure(new Point(0, heightPosition), false, false);
                            streamGeometryContext.LineTo(new Point(FrameSize.Width, heightPosition), true, true); 
                        }
                    }
                }
                streamGeometry.Freeze();
                return streamGeometry;
            }

            return null;
        }

        /// <summary>
        /// Column version of the row method, stepping along the width and bounded by the frame
        /// width.
        /// </summary>
        private Geometry GetVerticalLinesGeometryStartingFromTopLeft()
        {
            if (columns != 0)
            {
                StreamGeometry streamGeometry = new StreamGeometry();
                using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
                {
                    for (int j = 0; j <= columns; j++)
                    {
                        double widthPosition = GridSize.Width * j;
                        if (widthPosition <= FrameSize.Width)
                        {
                            streamGeometryContext.BeginFigure(new Point(widthPosition, 0), false, false);
                            streamGeometryContext.LineTo(new Point(widthPosition, FrameSize.Height), true, true); 
                        }
                    }
                }
                streamGeometry.Freeze();
                return streamGeometry;
            }

            return null;
        }

        /// <summary>
        /// Center mode always draws the middle line, then steps upward while the position is
        /// strictly above 0 and downward while it is at most the frame height. For height 100 and
        /// cell 30 this gives 50, 20 and 80, and -10 and 110 stop the loops, so a line exactly at 0
        /// is never drawn while one exactly at the bottom is.
        /// </summary>
        private Geometry GetHorizontalLinesGeometryStartingFromCenter()
        {
            Point imageCenter = new Point(this.FrameSize.Width / 2D, this.FrameSize.Height / 2D);
            StreamGeometry streamGeometry = new StreamGeometry();

            using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
            {                
                streamGeometryContext.BeginFigure(new Point(0, imageCenter.Y), false, false);
                streamGeometryContext.LineTo(new Point(this.FrameSize.Width, imageCenter.Y), true, true);

                double heightPosition = imageCenter.Y - this.GridSize.Height;
                // The positive-height test prevents endless loops: a zero step would never move
                // and a negative one would move away from the bound.
                while (this.GridSize.Height > 0D && heightPosition > 0D)
                {
                    streamGeometryContext.BeginFigure(new Point(0, heightPosition), false, false);
                    streamGeometryContext.LineTo(new Point(this.FrameSize.Width, heightPosition), true, true);
                    heightPosition = heightPosition - this.GridSize.Height;
                }

                heightPosition = imageCenter.Y + this.GridSize.Height;
                while (this.GridSize.Height > 0D && heightPosition <= this.FrameSize.Height)
                {
                    streamGeometryContext.BeginFigure(new Point(0, heightPosition), false, false);
                    streamGeometryContext.LineTo(new Point(this.FrameSize.Width, heightPosition), true, true);
                    heightPosition = heightPosition + this.GridSize.Height;
                }
            }

            streamGeometry.Freeze();
            return streamGeometry;
        }

        /// <summary>
        /// Same outward stepping along the width for column lines, centered on the frame's middle
        /// column.
        /// </summary>
        private Geometry GetVerticalLinesGeometryStartingFromCenter()
        {
            Point imageCenter = new Point(this.FrameSize.Width / 2D, this.FrameSize.Height / 2D);
            StreamGeometry streamGeometry = new StreamGeometry();

            using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
            {
                streamGeometryContext.BeginFigure(new Point(imageCenter.X, 0), false, false);
                streamGeometryContext.LineTo(new Point(imageCenter.X, this.FrameSize.Height), true, true);

                double widthPosition = imageCenter.X - this.GridSize.Width;
                while (this.GridSize.Width > 0D && widthPosition > 0D)
                {
                    streamGeometryContext.BeginFigure(new Point(widthPosition, 0), false, false);
                    streamGeometryContext.LineTo(new Point(widthPosition, this.FrameSize.Height), true, true);
                    widthPosition = widthPosition - this.GridSize.Width;
                }

                widthPosition = imageCenter.X + this.GridSize.Width;
                while (this.GridSize.Width > 0D && widthPosition <= this.FrameSize.Width)
                {
                    streamGeometryContext.BeginFigure(new Point(widthPosition, 0), false, false);
                    streamGeometryContext.LineTo(new Point(widthPosition, this.FrameSize.Height), true, true);
                    widthPosition = widthPosition + this.GridSize.Width;
                }
            }

            streamGeometry.Freeze();
            return streamGeometry;
        }

        /// <summary>
        /// One pen built from the grid settings serves both directions, each drawn only when its
        /// flag is set.
        /// </summary>
        private void DrawGrid(DrawingContext drawingContext, RenderContext renderContext)
        {
            Pen pen = GetPen(this.GridStroke, this.GridStrokeThickness, this.GridLineDrawStyle, renderContext);

            if (HorizontalLinesVisible == true)
            {
                DrawHorizontalLines(drawingContext, pen);
            }

            if (VerticalLinesVisible == true)
            {
                DrawVerticalLines(drawingContext, pen);
            }
        }

        /// <summary>
        /// Paints the lines that GetHorizontalLinesGeometry builds, with the same layout rules,
        /// directly through DrawLine; a change to one layout has to be mirrored in the other for
        /// hit testing to match the picture.
        /// </summary>
        private void DrawHorizontalLines(DrawingContext drawingContext, Pen pen)
        {
            Size frameSize = this.FrameSize;

            if (StartPoisition == OriginPosition.TopLeft)
            {
                for (int j = 0; j <= rows; j++)
                {
                    double heightPosition = GridSize.Height * j;
                    if (heightPosition <= FrameSize.Height)
                    {
                        drawingContext.DrawLine(pen, new Point(0, heightPosition), new Point(FrameSize.Width, heightPosition));
                    }
                }
            }
            else
            {
                if (StartPoisition == OriginPosition.Center)
                {
                    Point imageCenter = new Point(this.FrameSize.Width / 2D, this.FrameSize.Height / 2D);
                    drawingContext.DrawLine(pen, new Point(0, imageCenter.Y), new Point(this.FrameSize.Width, imageCenter.Y));

                    double heightPosition = imageCenter.Y - this.GridSize.Height;
                    while (this.GridSize.Height > 0D && heightPosition > 0D)
                    {
                        drawingContext.DrawLine(pen, new Point(0, heightPosition), new Point(this.FrameSize.Width, heightPosition));
                        heightPosition = heightPosition - this.GridSize.Height;
                    }

                    heightPosition = imageCenter.Y + this.GridSize.Height;
                    while (this.GridSize.Height > 0D && heightPosition <= this.FrameSize.Height)
                    {
                        drawingContext.DrawLine(pen, new Point(0, heightPosition), new Point(this.FrameSize.Width, heightPosition));
                        heightPosition = heightPosition + this.GridSize.Height;
                    }
                }
            }
        }

        /// <summary>
        /// Column version of DrawHorizontalLines, following the same top-left and center rules
        /// along the width.
        /// </summary>
        private void DrawVerticalLines(DrawingContext drawingContext, Pen pen)
        {
            Size frameSize = this.FrameSize;

            if (StartPoisition == OriginPosition.TopLeft)
            {
                for (int j = 0; j <= columns; j++)
                {
                    double widthPosition = GridSize.Width * j;
                    if (widthPosition <= FrameSize.Width)
                    {
                        drawingContext.DrawLine(pen, new Point(widthPosition, 0), new Point(widthPosition, FrameSize.Height)); 
                    }
                }
            }
            else
            {
                if (StartPoisition == OriginPosition.Center)
                {
                    Point imageCenter = new Point(this.FrameSize.Width / 2D, this.FrameSize.Height / 2D);
                    StreamGeometry streamGeometry = new StreamGeometry();

                    using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
                    {
                        drawingContext.DrawLine(pen, new Point(imageCenter.X, 0), new Point(imageCenter.X, this.FrameSize.Height));

                        double widthPosition = imageCenter.X - this.GridSize.Width;
                        while (this.GridSize.Width > 0D && widthPosition > 0D)
                        {
                            drawingContext.DrawLine(pen, new Point(widthPosition, 0), new Point(widthPosition, this.FrameSize.Height));
                            widthPosition = widthPosition - this.GridSize.Width;
                        }

                        widthPosition = imageCenter.X + this.GridSize.Width;
                        while (this.GridSize.Width > 0D && widthPosition <= this.FrameSize.Width)
                        {
                            drawingContext.DrawLine(pen, new Point(widthPosition, 0), new Point(widthPosition, this.FrameSize.Height));
                            widthPosition = widthPosition + this.GridSize.Width;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Circles are drawn only in center mode and only when CirclesVisible is set; the radius
        /// step follows the same rule as GetCirclesGeometry.
        /// </summary>
        private void DrawCircles(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (this.CirclesVisible == true)
            {
                Size frameSize = this.FrameSize;

                if (this.StartPoisition == OriginPosition.Center)
                {
                    Pen pen = this.GetPen(this.CircleStroke, this.CircleStrokeThickness, this.CircleLineDrawStyle, renderContext);
                    double circleRadiusIncrementWithCircleCount = Math.Min(this.GridSize.Width, this.GridSize.Height);
                    if (circleRadiusIncrementWithCircleCount <= 0D && this.CirclesCount > 0)
                    {
                        circleRadiusIncrementWithCircleCount = Math.Max(this.FrameSize.Width, this.FrameSize.Height) / (2 * this.circlesCount);
                    }

                    if (circleRadiusIncrementWithCircleCount > 0D)
                    {
                        Point imageCenter = new Point(this.FrameSize.Width / 2D, this.FrameSize.Height / 2D);
                        for (int i = 1; i <= this.circlesCount; i++)
                        {
                            double radius = circleRadiusIncrementWithCircleCount * i;
                            // A null brush leaves the inside unfilled, so only the rings are
                            // stroked.
                            drawingContext.DrawEllipse(null, pen, imageCenter, radius, radius);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The cross spans the full frame through its center and, drawn last in RenderCore, lies
        /// over the grid and circles.
        /// </summary>
        private void DrawCross(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (this.CrossVisible == true)
            {
                Size frameSize = this.FrameSize;
                Pen pen = this.GetPen(this.CrossStroke, this.CrossStrokeThickness, this.CrossLineDrawStyle, renderContext);
                Point imageCenter = new Point(this.FrameSize.Width / 2D, this.FrameSize.Height / 2D);

                drawingContext.DrawLine(pen, new Point(0, imageCenter.Y), new Point(this.FrameSize.Width, imageCenter.Y));
                drawingContext.DrawLine(pen, new Point(imageCenter.X, 0), new Point(imageCenter.X, this.FrameSize.Height));
            }
        }
        #endregion

        #region Properties helper methods

        /// <summary>
        /// Derives the cell height from the row count: a 300 high frame with 4 rows gives 75, and 0
        /// rows makes one cell as tall as the frame. Only the field changes, so no GridHeight or
        /// GridSize notification is raised.
        /// </summary>
        private void OnRowsChanged()
        {
            if (this.FrameSize != Size.Empty)
            {
                if (rows == 0)
                {
                    this.gridSize.Height = frameSize.Height;
                }
                else
                {
                    this.gridSize.Height = frameSize.Height / rows;
                }
            }
        }

        /// <summary>
        /// Recounts columns after a cell width change, rounding to nearest; a zero width gives 0
        /// columns rather than dividing by zero. The field is set directly, so Columns raises no
        /// notification.
        /// </summary>
        private void OnGridWidthChanged()
        {
            if (this.FrameSize != Size.Empty)
            {
                if (this.GridWidth == 0)
                {
                    this.columns = 0;
                }
                else
                {
                    this.columns = (int)((this.FrameSize.Width / this.GridWidth) + 0.5D);
                }
            }
        }

        /// <summary>
        /// Row version of the recount: a 300 high frame with 70 high cells gives 4.29 + 0.5,
        /// truncated to 4 rows.
        /// </summary>
        private void OnGridHeightChanged()
        {
            if (this.FrameSize != Size.Empty)
            {
                if (this.GridHeight == 0)
                {
                    this.rows = 0;
                }
                else
                {
                    this.rows = (int)((this.FrameSize.Height / this.GridHeight) + 0.5D);
                }
            }
        }

        #endregion
    }
}
