/*
 * Drag handle that reports mouse drags to an IResizable parent set through ConnectParent. Pressing
 * the left button captures the mouse, records the start point and calls StartResize. Each move
 * while pressed passes the offset from that start point, together with the handle's Position, to
 * Resize. Releasing calls EndResize.
 */
namespace Zenlelio.Micro.Controls {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;


    public partial class GripButton : ContentControl {
        private GripButtonPosition gripButtonPosition;
        private Point mouseStartPoint;
        private bool ResizeStarted = false;
        private IResizable ResizeParent;
        private bool InResize = false;

        public GripButton() {
            this.InitializeComponent();
        }

        public GripButtonPosition Position {
            get {
                return this.gripButtonPosition;
            }
            set {
                this.gripButtonPosition = value;
            }
        }

        public void ConnectParent(IResizable value) {
            this.ResizeParent = value;
        }

        private IResizable GetParent() {
            return this.ResizeParent;
        }

        void ControlMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            this.CaptureMouse();
            e.Handled = true;

            this.mouseStartPoint = e.GetPosition(this);
            ResizeStarted = true;
            if (GetParent() != null) GetParent().StartResize();
        }

        void ControlMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // The flag is copied before clearing so that EndResize fires only for a drag this
            // handle started.
            bool wasStarted = ResizeStarted;
            ResizeStarted = false;
            this.ReleaseMouseCapture();
            if (wasStarted && GetParent() != null) GetParent().EndResize();
        }

        void ControlMouseMove(object sender, MouseEventArgs e) {
            // Blocks moves that arrive while a Resize call is still running.
            if (InResize) return;

            if (sender != this) return;

            if (ResizeStarted) {
                // Both points are in the handle's own coordinates. Pressing at (5,5) and moving to
                // (25,2) passes an offset of (20,−3).
                Point mouseEndPoint = e.GetPosition(this);
                // calculate difference
                var diffX = mouseEndPoint.X - mouseStartPoint.X;
                var diffY = mouseEndPoint.Y - mouseStartPoint.Y;
                InResize = true;
                if (GetParent() != null) GetParent().Resize(new Point(diffX, diffY), this.gripButtonPosition);
                InResize = false;
            }
        }
    }
}
