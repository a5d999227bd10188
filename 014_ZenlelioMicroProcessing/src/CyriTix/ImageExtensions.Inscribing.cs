/*
 * InscribingRectangle (absent; the standard largest-rectangle search): the largest axis-parallel
 * rectangle whose pixels are all above the threshold (a colour pixel counts by its largest
 * component), found row by row from the heights of the above-threshold runs ending in that row.
 * Empty when no pixel is above the threshold. The fusion and stitching functions cut the valid
 * part of a transformed image with it; InscribingBox builds on it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CyriTix.Primitives;

namespace CyriTix
{
    public static partial class ImageExtensions
    {
        /// <summary>
        /// Returns the largest rectangle within which every pixel is greater than the threshold.
        /// </summary>
        public static unsafe Int32Rect InscribingRectangle(this Image2d image, float threshold)
        {
            int width = image.Width;
            int height = image.Height;
            Type valueType = PixelHelper.GetComponentDataType(image.PixelType);
            int components = image.GetBytesPerPixel() / System.Runtime.InteropServices.Marshal.SizeOf(valueType);
            int[] runs = new int[width + 1];
            Int32Rect best = Int32Rect.Empty;
            long bestArea = 0;
            var stack = new Stack<int>();
            using (new ImageDataLock(image))
            {
                IntPtr* lines = (IntPtr*)image.GetDataLines();
                for (int y = 0; y < height; y++)
                {
                    byte* line = (byte*)lines[y];
                    for (int x = 0; x < width; x++)
                    {
                        runs[x] = Above(line, x, components, valueType, threshold) ? runs[x] + 1 : 0;
                    }

                    // Largest rectangle under the run heights of this row (runs[width] = 0 closes it).
                    stack.Clear();
                    for (int x = 0; x <= width; x++)
                    {
                        while (stack.Count > 0 && runs[stack.Peek()] >= runs[x])
                        {
                            int h = runs[stack.Pop()];
                            int left = stack.Count > 0 ? stack.Peek() + 1 : 0;
                            long area = (long)h * (x - left);
                            if (h > 0 && area > bestArea)
                            {
                                bestArea = area;
                                best = new Int32Rect(left, y - h + 1, x - left, h);
                            }
                        }

                        stack.Push(x);
                    }
                }
            }

            return best;
        }

        private static unsafe bool Above(byte* line, int x, int components, Type valueType, float threshold)
        {
            for (int c = 0; c < components; c++)
            {
                int i = x * components + c;
                float value;
                if (valueType == typeof(byte))
                    value = line[i];
                else if (valueType == typeof(ushort))
                    value = ((ushort*)line)[i];
                else
                    value = ((float*)line)[i];

                if (value > threshold)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
