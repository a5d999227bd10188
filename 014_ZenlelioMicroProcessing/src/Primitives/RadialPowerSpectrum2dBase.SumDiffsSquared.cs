/*
 * The line kernel of RadialPowerSpectrum2dBase.SumDiffsSquared: the sum of the squared differences
 * of neighbouring values, sum over x = 1 .. width - 1 of (v[x] - v[x - 1])^2, on one Gray32Float
 * line of the spectrum image.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System;

    public abstract partial class RadialPowerSpectrum2dBase
    {
        private static unsafe double SumDiffsSquaredUnsafe(IntPtr line, int width)
        {
            float* values = (float*)line;
            double sum = 0;
            for (int x = 1; x < width; x++)
            {
                double difference = values[x] - values[x - 1];
                sum += difference * difference;
            }

            return sum;
        }
    }
}
