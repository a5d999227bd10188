/*
 * The regularization of the deconvolution merit functions.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public enum Regularization
    {
        None,
        ZeroOrder,
        Identity,
        FirstOrder,
        SecondOrder,
        TotalVariation,
    }
}
