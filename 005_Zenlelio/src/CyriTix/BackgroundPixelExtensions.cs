/*
 * GetBackgroundPixel, which Mirror, Resample, Shift and Rotate call to fill the areas of a
 * multi-block or tiled result that no input covers (absent): a pixel of the image's type in the
 * background colour that ImageDocument.HasWhiteBackground tells (white for colour/brightfield
 * images, black for gray/fluorescence ones); other pixel types give null (no fill).
 */
namespace CyriTix
{
    public static class BackgroundPixelExtensions
    {
        public static object GetBackgroundPixel(this IImage image)
        {
            return GetBackgroundPixel(image, null);
        }

        public static object GetBackgroundPixel<T>(this T image) where T : IImage
        {
            return GetBackgroundPixel(image, null);
        }

        /// <summary>
        /// The background pixel of the image (bounds, when given, are not needed: the background
        /// is the same everywhere).
        /// </summary>
        public static object GetBackgroundPixel(this IImage image, SubsetBounds bounds)
        {
            if (image == null)
            {
                return null;
            }

            PixelType pixelType = image.PixelType;
            bool white = pixelType.GetIsColor();
            switch (pixelType)
            {
                case PixelType.Gray8: return new Gray8Pixel(0);
                case PixelType.Gray16: return new Gray16Pixel(0);
                case PixelType.Gray32Float: return new Gray32FloatPixel(0f);
                case PixelType.Bgr24: return new Bgr24Pixel(white ? byte.MaxValue : (byte)0);
                case PixelType.Bgr48: return new Bgr48Pixel(white ? ushort.MaxValue : (ushort)0);
                case PixelType.Bgr96Float: return new Bgr96FloatPixel(white ? 1f : 0f);
                default: return null;
            }
        }
    }
}
