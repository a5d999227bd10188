// Stand-in for MeshBuilder of HelixToolkit.Wpf (package not served): builds triangle meshes (boxes, spheres, quads, grids, tubes) into a MeshGeometry3D.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class MeshBuilder
    {
        private readonly Point3DCollection positions = new Point3DCollection();
        private readonly Int32Collection triangleIndices = new Int32Collection();
        private readonly Vector3DCollection normals;
        private readonly PointCollection textureCoordinates;

        public MeshBuilder()
            : this(true, true)
        {
        }

        public MeshBuilder(bool generateNormals, bool generateTextureCoordinates)
        {
            if (generateNormals)
            {
                this.normals = new Vector3DCollection();
            }

            if (generateTextureCoordinates)
            {
                this.textureCoordinates = new PointCollection();
            }
        }

        /// <summary>Adds an axis-aligned box of the given edge lengths around <paramref name="center"/>.</summary>
        public void AddBox(Point3D center, double xlength, double ylength, double zlength)
        {
            double dx = xlength / 2, dy = ylength / 2, dz = zlength / 2;
            var p = new Point3D[8];
            for (int i = 0; i < 8; i++)
            {
                p[i] = new Point3D(center.X + ((i & 1) == 0 ? -dx : dx), center.Y + ((i & 2) == 0 ? -dy : dy), center.Z + ((i & 4) == 0 ? -dz : dz));
            }

            this.AddQuad(p[0], p[2], p[3], p[1]); // bottom (-z)
            this.AddQuad(p[4], p[5], p[7], p[6]); // top (+z)
            this.AddQuad(p[0], p[1], p[5], p[4]); // -y
            this.AddQuad(p[2], p[6], p[7], p[3]); // +y
            this.AddQuad(p[0], p[4], p[6], p[2]); // -x
            this.AddQuad(p[1], p[3], p[7], p[5]); // +x
        }

        /// <summary>Adds a sphere of <paramref name="radius"/> around <paramref name="center"/>.</summary>
        public void AddSphere(Point3D center, double radius, int thetaDiv = 20, int phiDiv = 10)
        {
            int index0 = this.positions.Count;
            for (int pi = 0; pi <= phiDiv; pi++)
            {
                double phi = Math.PI * pi / phiDiv;
                for (int ti = 0; ti <= thetaDiv; ti++)
                {
                    double theta = 2 * Math.PI * ti / thetaDiv;
                    var n = new Vector3D(Math.Sin(phi) * Math.Cos(theta), Math.Sin(phi) * Math.Sin(theta), Math.Cos(phi));
                    this.AddVertex(center + (radius * n), n, new Point((double)ti / thetaDiv, (double)pi / phiDiv));
                }
            }

            this.AddGridIndices(index0, phiDiv + 1, thetaDiv + 1);
        }

        /// <summary>Adds a mesh through the grid of points <paramref name="points"/>, two triangles a cell.</summary>
        public void AddRectangularMesh(Point3D[,] points)
        {
            int rows = points.GetLength(0), columns = points.GetLength(1);
            int index0 = this.positions.Count;
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    this.AddVertex(points[i, j], GridNormal(points, i, j), new Point(columns > 1 ? (double)j / (columns - 1) : 0, rows > 1 ? (double)i / (rows - 1) : 0));
                }
            }

            this.AddGridIndices(index0, rows, columns);
        }

        /// <summary>Adds the quad p0 p1 p2 p3 (counter-clockwise seen from its front) as two triangles.</summary>
        public void AddQuad(Point3D p0, Point3D p1, Point3D p2, Point3D p3)
        {
            var n = Vector3D.CrossProduct(p1 - p0, p3 - p0);
            if (n.LengthSquared > 0)
            {
                n.Normalize();
            }

            int i0 = this.positions.Count;
            this.AddVertex(p0, n, new Point(0, 1));
            this.AddVertex(p1, n, new Point(1, 1));
            this.AddVertex(p2, n, new Point(1, 0));
            this.AddVertex(p3, n, new Point(0, 0));
            this.AddTriangle(i0, i0 + 1, i0 + 2);
            this.AddTriangle(i0, i0 + 2, i0 + 3);
        }

        /// <summary>Adds a closed tube of <paramref name="diameter"/> from <paramref name="p1"/> to <paramref name="p2"/>.</summary>
        public void AddPipe(Point3D p1, Point3D p2, double diameter, int thetaDiv = 12)
        {
            // This stub builds a solid tube of one diameter, unlike HelixToolkit, whose AddPipe
            // takes an inner and an outer diameter and builds a hollow pipe.
            this.AddCone(p1, p2, diameter / 2, diameter / 2, thetaDiv);
        }

        /// <summary>Adds an arrow from <paramref name="p1"/> to <paramref name="p2"/>: a tube and a head of <paramref name="headLength"/> diameters.</summary>
        public void AddArrow(Point3D p1, Point3D p2, double diameter, double headLength = 3, int thetaDiv = 18)
        {
            var dir = p2 - p1;
            double length = dir.Length;
            if (length <= 0)
            {
                return;
            }

            dir.Normalize();
            double head = Math.Min(diameter * headLength, length);
            var p3 = p2 - (dir * head);
            this.AddCone(p1, p3, diameter / 2, diameter / 2, thetaDiv);
            this.AddCone(p3, p2, diameter, 0, thetaDiv);
        }

        public MeshGeometry3D ToMesh(bool freeze = false)
        {
            var mesh = new MeshGeometry3D
            {
                Positions = this.positions.Clone(),
                TriangleIndices = this.triangleIndices.Clone()
            };
            if (this.normals != null)
            {
                mesh.Normals = this.normals.Clone();
            }

            if (this.textureCoordinates != null)
            {
                mesh.TextureCoordinates = this.textureCoordinates.Clone();
            }

            if (freeze)
            {
                mesh.Freeze();
            }

            return mesh;
        }

        private void AddCone(Point3D p1, Point3D p2, double r1, double r2, int thetaDiv)
        {
            var axis = p2 - p1;
            if (axis.LengthSquared <= 0)
            {
                return;
            }

            axis.Normalize();
            var u = Vector3D.CrossProduct(axis, Math.Abs(axis.Z) < 0.9 ? new Vector3D(0, 0, 1) : new Vector3D(1, 0, 0));
            u.Normalize();
            var v = Vector3D.CrossProduct(axis, u);
            int index0 = this.positions.Count;
            for (int ti = 0; ti <= thetaDiv; ti++)
            {
                double theta = 2 * Math.PI * ti / thetaDiv;
                var n = (Math.Cos(theta) * u) + (Math.Sin(theta) * v);
                this.AddVertex(p1 + (r1 * n), n, new Point((double)ti / thetaDiv, 0));
                this.AddVertex(p2 + (r2 * n), n, new Point((double)ti / thetaDiv, 1));
            }

            for (int ti = 0; ti < thetaDiv; ti++)
            {
                int a = index0 + (2 * ti);
                this.AddTriangle(a, a + 2, a + 1);
                this.AddTriangle(a + 1, a + 2, a + 3);
            }

            this.AddDisc(p1, -axis, u, v, r1, thetaDiv);
            this.AddDisc(p2, axis, u, v, r2, thetaDiv);
        }

        private void AddDisc(Point3D center, Vector3D normal, Vector3D u, Vector3D v, double radius, int thetaDiv)
        {
            if (radius <= 0)
            {
                return;
            }

            int c = this.positions.Count;
            this.AddVertex(center, normal, new Point(0.5, 0.5));
            for (int ti = 0; ti <= thetaDiv; ti++)
            {
                double theta = 2 * Math.PI * ti / thetaDiv;
                this.AddVertex(center + (radius * ((Math.Cos(theta) * u) + (Math.Sin(theta) * v))), normal, new Point(0.5 + (0.5 * Math.Cos(theta)), 0.5 + (0.5 * Math.Sin(theta))));
            }

            bool front = Vector3D.DotProduct(Vector3D.CrossProduct(u, v), normal) > 0;
            for (int ti = 0; ti < thetaDiv; ti++)
            {
                if (front)
                {
                    this.AddTriangle(c, c + 1 + ti, c + 2 + ti);
                }
                else
                {
                    this.AddTriangle(c, c + 2 + ti, c + 1 + ti);
                }
            }
        }

        private void AddGridIndices(int index0, int rows, int columns)
        {
            for (int i = 0; i + 1 < rows; i++)
            {
                for (int j = 0; j + 1 < columns; j++)
                {
                    int a = index0 + (i * columns) + j;
                    int b = a + columns;
                    this.AddTriangle(a, b, a + 1);
                    this.AddTriangle(a + 1, b, b + 1);
                }
            }
        }

        private static Vector3D GridNormal(Point3D[,] p, int i, int j)
        {
            int rows = p.GetLength(0), columns = p.GetLength(1);
            var di = p[Math.Min(i + 1, rows - 1), j] - p[Math.Max(i - 1, 0), j];
            var dj = p[i, Math.Min(j + 1, columns - 1)] - p[i, Math.Max(j - 1, 0)];
            var n = Vector3D.CrossProduct(di, dj);
            if (n.LengthSquared > 0)
            {
                n.Normalize();
            }

            return n;
        }

        private void AddVertex(Point3D position, Vector3D normal, Point textureCoordinate)
        {
            this.positions.Add(position);
            this.normals?.Add(normal);
            this.textureCoordinates?.Add(textureCoordinate);
        }

        private void AddTriangle(int a, int b, int c)
        {
            this.triangleIndices.Add(a);
            this.triangleIndices.Add(b);
            this.triangleIndices.Add(c);
        }
    }
}
