using System.Runtime.InteropServices;
using System.Windows;

namespace Zenlelio.Micro.Win32
{
    public static partial class NativeMethods
    {
        /// <summary>
        /// The Win32 RECT (left, top, right, bottom in pixels) that the camera drivers pass to
        /// their native APIs as frame and that the black and shading references take as Int32Rect.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public RECT(int left, int top, int right, int bottom)
            {
                this.Left = left;
                this.Top = top;
                this.Right = right;
                this.Bottom = bottom;
            }

            public int Width
            {
                get { return this.Right - this.Left; }
            }

            public int Height
            {
                get { return this.Bottom - this.Top; }
            }

            /// <summary>
            /// The rectangle's pixels; fractional edges are truncated.
            /// </summary>
            public static RECT FromRect(Rect rect)
            {
                return new RECT((int)rect.Left, (int)rect.Top, (int)rect.Right, (int)rect.Bottom);
            }

            public Int32Rect Int32Rect()
            {
                return new Int32Rect(this.Left, this.Top, this.Width, this.Height);
            }

            public override string ToString()
            {
                return string.Format("{0},{1},{2},{3}", this.Left, this.Top, this.Right, this.Bottom);
            }
        }
    }
}
