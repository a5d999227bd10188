/*
 * The deconvolution algorithms that the deconvolution application offers.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public enum DcvAlgorithm
    {
        NearestNeighbour,
        RegularizedInverse,
        FastIterative,
        ConstrainedIterative,
    }
}
