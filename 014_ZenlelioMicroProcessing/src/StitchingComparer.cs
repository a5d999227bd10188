/*
 * How stitching compares overlapping tiles.
 */
namespace Zenlelio.Micro.Processing
{
    public enum StitchingComparer
    {
        NormalizedCorrelation,
        NormalizedCorrelationIpp,
        RMS,
        Hierarchical,
    }
}
