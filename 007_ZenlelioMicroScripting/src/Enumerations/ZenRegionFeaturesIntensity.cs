namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting names of the intensity features of a Region class, measured in an image channel (FeatureModuleRegion names of hierarchy Intensity). Each member's name is
    /// the feature name that AddFeature hands to the analysis setting (ToString), so the members
    /// keep the spelling of the feature methods.
    /// </summary>
    public enum ZenRegionFeaturesIntensity
    {
        IntensityMaximum,
        IntensityMean,
        IntensityMinimum,
        IntensityRange,
        IntensityStd,
        IntensitySum0,
        IntensitySum1,
        IntensitySum2,
    }
}
