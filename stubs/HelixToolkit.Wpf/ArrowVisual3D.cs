// Stand-in for ArrowVisual3D of HelixToolkit.Wpf (package not served): an arrow from Point1 to Point2 (Direction sets Point2 from Point1).
using System.Windows;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class ArrowVisual3D : MeshElement3D
    {
        public static readonly DependencyProperty Point1Property = DependencyProperty.Register(
            "Point1", typeof(Point3D), typeof(ArrowVisual3D), new UIPropertyMetadata(new Point3D(0, 0, 0), GeometryChanged));

        public static readonly DependencyProperty Point2Property = DependencyProperty.Register(
            "Point2", typeof(Point3D), typeof(ArrowVisual3D), new UIPropertyMetadata(new Point3D(0, 0, 10), GeometryChanged));

        public static readonly DependencyProperty DiameterProperty = DependencyProperty.Register(
            "Diameter", typeof(double), typeof(ArrowVisual3D), new UIPropertyMetadata(1.0, GeometryChanged));

        public static readonly DependencyProperty HeadLengthProperty = DependencyProperty.Register(
            "HeadLength", typeof(double), typeof(ArrowVisual3D), new UIPropertyMetadata(3.0, GeometryChanged));

        public Point3D Point1
        {
            get { return (Point3D)this.GetValue(Point1Property); }
            set { this.SetValue(Point1Property, value); }
        }

        public Point3D Point2
        {
            get { return (Point3D)this.GetValue(Point2Property); }
            set { this.SetValue(Point2Property, value); }
        }

        public Vector3D Direction
        {
            get { return this.Point2 - this.Point1; }
            set { this.Point2 = this.Point1 + value; }
        }

        public double Diameter
        {
            get { return (double)this.GetValue(DiameterProperty); }
            set { this.SetValue(DiameterProperty, value); }
        }

        /// <summary>Length of the head, in diameters.</summary>
        public double HeadLength
        {
            get { return (double)this.GetValue(HeadLengthProperty); }
            set { this.SetValue(HeadLengthProperty, value); }
        }

        protected override MeshGeometry3D Tessellate()
        {
            var builder = new MeshBuilder(true, true);
            // Unlike HelixToolkit's ArrowVisual3D, which has a ThetaDiv property for the number of
            // divisions around the arrow, this stub has no such property, so that count cannot be
            // set here.
            builder.AddArrow(this.Point1, this.Point2, this.Diameter, this.HeadLength);
            return builder.ToMesh();
        }
    }
}
