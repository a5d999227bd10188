/*
 * The computing half of HeightmapReconstruction2d (absent). Input is the height map in which
 * pixels without a height (bad contrast that local interpolation could not fill) are marked by a
 * negative or NaN value; Input2 is the lower resolution (smoothed) height map. Marked pixels take
 * the value of Input2 (0 where that has none either), all others keep their own.
 */
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class HeightmapReconstruction2d
    {
        private static unsafe void ExecuteOnData(Image2dData height, Image2dData lowResolution, Image2dData output, IFunctionExecuteSite site)
        {
            float** h = (float**)height.dataLines;
            float** low = (float**)lowResolution.dataLines;
            float** outH = (float**)output.dataLines;
            for (int y = 0; y < output.height; y++)
            {
                for (int x = 0; x < output.width; x++)
                {
                    float value = h[y][x];
                    if (float.IsNaN(value) || value < 0)
                    {
                        float replacement = low[y][x];
                        value = float.IsNaN(replacement) || float.IsInfinity(replacement) || replacement < 0 ? 0 : replacement;
                    }

                    outH[y][x] = value;
                }

                if (site != null && site.CancellationPending)
                {
                    return;
                }
            }
        }
    }
}
