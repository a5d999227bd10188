/*
 * Puts an image into a movie frame of the writer's size as 24-bit BGR: fitted whole (FitAll, the rest
 * of the frame black), fitted to fill the frame and cropped (FitAndCrop), stretched to the frame
 * (FitAndStretch) or at its own size, cropped (Crop); centred in each case. The scale multiplies the
 * fitted size (1.0 keeps it); highQuality picks the high-quality bitmap scaling over the linear one.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Zenlelio.Micro.Interfaces;

    /// <summary>
    /// Scales images into movie frames.
    /// </summary>
    internal static class BitmapSourceScaler
    {
        public static BitmapSource GetBitmapSourceForMovieFrameBGR24(MovieResizeMode resizeMode, int width, int height, double scale, bool highQuality, BitmapSource source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentOutOfRangeException(width <= 0 ? "width" : "height");
            }

            double factorX = (double)width / source.PixelWidth;
            double factorY = (double)height / source.PixelHeight;
            double imageWidth, imageHeight;
            switch (resizeMode)
            {
                case MovieResizeMode.FitAll:
                    imageWidth = source.PixelWidth * Math.Min(factorX, factorY);
                    imageHeight = source.PixelHeight * Math.Min(factorX, factorY);
                    break;
                case MovieResizeMode.FitAndCrop:
                    imageWidth = source.PixelWidth * Math.Max(factorX, factorY);
                    imageHeight = source.PixelHeight * Math.Max(factorX, factorY);
                    break;
                case MovieResizeMode.FitAndStretch:
                    imageWidth = width;
                    imageHeight = height;
                    break;
                default:
                    imageWidth = source.PixelWidth;
                    imageHeight = source.PixelHeight;
                    break;
            }

            imageWidth *= scale;
            imageHeight *= scale;

            // At 96 dpi one unit of the drawing is one pixel of the frame.
            DrawingVisual visual = new DrawingVisual();
            RenderOptions.SetBitmapScalingMode(visual, highQuality ? BitmapScalingMode.HighQuality : BitmapScalingMode.Linear);
            using (DrawingContext context = visual.RenderOpen())
            {
                context.DrawRectangle(Brushes.Black, null, new Rect(0, 0, width, height));
                context.DrawImage(source, new Rect((width - imageWidth) / 2, (height - imageHeight) / 2, imageWidth, imageHeight));
            }

            RenderTargetBitmap frame = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            frame.Render(visual);
            FormatConvertedBitmap result = new FormatConvertedBitmap(frame, PixelFormats.Bgr24, null, 0);
            result.Freeze();
            return result;
        }
    }
}
