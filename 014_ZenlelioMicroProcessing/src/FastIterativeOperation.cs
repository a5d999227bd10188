/*
 * The update steps of the fast iterative deconvolution.
 */
namespace Zenlelio.Micro.Processing
{
    public enum FastIterativeOperation
    {
        Normalization,
        MeinelUpdate,
        RegularizedMeinelUpdate,
        MeinelTvUpdate,
        RlTvUpdate,
    }
}
