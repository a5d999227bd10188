/*
 * Prepares a preview by giving the function's dynamic core function a copy of the ROI bounds;
 * scale and token are ignored.
 */
using System.Threading;
using CyriTix;

namespace Zenlelio.Micro.Processing.Reflection
{
    public class RoiBoundsPreviewProvider : IPreviewProvider
    {
        public GeneralizedFunction GetPreviewFunction(GeneralizedFunction function, double scale, SubsetBounds roiBounds, CancellationToken token)
        {
            // Keep the CoreFunction dynamic
            dynamic f = function.CoreFunction;
            // Cloning keeps later changes to the caller's roiBounds from reaching the function.
            f.RoiBounds = roiBounds.Clone();

            return function;
        }
    }
}
