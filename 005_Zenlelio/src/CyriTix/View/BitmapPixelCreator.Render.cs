using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Zenlelio.Micro.Utilities;

namespace CyriTix.View
{
    public static partial class BitmapPixelCreator
    {
        /// <summary>
        /// Renders bounds (relative to the accessor) at the given zoom with the display setting, as the
        /// viewer shows them, into Bgr24 pixels: rows of width * 3 bytes without padding, the rect at 0, 0.
        /// Returns null when nothing could be read.
        /// </summary>
        public static unsafe BitmapPixels CreateBitmapPixels(ImageAccessor imageAccessor, SubsetBounds bounds, DisplaySetting displaySetting, double zoom)
        {
            SubsetBounds effectiveBounds = bounds ?? new SubsetBounds(0, 0, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);
            if (zoom <= 0 || double.IsNaN(zoom))
            {
                zoom = 1;
            }

            int width = Math.Max(1, (int)(effectiveBounds.SizeX * zoom + 0.5));
            int height = Math.Max(1, (int)(effectiveBounds.SizeY * zoom + 0.5));
            int stride;
            byte[] pixels = BitmapHelper.RenderBgr24(imageAccessor, effectiveBounds, displaySetting, width, height, CancellationToken.None, out stride);
            if (pixels == null)
            {
                return null;
            }

            int rowLength = width * 3;
            var buffer = new ArrayAccessor(rowLength * height);
            byte* pointer = null;
            buffer.AcquirePointer(ref pointer);
            try
            {
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(pixels, y * stride, new IntPtr(pointer + (long)y * rowLength), rowLength);
                }
            }
            finally
            {
                buffer.ReleasePointer();
            }

            return new BitmapPixels(new Int32Rect(0, 0, width, height), PixelType.Bgr24, buffer, true);
        }
    }
}
