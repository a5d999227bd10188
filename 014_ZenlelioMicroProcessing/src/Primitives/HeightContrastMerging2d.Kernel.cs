/*
 * The computing half of HeightContrastMerging2d (absent; a contrast-weighted blend). Input and
 * Input2 are two height maps, Input3 the contrast map. The weight of Input is the contrast scaled
 * linearly from MinimumValue (weight 0) to MaximumValue (weight 1) and clamped, 0 and 1 where the
 * limits are not set: out = w * Input + (1 - w) * Input2. Where Input2 has no value (NaN, or
 * negative as a height), Input is kept.
 */
using System;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class HeightContrastMerging2d
    {
        private unsafe void ExecuteOnData(Image2dData height, Image2dData height2, Image2dData contrast, Image2dData output, IFunctionExecuteSite site)
        {
            float minimum = float.IsNaN(minimumValue) ? 0f : minimumValue;
            float maximum = float.IsNaN(maximumValue) ? 1f : maximumValue;
            float range = maximum - minimum;
            float** h1 = (float**)height.dataLines;
            float** h2 = (float**)height2.dataLines;
            float** c = (float**)contrast.dataLines;
            float** outH = (float**)output.dataLines;
            for (int y = 0; y < output.height; y++)
            {
                for (int x = 0; x < output.width; x++)
                {
                    float other = h2[y][x];
                    if (float.IsNaN(other) || other < 0)
                    {
                        outH[y][x] = h1[y][x];
                        continue;
                    }

                    float w = range > 0 ? (c[y][x] - minimum) / range : (c[y][x] >= maximum ? 1f : 0f);
                    w = Math.Max(0f, Math.Min(1f, float.IsNaN(w) ? 0f : w));
                    outH[y][x] = w * h1[y][x] + (1 - w) * other;
                }

                if (site != null && site.CancellationPending)
                {
                    return;
                }
            }
        }
    }
}
