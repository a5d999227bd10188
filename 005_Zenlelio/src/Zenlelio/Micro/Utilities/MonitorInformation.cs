using System;
using System.Collections;
using System.Windows;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Gathers information about the current monitor(s).
    /// </summary>
    public static class MonitorInformation
    {
        #region Public types

        /// <summary>
        /// Defines the default behavior if a display monitor can't be retrieved.
        /// </summary>
        public enum MonitorReturnDefaultToValue
        {
            /// <summary>
            /// With this flag,
            /// the Monitor*() function returns <see cref="IntPtr.Zero"/> if it fails.
            /// </summary>
            Null = 0,
            /// <summary>
            /// With this flag,
            /// the Monitor*() function returns a handle to the primary display monitor
            /// if the specified monitor or window doesn't "intersect" a display monitor.
            /// </summary>
            Primary = 1,
            /// <summary>
            /// With this flag,
            /// the Monitor*() function returns a handle to the display
            /// monitor that is nearest to the monitor or window if the
            /// specified monitor or window doesn't "intersect" a display monitor.
            /// </summary>
            Nearest = 2,
            // Names that callers of another version use
            ReturnDefaultToNearest = 3,
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Retrieves a handle to the display monitor that has the
        /// largest area of intersection with the bounding rectangle of a specified window.
        /// </summary>
        /// <param name="window">The window to test.</param>
        /// <param name="defaultToValue">Fall back action if the window doesn't intersect any monitor.</param>
        /// <returns>
        /// A handle to the display monitor that has the largest area of intersection
        /// with the bounding rectangle of a specified window. If the window does not intersect
        /// any display monitor, the return value depends on the value of
        /// <paramref name="defaultToValue"/>.
        /// </returns>
        public static nint MonitorFromWindow(Window window, MonitorReturnDefaultToValue defaultToValue = MonitorReturnDefaultToValue.Nearest)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(window);

            // Before the window has a handle, helper.Handle is zero, and the lookup falls back to
            // defaultToValue.
            return (nint)NativeMethods.MonitorFromWindow(helper.Handle, (int)defaultToValue);
        }

        /// <summary>
        /// Retrieves a handle to the display monitor that has the largest
        /// area of intersection with a specified rectangle.
        /// </summary>
        /// <param name="rect">
        /// A <see cref="Rect"/> structure that specifies the rectangle
        /// of interest in virtual-screen coordinates.
        /// </param>
        /// <param name="defaultToValue">Fall back action if the window doesn't intersect any monitor.</param>
        /// <returns>
        /// A handle to the display monitor that has the largest area of intersection
        /// with a specified rectangle. If the rectangle does not intersect
        /// any display monitor, the return value depends on the value of
        /// <paramref name="defaultToValue"/>.
        /// </returns>
        public static nint MonitorFromRect(Rect rect, MonitorReturnDefaultToValue defaultToValue = MonitorReturnDefaultToValue.Nearest)
        {
            // Coordinates are truncated to integers, so fractional edges are dropped.
            var nativeRect = new NativeMethods.RECT((int)rect.X,
                                             (int)rect.Y,
                                             (int)rect.Right,
                                             (int)rect.Bottom);
            return NativeMethods.MonitorFromRect(ref nativeRect, (uint)(int)defaultToValue);
        }

        /// <summary>
        /// Retrieves a handle to the display monitor
        /// that contains a specified point.
        /// </summary>
        /// <param name="point">
        /// A <see cref="Point"/> structure that specifies the point of interest in virtual-screen coordinates.
        /// </param>
        /// <param name="defaultToValue">Fall back action if the window doesn't intersect any monitor.</param>
        /// <returns>
        /// A handle to the display monitor that contains the specified point.
        /// If the point is not contained in any display monitor, the return value
        /// depends on the value of <paramref name="defaultToValue"/>.
        /// </returns>
        public static nint MonitorFromPoint(Point point, MonitorReturnDefaultToValue defaultToValue = MonitorReturnDefaultToValue.Nearest)
        {
            var nativePoint = new NativeMethods.POINT((int)point.X,
                                             (int)point.Y);
            return NativeMethods.MonitorFromPoint(nativePoint, (int)defaultToValue);
        }

        /// <summary>
        /// Retrieves information about a display monitor.
        /// </summary>
        /// <param name="monitor">A monitor handle.</param>
        /// <returns>
        /// The work area (the area not covered by the task bar or other
        /// application bars) for the specified monitor.
        /// </returns>
        public static Rect GetWorkingArea(nint monitor)
        {
            var info = new NativeMethods.MONITORINFO();
            // MONITORINFO is passed as a class instance, filled in place by the native call; its
            // return value is not checked, so an invalid handle leaves zeros.
            NativeMethods.GetMonitorInfo(monitor, info);

            // The work area excludes the task bar; width and height come from right minus left and
            // bottom minus top.
            return new Rect(info.rcWork.Left, info.rcWork.Top,
                            info.rcWork.Right - info.rcWork.Left,
                            info.rcWork.Bottom - info.rcWork.Top);
        }

        /// <summary>
        /// Retrieves information about a display monitor.
        /// </summary>
        /// <param name="monitor">A monitor handle.</param>
        /// <returns>
        /// The whole are for the specified monitor.
        /// </returns>
        public static Rect GetBounds(nint monitor)
        {
            var info = new NativeMethods.MONITORINFO();
            NativeMethods.GetMonitorInfo(monitor, info);
            return new Rect(info.rcMonitor.Left, info.rcMonitor.Top,
                            info.rcMonitor.Right - info.rcMonitor.Left,
                            info.rcMonitor.Bottom - info.rcMonitor.Top);
        }

        /// <summary>
        /// Determines whether a specified monitor is the primary monitor.
        /// </summary>
        /// <returns>
        /// Whether the specified monitor is the primary monitor.
        /// </returns>
        public static bool IsPrimaryMonitor(nint monitor)
        {
            var info = new NativeMethods.MONITORINFO();
            NativeMethods.GetMonitorInfo(monitor, info);
            return (info.dwFlags & NativeMethods.MONITORINFOF_PRIMARY) != 0;
        }

        /// <summary>Gets information about all the monitors.</summary>
        /// <returns>The monitors.</returns>
        public static nint[] AllMonitors()
        {
            var dc = new MonitorEnumCallback();
            // The delegate is held in a local so it stays alive for the whole native enumeration.
            var proc = new NativeMethods.MonitorEnumProc(dc.Callback);

            var hdc = NativeMethods.GetDC(IntPtr.Zero);

            try
            {
                NativeMethods.EnumDisplayMonitors(hdc, IntPtr.Zero, proc, IntPtr.Zero);
            }
            finally
            {
                // The screen DC is released even when enumeration throws.
                NativeMethods.ReleaseDC(IntPtr.Zero, hdc);
            }

            nint[] monitorArray = null;
            // Returns null rather than an empty array when no monitor is found, so callers must
            // check for null.
            if (dc.Monitors.Count > 0)
            {
                monitorArray = new nint[dc.Monitors.Count];
                dc.Monitors.CopyTo(monitorArray, 0);
            }

            return monitorArray;
        }

        /// <summary>Gets the primary monitor.</summary>
        /// <returns>The Monitor.</returns>
        public static nint GetPrimaryMonitor()
        {
            var monitorArray = MonitorInformation.AllMonitors();
            if (monitorArray != null)
            {
                for (var monitorIndex = 0; monitorIndex < monitorArray.Length; ++monitorIndex)
                {
                    if (MonitorInformation.IsPrimaryMonitor(monitorArray[monitorIndex]))
                    {
                        return monitorArray[monitorIndex];
                    }
                }
            }

            // Zero means no monitor was reported as primary.
            return IntPtr.Zero;
        }

        /// <summary>Gets the size of the primary monitor.</summary>
        /// <returns>The size of the primary monitor.</returns>
        public static Size PrimaryMonitorSize => new(
            NativeMethods.GetSystemMetrics(NativeMethods.SM_CXSCREEN),
            NativeMethods.GetSystemMetrics(NativeMethods.SM_CYSCREEN)
        );

        /// <summary>Gets a value indicating whether multi monitor support is available.</summary>
        /// <returns>True if multi monitor support is available.</returns>
        public static bool MultiMonitorSupport
        {
            get
            {
                var num = NativeMethods.GetSystemMetrics(NativeMethods.SM_CMONITORS);
                // Only reports more than one monitor attached, not any capability of the system.
                return num > 1;
            }
        }

        /// <summary>Gets the virtual screen.</summary>
        /// <returns>The virtual screen.</returns>
        public static Rect VirtualScreen => new(
            SystemParameters.VirtualScreenLeft,
            SystemParameters.VirtualScreenTop,
            SystemParameters.VirtualScreenWidth,
            SystemParameters.VirtualScreenHeight
        );

        #endregion

        #region class MonitorEnumCallback ***********************************

        /// <summary>The monitor enum callback.</summary>
        private class MonitorEnumCallback
        {
            /// <summary>The monitors.</summary>
            private ArrayList monitors;

            /// <summary>Initializes a new instance of the <see cref="MonitorEnumCallback"/> class.</summary>
            public MonitorEnumCallback()
            {
                monitors = [];
            }

            /// <summary>Gets the monitors.</summary>
            /// <returns>The monitors.</returns>
            public ArrayList Monitors => monitors;

            /// <summary>A callback.</summary>
            /// <param name="monitor">The monitor.</param>
            /// <param name="hdc">The hdc.</param>
            /// <param name="lprcMonitor">The lprc monitor.</param>
            /// <param name="lparam">The lparam.</param>
            /// <returns>The bool.</returns>
            public virtual bool Callback(nint monitor, nint hdc, nint lprcMonitor, nint lparam)
            {
                monitors.Add(monitor);
                // Returning true keeps the enumeration going so every monitor is collected.
                return true;
            }
        }

        #endregion
    }
}
