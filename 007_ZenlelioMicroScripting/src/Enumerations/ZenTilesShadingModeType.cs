namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.Primitives.TilesShadingModeType: the same member names.
    /// </summary>
    public enum ZenTilesShadingModeType
    {
        Global,
        Camera,
    }
}
