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
                return null;
            }

            // The border is saved first so the same amount can be deflated after the conversion.
            Image2dBorder originalBorder = image2d.Border;
            if (includeBorder)
            {
                image2d.InflateSize(originalBorder);
            }

            // The size is read after inflating, so with includeBorder the bitmap covers the border
            // too.
            Bitmap newBitmap = new Bitmap(image2d.Width, image2d.Height);

            try
            {
                image2d.BeginAccess();

                // A pixel type not listed here leaves the new bitmap blank.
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

                // Deflating restores the image's own size before the bitmap is returned.
                if (includeBorder)
                {
                    image2d.DeflateSize(originalBorder);
                }

                return newBitmap;
            }
            finally
            {
                // EndAccess always pairs with BeginAccess, even when a conversion throws.
                image2d.EndAccess();
            }
        }
    }
}
