/*
 * Selects focus points by laying grids over the tile positions, behind a shared argument check.
 * The grid strategy flattens every tile position, sorts them by distance from their center of
 * gravity (farthest or nearest first, per PreferBorder), and then thins them with grids of growing
 * cell size, keeping the first point met in each cell. A last pass uses the configured cell size.
 * The sort order decides which tile survives in each cell, which is how the border or the middle
 * is favored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Media3D;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition
{
    internal class FocusPointStrategyHelper
    {
        /// <summary>
        /// Every strategy in this document calls this before it reads the regions. Null, zero and
        /// infinite values are rejected.
        /// </summary>
        public static void CheckArgs(IEnumerable<IList<Point3D>> tileRegions, Size tileSize)
        {
            if (tileRegions == null)
            {
                throw new ArgumentNullException("tileRegions");
            }

            if (tileSize.Height == 0 || tileSize.Width == 0 || double.IsInfinity(tileSize.Height) || double.IsInfinity(tileSize.Width))
            {
                throw new ArgumentException("tileSize.Height and tileSize.Width must be positive and finite.", "tileSize");
            }
        }
    }

    /// <summary>
    /// A focus point strategy which calculates multiple focus points for each tile, based on a <see cref="GridOrigin"/> and a <see cref="GridCellSize"/>.
    /// </summary>
    public sealed class GridFocusPointStrategy : IFocusPointStrategy
    {
        #region Member variables
        private readonly Size gridCellSize;
        /// <summary>
        /// Null means no origin was given. CalculateFocusPoints then anchors the grid on the sorted
        /// fallback point.
        /// </summary>
        private readonly Point3D? gridOrigin;
        #endregion

        #region Construction
        /// <summary>
        /// Instanciates a new <see cref="GridFocusPointStrategy"/>. The grid overlay will be calculated with the specified cell size and default grid origin.
        /// </summary>
        /// <param name="gridCellSize">The size of a grid tile.</param>
        public GridFocusPointStrategy(Size gridCellSize)
            : this(gridCellSize, null)
        {
        }


        /// <summary>
        /// Instanciates a new <see cref="GridFocusPointStrategy"/>. The grid overlay will be calculated with the specified cell size and grid origin.
        /// </summary>
        /// <param name="gridCellSize">Size of a grid tile.</param>
        /// <param name="gridOrigin">An origin for the focus point grid.</param>
        public GridFocusPointStrategy(Size gridCellSize, Point gridOrigin)
            : this(gridCellSize, (Point?)gridOrigin)
        {            
        }

        /// <summary>
        /// A 2D origin is lifted to Z=0; the comparer ignores Z anyway.
        /// </summary>
        private GridFocusPointStrategy(Size gridCellSize, Point? gridOrigin)
        {
            if (gridCellSize.Width == 0 || gridCellSize.Height == 0)
            {
                throw new ArgumentException("Width and Height of the grid cell must be non-zero.", "gridCellSize");
            }

            this.gridCellSize = gridCellSize;
            this.gridOrigin = null;
            if (gridOrigin.HasValue)
            {
                this.gridOrigin = new Point3D(gridOrigin.Value.X, gridOrigin.Value.Y, 0);
            }
       }
        #endregion
        
        #region Properties and public methods
        /// <summary>
        /// Gets the size of a grid cell.
        /// </summary>
        /// <value>The size of a grid cell.</value>
        public Size GridCellSize
        {
            get
            {
                return gridCellSize;
            }
        }

        /// <summary>
        /// Gets the origin of the grid.
        /// </summary>
        /// <value>The origin of the grid.</value>
        public Point? GridOrigin
        {
            get
            {
                // Converts the stored origin back to 2D, or returns null when none was set.
                Point? result = null;
                if (gridOrigin.HasValue)
                {
                    result = new Point(gridOrigin.Value.X, gridOrigin.Value.Y);
                }
                return result;
            }
        }

        /// <summary>
        /// If set to true, results in acquisition of the tile region's border. Otherwise a tile within the region close to its middle is chosen.
        /// </summary>
        public bool PreferBorder
        {
            get;
            set;
        }

        public IEnumerable<Point3D> CalculateFocusPoints(IEnumerable<IList<Point3D>> tileRegions, Size tileSize)
        {
            FocusPointStrategyHelper.CheckArgs(tileRegions, tileSize);

            // Null regions are skipped and all regions merge into one array, so region boundaries
            // play no part in the selection.
            var points = tileRegions.WhereNotNull().SelectMany(x => x).ToArray();
            var center = CenterOfGravityFocusPointStrategy.CalculateCenterOfGravity(points);

            // sort by the distance to center point
            Func<Point3D, double> distFunc = p =>
                {
                    double x = p.X - center.X;
                    double y = p.Y - center.Y;
                    return x * x + y * y;
                };
            Point3D fallback;
            if (PreferBorder)
            {
                // Farthest first. The last element, and so the fallback, is the point nearest the
                // center, as in the other branch.
                points = points.OrderByDescending(distFunc).ToArray();
                fallback = points.LastOrDefault();
            }
            else
            {
                points = points.OrderBy(distFunc).ToArray();
                // On empty input FirstOrDefault and LastOrDefault yield the default Point3D
                // (0,0,0).
                fallback = points.FirstOrDefault();
            }
            
            // An explicit origin wins; otherwise the grid is anchored on the point nearest the
            // center.
            Point3D gridOrigin = this.gridOrigin ?? fallback;

            // calculate reasonable candidates for cell sizes which are smaller or equal to gridCellSize
            double minTileDimension = Math.Max(tileSize.Height, tileSize.Width);
            double greaterDimension = Math.Min(GridCellSize.Height, GridCellSize.Width);
            var query = points;
            double delta = 1.0 / 2.0 * Math.Sqrt(2) * minTileDimension;
            for (double d = minTileDimension; d < greaterDimension; d += delta)
            {
                Size s = new Size(d, d);
                var set = new HashSet<Point3D>(new TilePositionComparer(s, gridOrigin));
                // ToArray is required because set.Add has a side effect. A deferred query run
                // again would meet a set that is already filled and return nothing. Where keeps
                // the order, so the sort preference holds through every pass.
                query = query.Where(set.Add).ToArray();
            }

            // filter by actually grid cell size given
            var newSet = new HashSet<Point3D>(new TilePositionComparer(GridCellSize, gridOrigin));
            var newArray = query.Where(newSet.Add).ToArray();

            // A single survivor is swapped for the fallback point nearest the center. Example:
            // with PreferBorder and all tiles in one cell, the farthest tile survives but the
            // central one is returned. Empty input stays empty.
            if (newArray.Length == 1)
            {
                newArray = new Point3D[] { fallback };
            }

            return newArray;
        }
        #endregion

        #region Debug methods
        public override string ToString()
        {
            var result = new StringBuilder(GetType().Name);
            result.Append(" { GridCellSize = ").Append(GridCellSize);
            // When no origin is set, Append receives null and writes nothing after "GridOrigin =
            // ".
            result.Append(", GridOrigin = ").Append(GridOrigin);
            result.Append(" }");
            return result.ToString();
        }
        #endregion
    }
}
