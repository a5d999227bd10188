/*
 * The fields Marr uses and does not declare: the composer that exists while ExecuteCore runs and
 * the progress share of one subset, set in ExecuteImageAccessorArray.
 */
using Zenlelio.Micro.Processing.Components;

namespace Zenlelio.Micro.Processing
{
    public partial class Marr
    {
        private FunctionComposer composer;

        private double globalWeights;
    }
}
