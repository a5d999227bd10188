// Stand-in for Manipulator of HelixToolkit.Wpf (package not served): a draggable 3D handle at Position whose mesh the derived handle builds; gives the hit-plane and coordinate helpers that handles use while dragging.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public abstract class Manipulator : UIElement3D
    {
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            "Position", typeof(Point3D), typeof(Manipulator), new FrameworkPropertyMetadata(new Point3D(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, GeometryChanged));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double), typeof(Manipulator), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            "Color", typeof(Color), typeof(Manipulator), new UIPropertyMetadata(Colors.Gray, ColorChanged));

        public static readonly DependencyProperty TargetTransformProperty = DependencyProperty.Register(
            "TargetTransform", typeof(Transform3D), typeof(Manipulator), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        protected Manipulator()
        {
            this.Model = new GeometryModel3D { Material = MaterialHelper.CreateMaterial(this.Color) };
            this.Visual3DModel = this.Model;
        }

        public Point3D Position
        {
            get { return (Point3D)this.GetValue(PositionProperty); }
            set { this.SetValue(PositionProperty, value); }
        }

        public double Value
        {
            get { return (double)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        public Color Color
        {
            get { return (Color)this.GetValue(ColorProperty); }
            set { this.SetValue(ColorProperty, value); }
        }

        public Transform3D TargetTransform
        {
            get { return (Transform3D)this.GetValue(TargetTransformProperty); }
            set { this.SetValue(TargetTransformProperty, value); }
        }

        protected GeometryModel3D Model { get; set; }

        protected Vector3D HitPlaneNormal { get; set; }

        /// <summary>The camera of the viewport that shows this handle.</summary>
        protected ProjectionCamera Camera
        {
            get { return this.ParentViewport?.Camera as ProjectionCamera; }
        }

        /// <summary>The Viewport3D that shows this handle, or null while it is not in one.</summary>
        protected Viewport3D ParentViewport
        {
            get
            {
                DependencyObject d = this;
                while (d != null && !(d is Viewport3D))
                {
                    d = VisualTreeHelper.GetParent(d);
                }

                return (Viewport3D)d;
            }
        }

        protected abstract void OnGeometryChanged();

        /// <summary>Transforms a point of this handle's space to world space.</summary>
        protected Point3D ToWorld(Point3D point)
        {
            return this.GetTransformToWorld().Transform(point);
        }

        /// <summary>Transforms a direction of this handle's space to world space.</summary>
        protected Vector3D ToWorld(Vector3D vector)
        {
            return this.GetTransformToWorld().Transform(vector);
        }

        /// <summary>Transforms a world point to this handle's space.</summary>
        protected Point3D ToLocal(Point3D worldPoint)
        {
            var m = this.GetTransformToWorld();
            if (m.HasInverse)
            {
                m.Invert();
            }

            return m.Transform(worldPoint);
        }

        /// <summary>
        /// Where the ray under <paramref name="position"/> meets the plane through <paramref name="hitPlaneOrigin"/>
        /// with normal <paramref name="hitPlaneNormal"/>; null when there is no ray or it runs parallel to the plane.
        /// </summary>
        protected Point3D? GetHitPlanePoint(Point position, Point3D hitPlaneOrigin, Vector3D hitPlaneNormal)
        {
            Point3D near, far;
            if (!Viewport3DHelper.Point2DtoPoint3D(this.ParentViewport, position, out near, out far))
            {
                return null;
            }

            var direction = far - near;
            double denominator = Vector3D.DotProduct(hitPlaneNormal, direction);
            if (denominator == 0)
            {
                return null;
            }

            double t = Vector3D.DotProduct(hitPlaneNormal, hitPlaneOrigin - near) / denominator;
            return near + (t * direction);
        }

        private Matrix3D GetTransformToWorld()
        {
            var m = Matrix3D.Identity;
            DependencyObject d = this;
            while (d is Visual3D)
            {
                var transform = ((Visual3D)d).Transform;
                if (transform != null)
                {
                    m.Append(transform.Value);
                }

                d = VisualTreeHelper.GetParent(d);
            }

            return m;
        }

        private static void GeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Manipulator)d).OnGeometryChanged();
        }

        private static void ColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var manipulator = (Manipulator)d;
            manipulator.Model.Material = MaterialHelper.CreateMaterial(manipulator.Color);
        }
    }
}
