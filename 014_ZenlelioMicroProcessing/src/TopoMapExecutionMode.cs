/*
 * The steps of a topography map.
 */
namespace Zenlelio.Micro.Processing
{
    public enum TopoMapExecutionMode
    {
        MapTopography,
        ComposeTopoMap,
        ComposeSubbandFusion,
        SubbandSelectionRule,
        SubbandMaxFilter,
        MajorityFilter,
        SmoothBinomial,
    }
}
