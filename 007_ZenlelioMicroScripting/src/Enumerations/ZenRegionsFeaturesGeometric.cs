namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting names of the geometric and position features of a Regions class (FeatureModuleRegions names other than the image and intensity features). Each member's name is
    /// the feature name that AddFeature hands to the analysis setting (ToString), so the members
    /// keep the spelling of the feature methods.
    /// </summary>
    public enum ZenRegionsFeaturesGeometric
    {
        ClassID,
        ClassName,
        ClassColor,
        RegionsArea,
        RegionsArea1,
        RegionsCount,
        RegionsAreaPercentage,
        RegionsBoundLeft,
        RegionsBoundTop,
        RegionsBoundRight,
        RegionsBoundBottom,
        RegionsMeanArea,
        RegionsMeanCenterX,
        RegionsMeanCenterY,
        ParentID,
        ID,
        FrameArea1,
        FrameArea,
    }
}
