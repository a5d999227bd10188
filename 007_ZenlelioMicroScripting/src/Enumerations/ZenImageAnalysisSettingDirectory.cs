namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of ImageAnalysisSettingDirectory: the same member names.
    /// </summary>
    public enum ZenImageAnalysisSettingDirectory
    {
        User,
        Workgroup,
    }
}
