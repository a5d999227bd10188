// Stand-in for the FCS camera object of the AIM image viewer GUI COM server (AimViewerGuiServer40, not here): a blank child
// window in place of the camera image, shown or hidden as asked.
using System;
using System.Windows.Forms;

namespace AimViewerGuiServer40
{
    public class FcsCameraClass : IAimFcsCamera
    {
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;

        private NativeWindow window;

        private bool imageShown;

        public int CreateChildWindow(int parentWindowHandle)
        {
            window = new NativeWindow();
            CreateParams cp = new CreateParams();
            cp.Parent = new IntPtr(parentWindowHandle);
            cp.Style = WS_CHILD | WS_VISIBLE;
            window.CreateHandle(cp);
            imageShown = true;
            return window.Handle.ToInt32();
        }

        public void ShowCameraImage(bool show)
        {
            imageShown = show;
        }
    }
}
