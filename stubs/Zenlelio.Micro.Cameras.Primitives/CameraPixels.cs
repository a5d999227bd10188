// Part of the stand-ins for the native camera image primitives (absent assembly): reads and writes the pixel components of an Image2d as numbers, for the primitives' computations.
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Cameras.Primitives
{
    internal static class CameraPixels
    {
        /// <summary>
        /// The components of every pixel, row by row (colour pixels: blue, green, red[, alpha]).
        /// </summary>
        public static unsafe double[] Read(Image2d image)
        {
            int count = PixelHelper.GetComponentCount(image.PixelType);
            int width = image.Width;
            int height = image.Height;
            double[] values = new double[width * height * count];
            if (values.Length == 0)
            {
                return values;
            }

            image.BeginAccess();
            try
            {
                byte** lines = (byte**)image.GetDataLines();
                int i = 0;
                for (int y = 0; y < height; y++)
                {
                    byte* line = lines[y];
                    for (int x = 0; x < width * count; x++)
                    {
                        values[i++] = Get(line, x, image.PixelType);
                    }
                }
            }
            finally
            {
                image.EndAccess();
            }

            return values;
        }

        /// <summary>
        /// Writes the components back, rounded and clipped to the pixel type's range.
        /// </summary>
        public static unsafe void Write(Image2d image, double[] values)
        {
            int count = PixelHelper.GetComponentCount(image.PixelType);
            int width = image.Width;
            int height = image.Height;
            if (values.Length == 0)
            {
                return;
            }

            image.BeginAccess();
            try
            {
                byte** lines = (byte**)image.GetDataLines();
                int i = 0;
                for (int y = 0; y < height; y++)
                {
                    byte* line = lines[y];
                    for (int x = 0; x < width * count; x++)
                    {
                        Set(line, x, image.PixelType, values[i++]);
                    }
                }
            }
            finally
            {
                image.EndAccess();
            }
        }

        public static double MaxValue(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Bgr24:
                case PixelType.Bgra32:
                    return byte.MaxValue;
                case PixelType.Gray16:
                case PixelType.Bgr48:
                    return ushort.MaxValue;
                case PixelType.Gray32:
                    return int.MaxValue;
                default:
                    return float.MaxValue;
            }
        }

        private static unsafe double Get(byte* line, int index, PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Bgr24:
                case PixelType.Bgra32:
                    return line[index];
                case PixelType.Gray16:
                case PixelType.Bgr48:
                    return ((ushort*)line)[index];
                case PixelType.Gray32:
                    return ((int*)line)[index];
                case PixelType.Gray32Float:
                case PixelType.Bgr96Float:
                    return ((float*)line)[index];
                default:
                    throw new NotSupportedException("Pixel type " + pixelType);
            }
        }

        private static unsafe void Set(byte* line, int index, PixelType pixelType, double value)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Bgr24:
                case PixelType.Bgra32:
                    line[index] = (byte)Math.Max(0, Math.Min(byte.MaxValue, Math.Round(value)));
                    break;
                case PixelType.Gray16:
                case PixelType.Bgr48:
                    ((ushort*)line)[index] = (ushort)Math.Max(0, Math.Min(ushort.MaxValue, Math.Round(value)));
                    break;
                case PixelType.Gray32:
                    ((int*)line)[index] = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, Math.Round(value)));
                    break;
                case PixelType.Gray32Float:
                case PixelType.Bgr96Float:
                    ((float*)line)[index] = (float)value;
                    break;
                default:
                    throw new NotSupportedException("Pixel type " + pixelType);
            }
        }
    }
}
