/*
 * The steps of the iterative deconvolution before which its likelihood terms free memory.
 */
namespace Zenlelio.Micro.Processing
{
    public enum ProfilingEvent
    {
        DerivativeOperator,
    }
}
