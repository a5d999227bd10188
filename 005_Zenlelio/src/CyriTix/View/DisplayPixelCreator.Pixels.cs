using System;
using System.Threading;
using System.Windows;

namespace CyriTix.View
{
    public static partial class DisplayPixelCreator
    {
        /// <summary>
        /// Renders the whole accessor, scaled to the size of rect, with the display setting into a
        /// Bgra32 buffer (opaque) at rect's position; leaves the buffer as it is when cancelled or
        /// when nothing could be read.
        /// </summary>
        private static unsafe void UnsafeUpdatePixels(ImageAccessor imageAccessor, IntPtr buffer, int stride, Int32Rect rect, DisplaySetting displaySetting, CancellationToken cancellationToken)
        {
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }

            var bounds = new SubsetBounds(0, 0, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);
            int bgrStride;
            byte[] bgr = BitmapHelper.RenderBgr24(imageAccessor, bounds, displaySetting, rect.Width, rect.Height, cancellationToken, out bgrStride);
            if (bgr == null)
            {
                return;
            }

            for (int y = 0; y < rect.Height; y++)
            {
                byte* target = (byte*)buffer + (long)(rect.Y + y) * stride + rect.X * 4;
                int source = y * bgrStride;
                for (int x = 0; x < rect.Width; x++, target += 4, source += 3)
                {
                    target[0] = bgr[source];
                    target[1] = bgr[source + 1];
                    target[2] = bgr[source + 2];
                    target[3] = 255;
                }
            }
        }
    }
}
