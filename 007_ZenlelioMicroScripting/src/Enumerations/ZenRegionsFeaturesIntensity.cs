namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting names of the intensity features of a Regions class, measured in an image channel (FeatureModuleRegions names of hierarchy Intensity). Each member's name is
    /// the feature name that AddFeature hands to the analysis setting (ToString), so the members
    /// keep the spelling of the feature methods.
    /// </summary>
    public enum ZenRegionsFeaturesIntensity
    {
        RegionsIntensityMaximum,
        RegionsIntensityMean,
        RegionsIntensityMinimum,
        RegionsIntensityStd,
        RegionsIntensityRange,
        RegionsIntensitySum0,
        RegionsIntensitySum1,
        RegionsIntensitySum2,
    }
}
