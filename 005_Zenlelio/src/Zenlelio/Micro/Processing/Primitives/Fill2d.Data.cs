/*
 * Fills an Image2dData with one gray value or color. The value is encoded once into a pattern that
 * holds the bytes of a single pixel of the data's pixel type. That pattern is then copied into
 * each pixel of each row, which is reached through the data's line pointers. The gray overload
 * passes its value as all three components, so the gray types read it from the red argument.
 * Integer components are clamped to their type's range, while float components are stored as
 * given.
 */
using System;

using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Fill2d
    {
        /// <summary>
        /// Sets every pixel inside the border to the gray value (limited to the range of the pixel
        /// type; complex pixels get it as real part).
        /// </summary>
        public void ExecuteOnData(Image2dData data, int value)
        {
            this.ExecuteOnData(data, value, value, value);
        }

        /// <summary>
        /// Sets every pixel inside the border to the color (each component limited to the range of
        /// the pixel type; Bgra32 pixels become opaque; gray pixels get the red value).
        /// </summary>
        public unsafe void ExecuteOnData(Image2dData data, int red, int green, int blue)
        {
            int bytesPerPixel = data.GetBytesPerPixel();
            // The array is new, so any byte the switch leaves unset is zero, and a pixel type not
            // listed below leaves the whole pattern zero.
            byte[] pattern = new byte[bytesPerPixel];
            fixed (byte* p = pattern)
            {
                switch (data.PixelType)
                {
                    case PixelType.Gray8:
                        p[0] = ToByte(red);
                        break;
                    case PixelType.Gray16:
                        ((ushort*)p)[0] = ToWord(red);
                        break;
                    case PixelType.Gray32Float:
                        ((float*)p)[0] = red;
                        break;
                    // Only the first float is written here, so the second float, the imaginary
                    // part, stays zero.
                    case PixelType.Gray64ComplexFloat:
                        ((float*)p)[0] = red;
                        break;
                    case PixelType.Bgr24:
                        p[0] = ToByte(blue);
                        p[1] = ToByte(green);
                        p[2] = ToByte(red);
                        break;
                    case PixelType.Bgra32:
                        p[0] = ToByte(blue);
                        p[1] = ToByte(green);
                        p[2] = ToByte(red);
                        p[3] = byte.MaxValue;
                        break;
                    case PixelType.Bgr48:
                        ((ushort*)p)[0] = ToWord(blue);
                        ((ushort*)p)[1] = ToWord(green);
                        ((ushort*)p)[2] = ToWord(red);
                        break;
                    case PixelType.Bgr96Float:
                        ((float*)p)[0] = blue;
                        ((float*)p)[1] = green;
                        ((float*)p)[2] = red;
                        break;
                    // Floats 0, 2 and 4 hold blue, green and red, and the odd floats between them,
                    // the imaginary parts, stay zero.
                    case PixelType.Bgr192ComplexFloat:
                        ((float*)p)[0] = blue;
                        ((float*)p)[2] = green;
                        ((float*)p)[4] = red;
                        break;
                }

                // Each row starts at its own line pointer, so the bytes between the end of one row
                // and the start of the next line are never written.
                byte** lines = (byte**)data.dataLines;
                for (int y = 0; y < data.Height; y++)
                {
                    byte* target = lines[y];
                    for (int x = 0; x < data.Width; x++)
                    {
                        for (int i = 0; i < bytesPerPixel; i++)
                        {
                            *target++ = p[i];
                        }
                    }
                }
            }
        }

        private static byte ToByte(int value)
        {
            // For example, 300 becomes 255 and -5 becomes 0.
            return (byte)Math.Max(byte.MinValue, Math.Min(byte.MaxValue, value));
        }

        private static ushort ToWord(int value)
        {
            return (ushort)Math.Max(ushort.MinValue, Math.Min(ushort.MaxValue, value));
        }
    }
}
