/*
 * The step size optimization of the iterative deconvolution.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public enum DcvOptimization
    {
        None,
        Nonadaptive,
        Analytical,
        LineSearch,
        NumericalGradient,
    }
}
