// The missing half of EuclideanDistance2d: reading input lines into the LineTriple buffers and
// writing the distance map to the output image.
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class EuclideanDistance2d
    {
        /// <summary>
        /// Writes the Euclidean distance (the square root of each squared distance) into the output
        /// image, rounded and clipped to the output type's range; pixels that no front reached get
        /// the range's top. With normalizeToMaxDistance the largest distance maps to that top.
        /// </summary>
        private static unsafe void WriteOutputImage(Image2dDist imageDist, Image2dData imageOut, int width, int height, bool normalizeToMaxDistance)
        {
            double top;
            switch (imageOut.PixelType)
            {
                case PixelType.Gray8: top = byte.MaxValue; break;
                case PixelType.Gray16: top = ushort.MaxValue; break;
                case PixelType.Gray32Float: top = float.MaxValue; break;
                default:
                    throw new NotSupportedException("Output pixel type " + imageOut.PixelType + " is not supported.");
            }

            double scale = 1;
            if (normalizeToMaxDistance)
            {
                long maxDistance = imageDist.MaxDistance();
                double max = maxDistance == long.MaxValue ? 0 : Math.Sqrt(maxDistance);
                scale = max > 0 ? Math.Min(top, imageOut.PixelType == PixelType.Gray32Float ? 1.0 : top) / max : 1;
            }

            byte** lines = (byte**)imageOut.dataLines;
            for (int y = 0; y < height; y++)
            {
                byte* line = lines[y];
                for (int x = 0; x < width; x++)
                {
                    long squared = imageDist.Get(x, y);
                    double value = squared == long.MaxValue ? top : Math.Min(top, Math.Sqrt(squared) * scale);
                    switch (imageOut.PixelType)
                    {
                        case PixelType.Gray8: line[x] = (byte)(value + 0.5); break;
                        case PixelType.Gray16: ((ushort*)line)[x] = (ushort)(value + 0.5); break;
                        default: ((float*)line)[x] = (float)value; break;
                    }
                }
            }
        }

        private partial class LineTriple
        {
            /// <summary>
            /// Copies input line y into entries 1..width of the buffer (0 = background, any other
            /// value = foreground); a line outside the image reads as background.
            /// </summary>
            private unsafe void FetchLine(int[] line, int y)
            {
                if (y < 0 || y >= height)
                {
                    ClearLine(line);
                    return;
                }
                byte* src = ((byte**)image.dataLines)[y];
                for (int x = 0; x < width; x++)
                {
                    switch (image.PixelType)
                    {
                        case PixelType.Gray16: line[x + 1] = ((ushort*)src)[x]; break;
                        case PixelType.Gray32Float: line[x + 1] = ((float*)src)[x] != 0 ? 1 : 0; break;
                        default: line[x + 1] = src[x]; break;
                    }
                }
            }
        }
    }
}
