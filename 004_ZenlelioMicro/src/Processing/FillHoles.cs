/*
 * Selects the hole-filling operation of FillScrapMarkBasics under the function name FillHoles.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("FillHoles")]
    public class FillHoles : FillScrapMarkBasics
    {
        public FillHoles()
        {
            FunctionSelect = "FillHoles";
        }
    }
}
