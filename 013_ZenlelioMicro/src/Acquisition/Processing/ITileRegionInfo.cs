using System.Collections.Generic;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// Represents TileRegion information of a calibrated camera.
    public interface ITileRegionInfo
    {
        /// number of columns of a tile region
        int ColumnCount { get; }
        /// number of rows of a tile region
        int RowCount { get; }
        /// expected overlap in percent of a tile region.
        double Overlap { get; }

        /// enumerates the available tiles.
        IEnumerable<Tile> EnumTiles();
    }
}
