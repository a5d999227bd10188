/*
 * The scatter-region form of ColocalizationThreshold2d.ExecuteOnData: the automatic thresholds of
 * the pixels whose scatter-plot position lies in a selected region. It narrows the mask (input 2)
 * to those pixels and runs the mask form on it.
 */
using CyriTix;
using CyriTix.Primitives;
using static Zenlelio.Micro.Processing.ScatterPlot;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ColocalizationThreshold2d
    {
        public unsafe static void ExecuteOnData(Image2dData[] inputDataArray, ref int thresholdHorizontal, ref int thresholdVertical, ScatterRegions scatterRegions)
        {
            bool[,] regionMask = ScatterPlot2d.GetRegionMask(scatterRegions);
            Image2dData mask = inputDataArray[2];
            using (var narrowed = new Image2d(mask.width, mask.height, PixelType.Gray8))
            using (new ImageDataLock(narrowed))
            {
                Image2dData narrowedData = narrowed.Data;
                for (int y = 0; y < mask.height; y++)
                {
                    byte* line = ((byte**)narrowedData.dataLines)[y];
                    for (int x = 0; x < mask.width; x++)
                    {
                        bool taken = ScatterPlot2d.GetValue(mask, x, y) != 0
                            && ScatterPlot2d.IsInRegions(regionMask, scatterRegions, ScatterPlot2d.GetValue(inputDataArray[0], x, y), ScatterPlot2d.GetValue(inputDataArray[1], x, y));
                        line[x] = (byte)(taken ? 255 : 0);
                    }
                }

                ExecuteOnData(new[] { inputDataArray[0], inputDataArray[1], narrowedData }, ref thresholdHorizontal, ref thresholdVertical);
            }
        }
    }
}
