/*
 * The threshold pass of Canny, Canny2dFunction, Valleys and Valleys2dFunction: Input holds the
 * edge strength (gradient or curvature) of every pixel, Input2 the thinned contour image, and
 * Output receives the contours that reach the threshold. A contour (8-connected non-zero pixels of
 * Input2) stays whole when at least one of its pixels has a strength of Threshold or more; every
 * other contour pixel becomes 0. Output may be Input2 itself.
 */
using System;
using System.Collections.Generic;

using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public class ContourThreshold2d : ImageProcessingPrimitive2d2In1Out
    {
        /// <summary>
        /// The absolute strength a contour must reach in one of its pixels to be kept.
        /// </summary>
        public double Threshold { get; set; }

        public ContourThreshold2d()
        {
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray8
                || pixelType == PixelType.Gray16
                || pixelType == PixelType.Gray32Float;
        }

        public override void Execute()
        {
            using (new ImageDataLock(new Image2d[] { Input, Input2, Output }))
            {
                ExecuteOnData(Input.Data, Input2.Data, Output.Data, Threshold);
            }
        }

        private static unsafe float ReadStrength(Image2dData data, int x, int y)
        {
            byte* line = ((byte**)data.dataLines)[y];
            switch (data.PixelType)
            {
                case PixelType.Gray8:
                    return line[x];
                case PixelType.Gray16:
                    return ((ushort*)line)[x];
                case PixelType.Gray32Float:
                    return ((float*)line)[x];
                default:
                    throw new ArgumentException("InvalidPixelType", "strengthData");
            }
        }

        private static unsafe byte ReadContour(Image2dData data, int x, int y)
        {
            byte* line = ((byte**)data.dataLines)[y];
            return data.PixelType == PixelType.Gray16 ? (byte)(((ushort*)line)[x] != 0 ? 255 : 0) : line[x];
        }

        /// <summary>
        /// Keeps the contours of <paramref name="contourData" /> that have a pixel whose strength
        /// in <paramref name="strengthData" /> is at least <paramref name="threshold" />.
        /// </summary>
        public static unsafe void ExecuteOnData(Image2dData strengthData, Image2dData contourData, Image2dData outputData, double threshold)
        {
            int width = Math.Min(Math.Min(strengthData.Width, contourData.Width), outputData.Width);
            int height = Math.Min(Math.Min(strengthData.Height, contourData.Height), outputData.Height);

            // Read the contour first: the output may share its memory.
            byte[] contour = new byte[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    contour[y * width + x] = ReadContour(contourData, x, y);
                }
            }

            bool[] keep = new bool[width * height];
            var pending = new Stack<int>();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = y * width + x;
                    if (contour[index] == 0 || keep[index] || ReadStrength(strengthData, x, y) < threshold)
                    {
                        continue;
                    }
                    keep[index] = true;
                    pending.Push(index);
                    while (pending.Count > 0)
                    {
                        int current = pending.Pop();
                        int cx = current % width;
                        int cy = current / width;
                        for (int ny = Math.Max(cy - 1, 0); ny <= Math.Min(cy + 1, height - 1); ny++)
                        {
                            for (int nx = Math.Max(cx - 1, 0); nx <= Math.Min(cx + 1, width - 1); nx++)
                            {
                                int neighbour = ny * width + nx;
                                if (contour[neighbour] != 0 && !keep[neighbour])
                                {
                                    keep[neighbour] = true;
                                    pending.Push(neighbour);
                                }
                            }
                        }
                    }
                }
            }

            for (int y = 0; y < height; y++)
            {
                byte* line = ((byte**)outputData.dataLines)[y];
                for (int x = 0; x < width; x++)
                {
                    int index = y * width + x;
                    byte value = keep[index] ? contour[index] : (byte)0;
                    if (outputData.PixelType == PixelType.Gray16)
                    {
                        ((ushort*)line)[x] = value;
                    }
                    else
                    {
                        line[x] = value;
                    }
                }
            }
        }
    }
}
