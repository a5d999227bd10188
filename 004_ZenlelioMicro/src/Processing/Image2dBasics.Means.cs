/*
 * Means of the pixel values of a gray image (standard definitions, written here as their
 * computing half was missing): the mean of all pixels, and the mean of the pixels at or above a
 * threshold (0 when none is).
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
    public static partial class Image2dBasics
    {
        public static double Mean(Image2d image)
        {
            return ThresholdedMean(image, double.NegativeInfinity);
        }

        public static double ThresholdedMean(Image2d image, double threshold)
        {
            Func<IntPtr, double> read = GetGrayReader(image.PixelType);
            double sum = 0.0;
            long count = 0;
            ForEachPixel(image, pixel =>
            {
                double value = read(pixel);
                if (value >= threshold)
                {
                    sum += value;
                    count++;
                }
            });

            return count == 0 ? 0.0 : sum / count;
        }

        private static unsafe Func<IntPtr, double> GetGrayReader(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                    return p => *(byte*)p;
                case PixelType.Gray16:
                    return p => *(ushort*)p;
                case PixelType.Gray32:
                    return p => *(uint*)p;
                case PixelType.Gray32s:
                    return p => *(int*)p;
                case PixelType.Gray32Float:
                    return p => *(float*)p;
                case PixelType.Gray64Float:
                    return p => *(double*)p;
                default:
                    throw new NotSupportedException("Pixel type " + pixelType + " is not a gray type.");
            }
        }
    }
}
