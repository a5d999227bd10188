/*
 * Builds the 3D viewing aids: a rectangular frame with thin vertical grid lines and two numeric
 * end labels, and four sphere or box drag handles. The frame rebuilds all its child visuals from
 * scratch whenever a scale, size or scaling factor property changes, and it hides by shifting far
 * along X instead of removing children. Three handles share one drag cycle. On mouse down they
 * intersect the mouse ray with a plane through the handle's world position, store that point in
 * local coordinates and capture the mouse. Each move turns the new hit minus the stored point into
 * a translation of TargetTransform (or of Position if there is no target), then stores the new
 * hit.
 */
using HelixToolkit.Wpf;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace CyriTix.Controls
{
    /// <summary>
    /// Frame of width ScaleX and height ScaleY, centred on the origin in the XY plane; its children
    /// are regenerated as a whole rather than updated in place.
    /// </summary>
    public class XYAxisControl : ModelVisual3D
    {
        /// <summary>
        /// There is no change callback here, so assigning a new style shows only after the next
        /// rebuild triggered by a scale, size or scaling factor change.
        /// </summary>
        public static readonly DependencyProperty AxisStyleProperty = DependencyProperty.Register(
            "AxisStyle", typeof(BoxVisual3DStyle), typeof(XYAxisControl), new UIPropertyMetadata(new BoxVisual3DStyle
            {
                BorderAxisDiameter = 0.005,
                MiddleAxisDiameter = 0.002,
                MaterialBrush = Brushes.White
            }));

        public static readonly DependencyProperty AxisTextStyleProperty = DependencyProperty.Register(
            "AxisTextStyle", typeof(BillboardTextGroupVisual3DStyle), typeof(XYAxisControl), new UIPropertyMetadata(new BillboardTextGroupVisual3DStyle
            {
                FontSize = 14,
                FontFamily = new FontFamily("Arial"),
                FontWeight = FontWeights.Normal,
                Foreground = Brushes.White,
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                HeightFactor = 1,
                Padding = new Thickness(0),
                IsRendering = true
            }));

        /// <summary>
        /// World-space width of the frame; SizeX only feeds the label text and does not affect
        /// geometry.
        /// </summary>
        public static readonly DependencyProperty ScaleXProperty =
            DependencyProperty.Register("ScaleX", typeof(double), typeof(XYAxisControl),
                new UIPropertyMetadata(1.0, RefreshControl));

        public static readonly DependencyProperty ScaleYProperty =
            DependencyProperty.Register("ScaleY", typeof(double), typeof(XYAxisControl),
                new UIPropertyMetadata(1.0, RefreshControl));

        /// <summary>
        /// Right-hand label value before scaling. For example, SizeX 512 and ScalingFactor 0.5 give
        /// the text "256".
        /// </summary>
        public static readonly DependencyProperty SizeXProperty =
            DependencyProperty.Register("SizeX", typeof(double), typeof(XYAxisControl),
                new UIPropertyMetadata(1.0, RefreshControl));

        public static readonly DependencyProperty SizeYProperty =
            DependencyProperty.Register("SizeY", typeof(double), typeof(XYAxisControl),
                new UIPropertyMetadata(1.0, RefreshControl));

        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible", typeof(bool), typeof(XYAxisControl),
                new UIPropertyMetadata(true, IsVisiblePropertyChanged));

        /// <summary>
        /// No default value is given, so WPF uses default(double), 0.0. Until this is set, the
        /// right-hand label reads "0", the same as the left one.
        /// </summary>
        public static readonly DependencyProperty ScalingFactorProperty =
            DependencyProperty.Register("ScalingFactor", typeof(double), typeof(XYAxisControl),
                new PropertyMetadata(OnScalingFactorChanged));

        /// <summary>
        /// The zero offset matches the default IsVisible of true, because the visibility callback
        /// does not run for a default value.
        /// </summary>
        public XYAxisControl()
        {
            Children.Clear();
            GenerateXAxis();
            GenerateYAxis();
            Transform = new TranslateTransform3D {OffsetX = 0};
        }

        public BoxVisual3DStyle AxisStyle
        {
            get { return (BoxVisual3DStyle) GetValue(AxisStyleProperty); }
            set { SetValue(AxisStyleProperty, value); }
        }

        public BillboardTextGroupVisual3DStyle AxisTextStyle
        {
            get { return (BillboardTextGroupVisual3DStyle) GetValue(AxisTextStyleProperty); }
            set { SetValue(AxisTextStyleProperty, value); }
        }

        public double ScaleX
        {
            get { return (double) GetValue(ScaleXProperty); }
            set { SetValue(ScaleXProperty, value); }
        }

        public double ScaleY
        {
            get { return (double) GetValue(ScaleYProperty); }
            set { SetValue(ScaleYProperty, value); }
        }

        public double SizeX
        {
            get { return (double) GetValue(SizeXProperty); }
            set { SetValue(SizeXProperty, value); }
        }

        public double SizeY
        {
            get { return (double) GetValue(SizeYProperty); }
            set { SetValue(SizeYProperty, value); }
        }

        public bool IsVisible
        {
            get { return (bool) GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        public double ScalingFactor
        {
            get { return (double) GetValue(ScalingFactorProperty); }
            set { SetValue(ScalingFactorProperty, value); }
        }

        private static void RefreshControl(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Children are cleared first; otherwise every change would stack a second copy of the
            // frame and labels on the old one.
            if (sender as XYAxisControl is XYAxisControl control)
            {
                control.Children.Clear();
                control.GenerateXAxis();
                control.GenerateYAxis();
            }
        }

        /// <summary>
        /// Only moves the frame; nothing is rebuilt or removed.
        /// </summary>
        private static void IsVisiblePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender as XYAxisControl is XYAxisControl control)
            {
                control.ChangeOffsetX();
            }
        }

        private static void OnScalingFactorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender as XYAxisControl is XYAxisControl control)
            {
                control.Children.Clear();
                control.GenerateXAxis();
                control.GenerateYAxis();
            }
        }

        /// <summary>
        /// Hides by translating 2000 units along X, so the visuals stay in the scene, just out of
        /// view. Each call replaces the whole Transform, discarding any other transform assigned to
        /// this control.
        /// </summary>
        private void ChangeOffsetX()
        {
            if (IsVisible)
            {
                Transform = new TranslateTransform3D {OffsetX = 0};
            }
            else
            {
                Transform = new TranslateTransform3D {OffsetX = 2000};
            }
        }

        /// <summary>
        /// Builds the top and bottom edges, each ScaleX long along X, at y = ±ScaleY/2. Labels go
        /// at the two bottom corners, slightly behind the plane at z = -0.05. For example, ScaleX 2
        /// and ScaleY 1 put the edges at (0, ±0.5, 0) and the labels at (±1, -0.5, -0.05).
        /// </summary>
        private void GenerateXAxis()
        {
            var boxFirstAxis = new BoxVisual3D
            {
                Length = ScaleX,
                Width = AxisStyle.BorderAxisDiameter,
                Height = AxisStyle.BorderAxisDiameter,
                Center = new Point3D(0, ScaleY / 2, 0),
                Material = MaterialHelper.CreateMaterial(AxisStyle.MaterialBrush)
            };

            var boxSecondAxis = new BoxVisual3D
            {
                Length = ScaleX,
                Width = AxisStyle.BorderAxisDiameter,
                Height = AxisStyle.BorderAxisDiameter,
                Center = new Point3D(0, -(ScaleY / 2), 0),
                Material = MaterialHelper.CreateMaterial(AxisStyle.MaterialBrush)
            };

            Children.Add(boxFirstAxis);
            Children.Add(boxSecondAxis);

            var textItems = new List<BillboardTextItem>
            {
                new BillboardTextItem
                {
                    // InvariantCulture keeps a point as the decimal separator whatever the user's
                    // locale.
                    Text = (SizeX * ScalingFactor).ToString(CultureInfo.InvariantCulture),
                    Position = new Point3D((ScaleX / 2), -(ScaleY / 2), -0.05)
                },
                new BillboardTextItem
                {
                    Text = "0",
                    Position = new Point3D(-(ScaleX / 2), -(ScaleY / 2), -0.05)
                }
            };

            // Each style member is copied onto the text group individually, because the group does
            // not take the style object itself.
            var labelsX = new BillboardTextGroupVisual3D
            {
                Items = textItems,
                FontSize = AxisTextStyle.FontSize,
                FontFamily = AxisTextStyle.FontFamily,
                FontWeight = AxisTextStyle.FontWeight,
                Foreground = AxisTextStyle.Foreground,
                Background = AxisTextStyle.Background,
                BorderBrush = AxisTextStyle.BorderBrush,
                BorderThickness = AxisTextStyle.BorderThickness,
                IsRendering = AxisTextStyle.IsRendering,
                Padding = AxisTextStyle.Padding,
                HeightFactor = AxisTextStyle.HeightFactor
            };

            Children.Add(labelsX);
        }

        /// <summary>
        /// Builds the left and right edges at x = ±ScaleX/2 with the thicker border diameter, then
        /// interior lines with the thinner middle diameter.
        /// </summary>
        private void GenerateYAxis()
        {
            var boxFirstAxis = new BoxVisual3D
            {
                Length = AxisStyle.BorderAxisDiameter,
                Width = ScaleY,
                Height = AxisStyle.BorderAxisDiameter,
                Center = new Point3D((ScaleX / 2), 0, 0),
                Material = MaterialHelper.CreateMaterial(AxisStyle.MaterialBrush)
            };

            var boxSecondAxis = new BoxVisual3D
            {
                Length = AxisStyle.BorderAxisDiameter,
                Width = ScaleY,
                Height = AxisStyle.BorderAxisDiameter,
                Center = new Point3D(-(ScaleX / 2), 0, 0),
                Material = MaterialHelper.CreateMaterial(AxisStyle.MaterialBrush)
            };

            Children.Add(boxFirstAxis);
            Children.Add(boxSecondAxis);

            // Spacing is a fixed 0.1 world units, independent of ScaleX, so wider frames get more
            // lines. Lines start one step inside the left edge and stop before the right. ScaleX
            // 0.2 gives one line at x = 0; ScaleX 0.1 or less gives none.
            for (var i = -(ScaleX / 2) + 0.1; i < (ScaleX / 2); i += 0.1)
            {
                var secondBox = new BoxVisual3D
                {
                    Length = AxisStyle.MiddleAxisDiameter,
                    Width = ScaleY,
                    Height = AxisStyle.MiddleAxisDiameter,
                    Center = new Point3D(i, 0, 0),
                    Material = MaterialHelper.CreateMaterial(AxisStyle.MaterialBrush)
                };

                Children.Add(secondBox);
            }
        }
    }

    /// <summary>
    /// Box handle dragged within a plane of constant world Z passing through its current position.
    /// </summary>
    public class BoxManipulator : Manipulator
    {
        public static readonly DependencyProperty XLengthProperty =
            DependencyProperty.Register("XLength", typeof(double), typeof(BoxManipulator),
                new UIPropertyMetadata(0.2, BoxManipulatorPropertyChangedCallback));

        public static readonly DependencyProperty YLengthProperty =
            DependencyProperty.Register("YLength", typeof(double), typeof(BoxManipulator),
                new UIPropertyMetadata(0.2, BoxManipulatorPropertyChangedCallback));

        public static readonly DependencyProperty ZLengthProperty =
            DependencyProperty.Register("ZLength", typeof(double), typeof(BoxManipulator),
                new UIPropertyMetadata(0.2, BoxManipulatorPropertyChangedCallback));

        /// <summary>
        /// Last plane hit in local coordinates; each move's delta is measured from it.
        /// </summary>
        private Point3D lastCenter;

        public BoxManipulator()
        {
            OnGeometryChanged();
        }

        public double XLength
        {
            get { return (double) GetValue(XLengthProperty); }

            set { SetValue(XLengthProperty, value); }
        }

        public double YLength
        {
            get { return (double) GetValue(YLengthProperty); }

            set { SetValue(YLengthProperty, value); }
        }

        public double ZLength
        {
            get { return (double) GetValue(ZLengthProperty); }

            set { SetValue(ZLengthProperty, value); }
        }

        /// <summary>
        /// Rebuilds the box mesh centred on Position with the three edge lengths. Without normals
        /// or texture coordinates, only the shape is produced.
        /// </summary>
        protected override void OnGeometryChanged()
        {
            var mb = new MeshBuilder(false, false);
            mb.AddBox(Position, XLength, YLength, ZLength);
            Model.Geometry = mb.ToMesh();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            var worldPosition = ToWorld(Position);
            var position = e.GetPosition(ParentViewport);
            // The plane normal is reset to world Z on every press, so dragging is always parallel
            // to the XY plane.
            HitPlaneNormal = new Vector3D(0, 0, 1);
            var ptHit = GetHitPlanePoint(position, worldPosition, HitPlaneNormal);
            // If the ray misses the plane, for example when viewed edge-on, the mouse is not
            // captured and later moves are ignored.
            if (!ptHit.HasValue)
            {
                return;
            }

            var p = ToLocal(ptHit.Value);
            lastCenter = p;
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                var worldPosition = ToWorld(Position);
                var position = e.GetPosition(ParentViewport);
                var ptHit = GetHitPlanePoint(position, worldPosition, HitPlaneNormal);
                if (!ptHit.HasValue)
                {
                    return;
                }

                var p = ToLocal(ptHit.Value);
                // Incremental delta in local coordinates. For example, a previous hit (0, 0, 0)
                // and a new hit (0.1, 0.05, 0) give (0.1, 0.05, 0).
                var delta = p - lastCenter;
                if (TargetTransform != null)
                {
                    // The translation is merged into the target's existing transform; Position is
                    // left unchanged in this branch.
                    var m = new TranslateTransform3D(delta);
                    TargetTransform = Transform3DHelper.CombineTransform(m, TargetTransform);
                }
                else
                {
                    Position += delta;
                }

                // Storing the new hit makes the next delta cover only the next step, not the total
                // movement since the press.
                lastCenter = ToLocal(ptHit.Value);
            }
        }

        private static void BoxManipulatorPropertyChangedCallback(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            if (sender as BoxManipulator is BoxManipulator pipeManipulator)
            {
                pipeManipulator.OnGeometryChanged();
            }
        }
    }

    /// <summary>
    /// Sphere handle that moves only along the line through Position in Direction; Value
    /// accumulates the signed distance travelled along that line.
    /// </summary>
    public class OneWayThumbManipulator : Manipulator
    {
        public static readonly DependencyProperty DiameterProperty =
            DependencyProperty.Register("Diameter", typeof(double), typeof(OneWayThumbManipulator),
                new UIPropertyMetadata(1.0, PropertyChangedCallback));

        /// <summary>
        /// Value gains the dot product of each step with this vector. A Direction of length 2
        /// therefore doubles the Value change for the same movement.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty =
            DependencyProperty.Register("Direction", typeof(Vector3D), typeof(OneWayThumbManipulator),
                new UIPropertyMetadata(new Vector3D(0, 0, 1), PropertyChangedCallback));

        private Point3D lastPoint;

        public OneWayThumbManipulator()
        {
            OnGeometryChanged();
        }

        public double Diameter
        {
            get { return (double) GetValue(DiameterProperty); }
            set { SetValue(DiameterProperty, value); }
        }

        public Vector3D Direction
        {
            get { return (Vector3D) GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        protected override void OnGeometryChanged()
        {
            var mb = new MeshBuilder(false, false);
            mb.AddSphere(Position, Diameter);
            Model.Geometry = mb.ToMesh();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            var worldDir = ToWorld(Direction);
            // The two cross products expand to d(L·d) − L(d·d), the negative of the look
            // direction's component perpendicular to the axis. The resulting plane contains the
            // axis and faces the camera as squarely as possible. If the camera looks straight
            // along the axis, both products are zero.
            var worldZx = Vector3D.CrossProduct(Camera.LookDirection, worldDir);
            var worldPosition = ToWorld(Position);
            HitPlaneNormal = Vector3D.CrossProduct(worldZx, worldDir);
            var position = e.GetPosition(ParentViewport);
            // The plane hit is projected onto the axis, so only movement along Direction counts.
            var nearestPoint = GetNearestPoint(position, worldPosition, HitPlaneNormal);
            if (!nearestPoint.HasValue)
            {
                return;
            }

            var start = ToLocal(nearestPoint.Value);
            lastPoint = start;
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                var worldPosition = ToWorld(Position);
                var position = e.GetPosition(ParentViewport);
                var nearestPoint = GetNearestPoint(position, worldPosition, HitPlaneNormal);
                if (!nearestPoint.HasValue)
                {
                    return;
                }

                var cur = ToLocal(nearestPoint.Value);
                // Both points lie on the axis, so the delta is parallel to Direction.
                var delta = cur - lastPoint;
                // For example, Direction (0, 0, 1) and a delta of (0, 0, 0.3) add 0.3 to Value.
                Value += Vector3D.DotProduct(delta, Direction);
                if (TargetTransform != null)
                {
                    var m = new TranslateTransform3D(delta);
                    TargetTransform = Transform3DHelper.CombineTransform(m, TargetTransform);
                }
                else
                {
                    Position += delta;
                }

                // The inputs are the same as above, including the world position taken before the
                // move, so when this succeeds it yields the same point as cur.
                nearestPoint = GetNearestPoint(position, worldPosition, HitPlaneNormal);
                if (nearestPoint != null)
                {
                    lastPoint = ToLocal(nearestPoint.Value);
                }
            }
        }

        private static void PropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender as OneWayThumbManipulator is OneWayThumbManipulator pipeManipulator)
            {
                pipeManipulator.OnGeometryChanged();
            }
        }

        /// <summary>
        /// Returns the world-space point on the handle's axis nearest to where the mouse ray meets
        /// the plane, or null when the ray misses the plane.
        /// </summary>
        private Point3D? GetNearestPoint(Point position, Point3D hitPlaneOrigin, Vector3D hitPlaneNormal)
        {
            var ptHit = GetHitPlanePoint(position, hitPlaneOrigin, hitPlaneNormal);
            if (!ptHit.HasValue)
            {
                return null;
            }

            // The axis is rebuilt from the current Position and Direction on each call, so it
            // follows the handle after a Position-based move.
            var axis = new Ray3D(ToWorld(Position), ToWorld(Direction));
            return axis.GetNearest(ptHit.Value);
        }
    }

    /// <summary>
    /// Only the mesh differs from the base: a sphere of Diameter at Position. Dragging is inherited
    /// from TranslateManipulator.
    /// </summary>
    public class StretchManipulator : TranslateManipulator
    {
        protected override void OnGeometryChanged()
        {
            var mb = new MeshBuilder(false, false);
            mb.AddSphere(Position, Diameter);
            Model.Geometry = mb.ToMesh();
        }
    }

    /// <summary>
    /// Sphere handle dragged freely within a plane whose normal is fixed when the handle is
    /// created.
    /// </summary>
    public class ThumbManipulator : Manipulator
    {
        public static readonly DependencyProperty DiameterProperty =
            DependencyProperty.Register("Diameter", typeof(double), typeof(ThumbManipulator),
                new UIPropertyMetadata(1.0, DiameterPropertyChangedCallback));

        /// <summary>
        /// Copied into the base HitPlaneNormal at every press, which overwrites any value set on
        /// the base property between presses.
        /// </summary>
        private Vector3D hitPlaneNormal;
        private Point3D lastPoint;

        /// <summary>
        /// The default normal is world Z, so the handle moves parallel to the XY plane.
        /// </summary>
        public ThumbManipulator() : this(new Vector3D(0, 0, 1))
        {
        }

        public ThumbManipulator(Vector3D hitPlaneNormal)
        {
            this.hitPlaneNormal = hitPlaneNormal;
            OnGeometryChanged();
        }

        public double Diameter
        {
            get { return (double) GetValue(DiameterProperty); }
            set { SetValue(DiameterProperty, value); }
        }

        /// <summary>
        /// Rebuilds the sphere at the current Position using Diameter.
        /// </summary>
        protected override void OnGeometryChanged()
        {
            var mb = new MeshBuilder(false, false);
            mb.AddSphere(Position, Diameter);
            Model.Geometry = mb.ToMesh();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            var worldPosition = ToWorld(Position);
            var position = e.GetPosition(ParentViewport);
            HitPlaneNormal = hitPlaneNormal;
            var ptHit = GetHitPlanePoint(position, worldPosition, HitPlaneNormal);
            if (!ptHit.HasValue)
            {
                return;
            }

            var p = ToLocal(ptHit.Value);
            lastPoint = p;
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                var worldPosition = ToWorld(Position);
                var position = e.GetPosition(ParentViewport);
                var ptHit = GetHitPlanePoint(position, worldPosition, HitPlaneNormal);
                if (!ptHit.HasValue)
                {
                    return;
                }

                var p = ToLocal(ptHit.Value);
                // Incremental delta in local coordinates, handled the same way as in the box
                // handle.
                var delta = p - lastPoint;
                if (TargetTransform != null)
                {
                    var m = new TranslateTransform3D(delta);
                    TargetTransform = Transform3DHelper.CombineTransform(m, TargetTransform);
                }
                else
                {
                    Position += delta;
                }

                // Resetting the stored point keeps each later delta to a single mouse step.
                lastPoint = ToLocal(ptHit.Value);
            }
        }

        /// <summary>
        /// Diameter changes route through here so the mesh is rebuilt at the new size.
        /// </summary>
        private static void DiameterPropertyChangedCallback(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            if (sender as ThumbManipulator is ThumbManipulator pipeManipulator)
            {
                pipeManipulator.OnGeometryChanged();
            }
        }
    }
}
