/*
 * The noise model (likelihood) of the deconvolution merit functions.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public enum Likelihood
    {
        Gauss,
        Poisson,
        PoissonMeinel,
        PoissonRichardsonLucy,
        GaussJansonVanCittert,
    }
}
