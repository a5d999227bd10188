/*
 * Adapts a TileRegion to ITileRegionInfo by passing through its column count, row count and
 * overlap, and by flattening its tile rows into one lazily enumerated sequence. The sequence runs
 * row by row, in the order TileRows and each row supply them. Each enumeration reads the wrapped
 * region again, so later changes to it are visible.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public class TileRegionInfoOnTileRegion : ITileRegionInfo
    {
        private readonly TileRegion tileRegion;

        public TileRegionInfoOnTileRegion(TileRegion tileRegion)
        {
            this.tileRegion = tileRegion;
        }

        public int ColumnCount { get { return tileRegion.Columns; } }
        public int RowCount { get { return tileRegion.Rows; } }
        public double Overlap { get { return tileRegion.Overlap; } }

        public IEnumerable<Tile> EnumTiles()
        {
            foreach (var tileCollection in tileRegion.TileRows)
            {
                foreach (var tile in tileCollection)
                {
                    yield return tile;
                }
            }
        }
    }
}
