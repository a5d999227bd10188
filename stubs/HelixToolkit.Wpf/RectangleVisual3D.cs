// Stand-in for RectangleVisual3D of HelixToolkit.Wpf (package not served): a Length by Width rectangle around Origin, facing Normal.
using System.Windows;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class RectangleVisual3D : MeshElement3D
    {
        public static readonly DependencyProperty OriginProperty = DependencyProperty.Register(
            "Origin", typeof(Point3D), typeof(RectangleVisual3D), new UIPropertyMetadata(new Point3D(), GeometryChanged));

        public static readonly DependencyProperty NormalProperty = DependencyProperty.Register(
            "Normal", typeof(Vector3D), typeof(RectangleVisual3D), new UIPropertyMetadata(new Vector3D(0, 0, 1), GeometryChanged));

        public static readonly DependencyProperty LengthDirectionProperty = DependencyProperty.Register(
            "LengthDirection", typeof(Vector3D), typeof(RectangleVisual3D), new UIPropertyMetadata(new Vector3D(1, 0, 0), GeometryChanged));

        public static readonly DependencyProperty LengthProperty = DependencyProperty.Register(
            "Length", typeof(double), typeof(RectangleVisual3D), new UIPropertyMetadata(10.0, GeometryChanged));

        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register(
            "Width", typeof(double), typeof(RectangleVisual3D), new UIPropertyMetadata(10.0, GeometryChanged));

        public Point3D Origin
        {
            get { return (Point3D)this.GetValue(OriginProperty); }
            set { this.SetValue(OriginProperty, value); }
        }

        public Vector3D Normal
        {
            get { return (Vector3D)this.GetValue(NormalProperty); }
            set { this.SetValue(NormalProperty, value); }
        }

        public Vector3D LengthDirection
        {
            get { return (Vector3D)this.GetValue(LengthDirectionProperty); }
            set { this.SetValue(LengthDirectionProperty, value); }
        }

        public double Length
        {
            get { return (double)this.GetValue(LengthProperty); }
            set { this.SetValue(LengthProperty, value); }
        }

        public double Width
        {
            get { return (double)this.GetValue(WidthProperty); }
            set { this.SetValue(WidthProperty, value); }
        }

        protected override MeshGeometry3D Tessellate()
        {
            var n = this.Normal;
            n.Normalize();
            var l = this.LengthDirection - (Vector3D.DotProduct(this.LengthDirection, n) * n);
            if (l.LengthSquared <= 0)
            {
                l = Vector3D.CrossProduct(n, new Vector3D(0, 1, 0));
            }

            l.Normalize();
            var w = Vector3D.CrossProduct(n, l);
            l *= this.Length / 2;
            w *= this.Width / 2;
            var o = this.Origin;
            var builder = new MeshBuilder(true, true);
            // Always a single quad here: this stub lacks the DivLength and DivWidth properties
            // that HelixToolkit.Wpf uses to split the rectangle into a grid.
            builder.AddQuad(o - l - w, o + l - w, o + l + w, o - l + w);
            return builder.ToMesh();
        }
    }
}
