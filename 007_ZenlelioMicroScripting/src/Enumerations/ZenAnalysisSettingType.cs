namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// The kind of image analysis setting that a new ZenImageAnalysisSetting starts from.
    /// </summary>
    public enum ZenAnalysisSettingType
    {
        Default,
        ExternalMask,
        Empty,
        Binary,
        WholeImage,
    }
}
