/*
 * How stitching finds the global tile positions.
 */
namespace Zenlelio.Micro.Processing
{
    public enum StitchingOptimizationMode
    {
        Auto,
        Quick,
        Fast,
        MinimumSpanningTree,
        Pseudoglobal,
    }
}
