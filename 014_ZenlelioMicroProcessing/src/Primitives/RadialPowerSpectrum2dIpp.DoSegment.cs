/*
 * The ring kernels of RadialPowerSpectrum2dIpp: output value R is the radially averaged power
 * spectrum, the mean of the power values (the FFT image holds |F|^2 already) over the points
 * (x, y) of ring R that the partition lists (the quarter plane of non-negative frequencies of the
 * unshifted spectrum).
 * DoSegmentLog writes log10 of the mean (0 where the mean is not positive).
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System.Linq;

    public sealed partial class RadialPowerSpectrum2dIpp
    {
        private sealed partial class RadialPowerSpectrumParallel
        {
            private unsafe void DoSegment(float** inp, float** radialPowerSpectrum, IGrouping<int, Partitioning.Triple> segment)
            {
                radialPowerSpectrum[0][segment.Key] = (float)this.MeanPower(inp, segment);
            }

            private unsafe void DoSegmentLog(float** inp, float** radialPowerSpectrum, IGrouping<int, Partitioning.Triple> segment)
            {
                double mean = this.MeanPower(inp, segment);
                radialPowerSpectrum[0][segment.Key] = mean > 0 ? (float)System.Math.Log10(mean) : 0f;
            }

            private unsafe double MeanPower(float** inp, IGrouping<int, Partitioning.Triple> segment)
            {
                double sum = 0;
                int count = 0;
                foreach (Partitioning.Triple t in segment)
                {
                    sum += inp[t.Y][t.X];
                    count++;
                }

                return count > 0 ? sum / count : 0;
            }
        }
    }
}
