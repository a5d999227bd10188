/*
 * Turns an Image2d into a 32-bit ARGB System.Drawing Bitmap. GetBitmap can grow the image by its
 * border for the duration of the call, allocates the bitmap, brackets pixel access with
 * BeginAccess/EndAccess, and dispatches on the pixel type to small wrappers. Each wrapper only
 * fixes the channel count (1 gray, 3 BGR, 4 BGRA), a complex flag and an alpha flag for the shared
 * Convert routine. Convert reads every sample through raw row pointers, computes a min-to-max
 * stretch when the component type is Gray32Float, and writes clamped B, G, R bytes plus alpha into
 * the locked bitmap. A pixel type with no case in the switch leaves the new bitmap unwritten.
 */
namespace CyriTix.Primitives
{
    using System.Drawing;
    

    /// <summary>
    /// converts Image2d to System.Drawing.Bitmap
    /// </summary>
    public static partial class Image2dToBitmapConverter
    {
		/// <summary>
		/// gets Bitmap from Image2d
		/// </summary>
        public static Bitmap GetBitmap(Image2d image2d, bool includeBorder)
        {
            if (image2d == null)
            {
                // A null image yields a null bitmap instead of an exception.
                return null;
            }

            // The border is captured before inflating so that exactly the same border can be
            // removed again on every exit path.
            Image2dBorder originalBorder = image2d.Border;
            if (includeBorder)
            {
                // After inflating, Width and Height include the border, so the bitmap below is
                // sized to the bordered image.
                image2d.InflateSize(originalBorder);
            }

            Bitmap newBitmap;
            try
            {
                newBitmap = new Bitmap(image2d.Width, image2d.Height);
            }
            catch
            {
                // The finally block further down is not entered yet, so this catch must undo the
                // inflation itself before rethrowing the allocation failure.
                if (includeBorder)
                {
                    image2d.DeflateSize(originalBorder);
                }

                throw;
            }

            try
            {
                // BeginAccess sits inside the try so the finally always calls EndAccess and
                // deflates the image, even when conversion throws.
                image2d.BeginAccess();

                switch (image2d.PixelType)
                {
                    case PixelType.Gray8:
                        ConvertGray8(newBitmap, image2d);
                        break;

                    case PixelType.Gray32Float:
                        ConvertGray32Float(newBitmap, image2d);
                        break;

                    case PixelType.Bgr96Float:
                        ConvertBgr96Float(newBitmap, image2d);
                        break;

                    case PixelType.Gray64ComplexFloat:
                        ConvertGray64ComplexFloat(newBitmap, image2d);
                        break;

                    case PixelType.Bgr192ComplexFloat:
                        ConvertBgr192ComplexFloat(newBitmap, image2d);
                        break;

                    case PixelType.Gray16:
                        ConvertGray16(newBitmap, image2d);
                        break;

                    case PixelType.Bgr24:
                        ConvertBgr24(newBitmap, image2d);
                        break;

                    case PixelType.Bgr48:
                        ConvertBgr48(newBitmap, image2d);
                        break;

					case PixelType.Bgra32:
						ConvertBgra32(newBitmap, image2d);
						break;
				}

                // The finally block still runs before the caller receives the bitmap, so the image
                // is back to its original size by then.
                return newBitmap;
            }
            finally
            {
                image2d.EndAccess();

                if (includeBorder)
                {
                    image2d.DeflateSize(originalBorder);
                }
            }
        }

        /// <summary>
        /// Gray8, Gray16 and Gray32Float share the same arguments; the sample width is resolved
        /// inside Convert from the image's component type.
        /// </summary>
        private static void ConvertGray8(Bitmap bitmap, Image2d image2d) { Convert(bitmap, image2d, 1, false, false); }

        private static void ConvertGray16(Bitmap bitmap, Image2d image2d) { Convert(bitmap, image2d, 1, false, false); }

        private static void ConvertGray32Float(Bitmap bitmap, Image2d image2d) { Convert(bitmap, image2d, 1, false, false); }

        private static void ConvertGray64ComplexFloat(Bitmap bitmap, Image2d image2d) { Convert(bitmap, image2d, 1, true, false); }

        private static void ConvertBgr24(Bitmap bitmap, Image2d image2d) { Convert(bitmap, image2d, 3, false, false); }

