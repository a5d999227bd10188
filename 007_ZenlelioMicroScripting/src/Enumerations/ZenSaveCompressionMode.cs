namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of SaveCompressionMode: the same member names.
    /// </summary>
    public enum ZenSaveCompressionMode
    {
        Uncompressed,
        AsIs,
        Compressed,
        ForceCompressed,
    }
}
