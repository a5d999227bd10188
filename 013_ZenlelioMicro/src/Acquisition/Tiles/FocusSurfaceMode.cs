/*
 * Where the Z of a tile position comes from: no surface (the region's own Z), a surface through
 * the support points of the whole sample holder (global) or of each region (local), or a constant
 * Z per region or per tile. The short names are the same values under the names other callers use.
 */
namespace Zenlelio.Micro.Acquisition
{
    public enum FocusSurfaceMode
    {
        NoSurface,
        GlobalSurface,
        LocalSurface,
        ZConstant,
        PerRegionZConstant,
        PerTileZConstant,
        FocusMap,
        SupportPointsUsed,

    }
}
