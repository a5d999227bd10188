/*
 * The computing half of ColocalizationTable2d (standard definitions): per plot region (Horizontal,
 * Vertical, Colocalization, Background, see ScatterPlot2d.GetRegion) and for the whole image, the
 * pixel count, the pixel counts with a nonzero value per channel, and the sums and sums of squares
 * of both channels; Pearson's correlation coefficient and the overlap coefficient
 * sum(h*v) / sqrt(sum(h^2) * sum(v^2)) of the colocalized pixels (entry 0) and of all pixels
 * (entry 1). Input 0 is the horizontal, input 1 the vertical channel; a third input is a mask
 * (only nonzero pixels count); with scatter regions only pixels in a selected region count.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using static Zenlelio.Micro.Processing.ScatterPlot;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ColocalizationTable2d
    {
        public ImageStats ExecuteOnData(Image2dData[] inputs, int thresholdHorizontal, int thresholdVertical)
        {
            return this.ExecuteOnData(inputs, thresholdHorizontal, thresholdVertical, null);
        }

        public ImageStats ExecuteOnData(Image2dData[] inputs, int thresholdHorizontal, int thresholdVertical, ScatterRegions scatterRegions)
        {
            var stats = new ImageStats(false);
            bool[,] regionMask = ScatterPlot2d.GetRegionMask(scatterRegions);
            int width = Math.Min(inputs[0].width, inputs[1].width);
            int height = Math.Min(inputs[0].height, inputs[1].height);
            // Sums of h*v: colocalized region and all pixels.
            double productColocalization = 0, productGlobal = 0;

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (inputs.Length > 2 && ScatterPlot2d.GetValue(inputs[2], x, y) == 0)
                    {
                        continue;
                    }

                    double h = ScatterPlot2d.GetValue(inputs[0], x, y);
                    double v = ScatterPlot2d.GetValue(inputs[1], x, y);
                    if (!ScatterPlot2d.IsInRegions(regionMask, scatterRegions, h, v))
                    {
                        continue;
                    }

                    int region = ScatterPlot2d.GetRegion(h, v, thresholdHorizontal, thresholdVertical);
                    foreach (int i in new[] { region, (int)PlotRegion.Global })
                    {
                        stats.Area[i] += 1;
                        stats.AreaHorizontal[i] += h != 0 ? 1 : 0;
                        stats.AreaVertical[i] += v != 0 ? 1 : 0;
                        stats.SumGrayHorizontal[i] += h;
                        stats.SumGrayVertical[i] += v;
                        stats.SumGraySquareHorizontal[i] += h * h;
                        stats.SumGraySquareVertical[i] += v * v;
                    }

                    productGlobal += h * v;
                    if (region == (int)PlotRegion.Colocalization)
                    {
                        productColocalization += h * v;
                    }
                }
            }

            SetCoefficients(stats, 0, (int)PlotRegion.Colocalization, productColocalization);
            SetCoefficients(stats, 1, (int)PlotRegion.Global, productGlobal);
            return stats;
        }

        /// <summary>
        /// Pearson and overlap coefficients of one region from its sums (0 where undefined).
        /// </summary>
        private static void SetCoefficients(ImageStats stats, int entry, int region, double sumProduct)
        {
            double n = stats.Area[region];
            double sh = stats.SumGrayHorizontal[region], sv = stats.SumGrayVertical[region];
            double shh = stats.SumGraySquareHorizontal[region], svv = stats.SumGraySquareVertical[region];

            double covariance = sumProduct - (sh * sv / Math.Max(n, 1));
            double varianceH = shh - (sh * sh / Math.Max(n, 1));
            double varianceV = svv - (sv * sv / Math.Max(n, 1));
            double denominator = Math.Sqrt(varianceH * varianceV);
            stats.PearsonCoefficient[entry] = n > 1 && denominator > 0 ? covariance / denominator : 0;

            double overlap = Math.Sqrt(shh * svv);
            stats.Overlap[entry] = overlap > 0 ? sumProduct / overlap : 0;
        }
    }
}
