/*
 * The first estimate of the iterative deconvolution: the input, the last result, zero, the
 * input's mean, the inverse-filtered input or the theoretical point spread function.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public enum EstimatePrecondition
    {
        Input,
        Last,
        Zero,
        Mean,
        InverseFilter,
        TheoreticalPsf,
    }
}
