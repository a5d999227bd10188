// Stand-in for TranslateManipulator of HelixToolkit.Wpf (package not served): an arrow handle that is dragged along Direction; the drag adds to Value and moves the target (or Position).
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class TranslateManipulator : Manipulator
    {
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register(
            "Direction", typeof(Vector3D), typeof(TranslateManipulator), new UIPropertyMetadata(new Vector3D(1, 0, 0), DimensionChanged));

        public static readonly DependencyProperty DiameterProperty = DependencyProperty.Register(
            "Diameter", typeof(double), typeof(TranslateManipulator), new UIPropertyMetadata(0.2, DimensionChanged));

        public static readonly DependencyProperty LengthProperty = DependencyProperty.Register(
            "Length", typeof(double), typeof(TranslateManipulator), new UIPropertyMetadata(2.0, DimensionChanged));

        private Point3D lastPoint;

        public TranslateManipulator()
        {
            this.OnGeometryChanged();
        }

        public Vector3D Direction
        {
            get { return (Vector3D)this.GetValue(DirectionProperty); }
            set { this.SetValue(DirectionProperty, value); }
        }

        public double Diameter
        {
            get { return (double)this.GetValue(DiameterProperty); }
            set { this.SetValue(DiameterProperty, value); }
        }

        public double Length
        {
            get { return (double)this.GetValue(LengthProperty); }
            set { this.SetValue(LengthProperty, value); }
        }

        protected override void OnGeometryChanged()
        {
            var direction = this.Direction;
            if (direction.LengthSquared > 0)
            {
                direction.Normalize();
            }

            var builder = new MeshBuilder(true, false);
            builder.AddArrow(this.Position, this.Position + (direction * this.Length), this.Diameter);
            this.Model.Geometry = builder.ToMesh();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            var hit = this.GetDragPoint(e.GetPosition(this.ParentViewport));
            if (hit.HasValue)
            {
                this.lastPoint = hit.Value;
                this.CaptureMouse();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!this.IsMouseCaptured)
            {
                return;
            }

            var hit = this.GetDragPoint(e.GetPosition(this.ParentViewport));
            if (!hit.HasValue)
            {
                return;
            }

            var direction = this.Direction;
            direction.Normalize();
            double delta = Vector3D.DotProduct(hit.Value - this.lastPoint, direction);
            this.lastPoint = hit.Value;
            this.Value += delta;
            if (this.TargetTransform != null)
            {
                this.TargetTransform = Transform3DHelper.CombineTransform(new TranslateTransform3D(direction * delta), this.TargetTransform);
            }
            else
            {
                this.Position += direction * delta;
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            this.ReleaseMouseCapture();
        }

        /// <summary>The local point under the mouse on the plane through Position that contains Direction and faces the viewer.</summary>
        private Point3D? GetDragPoint(Point position)
        {
            var viewport = this.ParentViewport;
            var camera = viewport?.Camera as ProjectionCamera;
            if (camera == null)
            {
                return null;
            }

            var direction = this.ToWorld(this.Position + this.Direction) - this.ToWorld(this.Position);
            var normal = Vector3D.CrossProduct(Vector3D.CrossProduct(direction, camera.LookDirection), direction);
            var hit = this.GetHitPlanePoint(position, this.ToWorld(this.Position), normal);
            return hit.HasValue ? this.ToLocal(hit.Value) : null;
        }

        private static void DimensionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TranslateManipulator)d).OnGeometryChanged();
        }
    }
}
