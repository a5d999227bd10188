// Stand-in for Ray3D of HelixToolkit.Wpf (package not served): a line through Origin along Direction, and the point of it nearest to a given point.
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class Ray3D
    {
        public Ray3D(Point3D origin, Vector3D direction)
        {
            this.Origin = origin;
            this.Direction = direction;
        }

        public Point3D Origin { get; set; }

        public Vector3D Direction { get; set; }

        /// <summary>The point of the line nearest to <paramref name="point"/> (the origin when Direction is zero).</summary>
        public Point3D GetNearest(Point3D point)
        {
            double lengthSquared = this.Direction.LengthSquared;
            if (lengthSquared == 0)
            {
                return this.Origin;
            }

            double t = Vector3D.DotProduct(point - this.Origin, this.Direction) / lengthSquared;
            return this.Origin + (t * this.Direction);
        }
    }
}
