/*
 * Declares the user32, gdi32, kernel32, shell32 and secur32 entry points, constants and
 * sequential-layout structures for window showing, flashing, dragging, non-client painting, memory
 * status, shell launching and user names. The structures keep native field order so they can be
 * passed by `ref` or as `[In, Out]` classes. Structures that carry a size field
 * (FLASHWINFO.cbSize, WINDOWPLACEMENT.length) must have it filled before the call; MEMORYSTATUS
 * fills its own.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Zenlelio.Micro.Win32
{
    /// <summary>
    /// Declarations of the user32, gdi32, kernel32, shell32 and secur32 functions, messages and
    /// structures that the application framework and its windows call.
    /// </summary>
    public static class API
    {
        public const int WM_NCPAINT = 0x0085;
        public const int WM_GETMINMAXINFO = 0x0024;
        /// <summary>
        /// With ReleaseCapture and SendMessage, these two values let a window start a move as if
        /// its caption had been pressed.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0x00A1;
        public const int HT_CAPTION = 0x2;
        /// <summary>
        /// ExtTextOut then fills the clipping rectangle with the colour set by SetBkColor, so text
        /// can be drawn over a cleared background.
        /// </summary>
        public const uint ETO_OPAQUE = 0x0002;
        /// <summary>
        /// Same value as SW.RESTORE, for ShowWindow's int parameter without a cast.
        /// </summary>
        public const int SW_RESTORE = 9;
        public const uint FLASHW_ALL = 3;

        /// <summary>
        /// ShowWindow commands; WINDOWPLACEMENT.showCmd takes them typed.
        /// </summary>
        public enum SW
        {
            HIDE = 0,
            SHOWNORMAL = 1,
            SHOWMINIMIZED = 2,
            SHOWMAXIMIZED = 3,
            SHOWNOACTIVATE = 4,
            SHOW = 5,
            MINIMIZE = 6,
            SHOWMINNOACTIVE = 7,
            SHOWNA = 8,
            RESTORE = 9,
            SHOWDEFAULT = 10
        }

        /// <summary>
        /// A different type from NativeMethods.POINT (fields X, Y), so values must be copied field
        /// by field between them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public RECT(int left, int top, int right, int bottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }
        }

        /// <summary>
        /// Filled by the system through the lParam of WM_GETMINMAXINFO; ptReserved is unused.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        /// <summary>
        /// length must be set to Marshal.SizeOf of this struct before SetWindowPlacement.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public SW showCmd;
            public POINT ptMinPosition;
            public POINT ptMaxPosition;
            public RECT normalPosition;
        }

        /// <summary>
        /// cbSize must hold the marshalled size; a dwTimeout of 0 uses the cursor blink rate.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        /// <summary>
        /// Filled by GlobalMemoryStatus; a class, so that it is passed by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class MEMORYSTATUS
        {
            public uint dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUS));
            public uint dwMemoryLoad;
            public uint dwTotalPhys;
            public uint dwAvailPhys;
            public uint dwTotalPageFile;
            public uint dwAvailPageFile;
            public uint dwTotalVirtual;
            public uint dwAvailVirtual;
        }

        [DllImport("user32.dll")]
        public static extern bool AllowSetForegroundWindow(int dwProcessId);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        /// <summary>
        /// The DC covers the whole window, non-client area included, and must be returned with
        /// ReleaseDC for the same hWnd.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern uint GetGuiResources(IntPtr hProcess, uint uiFlags);

        /// <summary>
        /// crColor is a COLORREF (0x00BBGGRR); the previous colour is returned.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int SetBkColor(IntPtr hdc, int crColor);

        /// <summary>
        /// cbCount is the number of characters in lpString, and lpDx may be null for default
        /// spacing.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        public static extern bool ExtTextOut(IntPtr hdc, int X, int Y, uint fuOptions, ref RECT lprc, string lpString, uint cbCount, int[] lpDx);

        [DllImport("kernel32.dll")]
        public static extern void GlobalMemoryStatus([In, Out] MEMORYSTATUS lpBuffer);

        /// <summary>
        /// A return value greater than 32 means success.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        /// <summary>
        /// userNameSize counts characters in and out; when the buffer is too small the call fails
        /// and the size holds what is needed.
        /// </summary>
        [DllImport("secur32.dll", CharSet = CharSet.Unicode)]
        public static extern bool GetUserNameEx(int nameFormat, StringBuilder userName, ref int userNameSize);
    }
}
