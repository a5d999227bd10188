using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// A graphic that draws a tile region of the sample holder: it follows the region's outline,
    /// and the user's edits of the graphic change the region.
    /// </summary>
    public interface ITileRegionGraphics
    {
        /// <summary>The region drawn (null until <see cref="Initialize"/>).</summary>
        TileRegion TileRegion { get; }

        /// <summary>True when the graphic is placed with the predefined size instead of being drawn.</summary>
        bool IsPredefinedDrawingMode { get; set; }

        /// <summary>True when the region's name and tile count are shown beside it.</summary>
        bool IsTileRegionInfoVisible { get; set; }

        /// <summary>Binds the graphic to <paramref name="tileRegion"/>.</summary>
        void Initialize(TileRegion tileRegion);

        /// <summary>Stops following the region (the region stays readable).</summary>
        void Uninitialize();
    }
}
