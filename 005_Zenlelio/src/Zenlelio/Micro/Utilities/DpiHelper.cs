using System;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// The screen's resolution, read once from the desktop: device pixels per inch and device pixels
    /// per device-independent pixel (1/96 inch).
    /// </summary>
    public static class DpiHelper
    {
        private static double deviceDpiX;

        /// <summary>
        /// Horizontal device pixels per inch (96 at 100 % scaling).
        /// </summary>
        public static double DeviceDpiX
        {
            get
            {
                if (deviceDpiX == 0)
                {
                    using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                    {
                        deviceDpiX = graphics.DpiX;
                    }
                }
                return deviceDpiX;
            }
        }

        /// <summary>
        /// Device pixels per device-independent pixel (1.0 at 96 dpi).
        /// </summary>
        public static double PixelsPerDip
        {
            get { return DeviceDpiX / 96d; }
        }
    }
}
