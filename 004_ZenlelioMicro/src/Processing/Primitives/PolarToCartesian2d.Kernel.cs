/*
 * The computing half of PolarToCartesian2d (absent; the inverse of CartesianToPolar2d): output
 * pixel (x, y) of the square takes the polar input at radius |p - centre| (X) and at the row of
 * its angle, the rows running from pi down to -pi as CartesianToPolar builds them; read by the
 * Interpolation mode, 0 beyond the largest radius.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class PolarToCartesian2d
    {
        private void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            double cx = outputData.width / 2.0, cy = outputData.height / 2.0;
            int channels = Image2dDataPixels.GetChannels(outputData.PixelType);
            double rowsPerRadian = (inputData.height - 1) / (2 * Math.PI);
            for (int y = 0; y < outputData.height; y++)
            {
                for (int x = 0; x < outputData.width; x++)
                {
                    double dx = x - cx, dy = y - cy;
                    double radius = Math.Sqrt(dx * dx + dy * dy);
                    double row = (Math.PI - Math.Atan2(dy, dx)) * rowsPerRadian;
                    for (int c = 0; c < channels; c++)
                    {
                        Image2dDataPixels.Set(outputData, x, y, c, Image2dDataPixels.Sample(inputData, radius, row, c, this.Interpolation != Interpolation.NearestNeighbour));
                    }
                }
            }
        }
    }
}
