// Stand-in for HelixViewport3D of HelixToolkit.Wpf (package not served): a Viewport3D with a perspective camera, its children, camera controller, mouse gestures and zoom to extents.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    [ContentProperty("Children")]
    public class HelixViewport3D : ContentControl
    {
        public static readonly RoutedEvent CameraChangedEvent = EventManager.RegisterRoutedEvent(
            "CameraChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HelixViewport3D));

        private readonly Viewport3D viewport;

        public HelixViewport3D()
        {
            this.viewport = new Viewport3D
            {
                Camera = new PerspectiveCamera(new Point3D(0, -10, 10), new Vector3D(0, 10, -10), new Vector3D(0, 0, 1), 45)
            };
            this.Content = this.viewport;
            this.CameraController = new CameraController(this.viewport);
            // In HelixToolkit these gestures drive camera rotation and panning; this stub only
            // stores them and handles no mouse input, so the mouse does not move the camera.
            this.RotateGesture = new MouseGesture(MouseAction.RightClick);
            this.PanGesture2 = new MouseGesture(MouseAction.MiddleClick);
            this.Children.Add(new DefaultLights());
        }

        public event RoutedEventHandler CameraChanged
        {
            add { this.AddHandler(CameraChangedEvent, value); }
            remove { this.RemoveHandler(CameraChangedEvent, value); }
        }

        public Viewport3D Viewport
        {
            get { return this.viewport; }
        }

        public Visual3DCollection Children
        {
            get { return this.viewport.Children; }
        }

        public ProjectionCamera Camera
        {
            get { return this.viewport.Camera as ProjectionCamera; }
        }

        public CameraController CameraController { get; private set; }

        public MouseGesture RotateGesture { get; set; }

        public MouseGesture PanGesture2 { get; set; }

        /// <summary>
        /// Moves the camera back along its look direction until the bounds of all children fit its view, and raises CameraChanged.
        /// </summary>
        public void ZoomExtents()
        {
            var camera = this.Camera;
            var bounds = Rect3D.Empty;
            // HelixToolkit measures every visual in the viewport; this stub unions only
            // ModelVisual3D children and their descendants, so other top-level Visual3D types do
            // not affect the fit.
            foreach (var child in this.viewport.Children)
            {
                var model = child as ModelVisual3D;
                if (model != null)
                {
                    bounds.Union(VisualTreeHelper.GetDescendantBounds(model));
                }
            }

            if (camera == null || bounds.IsEmpty)
            {
                return;
            }

            var center = new Point3D(bounds.X + (bounds.SizeX / 2), bounds.Y + (bounds.SizeY / 2), bounds.Z + (bounds.SizeZ / 2));
            double radius = Math.Max(new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ).Length / 2, 1e-6);
            var look = camera.LookDirection;
            look.Normalize();
            var perspective = camera as PerspectiveCamera;
            double distance = perspective != null ? radius / Math.Sin(perspective.FieldOfView * Math.PI / 360) : radius * 2;
            camera.LookDirection = look * distance;
            camera.Position = center - camera.LookDirection;
            var orthographic = camera as OrthographicCamera;
            if (orthographic != null)
            {
                orthographic.Width = radius * 2;
            }

            this.RaiseEvent(new RoutedEventArgs(CameraChangedEvent, this));
        }
    }
}
