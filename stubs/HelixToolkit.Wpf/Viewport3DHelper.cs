// Stand-in for Viewport3DHelper of HelixToolkit.Wpf (package not served): the ray under a 2D point of a Viewport3D, and the nearest model hit along it.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class Viewport3DHelper
    {
        /// <summary>
        /// Gets two points of the ray under <paramref name="pointIn"/> (near and far), in world coordinates;
        /// false when the viewport has no projection camera or no size.
        /// </summary>
        public static bool Point2DtoPoint3D(Viewport3D viewport, Point pointIn, out Point3D pointNear, out Point3D pointFar)
        {
            pointNear = new Point3D();
            pointFar = new Point3D();
            var camera = viewport?.Camera as ProjectionCamera;
            double w = viewport == null ? 0 : viewport.ActualWidth, h = viewport == null ? 0 : viewport.ActualHeight;
            if (camera == null || w <= 0 || h <= 0)
            {
                return false;
            }

            // Normalized device coordinates, y up.
            double x = (2 * pointIn.X / w) - 1;
            double y = 1 - (2 * pointIn.Y / h);
            var look = camera.LookDirection;
            look.Normalize();
            var right = Vector3D.CrossProduct(look, camera.UpDirection);
            right.Normalize();
            var up = Vector3D.CrossProduct(right, look);
            double aspect = h / w;

            var perspective = camera as PerspectiveCamera;
            if (perspective != null)
            {
                double halfWidth = Math.Tan(perspective.FieldOfView * Math.PI / 360);
                var direction = look + (x * halfWidth * right) + (y * halfWidth * aspect * up);
                pointNear = camera.Position + (direction * Math.Max(camera.NearPlaneDistance, 1e-6));
                pointFar = camera.Position + (direction * (double.IsInfinity(camera.FarPlaneDistance) ? 1e6 : camera.FarPlaneDistance));
            }
            else
            {
                var orthographic = camera as OrthographicCamera;
                if (orthographic == null)
                {
                    return false;
                }

                var origin = camera.Position + (x * orthographic.Width / 2 * right) + (y * orthographic.Width / 2 * aspect * up);
                pointNear = origin + (look * camera.NearPlaneDistance);
                pointFar = origin + (look * (double.IsInfinity(camera.FarPlaneDistance) ? 1e6 : camera.FarPlaneDistance));
            }

            if (camera.Transform != null && !camera.Transform.Value.IsIdentity)
            {
                pointNear = camera.Transform.Transform(pointNear);
                pointFar = camera.Transform.Transform(pointFar);
            }

            return true;
        }

        /// <summary>
        /// Finds the nearest mesh under <paramref name="position"/>: its point, the normal of the triangle hit, and the visual hit.
        /// </summary>
        public static bool FindNearest(Viewport3D viewport, Point position, out Point3D point, out Vector3D normal, out DependencyObject visual)
        {
            point = new Point3D();
            normal = new Vector3D();
            visual = null;
            var hit = VisualTreeHelper.HitTest(viewport, position) as RayMeshGeometry3DHitTestResult;
            if (hit == null)
            {
                return false;
            }

            point = hit.PointHit;
            visual = hit.VisualHit;
            var positions = hit.MeshHit.Positions;
            var p1 = positions[hit.VertexIndex1];
            normal = Vector3D.CrossProduct(positions[hit.VertexIndex2] - p1, positions[hit.VertexIndex3] - p1);
            if (normal.LengthSquared > 0)
            {
                normal.Normalize();
            }

            return true;
        }
    }
}
