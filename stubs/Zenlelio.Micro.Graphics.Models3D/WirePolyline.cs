// Stand-in for WirePolyline of the product's absent 3D line library (namespace Zenlelio.Micro.Graphics.Models3D): holds the points of a polyline drawn as a line of Color and Thickness; like the WireFrame stand-in, draws nothing itself.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Zenlelio.Micro.Graphics.Models3D
{
    public class WirePolyline : ModelVisual3D
    {
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(
            "Points", typeof(Point3DCollection), typeof(WirePolyline), new PropertyMetadata(null));

        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            "Color", typeof(Color), typeof(WirePolyline), new PropertyMetadata(Colors.Black));

        public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(
            "Thickness", typeof(double), typeof(WirePolyline), new PropertyMetadata(1.0));

        public Point3DCollection Points
        {
            get { return (Point3DCollection)this.GetValue(PointsProperty); }
            set { this.SetValue(PointsProperty, value); }
        }

        public Color Color
        {
            get { return (Color)this.GetValue(ColorProperty); }
            set { this.SetValue(ColorProperty, value); }
        }

        public double Thickness
        {
            get { return (double)this.GetValue(ThicknessProperty); }
            set { this.SetValue(ThicknessProperty, value); }
        }
    }
}
