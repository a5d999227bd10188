/*
 * Draws a small box for an image volume in oblique projection and places nine draggable Thumb
 * handles on its front, top and side faces; the handles move the X, Y and Z cut indices of the
 * view model held in Viewer. A box point (x, y, z) in pixels is drawn at screen point (margin + x
 * + z, margin + depth + y - z), so z runs up and to the right at 45 degrees. OnRender,
 * ArrangeOverride and the UpdatePosition methods all use this mapping, with pixel offset = face
 * size * (index - Start) / (Size - 1). Data moves in a loop: a DragDelta handler writes a new
 * CurrentIndex into the view model. Only when ModificationId changes does ModificationIdChanged
 * copy the indices and cut widths into the private fields and invalidate, which redraws the cut
 * planes and re-arranges the thumbs. The thumbs are hosted directly as visual and logical
 * children, so GetVisualChild, VisualChildrenCount, MeasureOverride and ArrangeOverride must all
 * agree on the same nine objects.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

// alias for microscopy resource extensions

using Resources = Zenlelio.Micro.Resources;
using CyriTix.ViewModels;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for ImageOrthoViewNavigator.xaml
    /// </summary>

    public partial class ImageOrthoViewNavigator : UserControl
    {

        /// <summary>
        /// Current cut indices per axis, in image coordinates that include the bounds' Start
        /// offset; only ModificationIdChanged writes them, copying the view model's
        /// Dimensions[...].CurrentIndex.
        /// </summary>
        private int cutPositionX;
        private int cutPositionY;
        private int cutPositionZ;
        /// <summary>
        /// Cut thickness per axis, counted in images and copied from CutWidthX/Y/Z. OnRender turns
        /// it into the pixel gap between x1 and x2 (or z1 and z2), and ResetThumbWidth turns it
        /// into the thumb thickness.
        /// </summary>
        private int cutWidthX;
        private int cutWidthY;
        private int cutWidthZ;

        /// <summary>
        /// Field initializers, including the nine Thumb instances and the geometry constants, run
        /// before this body, so InitializeThumbs can size and attach the thumbs at once; their
        /// styles are applied later, in OnLoaded.
        /// </summary>
        public ImageOrthoViewNavigator()
        {
            InitializeComponent();
            InitializeThumbs();
        }

        #region Public Properties and Attached Properties

        /// <summary>
        /// Fill for the box faces and for every cut-plane section; defaults to dark gray.
        /// </summary>
        public static readonly DependencyProperty SideBrushProperty =
          DependencyProperty.Register("SideBrush",
            typeof(Brush),
            typeof(ImageOrthoViewNavigator),
            new UIPropertyMetadata(Brushes.DarkGray));


        /// <summary>
        /// Stroke for the dashed box edges and for the outlines of the cut sections; defaults to
        /// white.
        /// </summary>
        public static readonly DependencyProperty LineBrushProperty =
          DependencyProperty.Register("LineBrush",
            typeof(Brush),
            typeof(ImageOrthoViewNavigator),
            new UIPropertyMetadata(Brushes.White));

        /// <summary>
        /// Typed as object: the code casts it to ImageViewModel to read bounds and to
        /// ImageOrthoViewModel to read and write dimensions, and it does nothing when a cast fails.
        /// </summary>
        public static readonly DependencyProperty ViewerProperty =
          DependencyProperty.Register("Viewer",
            typeof(object),
            typeof(ImageOrthoViewNavigator),
            new UIPropertyMetadata(null, new PropertyChangedCallback(Viewer_Changed)));

        public static readonly DependencyProperty DocumentProperty =
          DependencyProperty.Register("Document",
            typeof(object),
            typeof(ImageOrthoViewNavigator),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Drives every refresh. WPF runs ModificationId_Changed only when the value really
        /// changes, so the owner must set a new value each time the indices or cut widths change;
        /// otherwise the navigator keeps its old cut state.
        /// </summary>
        public static readonly DependencyProperty ModificationIdProperty =
          DependencyProperty.Register("ModificationId",
            typeof(int),
            typeof(ImageOrthoViewNavigator),
            new UIPropertyMetadata(0, new PropertyChangedCallback(ModificationId_Changed)));

        public Object Document
        {
            get { return GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        public Object Viewer
        {
            get { return GetValue(ViewerProperty); }
            set { SetValue(ViewerProperty, value); }
        }

        public int ModificationId
        {
            get { return (int)GetValue(ModificationIdProperty); }
            set { SetValue(ModificationIdProperty, value); }
        }

        public Brush SideBrush
        {
            get { return (Brush)GetValue(SideBrushProperty); }
            set { SetValue(SideBrushProperty, value); }
        }

        public Brush LineBrush
        {
            get { return (Brush)GetValue(LineBrushProperty); }
            set { SetValue(LineBrushProperty, value); }
        }

        /// <summary>
        /// Returns null when Viewer is not an ImageViewModel. OnRender then skips the cut planes,
        /// ArrangeOverride falls back to centred thumbs, and the UpdatePosition methods return
        /// without writing.
        /// </summary>
        public SubsetBounds ImageBounds
        {
            get
            {
                ImageViewModel viewer = Viewer as ImageViewModel;
                if (viewer != null)
                {
                    return viewer.ImageDocumentBounds;
                }
                return null;
            }
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Box geometry in device-independent pixels: the empty border, the front face size and the
        /// length of the 45-degree receding edge. With these values the z = 0 face spans x 22..109
        /// and y 57..144, and the z = depth face spans x 57..144 and y 22..109.
        /// </summary>
        private int margin = 22;
        private int width = 87;
        private int height = 87;
        private int depth = 35;

        /// <summary>
        /// Paints the far faces of the box first, then three dashed edges, then the three cut
        /// planes, so each later layer covers the earlier ones. The thumbs are child visuals and
        /// are drawn above all of this.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            #region Front Square of Navigator

            // This is the z = depth face: (margin + depth, margin) is where the corner x = 0, y =
            // 0, z = depth lands under the projection.
            Rect rect = new Rect(margin + depth, margin, width, height);

            drawingContext.DrawRectangle(SideBrush, null, rect);

            #endregion

            #region Top and Side Trapezoid of Navigator


            PathGeometry rectGeometry = new PathGeometry();

            // Top Trapezoid

            PathFigure trapezoidFigure = new PathFigure();
            trapezoidFigure.IsClosed = true;
            // The four points project (0, height, 0), (0, height, depth), (width, height, depth)
            // and (width, height, 0), so this figure is the y = height face of the box.
            trapezoidFigure.StartPoint = new Point(margin, margin + depth + height);
            trapezoidFigure.Segments.Add(
                new LineSegment(new Point(margin + depth, margin + height), true));
            trapezoidFigure.Segments.Add(
                new LineSegment(new Point(margin + depth + width, margin + height), true));
            trapezoidFigure.Segments.Add(
                new LineSegment(new Point(margin + width, margin + depth + height), true));
            rectGeometry.Figures.Add(trapezoidFigure);

            // This one face is filled with BorderBrush when one is set and otherwise with
            // SideBrush, so setting BorderBrush on the control recolours only this face.
            if (BorderBrush != null)
            {
                drawingContext.DrawGeometry(BorderBrush, null, rectGeometry);
            }
            else
            {
                drawingContext.DrawGeometry(SideBrush, null, rectGeometry);
            }

            // Side Trapezoid

            rectGeometry = new PathGeometry();
            trapezoidFigure = new PathFigure();
            trapezoidFigure.IsClosed = true;
            // The points project (0, 0, 0), (0, 0, depth), (0, height, depth) and (0, height, 0),
            // which is the x = 0 face.
            trapezoidFigure.StartPoint = new Point(margin, margin + depth);
            trapezoidFigure.Segments.Add(
                new LineSegment(new Point(margin + depth, margin), true));
            trapezoidFigure.Segments.Add(
                new LineSegment(new Point(margin + depth, margin + height), true));
            trapezoidFigure.Segments.Add(
                new LineSegment(new Point(margin, margin + depth + height), true));
            rectGeometry.Figures.Add(trapezoidFigure);

            drawingContext.DrawGeometry(SideBrush, null, rectGeometry);

            #endregion

            #region Dashed Borders

            // A 1-pixel dashed pen in LineBrush; flat dash caps end each dash exactly at its
            // pattern length.
            Pen dashedBorders = new Pen(LineBrush, 1);
            dashedBorders.DashStyle = DashStyles.Dash;
            dashedBorders.DashCap = PenLineCap.Flat;
            // The corner (0, height, depth), where the three far faces meet; each dashed line runs
            // from it along one edge of the box.
            Point center = new Point(margin + depth, margin + height);

            // Front horizontal reference border
            drawingContext.DrawLine(dashedBorders, center, new Point(margin + depth, margin));

            // Front vertical reference border
            drawingContext.DrawLine(dashedBorders, center, new Point(margin, margin + depth + height));

            // Side vertical reference border
            drawingContext.DrawLine(dashedBorders, center, new Point(margin + depth + width, margin + height));

            #endregion

            #region Image Cut Traps

            SubsetBounds viewerBounds = ImageBounds;
            if (viewerBounds != null)
            {
                // Each size is reduced by one because the first index maps to offset 0 and the
                // last to the full face length. With a single image on any axis the divisor would
                // be zero, so no cut plane is drawn.
                int imageCountX = viewerBounds.SizeX - 1;
                int imageCountY = viewerBounds.SizeY - 1;
                int imageCountZ = viewerBounds.SizeZ - 1;

                if (imageCountX != 0 && imageCountY != 0 && imageCountZ != 0)
                {
                    // Pixel offset of the cut centre, with half the cut thickness on each side.
                    // Example: SizeX 101, StartX 0, cutPositionX 50 and cutWidthX 10 give a
                    // resolution of 0.87, positionX 43.5, cutWidth 8.7, x1 39.15 and x2 47.85.
                    double widthResolution = 1d * width / imageCountX;
                    double positionX = widthResolution * (cutPositionX - viewerBounds.StartX);
                    double cutWidth = widthResolution * cutWidthX;
                    double x1 = positionX - 0.5 * cutWidth;
                    double x2 = positionX + 0.5 * cutWidth;

                    double heightResolution = 1d * height / imageCountY;
                    double positionY = heightResolution * (cutPositionY - viewerBounds.StartY);
                    double cutHeight = heightResolution * cutWidthY;
                    // Only the y1 edge is used below: every horizontal piece is drawn in the y =
                    // y1 plane.
                    double y1 = positionY - 0.5 * cutHeight;

                    double depthResolution = 1d * depth / imageCountZ;
                    double positionZ = depthResolution * (cutPositionZ - viewerBounds.StartZ);
                    double cutDepth = depthResolution * cutWidthZ;
                    double z1 = positionZ - 0.5 * cutDepth;
                    double z2 = positionZ + 0.5 * cutDepth;

                    // First Section

                    rectGeometry = new PathGeometry();
                    trapezoidFigure = new PathFigure();
                    trapezoidFigure.IsClosed = true;
                    // Part of the y = y1 plane with x from 0 to x1 and z from z2 to depth, behind
                    // the Z cut. The three pieces behind the Z cut are drawn first so that the z =
                    // z1 plane in the fourth section covers them.
                    trapezoidFigure.StartPoint = new Point(margin + z2, margin + y1 + depth - z2);
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + depth, margin + y1), true));
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + x1 + depth, margin + y1), true));
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + z2 + x1, margin + y1 + depth - z2), true));
                    rectGeometry.Figures.Add(trapezoidFigure);
                    // Each section is filled with SideBrush and outlined with a new 1-pixel
                    // LineBrush pen.
                    drawingContext.DrawGeometry(SideBrush, new Pen(LineBrush, 1), rectGeometry);

                    // Second Section

                    rectGeometry = new PathGeometry();
                    trapezoidFigure = new PathFigure();
                    trapezoidFigure.IsClosed = true;
                    // Part of the x = x2 plane with z from z2 to depth, over the full height.
                    trapezoidFigure.StartPoint = new Point(margin + z2 + x2, margin + depth - z2);
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + x2 + depth, margin), true));
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + x2 + depth, margin + height), true));
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + z2 + x2, margin + height + depth - z2), true));
                    rectGeometry.Figures.Add(trapezoidFigure);
                    drawingContext.DrawGeometry(SideBrush, new Pen(LineBrush, 1), rectGeometry);

                    // Third Section

                    rectGeometry = new PathGeometry();
                    trapezoidFigure = new PathFigure();
                    trapezoidFigure.IsClosed = true;
                    // Part of the y = y1 plane with x from x2 to width and z from z2 to depth.
                    trapezoidFigure.StartPoint = new Point(margin + z2 + x2, margin + y1 + depth - z2);
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + x2 + depth, margin + y1), true));
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + width + depth, margin + y1), true));
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + z2 + width, margin + y1 + depth - z2), true));
                    rectGeometry.Figures.Add(trapezoidFigure);
                    drawingContext.DrawGeometry(SideBrush, new Pen(LineBrush, 1), rectGeometry);

                    // Fourth Section
                    rectGeometry = new PathGeometry();
                    trapezoidFigure = new PathFigure();
                    trapezoidFigure.IsClosed = true;
                    // The whole z = z1 plane, x from 0 to width and y from 0 to height. It is
                    // drawn after the pieces behind it and before the pieces in front of it.
                    trapezoidFigure.StartPoint = new Point(margin + z1, margin + depth - z1);
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + width + z1, margin + depth - z1), true));
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + width + z1, margin + depth + height - z1), true));
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + z1, margin + depth + height - z1), true));
                    rectGeometry.Figures.Add(trapezoidFigure);
                    drawingContext.DrawGeometry(SideBrush, new Pen(LineBrush, 1), rectGeometry);

                    // Fifth Section
                    rectGeometry = new PathGeometry();
                    trapezoidFigure = new PathFigure();
                    trapezoidFigure.IsClosed = true;
                    // Part of the y = y1 plane with x from 0 to x1 and z from 0 to z1, in front of
                    // the Z cut.
                    trapezoidFigure.StartPoint = new Point(margin, margin + depth + y1);
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + z1, margin + depth - z1 + y1), true));
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + z1 + x1, margin + depth - z1 + y1), true));
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + x1, margin + depth + y1), true));
                    rectGeometry.Figures.Add(trapezoidFigure);
                    drawingContext.DrawGeometry(SideBrush, new Pen(LineBrush, 1), rectGeometry);

                    // Sixth Section
                    rectGeometry = new PathGeometry();
                    trapezoidFigure = new PathFigure();
                    trapezoidFigure.IsClosed = true;
                    // Part of the x = x2 plane with z from 0 to z1, over the full height.
                    trapezoidFigure.StartPoint = new Point(margin + x2, margin + depth);
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + z1 + x2, margin + depth - z1), true));
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + z1 + x2, margin + depth - z1 + height), true));
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + x2, margin + depth + height), true));
                    rectGeometry.Figures.Add(trapezoidFigure);
                    drawingContext.DrawGeometry(SideBrush, new Pen(LineBrush, 1), rectGeometry);

                    // Seventh Section
                    rectGeometry = new PathGeometry();
                    trapezoidFigure = new PathFigure();
                    trapezoidFigure.IsClosed = true;
                    // Part of the y = y1 plane with x from x2 to width and z from 0 to z1.
                    trapezoidFigure.StartPoint = new Point(margin + width, margin + depth + y1);
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + z1 + width, margin + depth - z1 + y1), true));
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + z1 + x2, margin + depth - z1 + y1), true));
                    trapezoidFigure.Segments.Add(
                        new LineSegment(new Point(margin + x2, margin + depth + y1), true));
                    rectGeometry.Figures.Add(trapezoidFigure);
                    drawingContext.DrawGeometry(SideBrush, new Pen(LineBrush, 1), rectGeometry);
                }
            }

            #endregion
        }

        /// <summary>
        /// Must equal the number of cases in GetVisualChild. WPF enumerates children from 0 to
        /// VisualChildrenCount - 1, and any index past the switch throws.
        /// </summary>
        private int childrenCount = 9;

        /// <summary>
        /// Fixed index order of the hosted thumbs. ArrangeOverride's no-bounds branch relies on
        /// indices 0 to 5 being the six edge thumbs in exactly this order.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            switch (index)
            {
                case 0:
                    return frontHorizontalThumb;
                case 1:
                    return frontVerticalThumb;
                case 2:
                    return topTransversalThumb;
                case 3:
                    return topHorizontalThumb;
                case 4:
                    return sideTransversalThumb;
                case 5:
                    return sideVerticalThumb;
                case 6:
                    return frontCenterThumb;
                case 7:
                    return topCenterThumb;
                case 8:
                    return sideCenterThumb;
                default:
                    throw new ArgumentOutOfRangeException("index");
            }
        }

        protected override int VisualChildrenCount
        {
            get { return childrenCount; }
        }

        /// <summary>
        /// Offers each thumb the full available size, so its explicit Width and Height decide its
        /// DesiredSize. The method then reports a fixed size for the box, whatever the constraint.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            // Loop through the child visual objects, setting the allowed area 
            // available to each to be the entire window.
            for (int i = 0; i < VisualChildrenCount; i++)
            {
                UIElement child = (UIElement)GetVisualChild(i);
                if (child != null)
                {
                    // These locals shadow the width and height fields only inside the loop.
                    // Math.Max keeps a negative size out of Measure, and an infinite constraint
                    // passes through unchanged.
                    double width = Math.Max(0, constraint.Width);
                    double height = Math.Max(0, constraint.Height);
                    Size infinity = new Size(width, height);
                    child.Measure(infinity);
                }
            }

            // These lines read the fields again: with the default values, 2 * 22 + 87 + 35 = 166
            // in both directions.
            double childWidth = 2 * margin + width + depth;
            double childHeight = 2 * margin + height + depth;

            return new Size(childWidth, childHeight);
        }

        /// <summary>
        /// Padding added on each side of a thumb's cut thickness; 2 * 4 + 1 gives the 9-pixel
        /// thickness used when the cut width is zero.
        /// </summary>
        private int thumbBorderWidth = 4;

        /// <summary>
        /// Centres each thumb on the current cut, using the same projection as OnRender, and
        /// returns the incoming size unchanged.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            SubsetBounds viewerBounds = ImageBounds;
            if (viewerBounds != null)
            {
                int imageCountX = viewerBounds.SizeX - 1;
                int imageCountY = viewerBounds.SizeY - 1;
                int imageCountZ = viewerBounds.SizeZ - 1;

                // When any axis has a single image, none of the thumbs is arranged in this pass.
                if (imageCountX != 0 && imageCountY != 0 && imageCountZ != 0)
                {
                    // All operands are int, so each offset is truncated to a whole pixel before it
                    // becomes a double: width 87, index offset 50 and imageCountX 100 give 4350 /
                    // 100 = 43.
                    double positionX = width * (cutPositionX - viewerBounds.StartX) / imageCountX;
                    double positionY = height * (cutPositionY - viewerBounds.StartY) / imageCountY;
                    double positionZ = depth * (cutPositionZ - viewerBounds.StartZ) / imageCountZ;

                    // Arrange front square vertical thumb
                    Size arrangeSize = new Size(frontVerticalThumb.DesiredSize.Width, frontVerticalThumb.DesiredSize.Height);
                    // Centred on x = positionX of the z = 0 face, with its top edge at margin +
                    // depth, the top of that face.
                    Point arrangePoint = new Point(positionX + margin - arrangeSize.Width / 2, margin + depth);
                    frontVerticalThumb.Arrange(new Rect(arrangePoint, arrangeSize));

                    // Arrange top trapezoid transversal thumb
                    arrangeSize = new Size(topTransversalThumb.DesiredSize.Width, topTransversalThumb.DesiredSize.Height);
                    // The thumb's top edge starts at z = depth. Its -45 degree X skew around the
                    // origin shifts its bottom edge 35 pixels left, so the lower end meets the top
                    // of frontVerticalThumb at margin + positionX.
                    arrangePoint = new Point(positionX + margin + depth - arrangeSize.Width / 2, margin);
                    topTransversalThumb.Arrange(new Rect(arrangePoint, arrangeSize));

                    // Arrange front square horizontal thumb
                    arrangeSize = new Size(frontHorizontalThumb.DesiredSize.Width, frontHorizontalThumb.DesiredSize.Height);
                    // Spans the z = 0 face from its left edge and is centred vertically on y =
                    // positionY.
                    arrangePoint = new Point(margin, positionY + margin + depth - arrangeSize.Height / 2);
                    frontHorizontalThumb.Arrange(new Rect(arrangePoint, arrangeSize));

                    // Arrange side trapezoid transversal thumb
                    arrangeSize = new Size(sideTransversalThumb.DesiredSize.Width, sideTransversalThumb.DesiredSize.Height);
                    // Starts at the right edge of the z = 0 face. Its -45 degree Y skew lifts the
                    // far end by 35 pixels, so the thumb climbs along the x = width face to z =
                    // depth.
                    arrangePoint = new Point(margin + width, positionY + margin + depth - arrangeSize.Height / 2);
                    sideTransversalThumb.Arrange(new Rect(arrangePoint, arrangeSize));

                    //Arrange top trapezoid horizontal thumb
                    arrangeSize = new Size(topHorizontalThumb.DesiredSize.Width, topHorizontalThumb.DesiredSize.Height);
                    // A point (x, 0, z) on the top face projects to (margin + x + z, margin +
                    // depth - z), so this thumb moves right and up as positionZ grows.
                    arrangePoint = new Point(positionZ + arrangeSize.Height / 2 + margin, margin + depth - positionZ - arrangeSize.Height / 2);
                    topHorizontalThumb.Arrange(new Rect(arrangePoint, arrangeSize));

                    // Arrange side trapezoid vertical thumb
                    arrangeSize = new Size(sideVerticalThumb.DesiredSize.Width, sideVerticalThumb.DesiredSize.Height);
                    // Placed on the x = width face at depth positionZ, which moves it right and up
                    // by positionZ; the Y skew slants it along the receding edges.
                    arrangePoint = new Point(positionZ + margin + width - arrangeSize.Width / 2, margin + depth + arrangeSize.Width / 2 - positionZ);
                    sideVerticalThumb.Arrange(new Rect(arrangePoint, arrangeSize));

                    // Arrange front thumb
                    arrangeSize = new Size(frontCenterThumb.DesiredSize.Width, frontCenterThumb.DesiredSize.Height);
                    // Crossing point of the X and Y cuts on the z = 0 face.
                    arrangePoint = new Point(margin + positionX - arrangeSize.Width / 2, positionY + margin + depth - arrangeSize.Height / 2);
                    frontCenterThumb.Arrange(new Rect(arrangePoint, arrangeSize));

                    // Arrange top thumb
                    arrangeSize = new Size(topCenterThumb.DesiredSize.Width, topCenterThumb.DesiredSize.Height);
                    // The point (positionX, 0, positionZ) on the top face, projected to (margin +
                    // positionX + positionZ, margin + depth - positionZ).
                    arrangePoint = new Point(margin + positionX + positionZ - arrangeSize.Width / 2, margin + depth - positionZ - arrangeSize.Height / 2);
                    topCenterThumb.Arrange(new Rect(arrangePoint, arrangeSize));

                    // Arrange side thumb
                    arrangeSize = new Size(sideCenterThumb.DesiredSize.Width, sideCenterThumb.DesiredSize.Height);
                    // The point (width, positionY, positionZ) on the x = width face.
                    arrangePoint = new Point(margin + width + positionZ - arrangeSize.Width / 2,
                        margin + depth - positionZ + positionY - arrangeSize.Height / 2);
                    sideCenterThumb.Arrange(new Rect(arrangePoint, arrangeSize));
                }
            }
            else
            {
                // Without bounds the cut positions cannot be mapped, so the six edge thumbs are
                // centred on their faces using the 9-pixel default thickness. The int halves
                // truncate: height / 2 = 43 and newThumbWidth / 2 = 4.
                int newThumbWidth = 2 * thumbBorderWidth + 1;

                // Arrange front square horizontal thumb
                UIElement visualChild = (UIElement)GetVisualChild(0);
                Size arrangeSize = new Size(visualChild.DesiredSize.Width, visualChild.DesiredSize.Height);
                Point arrangePoint = new Point(margin, margin + depth + height / 2 - newThumbWidth / 2);
                visualChild.Arrange(new Rect(arrangePoint, arrangeSize));

                // Arrange front square vertical thumb
                visualChild = (UIElement)GetVisualChild(1);
                arrangeSize = new Size(visualChild.DesiredSize.Width, visualChild.DesiredSize.Height);
                arrangePoint = new Point(margin + width / 2 - newThumbWidth / 2, margin + depth);
                visualChild.Arrange(new Rect(arrangePoint, arrangeSize));

                // Arrange top trapezoid transversal thumb
                visualChild = (UIElement)GetVisualChild(2);
                arrangeSize = new Size(visualChild.DesiredSize.Width, visualChild.DesiredSize.Height);
                arrangePoint = new Point(margin + depth + width / 2 - newThumbWidth / 2, margin);
                visualChild.Arrange(new Rect(arrangePoint, arrangeSize));

                // Arrange top trapezoid horizontal thumb
                visualChild = (UIElement)GetVisualChild(3);
                arrangeSize = new Size(visualChild.DesiredSize.Width, visualChild.DesiredSize.Height);
                arrangePoint = new Point(margin + arrangeSize.Height / 2 + depth / 2, margin + depth / 2 - newThumbWidth / 2);
                visualChild.Arrange(new Rect(arrangePoint, arrangeSize));

                // Arrange side trapezoid transversal thumb
                visualChild = (UIElement)GetVisualChild(4);
                arrangeSize = new Size(visualChild.DesiredSize.Width, visualChild.DesiredSize.Height);
                arrangePoint = new Point(margin + width, margin + depth + height / 2 - newThumbWidth / 2);
                visualChild.Arrange(new Rect(arrangePoint, arrangeSize));

                // Arrange side trapezoid vertical thumb
                visualChild = (UIElement)GetVisualChild(5);
                arrangeSize = new Size(visualChild.DesiredSize.Width, visualChild.DesiredSize.Height);
                arrangePoint = new Point(margin + width + depth / 2 - newThumbWidth / 2, margin + depth / 2 + arrangeSize.Width / 2);
                visualChild.Arrange(new Rect(arrangePoint, arrangeSize));
            }

            return arrangeBounds;
        }

        /// <summary>
        /// Static metadata callbacks forward to the instance. ViewerChanged has an empty body, so
        /// assigning Viewer on its own refreshes nothing until ModificationId changes.
        /// </summary>
        private static void Viewer_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageOrthoViewNavigator navigator = d as ImageOrthoViewNavigator;
            navigator.ViewerChanged();
        }

        private static void ModificationId_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageOrthoViewNavigator navigator = d as ImageOrthoViewNavigator;
            navigator.ModificationIdChanged();
        }

        private void ViewerChanged()
        {
        }

        /// <summary>
        /// Copies the current indices and cut widths from the ortho view model and invalidates only
        /// for values that differ from the cached fields. All three axes must exist in Dimensions;
        /// otherwise nothing is copied.
        /// </summary>
        private void ModificationIdChanged()
        {
            ImageOrthoViewModel viewer = Viewer as ImageOrthoViewModel;
            if (viewer != null && viewer.Dimensions != null &&
                viewer.Dimensions.Contains("X") &&
                viewer.Dimensions.Contains("Y") && viewer.Dimensions.Contains("Z"))
            {
                // InvalidateVisual also forces a new layout pass, so ArrangeOverride moves the
                // thumbs to the new cut in the same update; repeated calls before that pass are
                // merged.
                if (cutPositionX != viewer.Dimensions["X"].CurrentIndex)
                {
                    cutPositionX = viewer.Dimensions["X"].CurrentIndex;
                    this.InvalidateVisual();
                }
                if (cutPositionY != viewer.Dimensions["Y"].CurrentIndex)
                {
                    cutPositionY = viewer.Dimensions["Y"].CurrentIndex;
                    this.InvalidateVisual();
                }
                if (cutPositionZ != viewer.Dimensions["Z"].CurrentIndex)
                {
                    cutPositionZ = viewer.Dimensions["Z"].CurrentIndex;
                    this.InvalidateVisual();
                }
                // The field is assigned before ResetThumbWidth runs because that method reads
                // cutWidthX, not the view model.
                if (cutWidthX != viewer.CutWidthX)
                {
                    cutWidthX = viewer.CutWidthX;
                    ResetThumbWidth("X");
                    this.InvalidateVisual();
                }
                if (cutWidthY != viewer.CutWidthY)
                {
                    cutWidthY = viewer.CutWidthY;
                    ResetThumbWidth("Y");
                    this.InvalidateVisual();
                }

                if (cutWidthZ != viewer.CutWidthZ)
                {
                    cutWidthZ = viewer.CutWidthZ;
                    ResetThumbWidth("Z");
                    this.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Resizes the thumbs that mark one axis so their thickness matches that cut's width in
        /// pixels. It then rebuilds their skews so they are computed against the new size; with no
        /// bounds or a single image it changes nothing.
        /// </summary>
        private void ResetThumbWidth(String cutDimension)
        {
            SubsetBounds viewerBounds = ImageBounds;
            if (viewerBounds == null)
            {
                return;
            }

            if (cutDimension == "X")
            {
                int imageCountX = viewerBounds.SizeX - 1;
                if (imageCountX != 0)
                {
                    // Integer arithmetic: width 87, cutWidthX 10 and imageCountX 100 give 870 /
                    // 100 = 8, so the thumb becomes max(8, 1) + 8 = 16 pixels. A cut width of 0
                    // gives the 9-pixel default.
                    int thumbDimensionX = width * cutWidthX / imageCountX;
                    double thumbDimension = Math.Max(thumbDimensionX, 1) + 2 * thumbBorderWidth;

                    frontVerticalThumb.Width = thumbDimension;

                    topTransversalThumb.Width = thumbDimension;
                    topTransversalThumb.RenderTransform = new SkewTransform(-45, 0, 0, 0);

                    frontCenterThumb.Width = thumbDimension;

                    topCenterThumb.Width = thumbDimension;
                    // The skew pivots on half the thumb's Height, so it slants around its centre
                    // and stays on the cut crossing.
                    topCenterThumb.RenderTransform = new SkewTransform(-45, 0, 0, topCenterThumb.Height / 2);
                }
            }

            if (cutDimension == "Y")
            {
                int imageCountY = viewerBounds.SizeY - 1;
                if (imageCountY != 0)
                {
                    // Same rule as X: height 87, cutWidthY 5 and imageCountY 50 give 435 / 50 = 8,
                    // so these thumbs become 16 pixels tall.
                    int thumbDimensionY = height * cutWidthY / imageCountY;
                    double thumbDimension = Math.Max(thumbDimensionY, 1) + 2 * thumbBorderWidth;

                    frontHorizontalThumb.Height = thumbDimension;

                    sideTransversalThumb.Height = thumbDimension;
                    sideTransversalThumb.RenderTransform = new SkewTransform(0, -45, 0, 0);

                    frontCenterThumb.Height = thumbDimension;

                    sideCenterThumb.Height = thumbDimension;
                    sideCenterThumb.RenderTransform = new SkewTransform(0, -45, sideCenterThumb.Width / 2, 0);

                }
            }

            if (cutDimension == "Z")
            {
                int imageCountZ = viewerBounds.SizeZ - 1;
                if (imageCountZ != 0)
                {
                    // Z thickness is measured along depth: depth 35, cutWidthZ 4 and imageCountZ
                    // 20 give 140 / 20 = 7, so the thumbs become 15 pixels thick.
                    int thumbDimensionZ = depth * cutWidthZ / imageCountZ;
                    double thumbDimension = Math.Max(thumbDimensionZ, 1) + 2 * thumbBorderWidth;

                    topHorizontalThumb.Height = thumbDimension;
                    topHorizontalThumb.RenderTransform = new SkewTransform(-45, 0, 0, 0);

                    sideVerticalThumb.Width = thumbDimension;
                    sideVerticalThumb.RenderTransform = new SkewTransform(0, -45, 0, 0);

                    topCenterThumb.Height = thumbDimension;
                    // Here topCenterThumb pivots on half its new Height and sideCenterThumb on
                    // half its new Width, the same centre pivot the other branches use.
                    topCenterThumb.RenderTransform = new SkewTransform(-45, 0, 0, topCenterThumb.Height / 2);

                    sideCenterThumb.Width = thumbDimension;
                    sideCenterThumb.RenderTransform = new SkewTransform(0, -45, sideCenterThumb.Width / 2, 0);
                }
            }
        }
        #endregion

        /// <summary>
        /// The nine handles, three on each face (z = 0, y = 0, x = width). Each edge thumb moves
        /// one axis, and each centre thumb moves two.
        /// </summary>
        private Thumb frontHorizontalThumb = new Thumb();
        private Thumb frontVerticalThumb = new Thumb();
        private Thumb topTransversalThumb = new Thumb();
        private Thumb topHorizontalThumb = new Thumb();
        private Thumb sideTransversalThumb = new Thumb();
        private Thumb sideVerticalThumb = new Thumb();
        private Thumb frontCenterThumb = new Thumb();
        private Thumb topCenterThumb = new Thumb();
        private Thumb sideCenterThumb = new Thumb();

        /// <summary>
        /// Gives every thumb its default size, axis colour (red for X, green for Y, blue for Z),
        /// cursor handlers and drag handler, then attaches it. The visual link makes WPF render and
        /// hit-test the thumb, and the logical link places it in the element tree for resources and
        /// inherited properties.
        /// </summary>
        private void InitializeThumbs()
        {
            int newThumbWidth = 2 * thumbBorderWidth + 1;

            // Local Background values outrank style setters in WPF, so the styles applied in
            // OnLoaded cannot recolour these thumbs.
            frontHorizontalThumb.Width = width;
            frontHorizontalThumb.Height = newThumbWidth;
            frontHorizontalThumb.Background = Brushes.Green;
            frontHorizontalThumb.MouseEnter += SetCursorToVerticalMovingDirection;
            frontHorizontalThumb.MouseLeave += SetArrowCursor;
            frontHorizontalThumb.DragDelta += FrontHorizontalThumb_DragDelta;
            AddVisualChild(frontHorizontalThumb);
            AddLogicalChild(frontHorizontalThumb);

            frontVerticalThumb.Width = newThumbWidth;
            frontVerticalThumb.Height = height;
            frontVerticalThumb.Background = Brushes.Red;
            frontVerticalThumb.MouseEnter += SetCursorToHorizontalMovingDirection;
            frontVerticalThumb.MouseLeave += SetArrowCursor;
            frontVerticalThumb.DragDelta += FrontVerticalThumb_DragDelta;
            AddVisualChild(frontVerticalThumb);
            AddLogicalChild(frontVerticalThumb);

            topTransversalThumb.Width = newThumbWidth;
            topTransversalThumb.Height = depth;
            topTransversalThumb.Background = Brushes.Red;
            topTransversalThumb.MouseEnter += SetCursorToHorizontalMovingDirection;
            // Set here for the first layout; ResetThumbWidth replaces this skew whenever the X cut
            // width changes.
            topTransversalThumb.RenderTransform = new SkewTransform(-45, 0, 0, 0);
            topTransversalThumb.MouseLeave += SetArrowCursor;
            topTransversalThumb.DragDelta += TopTransversalThumb_DragDelta;
            AddVisualChild(topTransversalThumb);
            AddLogicalChild(topTransversalThumb);

            topHorizontalThumb.Width = width;
            topHorizontalThumb.Height = newThumbWidth;
            topHorizontalThumb.Background = Brushes.Blue;
            topHorizontalThumb.MouseEnter += SetCursorToTransversalMovingDirection;
            topHorizontalThumb.RenderTransform = new SkewTransform(-45, 0, 0, 0);
            topHorizontalThumb.MouseLeave += SetArrowCursor;
            topHorizontalThumb.DragDelta += TopHorizontalThumb_DragDelta;
            AddVisualChild(topHorizontalThumb);
            AddLogicalChild(topHorizontalThumb);

            sideTransversalThumb.Width = depth;
            sideTransversalThumb.Height = newThumbWidth;
            sideTransversalThumb.Background = Brushes.Green;
            sideTransversalThumb.MouseEnter += SetCursorToVerticalMovingDirection;
            sideTransversalThumb.RenderTransform = new SkewTransform(0, -45, 0, 0);
            sideTransversalThumb.MouseLeave += SetArrowCursor;
            sideTransversalThumb.DragDelta += SideTransversalThumb_DragDelta;
            AddVisualChild(sideTransversalThumb);
            AddLogicalChild(sideTransversalThumb);

            sideVerticalThumb.Width = newThumbWidth;
            sideVerticalThumb.Height = height;
            sideVerticalThumb.Background = Brushes.Blue;
            sideVerticalThumb.MouseEnter += SetCursorToTransversalMovingDirection;
            sideVerticalThumb.RenderTransform = new SkewTransform(0, -45, 0, 0);
            sideVerticalThumb.MouseLeave += SetArrowCursor;
            sideVerticalThumb.DragDelta += SideVerticalThumb_DragDelta;
            AddVisualChild(sideVerticalThumb);
            AddLogicalChild(sideVerticalThumb);

            frontCenterThumb.Width = newThumbWidth;
            frontCenterThumb.Height = newThumbWidth;
            frontCenterThumb.MouseEnter += SetCursorToMoveObject;
            frontCenterThumb.MouseLeave += SetArrowCursor;
            frontCenterThumb.DragDelta += FrontCenterThumb_DragDelta;
            AddVisualChild(frontCenterThumb);
            AddLogicalChild(frontCenterThumb);

            topCenterThumb.Width = newThumbWidth;
            topCenterThumb.Height = newThumbWidth;
            topCenterThumb.MouseEnter += SetCursorToMoveObject;
            // Pivots on its centre, matching the X branch of ResetThumbWidth.
            topCenterThumb.RenderTransform = new SkewTransform(-45, 0, 0, topCenterThumb.Height / 2);
            topCenterThumb.MouseLeave += SetArrowCursor;
            topCenterThumb.DragDelta += TopCenterThumb_DragDelta;
            AddVisualChild(topCenterThumb);
            AddLogicalChild(topCenterThumb);

            sideCenterThumb.Width = newThumbWidth;
            sideCenterThumb.Height = newThumbWidth;
            sideCenterThumb.MouseEnter += SetCursorToMoveObject;
            sideCenterThumb.RenderTransform = new SkewTransform(0, -45, sideCenterThumb.Width / 2, 0);
            sideCenterThumb.MouseLeave += SetArrowCursor;
            sideCenterThumb.DragDelta += SideCenterThumb_DragDelta;
            AddVisualChild(sideCenterThumb);
            AddLogicalChild(sideCenterThumb);
        }

        /// <summary>
        /// The cursor handlers set the navigator's own Cursor rather than the thumb's, and every
        /// MouseLeave restores the arrow.
        /// </summary>
        private void SetCursorToVerticalMovingDirection(object sender, MouseEventArgs e)
        {
            Cursor = global::Zenlelio.Micro.Resources.Cursors.DragNS;
        }

        private void SetCursorToHorizontalMovingDirection(object sender, MouseEventArgs e)
        {
            Cursor = global::Zenlelio.Micro.Resources.Cursors.DragWE;
        }

        private void SetCursorToTransversalMovingDirection(object sender, MouseEventArgs e)
        {
            Cursor = global::Zenlelio.Micro.Resources.Cursors.DragNESW;
        }

        private void SetCursorToMoveObject(object sender, MouseEventArgs e)
        {
            Cursor = global::Zenlelio.Micro.Resources.Cursors.MoveObject;
        }

        private void SetArrowCursor(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Styles are resolved once the control is loaded, so keys from enclosing elements'
        /// resources and from application resources can be found. TryFindResource returns null for
        /// a missing key, which leaves that thumb with no explicit Style.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            frontHorizontalThumb.Style = (Style)TryFindResource("HorizontalThumbStyle");
            frontVerticalThumb.Style = (Style)TryFindResource("VerticalThumbStyle");
            topTransversalThumb.Style = (Style)TryFindResource("VerticalThumbStyle");
            topHorizontalThumb.Style = (Style)TryFindResource("HorizontalThumbStyle");
            sideTransversalThumb.Style = (Style)TryFindResource("HorizontalThumbStyle");
            sideVerticalThumb.Style = (Style)TryFindResource("VerticalThumbStyle");
            frontCenterThumb.Style = (Style)TryFindResource("CenterThumbStyle");
            topCenterThumb.Style = (Style)TryFindResource("CenterThumbStyle");
            sideCenterThumb.Style = (Style)TryFindResource("CenterThumbStyle");
        }

        /// <summary>
        /// Edge thumbs pass on only the drag component along their own axis and ignore the other
        /// component.
        /// </summary>
        private void FrontHorizontalThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            UpdatePositionY(e.VerticalChange);
        }

        private void FrontVerticalThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            UpdatePositionX(e.HorizontalChange);
        }

        private void FrontCenterThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            UpdatePositionX(e.HorizontalChange);
            UpdatePositionY(e.VerticalChange);
        }

        private void TopTransversalThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            UpdatePositionX(e.HorizontalChange);
        }

        /// <summary>
        /// On the top face z runs up the screen, so an upward drag (negative VerticalChange)
        /// increases Z.
        /// </summary>
        private void TopHorizontalThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            UpdatePositionZ(-e.VerticalChange);
        }

        private void TopCenterThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            UpdatePositionX(e.HorizontalChange);
            UpdatePositionZ(-e.VerticalChange);
        }

        private void SideTransversalThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            UpdatePositionY(e.VerticalChange);
        }

        /// <summary>
        /// On the x = width face z runs to the right, so the horizontal change drives Z.
        /// </summary>
        private void SideVerticalThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            UpdatePositionZ(e.HorizontalChange);
        }

        private void SideCenterThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            UpdatePositionY(e.VerticalChange);
            UpdatePositionZ(e.HorizontalChange);
        }

        /// <summary>
        /// Turns the cached index into a pixel offset, adds the drag, clamps the result and rounds
        /// it back to an index, which it writes to the view model. cutPositionX is not changed
        /// here; the thumb moves only after ModificationIdChanged copies the new index back.
        /// Example: SizeX 101, StartX 0, index 50 gives 43.5 px; a 3 px drag gives 46.5, then 100 *
        /// 46.5 / 87 + 0.5 = 53.95, so the new index is 53.
        /// </summary>
        private void UpdatePositionX(double xChange)
        {
            ImageOrthoViewModel viewer = Viewer as ImageOrthoViewModel;
            SubsetBounds viewerBounds = ImageBounds;
            if (viewer == null || viewerBounds == null || width == 0)
            {
                return;
            }

            int imageCountX = viewerBounds.SizeX - 1;
            if (imageCountX != 0)
            {
                double xObject = 1d * width * (cutPositionX - viewerBounds.StartX) / imageCountX;
                // Clamping to 0..width keeps the written index between StartX and StartX + SizeX -
                // 1. Because the value is never negative, adding 0.5 before the cast rounds to the
                // nearest index.
                double newXObject = Math.Min(xObject + xChange, width);
                newXObject = Math.Max(newXObject, 0);
                viewer.Dimensions["X"].CurrentIndex = (int)(imageCountX * newXObject / width + 0.5d) + viewerBounds.StartX;
            }
        }

        /// <summary>
        /// Same mapping as UpdatePositionX, over height and the Y bounds.
        /// </summary>
        private void UpdatePositionY(double yChange)
        {
            ImageOrthoViewModel viewer = Viewer as ImageOrthoViewModel;
            SubsetBounds viewerBounds = ImageBounds;
            if (viewer == null || viewerBounds == null || height == 0)
            {
                return;
            }

            int imageCountY = viewerBounds.SizeY - 1;
            if (imageCountY != 0)
            {
                double yObject = 1d * height * (cutPositionY - viewerBounds.StartY) / imageCountY;
                double newYObject = Math.Min(yObject + yChange, height);
                newYObject = Math.Max(newYObject, 0);
                viewer.Dimensions["Y"].CurrentIndex = (int)(imageCountY * newYObject / height + 0.5d) + viewerBounds.StartY;
            }
        }

        /// <summary>
        /// Same mapping over depth and the Z bounds; callers pass the change with its sign already
        /// adjusted for the face being dragged.
        /// </summary>
        private void UpdatePositionZ(double zChange)
        {
            ImageOrthoViewModel viewer = Viewer as ImageOrthoViewModel;
            SubsetBounds viewerBounds = ImageBounds;
            if (viewer == null || viewerBounds == null || depth == 0)
            {
                return;
            }

            int imageCountZ = viewerBounds.SizeZ - 1;
            if (imageCountZ != 0)
            {
                double zObject = 1d * depth * (cutPositionZ - viewerBounds.StartZ) / imageCountZ;
                double newZObject = Math.Min(zObject + zChange, depth);
                newZObject = Math.Max(newZObject, 0);
                viewer.Dimensions["Z"].CurrentIndex = (int)(imageCountZ * newZObject / depth + 0.5d) + viewerBounds.StartZ;
            }
        }

    }
}
