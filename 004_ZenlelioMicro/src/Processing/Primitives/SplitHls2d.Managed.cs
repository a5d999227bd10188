/*
 * The managed path of SplitHls2d (absent): the same RGB to hue/lightness/saturation split as the
 * performance-primitives path, whose stand-in computes it in plain C#, so both paths share one
 * conversion.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class SplitHls2d
    {
        private static void ExecuteOnData(Image2dData inputData, Image2dData outputDataH, Image2dData outputDataL, Image2dData outputDataS, PixelType dstPixelType)
        {
            ExecuteOnDataIpp(inputData, outputDataH, outputDataL, outputDataS, dstPixelType);
        }
    }
}
