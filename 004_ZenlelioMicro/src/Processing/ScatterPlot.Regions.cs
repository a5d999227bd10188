/*
 * The plot regions of the scatter plot (the indexes of the ImageStats arrays that
 * ColocalizationTable reads) and Accumulate, which sums one call's plot into the frequency
 * accumulator.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
    public partial class ScatterPlot
    {
        /// <summary>
        /// The regions the two thresholds cut the scatter plot into, and the whole image.
        /// </summary>
        public enum PlotRegion : byte
        {
            Horizontal = 0,
            Vertical = 1,
            Colocalization = 2,
            Background = 3,
            Global = 4
        }

        /// <summary>
        /// Adds the plot to the frequency accumulator (both Gray32Float, same size) and returns the
        /// largest summed frequency.
        /// </summary>
        private unsafe float Accumulate(Image2d plot)
        {
            float max = 0f;
            using (new ImageDataLock(plot, freqAccumulator))
            {
                Image2dData source = plot.Data;
                Image2dData target = freqAccumulator.Data;
                int width = Math.Min(source.width, target.width);
                int height = Math.Min(source.height, target.height);
                for (int y = 0; y < height; y++)
                {
                    float* src = ((float**)source.dataLines)[y];
                    float* dst = ((float**)target.dataLines)[y];
                    for (int x = 0; x < width; x++)
                    {
                        dst[x] += src[x];
                        if (dst[x] > max)
                        {
                            max = dst[x];
                        }
                    }
                }
            }

            return max;
        }
    }
}
