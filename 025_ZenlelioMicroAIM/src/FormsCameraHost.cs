/*
 * Hosts a native camera-image window inside WPF. In BuildWindowCore, the shared camera COM object
 * creates a child window under the host's parent HWND. A size change moves that window to fill the
 * host and shows the image again, and DestroyWindowCore hides the image rather than destroying the
 * window.
 */
using System;
using System.Runtime.InteropServices;
using AimViewerGuiServer40;

namespace Zenlelio.Micro.AIM
{
    public class FormsCameraHost : System.Windows.Interop.HwndHost
    {
        /// <summary>
        /// Handle returned by the camera's CreateChildWindow; it stays 0 until BuildWindowCore
        /// runs.
        /// </summary>
        private long m_hWnd = 0;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        public FormsCameraHost()
        {
            SizeChanged += new System.Windows.SizeChangedEventHandler(FormsCameraHost_SizeChanged);

            if (Camera == null)
            {
                Camera = new FcsCameraClass();
            }
        }

        void FormsCameraHost_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
           MoveWindow((IntPtr)m_hWnd, 0,0, (int)e.NewSize.Width, (int)e.NewSize.Height, true);

           if (Camera != null)
           {
               Camera.ShowCameraImage(true);
           }
        }

        protected override System.Runtime.InteropServices.HandleRef BuildWindowCore(System.Runtime.InteropServices.HandleRef hwndParent)
        {
            if (Camera == null)
            {
                Camera = new FcsCameraClass();
            }

            if(Camera != null)
            {                
                m_hWnd = (long)(IntPtr)Camera.CreateChildWindow(hwndParent.Handle.ToInt32());
            }
            
            return new HandleRef(this, (IntPtr)m_hWnd);
        }

        protected override void DestroyWindowCore(System.Runtime.InteropServices.HandleRef hwndParent)
        {
            if (Camera == null)
            {
                Camera = new FcsCameraClass();
            }

            if (Camera != null)
            {
                Camera.ShowCameraImage(false);
            }
        }

        /// <summary>
        /// Static, so every host instance shares one camera object, created on first need by the
        /// constructor or by either window-core override.
        /// </summary>
        private static AimViewerGuiServer40.IAimFcsCamera Camera = null;
    }
}
