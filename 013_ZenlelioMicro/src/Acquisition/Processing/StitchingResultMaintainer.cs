/*
 * Thread-safe record of where each stitched tile was placed, keyed by grid row and column and
 * holding integer X/Y positions. Callers add a tile once, then query a single tile, test presence,
 * find the nearest placed tile in a row, or compute the mean position step between horizontally
 * adjacent tiles. The column/row parameter order differs between methods, while the key is always
 * built as RowCol(row, column).
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using CyriTix;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public class StitchingResultMaintainer
    {
        private struct TileInfo
        {
            private readonly int positionX;
            private readonly int positionY;

            public TileInfo(int positionX, int positionY)
            {
                this.positionX = positionX;
                this.positionY = positionY;
            }

            public int PositionX { get { return positionX; } }
            public int PositionY { get { return positionY; } }
        }

        private ConcurrentDictionary<RowCol, TileInfo> tileList;

        public StitchingResultMaintainer()
        {
            tileList = new ConcurrentDictionary<RowCol, TileInfo>();
        }

        public int NumberOfTiles { get { return tileList.Count; } }

        public bool AddStitchedTile(int column, int row, int positionX, int positionY)
        {
            // TryAdd returns false for a cell that is already present and keeps the first stored
            // position.
            return tileList.TryAdd(new RowCol(row, column), new TileInfo(positionX, positionY));
        }

        public bool GetStitchedTile(int column, int row, out int positionX, out int positionY)
        {
            TileInfo tileInfo;
            if (tileList.TryGetValue(new RowCol(row, column), out tileInfo))
            {
                positionX = tileInfo.PositionX;
                positionY = tileInfo.PositionY;
                return true;
            }
            // On a miss both outputs are set to int.MinValue and false is returned.
            positionX = positionY = int.MinValue;
            return false;
        }

        public bool IsTilePreset(int column, int row)
        {
            return tileList.ContainsKey(new RowCol(row, column));
        }

        public Tuple<int, int, int, int> SearchNearestByTileInRow(int row, int column)
        {
            var tileInRow = tileList.Where(tileInfo => tileInfo.Key.Row == row);
            int minDist = int.MaxValue;
            TileInfo nearestTileInfo = default(TileInfo);
            int nearestColumn = -1;
            foreach (var info in tileInRow)
            {
                int dist = Math.Abs(info.Key.Column - column);
                // A neighbour at distance 1 is returned as soon as it is found. Dictionary order
                // is unspecified, so either side's neighbour may be returned.
                if (dist == 1) // Everything else we can find faster by going from top to bottom ;)
                {
                    return new Tuple<int, int, int, int>(info.Key.Column, info.Key.Row,
                        info.Value.PositionX, info.Value.PositionY);
                }
                // A tile in the same column has distance 0 and wins unless a distance-1 tile is
                // met first. Ties keep the first tile seen.
                if (dist < minDist)
                {
                    nearestTileInfo = info.Value;
                    nearestColumn = info.Key.Column;
                    minDist = dist;
                }
            }
            // Tuple is (column, row, positionX, positionY). It is null when the row has no stored
            // tiles.
            return minDist == int.MaxValue ? null : new Tuple<int, int, int, int>(nearestColumn, row,
                nearestTileInfo.PositionX, nearestTileInfo.PositionY);
        }

        public Tuple<int, double, double> CalcMeanDisplacementPerColumn(int row)
        {
            var tileInverseRow =
                tileList.Where(tileInfo => tileInfo.Key.Row == row).OrderByDescending(tileInfo => -tileInfo.Key.Column).ToList();
            double meanXDist = 0;
            double meanYDist = 0;

            if (tileInverseRow.Count < 2) return null; // Sanity check.

            int nrOfContinuousColumns = 0;
            for (int i = 1; i < tileInverseRow.Count; ++i)
            {
                // Only pairs with column difference 1 contribute. For example, columns 0, 1 and 3
                // at X positions 0, 1900 and 5700 give one pair, a count of 1 and a mean X of
                // 1900. The 1→3 gap is skipped.
                int colDist = tileInverseRow[i].Key.Column - tileInverseRow[i - 1].Key.Column;
                if (colDist == 1)
                {
                    meanXDist += tileInverseRow[i].Value.PositionX - tileInverseRow[i - 1].Value.PositionX;
                    meanYDist += tileInverseRow[i].Value.PositionY - tileInverseRow[i - 1].Value.PositionY;
                    ++nrOfContinuousColumns;
                }
            }
            if (nrOfContinuousColumns < 1) return null;
            meanXDist /= nrOfContinuousColumns;
            meanYDist /= nrOfContinuousColumns;

            // Tuple is (number of adjacent pairs, mean X step, mean Y step). It is null when fewer
            // than two tiles exist or when none are adjacent.
            return new Tuple<int, double, double>(nrOfContinuousColumns, meanXDist, meanYDist);
        }
    }
}
