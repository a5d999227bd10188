/*
 * Picks focus points from tile grids by taking every n-th row of each region and, within each
 * chosen row, every n-th tile. Rows are found by grouping tiles on exact Y and ordering the groups
 * by Y, and the tiles in a row are ordered by X. Null regions are skipped, and the points of all
 * regions are concatenated in input order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Zenlelio.Micro.Acquisition
{
    public sealed class EveryNthRowAndColumnFocusPointStrategy : IFocusPointStrategy 
    {
        private readonly int n;

        /// <summary>
        /// Creates an instance of <see cref="EveryNthRowAndColumnFocusPointStrategy"/>.
        /// </summary>
        /// <param name="n">Every n-th tile from each row and column will produce a focus point.</param>
        public EveryNthRowAndColumnFocusPointStrategy(int n)
        {
            this.n = n;
        }

        /// <summary>
        /// Gets the value of n. Every n-th tile from each row and column will produce a focus point.
        /// </summary>
        public int N
        {
            get { return this.n; }
        }

        /// <summary>
        /// Calculates the focus points based on the strategy.
        /// </summary>
        /// <param name="tileRegions">Tile regions.</param>
        /// <param name="tileSize">The tile size in microns.</param>
        /// <returns>The focus points.</returns>
        public IEnumerable<Point3D> CalculateFocusPoints(IEnumerable<IList<Point3D>> tileRegions, Size tileSize)
        {
            // Runs as soon as CalculateFocusPoints is called, because this method is not an
            // iterator; the per-region work below runs only when the result is enumerated.
            FocusPointStrategyHelper.CheckArgs(tileRegions, tileSize);

            // tileSize only goes to the argument check. The returned points are the input Point3D
            // values themselves, Z included.
            return tileRegions
                .Where(region => region != null)
                .SelectMany(this.CalculateFocusPoints);
        }

        private IEnumerable<Point3D> CalculateFocusPoints(IEnumerable<Point3D> region)
        {
            // Grouping compares Y exactly, so two tiles whose Y values differ by even a rounding
            // error form separate rows, which shifts which rows are picked.
            var rows = region
                .GroupBy(p => p.Y)
                .OrderBy(g => g.Key)
                .ToArray();

            // Expects n of at least 1, since the index advances by n. With n = 2 and rows at Y 0,
            // 10, 20 and 30, rows 0 and 20 are used. In a picked row of five tiles, indices 0, 2
            // and 4 are returned. The tile with the lowest Y and, within that row, the lowest X of
            // any nonempty region is therefore always a focus point.
            for (int rowIndex = 0; rowIndex < rows.Length; rowIndex += this.N)
            {
                var rowTiles = rows[rowIndex]
                    .OrderBy(tile => tile.X)
                    .ToArray();

                for (int tileIndex = 0; tileIndex < rowTiles.Length; tileIndex += this.N)
                {
                    yield return rowTiles[tileIndex];
                }
            }
        }
    }
}
