/*
 * Converts decoded WPF bitmaps for import. ConvertToGrayScale picks a grayscale format by bit
 * depth. NormalizeTiffTo8BitImage scales 16-bit gray pixel data down to Gray8, and IsTiffImage
 * tests a stream with System.Drawing.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Ink;

namespace Zenlelio.Micro.Processing.Import
{
    public static class ImageConverter
    {
        #region ##### Static methods

        /// <summary>
        /// Converts the specified soruce to a GrayScale image
        /// </summary>
        public static BitmapSource ConvertToGrayScale(BitmapSource source)
        {
            System.Windows.Media.PixelFormat gray = PixelFormats.Gray8;

            // The choice depends only on bits per pixel: below 16 gives Gray8, 16 to 31 gives
            // Gray16 (so does 24-bit Bgr24), and 32 or more gives Gray32Float.
            if (source.Format.BitsPerPixel >= 16){
                gray = PixelFormats.Gray16;
            }

            if (source.Format.BitsPerPixel >= 32)
            {
                gray = PixelFormats.Gray32Float;
            }

            var grayScaleImg = new FormatConvertedBitmap();
            grayScaleImg.BeginInit();
            grayScaleImg.Source = source;
            grayScaleImg.DestinationFormat = gray;
            grayScaleImg.EndInit();
            
            return grayScaleImg;
        }

        public static BitmapSource NormalizeTiffTo8BitImage(BitmapSource source)
        {            
            // Two bytes per Gray16 pixel with no row padding; each pixel is read low byte first.
            var stride = source.PixelWidth * source.Format.BitsPerPixel / 8;           
            var pixels8Bit = new byte[stride * source.PixelHeight];
            source.CopyPixels(pixels8Bit, stride, 0);
            // max is the largest single byte, low or high, and highByteMax the largest high byte;
            // both are raised to 1 when zero.
            var max = pixels8Bit.Max();
            if (max == 0)
            {
                max = 1;
            }
            var highByteMax = 0;

            for (int i = 0; i < pixels8Bit.Length; i++, i++)
            {
                if (pixels8Bit[i + 1] > highByteMax)
                {
                    highByteMax = pixels8Bit[i + 1];
                }
            }

            if (highByteMax == 0)
            {
                highByteMax = 1;
            }

            // Integer arithmetic: highByteMax 4 gives offset 128 / 4 = 32, and any max above 127
            // gives mult 1.
            var offset = highByteMax == 1 ? 1 : 128 / highByteMax;
            var mult = 255 / max;
            var convertedPixels = new byte[pixels8Bit.Length / 2];


            for (int i = 0, j = 0; i < pixels8Bit.Length;)
            {
                var doubleByte_1 = (int)pixels8Bit[i++];
                int pixelValue = ((doubleByte_1 * mult) / highByteMax) - offset;

                // Low byte 64 and high byte 3 with highByteMax 4 give (64 + 768) / 4 - 32 = 176.
                // Pixels with high byte 0 use the low byte times mult instead.
                if (pixels8Bit[i] > 0)
                {
                    var doubleByte_2 = pixels8Bit[i] << 8;
                    pixelValue = ((doubleByte_1 + doubleByte_2) / highByteMax) - offset;
                }

                // Clamped to 0 to 255 before the cast so out-of-range values do not wrap.
                convertedPixels[j] = (byte)Math.Max(Math.Min(pixelValue, 255), 0);
                i++;
                j++;
            }

            // Output stride is half the input stride, one byte per pixel.
            return BitmapSource.Create(source.PixelWidth, source.PixelHeight, source.DpiX, source.DpiY, PixelFormats.Gray8, System.Windows.Media.Imaging.BitmapPalettes.Gray256, convertedPixels, stride / 2);
        }

        public static bool IsTiffImage(Stream imagefile)
        {
            try
            {
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(imagefile))
                {
                    return img.RawFormat.Equals(ImageFormat.Tiff);
                }
            }
            catch (ArgumentException)
            {
                // A stream System.Drawing cannot read counts as TIFF.
                return true;
            }
            catch(OutOfMemoryException)
            {
                return true;
            }
        }
       

        #endregion
    }
}
