namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.SplitScenes.CompressionMethod: the same member names.
    /// </summary>
    public enum ZenCompressionMethod
    {
        None = 0,
        Jpg = 1,
        JpgXr = 2,
    }
}
