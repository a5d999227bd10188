namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.Primitives.ColorConversionModel: the same member names.
    /// </summary>
    public enum ZenColorConversionModel
    {
        HlsToRgb,
        RgbToHls,
    }
}
