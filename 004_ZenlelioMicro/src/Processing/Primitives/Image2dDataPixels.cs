/*
 * Reads and writes single channel values of an Image2dData as double (the kernels of the 2D
 * primitives that have no typed code of their own): the line table of the data, the channel
 * layout of the pixel type (B, G, R for colour types), integer results rounded and clipped to the
 * range of the pixel type.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
    internal static class Image2dDataPixels
    {
        /// <summary>
        /// Gets the value of channel c of the pixel (x, y); x and y may reach into the border.
        /// </summary>
        public static unsafe double Get(Image2dData data, int x, int y, int c)
        {
            byte* line = ((byte**)data.dataLines)[y];
            int channels = data.PixelType.GetComponentCount();
            int i = x * channels + c;
            switch (data.PixelType)
            {
                case PixelType.Gray8:
                case PixelType.Bgr24:
                case PixelType.Bgra32:
                    return line[i];
                case PixelType.Gray16:
                case PixelType.Bgr48:
                    return ((ushort*)line)[i];
                case PixelType.Gray32:
                    return ((uint*)line)[i];
                case PixelType.Gray32Float:
                case PixelType.Bgr96Float:
                case PixelType.Gray64ComplexFloat:
                case PixelType.Bgr192ComplexFloat:
                    return ((float*)line)[i];
                default:
                    throw ProcessingExceptionHelper.UnsupportedInputPixelType("Image2dData", data.PixelType);
            }
        }

        /// <summary>
        /// Gets channel c at the non-integer position (x, y): bilinear when linear, else the nearest
        /// pixel; positions outside the data and its border read as 0.
        /// </summary>
        public static double Sample(Image2dData data, double x, double y, int c, bool linear)
        {
            if (!linear)
            {
                int ix = (int)Math.Round(x), iy = (int)Math.Round(y);
                return Inside(data, ix, iy) ? Image2dDataPixels.Get(data, ix, iy, c) : 0;
            }

            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            double fx = x - x0, fy = y - y0, sum = 0;
            for (int j = 0; j < 2; j++)
            {
                for (int i = 0; i < 2; i++)
                {
                    double w = (i == 0 ? 1 - fx : fx) * (j == 0 ? 1 - fy : fy);
                    if (w != 0 && Inside(data, x0 + i, y0 + j))
                    {
                        sum += w * Image2dDataPixels.Get(data, x0 + i, y0 + j, c);
                    }
                }
            }

            return sum;
        }

        private static bool Inside(Image2dData data, int x, int y)
        {
            return x >= -data.border.left && y >= -data.border.top && x < data.width + data.border.right && y < data.height + data.border.bottom;
        }

        /// <summary>
        /// Sets channel c of the pixel (x, y); integer types take the value rounded and clipped.
        /// </summary>
        public static unsafe void Set(Image2dData data, int x, int y, int c, double value)
        {
            byte* line = ((byte**)data.dataLines)[y];
            int channels = data.PixelType.GetComponentCount();
            int i = x * channels + c;
            switch (data.PixelType)
            {
                case PixelType.Gray8:
                case PixelType.Bgr24:
                case PixelType.Bgra32:
                    line[i] = (byte)Clip(value, 0, byte.MaxValue);
                    break;
                case PixelType.Gray16:
                case PixelType.Bgr48:
                    ((ushort*)line)[i] = (ushort)Clip(value, 0, ushort.MaxValue);
                    break;
                case PixelType.Gray32:
                    ((uint*)line)[i] = (uint)Clip(value, 0, uint.MaxValue);
                    break;
                case PixelType.Gray32Float:
                case PixelType.Bgr96Float:
                case PixelType.Gray64ComplexFloat:
                case PixelType.Bgr192ComplexFloat:
                    ((float*)line)[i] = (float)value;
                    break;
                default:
                    throw ProcessingExceptionHelper.UnsupportedInputPixelType("Image2dData", data.PixelType);
            }
        }

        /// <summary>
        /// Gets the number of channels that the kernels handle: 3 (B, G, R) for colour types, else
        /// 1 (the real part of complex types).
        /// </summary>
        public static int GetChannels(PixelType pixelType)
        {
            return pixelType.GetIsColor() ? 3 : 1;
        }

        /// <summary>
        /// Writes a filter result under a normalization mode: Clip (and every mode without a
        /// rule of its own) clips to the range of the pixel type; Wrap keeps the low bits of
        /// integer types; ShiftClip adds half the range first; Absolute clips the magnitude; the
        /// negative (scaling) modes write (value + offset) * factor. Float types take the value
        /// unchanged in every mode but the scaling ones.
        /// </summary>
        public static void SetNormalized(Image2dData data, int x, int y, int c, double value, NormalizeMode mode, float offset, float factor)
        {
            PixelType pixelType = data.PixelType;
            if ((int)mode < 0)
            {
                value = (value + offset) * factor;
            }
            else if (mode == NormalizeMode.Wrap && pixelType.GetIsInteger())
            {
                double range = PixelHelper.GetMaxValue(pixelType) + 1;
                value = Math.Round(value, MidpointRounding.AwayFromZero) % range;
                if (value < 0)
                {
                    value += range;
                }
            }
            else if (mode == NormalizeMode.ShiftClip && pixelType.GetIsInteger())
            {
                value += Math.Floor(PixelHelper.GetMaxValue(pixelType) / 2);
            }
            else if (mode == NormalizeMode.Absolute)
            {
                value = Math.Abs(value);
            }

            Set(data, x, y, c, value);
        }

        /// <summary>
        /// Gets channel c of the pixel nearest to (x, y) inside the image (edges repeated).
        /// </summary>
        public static double GetClamped(Image2dData data, int x, int y, int c)
        {
            x = x < 0 ? 0 : (x >= data.Width ? data.Width - 1 : x);
            y = y < 0 ? 0 : (y >= data.Height ? data.Height - 1 : y);
            return Get(data, x, y, c);
        }

        private static double Clip(double value, double min, double max)
        {
            if (double.IsNaN(value))
            {
                return min;
            }

            return Math.Max(min, Math.Min(max, Math.Round(value, MidpointRounding.AwayFromZero)));
        }
    }
}
