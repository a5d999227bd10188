/*
 * The computing half of HeightmapInterpolation2d (absent; a region-growing fill). Input is the
 * height map, Input2 its contrast quality (1 best). A pixel whose quality is at least
 * BadContrastThreshold is good and passes unchanged. A bad pixel with good direct neighbours (its
 * 8-neighbourhood) takes their quality-weighted mean height and is marked good (Output2 gets the
 * threshold). A bad pixel without good neighbours is left for a further pass: Output gets -1 (no
 * height) and Output2 zero, and MorePixelsForInterpolation is set.
 */
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class HeightmapInterpolation2d
    {
        private unsafe void ExecuteOnData(Image2dData height, Image2dData quality, Image2dData output, Image2dData output2, IFunctionExecuteSite site)
        {
            float threshold = (float)BadContrastThreshold;
            float** h = (float**)height.dataLines;
            float** q = (float**)quality.dataLines;
            float** outH = (float**)output.dataLines;
            float** outQ = (float**)output2.dataLines;
            bool more = false;
            for (int y = 0; y < output.height; y++)
            {
                for (int x = 0; x < output.width; x++)
                {
                    float value = q[y][x];
                    if (value >= threshold && h[y][x] >= 0)
                    {
                        outH[y][x] = h[y][x];
                        outQ[y][x] = value;
                        continue;
                    }

                    double sum = 0;
                    double weights = 0;
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            float neighbour = q[y + dy][x + dx];
                            if ((dx != 0 || dy != 0) && neighbour >= threshold && neighbour > 0 && h[y + dy][x + dx] >= 0)
                            {
                                sum += neighbour * h[y + dy][x + dx];
                                weights += neighbour;
                            }
                        }
                    }

                    if (weights > 0)
                    {
                        outH[y][x] = (float)(sum / weights);
                        outQ[y][x] = threshold;
                    }
                    else
                    {
                        outH[y][x] = -1;
                        outQ[y][x] = 0;
                        more = true;
                    }
                }

                if (site != null && site.CancellationPending)
                {
                    break;
                }
            }

            if (more)
            {
                morePixelsForInterpolation = true;
            }
        }
    }
}
