/*
 * The kernels of ColourConversion2d: RGB to HLS and back by the standard hexcone model (hue in
 * degrees, lightness (max + min) / 2, saturation (max - min) relative to lightness; back through
 * Value). Every channel is stored on the range of the pixel type (0..255, 0..2^vbpp - 1 for 16-bit
 * data with valid bits given, else 0..65535; 0..1 for float): hue 0..360 degrees scaled onto it.
 * Colour pixels keep HLS in their channel slots in memory order (H, L, S); the plane form takes
 * R, G, B planes and writes H, L, S planes.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ColourConversion2d
    {
        /// <summary>
        /// Values are first scaled to 0..1 by max, so the same code serves byte, word and float
        /// data, and results leave on the same 0..max scale, hue included. For pure blue (0, 0,
        /// 255) with max 255, blue is the maximum, so h = 4 sectors, which is 240 degrees and is
        /// stored as 240 / 360 * 255 = 170; l = 0.5 gives 127.5 and s = 1 gives 255.
        /// </summary>
        private static void ToHls(double r, double g, double b, double max, out double h, out double l, out double s)
        {
            r /= max;
            g /= max;
            b /= max;
            double cmax = Math.Max(r, Math.Max(g, b));
            double cmin = Math.Min(r, Math.Min(g, b));
            l = (cmax + cmin) / 2;
            double delta = cmax - cmin;
            // Equal channels are gray, so hue and saturation are set to 0; this also keeps the
            // divisions by delta below from dividing by zero.
            if (delta == 0)
            {
                h = 0;
                s = 0;
            }
            else
            {
                // At l = 0.5 both forms reduce to delta, since cmax + cmin = 1; the split keeps s
                // within 0..1 for both dark and bright colours.
                s = l <= 0.5 ? delta / (cmax + cmin) : delta / (2 - cmax - cmin);
                // The checks run red, green, blue, so on a tie the earlier channel wins: yellow
                // (1, 1, 0) takes the red branch, giving h = (1 - 0) / 1 = 1 sector, which is 60
                // degrees.
                if (r == cmax)
                {
                    h = (g - b) / delta;
                }
                else if (g == cmax)
                {
                    h = 2 + (b - r) / delta;
                }
                else
                {
                    h = 4 + (r - g) / delta;
                }

                // Sectors become degrees here. Only the red branch can go negative: magenta (1, 0,
                // 1) gives -1 sector, which is -60 and is folded to 300.
                h *= 60;
                if (h < 0)
                {
                    h += 360;
                }
            }

            h = h / 360 * max;
            l *= max;
            s *= max;
        }

        private void ToRgb(double h, double l, double s, double max, out double r, out double g, out double b)
        {
            // Undoes the scaling of ToHls, turning hue back into degrees and lightness and
            // saturation back into 0..1.
            h = h / max * 360;
            l /= max;
            s /= max;
            // Zero saturation is gray, so every channel equals the lightness and Value is not
            // needed.
            if (s == 0)
            {
                r = g = b = l * max;
                return;
            }

            // n2 and n1 are the upper and lower channel levels for this lightness and saturation.
            // Value gets the hue shifted by +120 for red, unshifted for green and shifted by -120
            // for blue.
            float n2 = (float)(l <= 0.5 ? l * (1 + s) : l + s - l * s);
            float n1 = (float)(2 * l - n2);
            r = Value(n1, n2, (float)h + 120) * max;
            g = Value(n1, n2, (float)h) * max;
            b = Value(n1, n2, (float)h - 120) * max;
        }

        private double GetWordMax()
        {
            // Valid bits from 1 to 15 give 2^vbpp - 1, so 12 gives 4095; any other count gives
            // 65535.
            return vbpp > 0 && vbpp < 16 ? (1 << vbpp) - 1 : 65535;
        }

        private static double Store(double value, double max, bool integer)
        {
            // Float data keep the exact value, neither rounded nor clamped.
            if (!integer)
            {
                return value;
            }

            // Integer targets round halves away from zero and are clamped to 0..max before the
            // cast, so 127.5 becomes 128 and a slightly negative value becomes 0.
            return Math.Max(0, Math.Min(max, Math.Round(value, MidpointRounding.AwayFromZero)));
        }

        /// <summary>
        /// Each pixel is three interleaved values stored blue, green, red, so red is read from slot
        /// 2 and blue from slot 0; H, L and S go to slots 0, 1 and 2.
        /// </summary>
        private unsafe void RGBtoHLS(byte** inLines, byte** outLines, int sizeX, int sizeY)
        {
            double max = 255;
            for (int y = 0; y < sizeY; y++)
            {
                byte* pIn = inLines[y];
                byte* pOut = outLines[y];
                for (int x = 0; x < sizeX; x++)
                {
                    int i = x * 3;
                    ToHls(pIn[i + 2], pIn[i + 1], pIn[i], max, out double a0, out double a1, out double a2);
                    pOut[i] = (byte)Store(a0, max, true);
                    pOut[i + 1] = (byte)Store(a1, max, true);
                    pOut[i + 2] = (byte)Store(a2, max, true);
                }
            }
        }

        private unsafe void HLStoRGB(byte** inLines, byte** outLines, int sizeX, int sizeY)
        {
            double max = 255;
            for (int y = 0; y < sizeY; y++)
            {
                byte* pIn = inLines[y];
                byte* pOut = outLines[y];
                for (int x = 0; x < sizeX; x++)
                {
                    int i = x * 3;
                    // Reads H, L and S from slots 0 to 2 and writes red to slot 2 and blue to slot
                    // 0, mirroring RGBtoHLS so that a round trip keeps the memory order.
                    ToRgb(pIn[i], pIn[i + 1], pIn[i + 2], max, out double r, out double g, out double b);
                    pOut[i + 2] = (byte)Store(r, max, true);
                    pOut[i + 1] = (byte)Store(g, max, true);
                    pOut[i] = (byte)Store(b, max, true);
                }
            }
        }

        private unsafe void RGBtoHLS(ushort** inLines, ushort** outLines, int sizeX, int sizeY)
        {
            // The range comes from the valid bits: with vbpp 12, values are scaled on 0..4095 and
            // results are clamped to it.
            double max = GetWordMax();
            for (int y = 0; y < sizeY; y++)
            {
                ushort* pIn = inLines[y];
                ushort* pOut = outLines[y];
                for (int x = 0; x < sizeX; x++)
                {
                    int i = x * 3;
                    ToHls(pIn[i + 2], pIn[i + 1], pIn[i], max, out double a0, out double a1, out double a2);
                    pOut[i] = (ushort)Store(a0, max, true);
                    pOut[i + 1] = (ushort)Store(a1, max, true);
                    pOut[i + 2] = (ushort)Store(a2, max, true);
                }
            }
        }

        private unsafe void HLStoRGB(ushort** inLines, ushort** outLines, int sizeX, int sizeY)
        {
            double max = GetWordMax();
            for (int y = 0; y < sizeY; y++)
            {
                ushort* pIn = inLines[y];
                ushort* pOut = outLines[y];
                for (int x = 0; x < sizeX; x++)
                {
                    int i = x * 3;
                    ToRgb(pIn[i], pIn[i + 1], pIn[i + 2], max, out double r, out double g, out double b);
                    pOut[i + 2] = (ushort)Store(r, max, true);
                    pOut[i + 1] = (ushort)Store(g, max, true);
                    pOut[i] = (ushort)Store(b, max, true);
                }
            }
        }

        private unsafe void RGBtoHLS(float** inLines, float** outLines, int sizeX, int sizeY)
        {
            // Float data are taken on 0..1 and stored without rounding or clamping.
            double max = 1.0;
            for (int y = 0; y < sizeY; y++)
            {
                float* pIn = inLines[y];
                float* pOut = outLines[y];
                for (int x = 0; x < sizeX; x++)
                {
                    int i = x * 3;
                    ToHls(pIn[i + 2], pIn[i + 1], pIn[i], max, out double a0, out double a1, out double a2);
                    pOut[i] = (float)Store(a0, max, false);
                    pOut[i + 1] = (float)Store(a1, max, false);
                    pOut[i + 2] = (float)Store(a2, max, false);
                }
            }
        }

        private unsafe void HLStoRGB(float** inLines, float** outLines, int sizeX, int sizeY)
        {
            double max = 1.0;
            for (int y = 0; y < sizeY; y++)
            {
                float* pIn = inLines[y];
                float* pOut = outLines[y];
                for (int x = 0; x < sizeX; x++)
                {
                    int i = x * 3;
                    ToRgb(pIn[i], pIn[i + 1], pIn[i + 2], max, out double r, out double g, out double b);
                    pOut[i + 2] = (float)Store(r, max, false);
                    pOut[i + 1] = (float)Store(g, max, false);
                    pOut[i] = (float)Store(b, max, false);
                }
            }
        }

        private static void RGBtoHLSByte(Image2d red, Image2d green, Image2d blue, Image2d hue, Image2d lightness, Image2d saturation)
        {
            RGBtoHLSPlanes(red, green, blue, hue, lightness, saturation, 255);
        }

        private static void RGBtoHLSWord(Image2d red, Image2d green, Image2d blue, Image2d hue, Image2d lightness, Image2d saturation, int vbpp)
        {
            // Works out the same range as GetWordMax, but from its vbpp argument, because this
            // static method cannot read the instance field.
            RGBtoHLSPlanes(red, green, blue, hue, lightness, saturation, vbpp > 0 && vbpp < 16 ? (1 << vbpp) - 1 : 65535);
        }

        private static void RGBtoHLSPlanes(Image2d red, Image2d green, Image2d blue, Image2d hue, Image2d lightness, Image2d saturation, double max)
        {
            using (new ImageDataLock(red, green, blue, hue, lightness, saturation))
            {
                Image2dData r = red.Data, g = green.Data, b = blue.Data, h = hue.Data, l = lightness.Data, s = saturation.Data;
                // The extent is that of the red plane alone; the other five planes are read and
                // written at the same coordinates.
                for (int y = 0; y < r.Height; y++)
                {
                    for (int x = 0; x < r.Width; x++)
                    {
                        ToHls(Image2dDataPixels.Get(r, x, y, 0), Image2dDataPixels.Get(g, x, y, 0), Image2dDataPixels.Get(b, x, y, 0), max, out double hv, out double lv, out double sv);
                        // Results are capped at max but, unlike the kernels, not rounded here; Set
                        // receives the raw double.
                        Image2dDataPixels.Set(h, x, y, 0, Math.Min(max, hv));
                        Image2dDataPixels.Set(l, x, y, 0, Math.Min(max, lv));
                        Image2dDataPixels.Set(s, x, y, 0, Math.Min(max, sv));
                    }
                }
            }
        }
    }
}
