/*
 * Turns mouse input on a Viewport3D into one camera transform made of a translation, a scale and a
 * rotation. A transparent Border among the decorator's pre-viewport children gives the area a
 * hit-testable background. The first button press reads the perspective camera's directions to set
 * the two rotation axes, and every press starts mouse capture. While the mouse is captured with
 * the left button down, a drag rotates the view when the data context's measure mode is None and
 * pans it when the mode is Cross; the wheel zooms at any time. Drag angles accumulate in
 * horizontalRot and verticalRot, and their product becomes the single rotation the camera sees,
 * the same composition RotateXAxis and RotateZAxis use.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace CyriTix.Controls
{
    /// <summary>
    /// Provides rotation for your Viewport3D using the trackball concept.
    /// </summary>
    public class TwoAxisTrackballDecorator : Viewport3DDecorator
    {
        #region Fields
        // The point where the mouse button was clicked down on the 2d view port
        private Point3D previousPosition3D;
        // The 2D position where the mouse button was clicked down on the 2d view port
        private Point previousPosition2D;
        // Whether previousPosition3D has been taken for the current drag
        private bool panStarted;
        // initial camera position
        Vector3D? initialCamPos = null;

        /// <summary>
        /// Starting rotation axes; OnMouseDown replaces hAxis with -Z and vAxis with the camera's
        /// right vector once a perspective camera is found.
        /// </summary>
        Vector3D hAxis = new Vector3D(1, 0 , 0); 
        Vector3D uAxis = new Vector3D(0 , 1 , 0); 
        Vector3D vAxis = new Vector3D(0 , 0 , 1);

        /// <summary>
        /// Accumulated horizontal and vertical drag angles in degrees. Track adds each mouse step
        /// to these, so they must match horizontalRot and verticalRot after every change.
        /// </summary>
        double prevAngleY = 0.0, prevAngleX = 0.0;

        // translate transform for panning
        private Transform3DGroup transform;
        private TranslateTransform3D translate;
        private ScaleTransform3D scale;
        private AxisAngleRotation3D rotation;

        /// <summary>
        /// Per-axis rotations that are never attached to the camera directly; they are multiplied
        /// together into rotation.
        /// </summary>
        private AxisAngleRotation3D horizontalRot;
        private AxisAngleRotation3D verticalRot;

        private Border eventSource;

        #endregion

        #region Constructors
        /// <summary>
        /// Group order matters: WPF applies Transform3DGroup children first to last, so the camera
        /// is translated, then scaled about the origin, then rotated about the origin.
        /// </summary>
        public TwoAxisTrackballDecorator()
        {
            previousPosition3D = new Point3D();

            this.translate = new TranslateTransform3D();
            this.scale = new ScaleTransform3D();
            this.rotation = new AxisAngleRotation3D();

            this.horizontalRot = new AxisAngleRotation3D();
            this.verticalRot = new AxisAngleRotation3D();

            this.transform = new Transform3DGroup();
            this.transform.Children.Add(translate);
            this.transform.Children.Add(scale);
            this.transform.Children.Add(new RotateTransform3D(this.rotation));

            this.eventSource = new Border();
            this.eventSource.Background = Brushes.Transparent;

            // A Transparent background, rather than none, makes the Border hit-testable, so mouse
            // events reach the decorator over empty parts of the scene.
            this.PreViewportChildren.Add(this.eventSource);
        }
        #endregion

        #region Properties

        /// <summary>
        /// The same group instance that ApplyCameraTransform assigns to the camera.
        /// </summary>
        public Transform3D Transform
        {
            get { return transform; }
        }

        public ScaleTransform3D ScaleTransform
        {
            get { return this.scale; }
            set
            {
                if (scale != value)
                {
                    transform.Children[transform.Children.IndexOf(scale)] = value;
                    scale = value;
                    ApplyCameraTransform();
                }
            }
        }

        public AxisAngleRotation3D Rotation 
        {
            get { return this.rotation; } 
            set 
            {
                if (rotation != value)
                {
                    rotation = value;
                    ((RotateTransform3D)transform.Children[2]).Rotation = value;

                    ApplyCameraTransform();
                }
            }
        }
               
        #endregion

        #region Methods
        /// <summary>
        /// Returns zoom and rotation to identity and clears the angle memory so the next drag
        /// starts from zero. horizontalRot and verticalRot are returned to zero as well.
        /// </summary>
        public void ResetCamera()
        {
            prevAngleX = 0;
            prevAngleY = 0;

            previousPosition2D = new Point(0, 0);

            scale.ScaleX = 1;
            scale.ScaleY = 1;
            scale.ScaleZ = 1;

            rotation.Axis = new Vector3D(0, 1, 0);
            rotation.Angle = 0;

            horizontalRot.Angle = 0;
            verticalRot.Angle = 0;

            ApplyCameraTransform();
        }

        /// <summary>
        /// Sets the horizontal angle absolutely, in degrees, then rebuilds rotation as horizontal ×
        /// vertical while keeping the current vertical angle. Updating prevAngleX makes a later
        /// drag continue from this angle instead of jumping back.
        /// </summary>
        public void RotateXAxis(double angle)
        {
            var modAngle = angle;
            
            this.horizontalRot.Angle = modAngle;
            
            var q = new Quaternion(this.horizontalRot.Axis, this.horizontalRot.Angle);
            q *= new Quaternion(this.verticalRot.Axis, this.verticalRot.Angle);
            
            rotation.Axis = q.Axis;
            rotation.Angle = q.Angle;

            prevAngleX = this.horizontalRot.Angle;

            ApplyCameraTransform();
        }

        /// <summary>
        /// Vertical counterpart of RotateXAxis with the same clamp as Track, so -80 becomes -50 and
        /// 120 becomes 100.
        /// </summary>
        public void RotateZAxis(double angle)
        {
            var modAngle = angle;
            //modified as it is decided to not completely flip the chamber
            if (modAngle < -50)
            {
                modAngle = -50;
            }
            if (modAngle >= 100)
            {
                modAngle = 100;
            }
            
            this.verticalRot.Angle = modAngle;
            
            var q = new Quaternion(this.horizontalRot.Axis, this.horizontalRot.Angle);
            q *= new Quaternion(this.verticalRot.Axis, this.verticalRot.Angle);

            rotation.Axis = q.Axis;
            rotation.Angle = q.Angle;

            prevAngleY = this.verticalRot.Angle;

            ApplyCameraTransform();    
        }

        /// <summary>
        /// Raises the MouseDown event.
        /// </summary>
        /// <param name="e">Event argument of the captured event.</param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // The axis setup runs once, on the first press that finds a PerspectiveCamera, and a
            // non-null initialCamPos marks it as done. With any other camera type the axes keep
            // their constructed defaults, and the setup is tried again on the next press.
            base.OnMouseDown(e);

            if (initialCamPos == null)
            {
                if (Viewport3D.Camera != null)
                {
                    var cam = Viewport3D.Camera as PerspectiveCamera;
                    if (cam != null)
                    {
                        initialCamPos = new Vector3D(cam.Position.X, cam.Position.Y, cam.Position.Z);
                        hAxis = new Vector3D(0, 0, -1);
                        // The cross product of look and up gives the camera's right-hand vector,
                        // and normalizing makes it a unit axis; for example, look (0,0,-1) and up
                        // (0,1,0) give (1,0,0).
                        vAxis = Vector3D.CrossProduct(cam.LookDirection, cam.UpDirection);
                        vAxis.Normalize();

                        horizontalRot.Axis = hAxis;
                        verticalRot.Axis = vAxis;
                    }
                }
            }

            // Storing the press point means the first move's delta is measured from here, not from
            // where the previous drag ended.
            previousPosition2D = e.GetPosition(this);
            panStarted = false;

            // Capture is taken only when nothing else holds it, so a capture owned by another
            // element is left alone.
            if (Mouse.Captured == null)
            {
                Mouse.Capture(this, CaptureMode.Element);
            }
        }

        /// <summary>
        /// Raises the MouseUp event.
        /// </summary>
        /// <param name="e">Event argument of the captured event.</param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (IsMouseCaptured)
            {
                Mouse.Capture(this, CaptureMode.None);
            }
        }

        /// <summary>
        /// Raises the MouseMove event.
        /// </summary>
        /// <param name="e">Event argument of the captured event.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Without the expected view model the handler returns before base.OnMouseMove, so
            // neither rotation nor panning happens.
            var vm = DataContext as CyriTix.ViewModels.TopoViewModel;
            if (vm == null) return ;

            base.OnMouseMove(e);

            if (IsMouseCaptured)
            {
                var currentPosition = e.GetPosition(this);
                // A move event with no change in position is ignored, which also avoids a
                // zero-length step in Move.
                if (currentPosition == previousPosition2D) return;

                // A left drag pans in Cross mode and rotates in None mode; any other mode or
                // button changes only previousPosition2D and the angle sync below.
                if (e.LeftButton == MouseButtonState.Pressed && vm.SelectedMeasureMode == ViewModels.TopoMeasureMode.Cross)
                {                       
                    Move(currentPosition);
                }
                else if (e.LeftButton == MouseButtonState.Pressed && vm.SelectedMeasureMode == ViewModels.TopoMeasureMode.None)
                {
                    Track(currentPosition);
                }                
                            
                previousPosition2D = currentPosition;

                // The accumulated angles are re-synced from the rotations so the next Track step
                // adds to the clamped value, not the unclamped sum.
                prevAngleX = this.horizontalRot.Angle;
                prevAngleY = this.verticalRot.Angle;
                ApplyCameraTransform();
            }
        }

        /// <summary>
        /// Raises the MouseWheel event.
        /// </summary>
        /// <param name="e">Event argument of the captured event.</param>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            // Wheel-forward gives a positive Delta, which is negated here so the scale shrinks.
            Zoom(-e.Delta);
            ApplyCameraTransform();

            e.Handled = true;
        }

        /// <summary>
        /// apply the transform with the camera of the view port
        /// </summary>
        private void ApplyCameraTransform()
        {
            Viewport3D vp3d = Viewport3D;
            if (vp3d != null && vp3d.Camera != null)
            {
                // A frozen camera cannot take a new Transform, so it is replaced by a mutable
                // clone, and from then on the viewport holds the clone.
                if (vp3d.Camera.IsFrozen)
                {
                    vp3d.Camera = vp3d.Camera.Clone();
                }

                // The group is assigned once by reference; later changes to its children reach the
                // camera without assigning it again.
                if (vp3d.Camera.Transform != transform)
                {
                    vp3d.Camera.Transform = this.transform;
                }
            }
        }

        /// <summary>
        /// Converts pixel movement to degrees relative to the control size: a full-width drag adds
        /// 180° horizontally and a full-height drag 80° vertically. Example: on an 800×400 control,
        /// moving 200 px right and 100 px down adds 45° to the horizontal angle and subtracts 20°
        /// from the vertical one.
        /// </summary>
        private void Track(Point currentPosition)
        {           
            double angleX = (currentPosition.X - previousPosition2D.X) * 180.0 / this.ActualWidth;
            double angleY = (currentPosition.Y - previousPosition2D.Y) * 80.0 / this.ActualHeight;

            double prevX = this.prevAngleX + angleX;
            double prevY = this.prevAngleY - angleY;
            //modified as it is decided to not completely flip the chamber
            if (prevY < -50)
            {
                prevY = -50;
            }
            if (prevY >= 100)
            {
                prevY = 100;
            }
         
            // Only the vertical angle is limited, to -50..100; the horizontal angle is not
            // limited.
            this.horizontalRot.Angle = prevX;
            this.verticalRot.Angle = prevY;

            // The quaternions take their angles in degrees. The product applies the vertical
            // rotation first and the horizontal second, and the result is written back as one axis
            // and one angle.
            var q = new Quaternion(this.horizontalRot.Axis, this.horizontalRot.Angle);
            q *= new Quaternion(verticalRot.Axis, verticalRot.Angle);

            rotation.Axis = q.Axis;
            rotation.Angle = q.Angle;
        }

        /// <summary>
        /// Pans by intersecting the cursor's ray with a plane through p2 whose normal is the look
        /// direction. p2 is the model point under the cursor if there is one, otherwise the point
        /// one look vector ahead of the camera.
        /// </summary>
        private void Move(Point currentPosition)
        {
            Point3D p0 = new Point3D(), p1 = new Point3D();
            // p0 and p1 are two points on the ray under the cursor; if no ray can be formed, the
            // pan is skipped.
            var r = Viewport3DHelper.Point2DtoPoint3D(Viewport3D, currentPosition, out p0, out p1);
            if (!r)
            {
                return;
            }
            var cam = Viewport3D.Camera as ProjectionCamera;

            Vector3D look = cam.LookDirection;
            Point3D p2 = cam.Position + cam.LookDirection;
            Point3D hitPoint;
            Vector3D hitNormal;
            DependencyObject hitModel;
            if (Viewport3DHelper.FindNearest(Viewport3D, currentPosition, out hitPoint, out hitNormal, out hitModel))
            {
                p2 = hitPoint;
            }

            Point3D p = p0;
            Vector3D u = p1 - p0;

            // Ray-plane intersection: t solves look·(p + t·u - p2) = 0, so p3 lies on the plane.
            double det = Vector3D.DotProduct(look, u);
            double t = Vector3D.DotProduct(look, p2 - p) / det;
            var p3 = p + t * u;
            if (!panStarted)
            {
                this.previousPosition3D = p3;
                panStarted = true;
                return;
            }
            // The offsets are set to the difference between the previous and current intersection
            // points. previousPosition3D is taken at the first step of each drag and updated after each step.
            var diff = this.previousPosition3D - p3;
            this.translate.OffsetX = diff.X;
            this.translate.OffsetY = diff.Y;
            this.translate.OffsetZ = diff.Z;

            this.previousPosition3D = p3;
        }

        private void Zoom(double wheelDelta)
        {
            // The step is exponential: a standard 120 notch forward passes -120 and gives s =
            // e^-0.12 ≈ 0.887, while a notch back gives ≈ 1.127, so one notch each way cancels
            // exactly.
            var s = Math.Exp(wheelDelta * 0.1 / 100.0);
            
            // All three axes share s, so the camera transform scales uniformly about the origin.
            this.scale.ScaleX *= s;
            this.scale.ScaleY *= s;
            this.scale.ScaleZ *= s;
        }
        #endregion
    }
}
