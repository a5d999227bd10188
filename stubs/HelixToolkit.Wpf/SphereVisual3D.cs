// Stand-in for SphereVisual3D of HelixToolkit.Wpf (package not served): a sphere of Radius around Center.
using System.Windows;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class SphereVisual3D : MeshElement3D
    {
        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register(
            "Center", typeof(Point3D), typeof(SphereVisual3D), new UIPropertyMetadata(new Point3D(), GeometryChanged));

        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register(
            "Radius", typeof(double), typeof(SphereVisual3D), new UIPropertyMetadata(1.0, GeometryChanged));

        public Point3D Center
        {
            get { return (Point3D)this.GetValue(CenterProperty); }
            set { this.SetValue(CenterProperty, value); }
        }

        public double Radius
        {
            get { return (double)this.GetValue(RadiusProperty); }
            set { this.SetValue(RadiusProperty, value); }
        }

        protected override MeshGeometry3D Tessellate()
        {
            var builder = new MeshBuilder(true, true);
            // Uses the MeshBuilder default divisions, since this stub lacks the ThetaDiv and
            // PhiDiv properties of HelixToolkit.Wpf.
            builder.AddSphere(this.Center, this.Radius);
            return builder.ToMesh();
        }
    }
}
