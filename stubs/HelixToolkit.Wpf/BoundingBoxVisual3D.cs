// Stand-in for BoundingBoxVisual3D of HelixToolkit.Wpf (package not served): the twelve edges of BoundingBox as rods of Diameter; an empty box shows nothing.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class BoundingBoxVisual3D : MeshElement3D
    {
        public static readonly DependencyProperty BoundingBoxProperty = DependencyProperty.Register(
            "BoundingBox", typeof(Rect3D), typeof(BoundingBoxVisual3D), new UIPropertyMetadata(Rect3D.Empty, GeometryChanged));

        public static readonly DependencyProperty DiameterProperty = DependencyProperty.Register(
            "Diameter", typeof(double), typeof(BoundingBoxVisual3D), new UIPropertyMetadata(0.1, GeometryChanged));

        public Rect3D BoundingBox
        {
            get { return (Rect3D)this.GetValue(BoundingBoxProperty); }
            set { this.SetValue(BoundingBoxProperty, value); }
        }

        public double Diameter
        {
            get { return (double)this.GetValue(DiameterProperty); }
            set { this.SetValue(DiameterProperty, value); }
        }

        protected override MeshGeometry3D Tessellate()
        {
            var box = this.BoundingBox;
            var builder = new MeshBuilder(true, false);
            if (box.IsEmpty || (box.SizeX <= 0 && box.SizeY <= 0 && box.SizeZ <= 0))
            {
                return builder.ToMesh();
            }

            var corners = new Point3D[8];
            for (int i = 0; i < 8; i++)
            {
                corners[i] = new Point3D(box.X + ((i & 1) == 0 ? 0 : box.SizeX), box.Y + ((i & 2) == 0 ? 0 : box.SizeY), box.Z + ((i & 4) == 0 ? 0 : box.SizeZ));
            }

            for (int i = 0; i < 8; i++)
            {
                for (int bit = 1; bit < 8; bit <<= 1)
                {
                    if ((i & bit) == 0)
                    {
                        builder.AddPipe(corners[i], corners[i | bit], this.Diameter);
                    }
                }
            }

            return builder.ToMesh();
        }
    }
}
