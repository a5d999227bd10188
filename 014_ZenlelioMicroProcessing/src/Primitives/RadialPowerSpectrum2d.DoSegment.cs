/*
 * The ring kernels of RadialPowerSpectrum2d (absent; a standard definition, as in
 * RadialPowerSpectrum2dIpp): output value R is the radially averaged power spectrum, the mean of
 * |F|^2 = Re^2 + Im^2 over the points (x, y) of ring R that the partition lists (the quarter
 * plane of non-negative frequencies of the unshifted spectrum). DoSegmentLog writes log10 of the
 * mean (0 where the mean is not positive).
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System.Linq;
    using CyriTix;

    public sealed partial class RadialPowerSpectrum2d
    {
        private sealed partial class RadialPowerSpectrumParallel
        {
            private unsafe void DoSegment(Gray64ComplexFloatPixel** inp, float** radialPowerSpectrum, IGrouping<int, Partitioning.Triple> segment)
            {
                radialPowerSpectrum[0][segment.Key] = (float)MeanPower(inp, segment);
            }

            private unsafe void DoSegmentLog(Gray64ComplexFloatPixel** inp, float** radialPowerSpectrum, IGrouping<int, Partitioning.Triple> segment)
            {
                double mean = MeanPower(inp, segment);
                radialPowerSpectrum[0][segment.Key] = mean > 0 ? (float)System.Math.Log10(mean) : 0f;
            }

            private static unsafe double MeanPower(Gray64ComplexFloatPixel** inp, IGrouping<int, Partitioning.Triple> segment)
            {
                double sum = 0;
                int count = 0;
                foreach (Partitioning.Triple t in segment)
                {
                    Gray64ComplexFloatPixel p = inp[t.Y][t.X];
                    sum += (double)p.Real * p.Real + (double)p.Imaginary * p.Imaginary;
                    count++;
                }

                return count > 0 ? sum / count : 0;
            }
        }
    }
}
