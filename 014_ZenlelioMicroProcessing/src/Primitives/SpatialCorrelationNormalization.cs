/*
 * The normalization of a spatial correlation.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public enum SpatialCorrelationNormalization
    {
        None,
        Normalized,
    }
}
