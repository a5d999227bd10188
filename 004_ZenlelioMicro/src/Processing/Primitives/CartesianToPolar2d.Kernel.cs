/*
 * The computing half of CartesianToPolar2d (absent; a standard definition): output row i is the
 * ray at the angle of CosTheta[i]/SineTheta[i] from the centre of the input plane, column r the
 * point at radius r on it; the input is read by the Interpolation mode (bilinear for Linear and
 * Cubic, else the nearest pixel), 0 outside the input and its border.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class CartesianToPolar2d
    {
        private void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            double cx = inputData.width / 2.0, cy = inputData.height / 2.0;
            int channels = Image2dDataPixels.GetChannels(outputData.PixelType);
            int rows = Math.Min(outputData.height, this.cosTheta.Length);
            for (int i = 0; i < rows; i++)
            {
                for (int r = 0; r < outputData.width; r++)
                {
                    double x = cx + r * this.cosTheta[i], y = cy + r * this.sineTheta[i];
                    for (int c = 0; c < channels; c++)
                    {
                        Image2dDataPixels.Set(outputData, r, i, c, Image2dDataPixels.Sample(inputData, x, y, c, this.Interpolation != Interpolation.NearestNeighbour));
                    }
                }
            }
        }
    }
}
