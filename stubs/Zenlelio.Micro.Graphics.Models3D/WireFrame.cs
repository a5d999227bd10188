// Stand-in for WireFrame of the product's absent 3D line library (namespace Zenlelio.Micro.Graphics.Models3D): holds the mesh whose triangle edges are drawn as lines of Color and Thickness; draws nothing itself.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Zenlelio.Micro.Graphics.Models3D
{
    public class WireFrame : ModelVisual3D
    {
        public static readonly DependencyProperty PositionsProperty = DependencyProperty.Register(
            "Positions", typeof(Point3DCollection), typeof(WireFrame), new PropertyMetadata(null));

        public static readonly DependencyProperty NormalsProperty = DependencyProperty.Register(
            "Normals", typeof(Vector3DCollection), typeof(WireFrame), new PropertyMetadata(null));

        public static readonly DependencyProperty TriangleIndicesProperty = DependencyProperty.Register(
            "TriangleIndices", typeof(Int32Collection), typeof(WireFrame), new PropertyMetadata(null));

        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            "Color", typeof(Color), typeof(WireFrame), new PropertyMetadata(Colors.Black));

        public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(
            "Thickness", typeof(double), typeof(WireFrame), new PropertyMetadata(1.0));

        public Point3DCollection Positions
        {
            get { return (Point3DCollection)this.GetValue(PositionsProperty); }
            set { this.SetValue(PositionsProperty, value); }
        }

        public Vector3DCollection Normals
        {
            get { return (Vector3DCollection)this.GetValue(NormalsProperty); }
            set { this.SetValue(NormalsProperty, value); }
        }

        public Int32Collection TriangleIndices
        {
            get { return (Int32Collection)this.GetValue(TriangleIndicesProperty); }
            set { this.SetValue(TriangleIndicesProperty, value); }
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