        private static void ConvertBgr48(Bitmap bitmap, Image2d image2d) { Convert(bitmap, image2d, 3, false, false); }

        private static void ConvertBgr96Float(Bitmap bitmap, Image2d image2d) { Convert(bitmap, image2d, 3, false, false); }

        private static void ConvertBgr192ComplexFloat(Bitmap bitmap, Image2d image2d) { Convert(bitmap, image2d, 3, true, false); }

        private static void ConvertBgra32(Bitmap bitmap, Image2d image2d) { Convert(bitmap, image2d, 4, false, true); }

        /// <summary>
        /// Writes the image into the 32 bit ARGB bitmap. 8-bit values are taken as they are,
        /// 16-bit values by their high byte; float values are stretched from the image's minimum
        /// to its maximum; complex values give their magnitude.
        /// </summary>
        private static unsafe void Convert(Bitmap bitmap, Image2d image2d, int channels, bool complex, bool alpha)
        {
            Image2dData data = image2d.Data;
            PixelType componentType = PixelHelper.GetComponentPixelType(image2d.PixelType);
            int bytesPerPixel = data.GetBytesPerPixel();
            int width = data.width;
            int height = data.height;
            // Each entry of dataLines points at the first byte of one row, so rows are addressed
            // by index rather than by a fixed stride.
            byte** lines = (byte**)data.dataLines;
            // Reads channel c of pixel (x, y) as a double. Gray16 is divided by 257 so that 65535
            // maps to 255 and 257 to 1. Complex samples are interleaved re, im floats, so channel
            // c sits at 2c and 2c+1 and yields its magnitude, e.g. re 3 and im 4 give 5.
            System.Func<int, int, int, double> read = (x, y, c) =>
            {
                byte* p = lines[y] + x * bytesPerPixel;
                switch (componentType)
                {
                    case PixelType.Gray8:
                        return p[c];
                    case PixelType.Gray16:
                        return ((ushort*)p)[c] / 257.0;
                    default:
                        if (complex)
                        {
                            float re = ((float*)p)[2 * c];
                            float im = ((float*)p)[2 * c + 1];
                            return System.Math.Sqrt(re * re + im * im);
                        }
                        return ((float*)p)[c];
                }
            };

            // Offset 0 and scale 1 pass integer samples through unchanged.
            double offset = 0.0;
            double scale = 1.0;
            // The stretch uses one min and max over all channels together. Example: min 2, max 4
            // gives scale 127.5, so a sample of 3 becomes 127.5, which Math.Round takes to 128. A
            // flat image (max equal to min) gets scale 0 and turns black.
            if (componentType == PixelType.Gray32Float)
            {
                double min = double.MaxValue;
                double max = double.MinValue;
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        for (int c = 0; c < channels; c++)
                        {
                            double v = read(x, y, c);
                            min = System.Math.Min(min, v);
                            max = System.Math.Max(max, v);
                        }
                offset = min;
                scale = max > min ? 255.0 / (max - min) : 0.0;
            }

            // The locked rectangle covers the whole image; in Format32bppArgb memory each pixel is
            // laid out as B, G, R, A, which matches image channel order 0 to 2.
            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(
                new Rectangle(0, 0, width, height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < height; y++)
                {
                    // Rows are addressed through Stride rather than width times four.
                    byte* target = (byte*)bitmapData.Scan0 + y * bitmapData.Stride;
                    for (int x = 0; x < width; x++, target += 4)
                    {
                        for (int c = 0; c < 3; c++)
                        {
                            // A single-channel image repeats channel 0 into B, G and R. The value
                            // is rounded and then clamped to 0 to 255 before the byte cast.
                            double v = (read(x, y, channels == 1 ? 0 : c) - offset) * scale;
                            target[c] = (byte)System.Math.Min(255.0, System.Math.Max(0.0, System.Math.Round(v)));
                        }
                        // Alpha is read without offset or scale; images without alpha are written
                        // fully opaque.
                        target[3] = alpha ? (byte)read(x, y, 3) : (byte)255;
                    }
                }
            }
            finally
            {
                // Unlocking in finally keeps the bitmap usable even if a read throws midway.
                bitmap.UnlockBits(bitmapData);
            }
        }
    }
}
