namespace CyriTix
{
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Image documents made from WPF bitmaps (captured views and charts). Kept apart from
    /// ImageDocument so that the document type needs no WPF imaging types.
    /// </summary>
    public static class ImageDocumentBitmapExtensions
    {
        /// <summary>
        /// Makes <paramref name="document"/> a Bgr24 image of the size of <paramref name="source"/>
        /// holding its pixels (converted to Bgr24).
        /// </summary>
        public static void InitializeFromBitmapSource(this ImageDocument document, BitmapSource source)
        {
            BitmapSource bgr = source.Format == PixelFormats.Bgr24 ? source : new FormatConvertedBitmap(source, PixelFormats.Bgr24, null, 0);
            int width = bgr.PixelWidth;
            int height = bgr.PixelHeight;
            int stride = width * 3;
            byte[] pixels = new byte[stride * height];
            bgr.CopyPixels(pixels, stride, 0);

            document.Initialize(PixelType.Bgr24, width, height);
            ImageAccessor accessor = document.CreateAccessor();
            GCHandle handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                accessor.CopyPixelsFromBuffer(accessor.Bounds, Int32Rect.Empty, handle.AddrOfPinnedObject(), pixels.Length, stride,
                    PixelType.Bgr24, new Int32Rect(0, 0, width, height), Int32Rect.Empty, BoundsOrigin.Container);
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
