/*
 * The computing half of DisparityWarping2d (absent; a standard definition, backward warping):
 * output pixel p of the tile (at TileContext.InputRect in the whole image) takes the input value
 * at p + d(p), d being the first two components (x, y) of the disparity pixel. The input holds
 * the region InputRect of the whole image (with its border); values are read by the
 * Interpolation mode (bilinear for Linear, else the nearest pixel), 0 outside the region.
 * GetInputRect gives the region that a disparity tile reaches.
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    public unsafe partial class DisparityWarping2d
    {
        public void ExecuteOnData(Image2dData inputData, Image2dData disparityData, Image2dData outputData)
        {
            Int32Rect tile = TileContext != null ? TileContext.InputRect : new Int32Rect(0, 0, outputData.width, outputData.height);
            int channels = Image2dDataPixels.GetChannels(outputData.PixelType);
            for (int y = 0; y < outputData.height; y++)
            {
                for (int x = 0; x < outputData.width; x++)
                {
                    double sx = tile.X + x + Image2dDataPixels.Get(disparityData, x, y, 0) - InputRect.X;
                    double sy = tile.Y + y + Image2dDataPixels.Get(disparityData, x, y, 1) - InputRect.Y;
                    for (int c = 0; c < channels; c++)
                    {
                        Image2dDataPixels.Set(outputData, x, y, c, Image2dDataPixels.Sample(inputData, sx, sy, c, Interpolation == Interpolation.Linear));
                    }
                }
            }
        }

        /// <summary>
        /// The rectangle of the whole image that the disparity tile reads: from the smallest to
        /// the largest source position p + d(p) of its pixels, whole pixels around them.
        /// </summary>
        public static Int32Rect GetInputRect(Image2d disparity, TileContext tileContext)
        {
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            Int32Rect tile = tileContext.InputRect;
            using (new ImageDataLock(disparity))
            {
                Image2dData data = disparity.Data;
                for (int y = 0; y < data.height; y++)
                {
                    for (int x = 0; x < data.width; x++)
                    {
                        double sx = tile.X + x + Image2dDataPixels.Get(data, x, y, 0);
                        double sy = tile.Y + y + Image2dDataPixels.Get(data, x, y, 1);
                        minX = Math.Min(minX, sx);
                        minY = Math.Min(minY, sy);
                        maxX = Math.Max(maxX, sx);
                        maxY = Math.Max(maxY, sy);
                    }
                }
            }

            if (minX > maxX)
            {
                return tile;
            }

            int left = (int)Math.Floor(minX), top = (int)Math.Floor(minY);
            return new Int32Rect(left, top, (int)Math.Ceiling(maxX) - left + 1, (int)Math.Ceiling(maxY) - top + 1);
        }
    }
}
