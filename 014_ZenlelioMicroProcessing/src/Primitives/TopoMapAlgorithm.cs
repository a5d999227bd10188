/*
 * The methods that build a depth (topography) map from a focus stack.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public enum TopoMapAlgorithm
    {
        Wavelets,
        ComplexWavelets,
        SubbandFiltering,
    }
}
