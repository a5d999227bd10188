// Stand-in for CameraController of HelixToolkit.Wpf (package not served): reads and sets the position and directions of a viewport's camera, and zooms it.
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class CameraController
    {
        private readonly Viewport3D viewport;

        public CameraController(Viewport3D viewport)
        {
            this.viewport = viewport;
        }

        public ProjectionCamera Camera
        {
            get { return this.viewport.Camera as ProjectionCamera; }
        }

        public Point3D CameraPosition
        {
            get { return this.Camera.Position; }
            set { this.Camera.Position = value; }
        }

        public Vector3D CameraLookDirection
        {
            get { return this.Camera.LookDirection; }
            set { this.Camera.LookDirection = value; }
        }

        public Vector3D CameraUpDirection
        {
            get { return this.Camera.UpDirection; }
            set { this.Camera.UpDirection = value; }
        }

        /// <summary>
        /// Zooms about the point the camera looks at: the distance to it grows by the factor 1 + <paramref name="delta"/>
        /// (an orthographic camera's width likewise).
        /// </summary>
        public void Zoom(double delta)
        {
            var camera = this.Camera;
            if (camera == null)
            {
                return;
            }

            var target = camera.Position + camera.LookDirection;
            var look = camera.LookDirection * (1 + delta);
            camera.LookDirection = look;
            camera.Position = target - look;
            var orthographic = camera as OrthographicCamera;
            if (orthographic != null)
            {
                orthographic.Width *= 1 + delta;
            }
        }
    }
}
