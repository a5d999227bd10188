/*
 * Declares user32 functions for monitors: enumerating them, finding the one that holds a window,
 * rectangle or point, reading its bounds and work area, getting screen device contexts and reading
 * system metrics. MONITORINFO uses the RECT declared in another part of this class.
 */
using System;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Win32
{
    /// <summary>
    /// The user32 monitor, device context and system metrics functions that MonitorInformation calls.
    /// </summary>
    public static partial class NativeMethods
    {
        /// <summary>
        /// GetSystemMetrics indexes: primary screen width, primary screen height and number of
        /// display monitors.
        /// </summary>
        public const int SM_CXSCREEN = 0;

        public const int SM_CYSCREEN = 1;

        public const int SM_CMONITORS = 80;

        /// <summary>
        /// Bit in MONITORINFO.dwFlags that marks the primary monitor.
        /// </summary>
        public const int MONITORINFOF_PRIMARY = 0x00000001;

        /// <summary>
        /// Called once per monitor; returning false stops the enumeration. The delegate must stay
        /// referenced for the whole EnumDisplayMonitors call.
        /// </summary>
        public delegate bool MonitorEnumProc(IntPtr monitor, IntPtr hdc, IntPtr lprcMonitor, IntPtr lparam);

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;

            public POINT(int x, int y)
            {
                this.X = x;
                this.Y = y;
            }
        }

        /// <summary>
        /// Passed as a class, so GetMonitorInfo fills the instance in place; cbSize is set here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class MONITORINFO
        {
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor;
            /// <summary>
            /// The monitor area minus taskbars and docked toolbars.
            /// </summary>
            public RECT rcWork;
            public int dwFlags;
        }

        /// <summary>
        /// dwFlags chooses what is returned when no monitor matches: null, the primary or the
        /// nearest.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, int dwFlags);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromRect(ref RECT lprc, uint dwFlags);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromPoint(POINT pt, int dwFlags);

        /// <summary>
        /// MONITORINFO holds no strings, so the A or W variant chosen by Auto gives the same
        /// result.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, [In, Out] MONITORINFO lpmi);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumProc lpfnEnum, IntPtr dwData);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(int nIndex);
    }
}
