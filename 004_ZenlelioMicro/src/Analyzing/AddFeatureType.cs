/*
 * Where a selected feature is added: to the single region, the regions or the draw region
 * features.
 */
namespace Zenlelio.Micro.Analyzing
{
    public enum AddFeatureType
    {
        Region,
        Regions,
        DrawRegion,
    }
}
