/*
 * Configures a one-input, one-output gradient primitive that asks for a one-pixel border in
 * default mode and accepts Gray16, Gray8 and Gray32Float input; Execute writes the central
 * difference along the Dimension axis as Gray32Float.
 */
using System;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
    public class Gradient2dSpecialized : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Selects the axis for the next Execute; Canny2dFunction sets X, runs it, then sets Y and
        /// runs the same instance again.
        /// </summary>
        public ProcessingDimensions Dimension { get; set; }

        public override Image2dBorder GetBorder2d()
        {
            return new Image2dBorder(1, BorderMode.Reflect);
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray16
                || pixelType == PixelType.Gray8
                || pixelType == PixelType.Gray32Float;
        }

        /// <summary>
        /// Writes the central difference of Input along the Dimension axis into a Gray32Float
        /// Output of the same size: (v[x+1] - v[x-1]) / 2, one-sided (v[x+1] - v[x] or v[x] -
        /// v[x-1]) at the first and last pixel of a line or column.
        /// </summary>
        public override unsafe void Execute()
        {
            Image2d input = Input;
            Image2d output = Output;
            if (input == null || output == null)
            {
                throw new ArgumentNullException(input == null ? "Input" : "Output");
            }

            PixelType pixelType = input.PixelType;
            if (!SupportsInputPixelType(pixelType))
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, pixelType, 0);
            }

            int width = input.Width;
            int height = input.Height;
            if (output.Width != width || output.Height != height || output.PixelType != PixelType.Gray32Float)
            {
                output.Initialize(width, height, PixelType.Gray32Float);
            }

            bool alongX = (Dimension & ProcessingDimensions.X) != 0;
            input.BeginAccess();
            output.BeginAccess();
            try
            {
                byte* inBase = (byte*)input.GetDataBufferAtOffset();
                byte* outBase = (byte*)output.GetDataBufferAtOffset();
                int inStride = input.Stride;
                int outStride = output.Stride;
                for (int y = 0; y < height; y++)
                {
                    float* outLine = (float*)(outBase + (long)y * outStride);
                    for (int x = 0; x < width; x++)
                    {
                        int x0 = x, x1 = x, y0 = y, y1 = y;
                        if (alongX)
                        {
                            x0 = Math.Max(x - 1, 0);
                            x1 = Math.Min(x + 1, width - 1);
                        }
                        else
                        {
                            y0 = Math.Max(y - 1, 0);
                            y1 = Math.Min(y + 1, height - 1);
                        }

                        int distance = (x1 - x0) + (y1 - y0);
                        outLine[x] = distance == 0
                            ? 0f
                            : (ReadPixel(inBase, inStride, pixelType, x1, y1) - ReadPixel(inBase, inStride, pixelType, x0, y0)) / distance;
                    }
                }
            }
            finally
            {
                output.EndAccess();
                input.EndAccess();
            }
        }

        private static unsafe float ReadPixel(byte* data, int stride, PixelType pixelType, int x, int y)
        {
            byte* line = data + (long)y * stride;
            switch (pixelType)
            {
                case PixelType.Gray8:
                    return line[x];
                case PixelType.Gray16:
                    return ((ushort*)line)[x];
                default:
                    return ((float*)line)[x];
            }
        }

    }
}
