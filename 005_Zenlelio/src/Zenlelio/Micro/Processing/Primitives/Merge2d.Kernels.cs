/*
 * The typed routines of Merge2d that ExecuteOnData picks (standard overlay merge): the output takes
 * the second input's pixel where that pixel is set (a colour component other than zero, or for
 * Bgra32 an alpha above zero), else the first input's pixel. A Bgra32 second input is weighted by
 * its alpha (out = in1 + (in2 - in1) * alpha / 255); a Bgra32 output keeps the larger alpha.
 * The second input may have a pixel type of its own (an Bgr24 annotation over a grey image): its
 * values go over to the first input's type - integer ranges scaled to each other (255 <-> 65535),
 * float values as they are, colour to grey by the mean of the three components, grey to colour
 * into all three.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System;
    using CyriTix;
    using CyriTix.Primitives;

    public partial class Merge2d
    {
        /// <summary>
        /// Each typed entry point only fixes the first input's pixel type and passes on to
        /// MergeLines; the second input's type is read from inpData2 itself.
        /// </summary>
        private void MergeByte(IntPtr lines1, Image2dData inpData2, IntPtr outLines, int sizeX, int sizeY)
        {
            MergeLines(PixelType.Gray8, lines1, inpData2, outLines, sizeX, sizeY);
        }

        private void MergeByteBgr(IntPtr lines1, Image2dData inpData2, IntPtr outLines, int sizeX, int sizeY)
        {
            MergeLines(PixelType.Bgr24, lines1, inpData2, outLines, sizeX, sizeY);
        }

        private void MergeByteBgra(IntPtr lines1, Image2dData inpData2, IntPtr outLines, int sizeX, int sizeY)
        {
            MergeLines(PixelType.Bgra32, lines1, inpData2, outLines, sizeX, sizeY);
        }

        private void MergeWord(IntPtr lines1, Image2dData inpData2, IntPtr outLines, int sizeX, int sizeY)
        {
            MergeLines(PixelType.Gray16, lines1, inpData2, outLines, sizeX, sizeY);
        }

        private void MergeWordBgr(IntPtr lines1, Image2dData inpData2, IntPtr outLines, int sizeX, int sizeY)
        {
            MergeLines(PixelType.Bgr48, lines1, inpData2, outLines, sizeX, sizeY);
        }

        private void MergeFloat(IntPtr lines1, Image2dData inpData2, IntPtr outLines, int sizeX, int sizeY)
        {
            MergeLines(PixelType.Gray32Float, lines1, inpData2, outLines, sizeX, sizeY);
        }

        private static void MergeFloatBGR(IntPtr lines1, Image2dData inpData2, IntPtr outLines, int sizeX, int sizeY)
        {
            MergeLines(PixelType.Bgr96Float, lines1, inpData2, outLines, sizeX, sizeY);
        }

        private static void MergeComplex(IntPtr lines1, Image2dData inpData2, IntPtr outLines, int sizeX, int sizeY)
        {
            MergeLines(PixelType.Gray64ComplexFloat, lines1, inpData2, outLines, sizeX, sizeY);
        }

        /// <summary>
        /// lines1, inpData2.dataLines and outLines are arrays of sizeY row pointers with sizeX
        /// pixels per row; the output steps by the first input's pixel size, since it is written in
        /// that type.
        /// </summary>
        private static unsafe void MergeLines(PixelType pixelType, IntPtr lines1, Image2dData inpData2, IntPtr outLines, int sizeX, int sizeY)
        {
            PixelType pixelType2 = inpData2.PixelType;
            int size1 = PixelHelper.GetBytesPerPixel(pixelType);
            int size2 = PixelHelper.GetBytesPerPixel(pixelType2);
            int count1 = ComponentCount(pixelType);
            int count2 = ComponentCount(pixelType2);
            // Integer ranges are scaled to each other; float values are taken as they are.
            double range1 = Range(pixelType), range2 = Range(pixelType2);
            // For a Gray8 first input and a Bgr48 second, factor = 255 / 65535, so a 16-bit value
            // of 65535 becomes 255; if either type is float or complex (Range 0), factor stays 1.
            double factor = range1 > 0 && range2 > 0 ? range1 / range2 : 1.0;
            // Four slots cover the widest layout, Bgra32; both buffers are refilled by Read for
            // every pixel, and only the slots of their own type are used afterwards.
            double* a = stackalloc double[4];
            double* b = stackalloc double[4];
            byte** in1 = (byte**)lines1;
            byte** in2 = (byte**)inpData2.dataLines;
            byte** output = (byte**)outLines;
            for (int y = 0; y < sizeY; y++)
            {
                byte* p1 = in1[y];
                byte* p2 = in2[y];
                byte* pOut = output[y];
                for (int x = 0; x < sizeX; x++, p1 += size1, p2 += size2, pOut += size1)
                {
                    Read(pixelType, p1, a);
                    Read(pixelType2, p2, b);
                    double weight;
                    // A Bgra32 second input blends by alpha, e.g. alpha 128 gives a weight of
                    // about 0.502; any other type is all or nothing, with weight 1 as soon as one
                    // of its first three components is nonzero, so a complex pixel with only an
                    // imaginary part still counts as set.
                    if (pixelType2 == PixelType.Bgra32)
                        weight = b[3] / 255.0;
                    else
                        weight = b[0] != 0 || (count2 > 1 && (b[1] != 0 || (count2 > 2 && b[2] != 0))) ? 1.0 : 0.0;
                    // With weight 0, a keeps the values read from the first input, so Write copies
                    // that pixel to the output unchanged.
                    if (weight > 0)
                    {
                        // The second input's value in the first input's layout.
                        double gray = count2 >= 3 ? (b[0] + b[1] + b[2]) / 3.0 : b[0];
                        // At most three components are blended, so a Bgra32 first input's alpha is
                        // treated apart below.
                        for (int c = 0; c < Math.Min(count1, 3); c++)
                        {
                            double value;
                            // A complex output takes a complex second input as it is, else gray as
                            // the real part and 0 as the imaginary part; a colour output takes the
                            // matching colour component, or the first component into every
                            // channel; a gray output takes gray.
                            if (count1 == 2)
                                value = count2 == 2 ? b[c] : (c == 0 ? gray : 0.0);
                            else if (count1 >= 3)
                                value = count2 >= 3 ? b[c] : b[0];
                            else
                                value = gray;
                            // Complex-to-complex copies skip scaling; every other pair is
                            // multiplied by factor, which is 1 whenever a float or complex type is
                            // involved.
                            if (count1 != 2 || count2 != 2)
                                value *= factor;
                            // Linear blend: with a[c] = 100, value = 200 and weight 0.5, a[c]
                            // becomes 150.
                            a[c] += (value - a[c]) * weight;
                        }

                        // A second input without alpha counts as opaque 255, so it raises the
                        // output alpha to 255.
                        if (pixelType == PixelType.Bgra32)
                            a[3] = Math.Max(a[3], pixelType2 == PixelType.Bgra32 ? b[3] : 255.0);
                    }

                    // Integer types are rounded and clamped through ToByte and ToWord, float types
                    // are cast.
                    Write(pixelType, pOut, a);
                }
            }
        }

        /// <summary>
        /// Bgra32 counts four components including alpha, the complex type two (real and
        /// imaginary); any type not listed counts as one.
        /// </summary>
        private static int ComponentCount(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                case PixelType.Bgr96Float:
                    return 3;
                case PixelType.Bgra32:
                    return 4;
                case PixelType.Gray64ComplexFloat:
                    return 2;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Integer types give their top value; 0 marks types with no fixed range (float, complex
        /// and any type not listed), which turns off scaling in MergeLines.
        /// </summary>
        private static double Range(PixelType pixelType)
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
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Fills v in memory order of the components; the first Read of an unsupported type throws
        /// ArgumentException before any output pixel is written.
        /// </summary>
        private static unsafe void Read(PixelType pixelType, byte* p, double* v)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                    v[0] = p[0];
                    break;
                case PixelType.Bgr24:
                    v[0] = p[0]; v[1] = p[1]; v[2] = p[2];
                    break;
                case PixelType.Bgra32:
                    v[0] = p[0]; v[1] = p[1]; v[2] = p[2]; v[3] = p[3];
                    break;
                case PixelType.Gray16:
                    v[0] = *(ushort*)p;
                    break;
                case PixelType.Bgr48:
                    v[0] = ((ushort*)p)[0]; v[1] = ((ushort*)p)[1]; v[2] = ((ushort*)p)[2];
                    break;
                case PixelType.Gray32Float:
                    v[0] = *(float*)p;
                    break;
                case PixelType.Bgr96Float:
                    v[0] = ((float*)p)[0]; v[1] = ((float*)p)[1]; v[2] = ((float*)p)[2];
                    break;
                case PixelType.Gray64ComplexFloat:
                    v[0] = ((float*)p)[0]; v[1] = ((float*)p)[1];
                    break;
                default:
                    throw new ArgumentException("Unknown PixelType!");
            }
        }

        /// <summary>
        /// Unlike Read, a type not listed here falls through without writing, leaving the output
        /// bytes as they were.
        /// </summary>
        private static unsafe void Write(PixelType pixelType, byte* p, double* v)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                    p[0] = ToByte(v[0]);
                    break;
                case PixelType.Bgr24:
                    p[0] = ToByte(v[0]); p[1] = ToByte(v[1]); p[2] = ToByte(v[2]);
                    break;
                case PixelType.Bgra32:
                    p[0] = ToByte(v[0]); p[1] = ToByte(v[1]); p[2] = ToByte(v[2]); p[3] = ToByte(v[3]);
                    break;
                case PixelType.Gray16:
                    *(ushort*)p = ToWord(v[0]);
                    break;
                case PixelType.Bgr48:
                    ((ushort*)p)[0] = ToWord(v[0]); ((ushort*)p)[1] = ToWord(v[1]); ((ushort*)p)[2] = ToWord(v[2]);
                    break;
                case PixelType.Gray32Float:
                    *(float*)p = (float)v[0];
                    break;
                case PixelType.Bgr96Float:
                    ((float*)p)[0] = (float)v[0]; ((float*)p)[1] = (float)v[1]; ((float*)p)[2] = (float)v[2];
                    break;
                case PixelType.Gray64ComplexFloat:
                    ((float*)p)[0] = (float)v[0]; ((float*)p)[1] = (float)v[1];
                    break;
            }
        }

        /// <summary>
        /// Math.Round defaults to rounding ties to even, so 2.5 gives 2; clamping before the cast
        /// turns blends such as −3 or 300 into 0 and 255.
        /// </summary>
        private static byte ToByte(double value)
        {
            return (byte)Math.Max(0.0, Math.Min(255.0, Math.Round(value)));
        }

        /// <summary>
        /// Rounds like ToByte and clamps to 0..65535.
        /// </summary>
        private static ushort ToWord(double value)
        {
            return (ushort)Math.Max(0.0, Math.Min(65535.0, Math.Round(value)));
        }
    }
}
