namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting names of the image features of a region class (FeatureModuleImage: acquisition time, channel, indices, stage position, scale). Each member's name is
    /// the feature name that AddFeature hands to the analysis setting (ToString), so the members
    /// keep the spelling of the feature methods.
    /// </summary>
    public enum ZenImageFeatures
    {
        ImageAcquisitionTime,
        ImageChannelName,
        ImageDepthOfFocus,
        ImageFocusPosition,
        ImageFocusPositionRelative1,
        ImageFocusPositionRelative12,
        ImageIndexChannel,
        ImageIndexPosition,
        ImageIndexBlock,
        ImageIndexScene,
        ImageIndexTime,
        ImageIndexZ,
        ImageDocumentName,
        ImageRelativeTime,
        ImageRelativeTime1,
        ImageRelativeTime2,
        ImageRelativeTime3,
        ImageRelativeTime4,
        ImageLastWriteTime,
        ImageStageXPosition,
        ImageStageYPosition,
        ImageStageXPosition0,
        ImageStageYPosition0,
        ImageScaleX,
        ImageScaleY,
    }
}
