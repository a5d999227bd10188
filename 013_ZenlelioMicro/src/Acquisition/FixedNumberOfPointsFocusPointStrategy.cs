/*
 * Spreads a fixed number of focus points over the tile regions in proportion to each region's tile
 * count. When there are no more points than regions, it picks the center tile of the largest
 * regions, and when more points are wanted than tiles exist, it returns every tile. Otherwise it
 * shares the points out with a largest-remainder rule, then thins each region in parallel. A
 * single point becomes the tile nearest the center of gravity, and several points come from
 * Decimate, which merges positions on a growing grid and, with PreferBorder, drops well-surrounded
 * tiles first. Decimate shortens its list in place, so GetPoints hands it a fresh copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Implements a <see cref="IFocusPointStrategy"/> that distributes a fixed number of points among the tiles.
    /// </summary>
    public sealed class FixedNumberOfPointsFocusPointStrategy : IFocusPointStrategy
    {
        /// <summary>
        /// The number of points to find.
        /// </summary>
        private readonly int numberOfPoints;

        /// <summary>
        /// Initializes a new instance of the <see cref="FixedNumberOfPointsFocusPointStrategy"/> with a specific number of points.
        /// </summary>
        /// <param name="numberOfPoints">The number of points to use.</param>
        public FixedNumberOfPointsFocusPointStrategy(int numberOfPoints)
        {
            // Check args.
            if (numberOfPoints < 1)
            {
                // Zero or negative counts are refused here, so later code such as the
                // NumberOfPoints - 1 index in GetCenters can rely on at least one point.
                throw new ArgumentOutOfRangeException("numberOfPoints", "numberOfPoints must be greater than zero.");
            }

            // Save the state.
            this.numberOfPoints = numberOfPoints;
        }

        /// <summary>
        /// Gets or sets a value indicating whether it is to be preferred to select points at the border of a region.
        /// </summary>
        /// <value>
        ///   <see langword="true"/> if border points are to be preferred; otherwise, <see langword="false"/>.
        /// </value>
        public bool PreferBorder { get; set; }

        /// <summary>
        /// Gets the number of points this <see cref="FixedNumberOfPointsFocusPointStrategy"/> uses.
        /// </summary>
        public int NumberOfPoints
        {
            get
            {
                return numberOfPoints;
            }
        }

        /// <summary>
        /// Calculates the focus points for the specified tiles.
        /// </summary>
        /// <param name="tileRegions">The tile positions of the regions to calculate the focus points for.</param>
        /// <param name="tileSize">The dimensions of the tiles.</param>
        /// <returns>The calculated focus points.</returns>
        public IEnumerable<Point3D> CalculateFocusPoints(IEnumerable<IList<Point3D>> tileRegions, Size tileSize)
        {
            FocusPointStrategyHelper.CheckArgs(tileRegions, tileSize);

            // Null and empty regions are dropped so that they neither count toward the region
            // total nor reach the center-of-gravity code, which would divide by a zero count.
            var regions = tileRegions.Where(r => r != null && r.Count > 0).ToArray();
            // With at most one point per region, proportional sharing is skipped and each chosen
            // region gives only its center tile; for example, 3 points over 5 regions takes the 3
            // largest regions.
            if (NumberOfPoints <= regions.Length)
            {
                return GetCenters(regions);
            }

            var totalTiles = regions.Sum(r => r.Count);
            // Equality falls through to the proportional path, where every region then receives
            // exactly its own tile count and GetPoints returns it unchanged.
            if (NumberOfPoints > totalTiles)
            {
                // Trivial case: More points are required than are available.
                return regions.SelectMany(x => x);
            }

            var totalPoints = 0;
            // Each region first gets floor(N * count / total). For N = 5 and regions of 3 and 7
            // tiles (total 10), that is 1 remainder 5 and 3 remainder 5, so totalPoints becomes 4.
            // totalPoints is summed as a side effect, so ToArray must run before the Take below
            // reads it.
            var r2 = regions.Select(region =>
            {
                int remainder;
                var numPoints = Math.DivRem(NumberOfPoints * region.Count, totalTiles, out remainder);
                totalPoints += numPoints;
                return new Region { NumPoints = numPoints, TilePositions = region, Remainder = remainder };
            }).ToArray();
            // The points lost to rounding go one each to the regions with the largest remainders;
            // OrderByDescending is stable, so ties favour earlier regions. In the example, the
            // 3-tile region gets the fifth point, ending at 2 and 3.
            foreach (var region in r2.OrderByDescending(r => r.Remainder).Take(NumberOfPoints - totalPoints))
            {
                region.NumPoints += 1;
            }

            // Regions are thinned in parallel, AsOrdered keeps the output grouped in region order,
            // and ToArray forces all the work to finish before returning.
            return r2.AsParallel().AsOrdered().SelectMany(r => GetPoints(r.TilePositions, tileSize, r.NumPoints)).ToArray();
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public override string ToString()
        {
            // Gives, for example, FixedNumberOfPointsFocusPointStrategy(5).
            return GetType().Name + "(" + NumberOfPoints + ")";
        }

        /// <summary>
        /// Decimates the specified number of points.
        /// </summary>
        /// <param name="tilePositions">The tile positions.</param>
        /// <param name="tileSize">Size of the tile.</param>
        /// <param name="numberOfPoints">The number of points.</param>
        /// <param name="preferBorder">if set to <see langword="true"/> [prefer border].</param>
        /// <param name="increment">The increment.</param>
        /// <returns>The decimated points.</returns>
        internal IEnumerable<Point3D> Decimate(IList<Point3D> tilePositions, Size tileSize, int numberOfPoints, bool preferBorder, double increment = -1)
        {
            // Find and remove duplicates.
            ISet<Point3D> grid = new HashSet<Point3D>(new TilePositionComparer(tileSize, tilePositions.First()));
            // Walks from the end, where GetPoints has put the tiles nearest the region's center,
            // so those are removed first when TilePositionComparer, built from tileSize and the
            // first remaining position, treats two positions as equal. The list is shortened in
            // place, and the walk stops as soon as it holds numberOfPoints entries.
            for (int i = tilePositions.Count - 1; i >= 0; i--)
            {
                var item = tilePositions[i];
                var isNew = grid.Add(item);
                if (isNew)
                {
                    // This is the first time we saw this tile position.
                    continue;
                }

                // We saw this tile position before, another tile created this position.
                // We are now looking at a duplicate. This duplicate needs to go away.
                // Take the duplicate away.
                tilePositions.RemoveAt(i);

                // Have we removed enough points?
                if (tilePositions.Count == numberOfPoints)
                {
                    // We're done!
                    return tilePositions;
                }
            }

            // As a second try, we're preferring border tile positions, in case a border position exists.
            if (preferBorder)
            {
                // Removes tiles with all eight neighbors present first, then seven, and so on down
                // to one, so interior tiles go before edge tiles. Removed tiles also leave the
                // grid, which lowers their neighbors' counts in later passes.
                for (int neighbors = 8; neighbors > 0; neighbors--)
                {
                    for (int i = tilePositions.Count - 1; i >= 0; i--)
                    {
                        var item = tilePositions[i];
                        var count = CountNeighbors(item, grid, tileSize);
                        if (count >= neighbors)
                        {
                            tilePositions.RemoveAt(i);
                            grid.Remove(item);

                            // Have we removed enough points?
                            if (tilePositions.Count == numberOfPoints)
                            {
                                // We're done!
                                return tilePositions;
                            }
                        }
                    }
                }
            }

            // Didn't find enough points? Enlarge the grid.
            double size;
            // On the first fall-through (increment still at its default of -1), the tile size is
            // only squared to the larger side, and the step is fixed at RelativeIncrement, about
            // 0.707, times that side; later calls grow the side by that step. For a 100 x 80 tile,
            // the sides run 100, about 170.7, about 241.4, and so on.
            if (!(increment > 0))
            {
                size = Math.Max(tileSize.Height, tileSize.Width);
                increment = RelativeIncrement * size;
            }
            else
            {
                size = tileSize.Height + increment;
            }

            // Each recursion rebuilds the grid from the already shortened list with the larger
            // tile size.
            return Decimate(tilePositions, new Size(size, size), numberOfPoints, preferBorder, increment);
        }

        /// <summary>
        /// Counts the distinct neighbors an item has.
        /// </summary>
        /// <param name="item">The item whose neighborhood is to be inspected (considering eight-connectivity).</param>
        /// <param name="grid">The grid to inspect.</param>
        /// <param name="tileSize">The distance to consider.</param>
        /// <returns>
        /// The number of distinct neighbors the coordinate has.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#")]
        private static int CountNeighbors(Point3D item, ISet<Point3D> grid, Size tileSize)
        {
            // Steps around item one tile width or height at a time, through +X, +X+Y, +Y, -X+Y,
            // -X, -X-Y, -Y and +X-Y, and counts the positions the grid holds, giving 0 to 8. Z is
            // never changed, and lookups use the grid's comparer.
            var neighbors = 0;
            var p = item;
            p.X += tileSize.Width;

            if (grid.Contains(p))
            {
                neighbors++;
            }

            p.Y += tileSize.Height;
            if (grid.Contains(p))
            {
                neighbors++;
            }

            for (int i = 0; i < 2; i++)
            {
                p.X -= tileSize.Width;
                if (grid.Contains(p))
                {
                    neighbors++;
                }
            }

            for (int i = 0; i < 2; i++)
            {
                p.Y -= tileSize.Height;
                if (grid.Contains(p))
                {
                    neighbors++;
                }
            }

            for (int i = 0; i < 2; i++)
            {
                p.X += tileSize.Width;
                if (grid.Contains(p))
                {
                    neighbors++;
                }
            }

            return neighbors;
        }

        /// <summary>
        /// Gets the centers.
        /// </summary>
        /// <param name="regions">The regions.</param>
        /// <returns>The center points.</returns>
        private IEnumerable<Point3D> GetCenters(IList<Point3D>[] regions)
        {
            IEnumerable<IList<Point3D>> bestRegions;
            // With exactly one point per region, every region is used; otherwise only the largest
            // ones are.
            if (NumberOfPoints == regions.Length)
            {
                bestRegions = regions;
            }
            else
            {
                // minSize is the N-th largest count, and ties can let more regions qualify than
                // needed, so Take keeps the first N in input order. For example, counts 5, 3, 3, 2
                // with N = 2 give minSize 3 and pick the 5-tile region and the first 3-tile
                // region.
                var sizes = regions.Select(region => region.Count).OrderByDescending(x => x).ToArray();
                var minSize = sizes[NumberOfPoints - 1];
                bestRegions = regions.Where(r => r.Count >= minSize).Take(NumberOfPoints);
            }

            // Each picked region yields the tile nearest its center of gravity, not the center
            // itself.
            return CenterOfGravityFocusPointStrategy.GetCenters(bestRegions.ToArray());
        }

        /// <summary>
        /// Returns the specified points.
        /// </summary>
        /// <param name="point3Ds">The multiple points.</param>
        /// <param name="tileSize">Size of the tile.</param>
        /// <param name="numberOfPoints">The number of points.</param>
        /// <returns>The data points.</returns>
        private IEnumerable<Point3D> GetPoints(IList<Point3D> point3Ds, Size tileSize, int numberOfPoints)
        {
            // An exact match returns the region's own list, so nothing is thinned.
            if (numberOfPoints == point3Ds.Count)
            {
                return point3Ds;
            }

            // A region that received no points contributes nothing.
            if (numberOfPoints == 0)
            {
                return Enumerable.Empty<Point3D>();
            }

            // A single point is the tile nearest the region's center of gravity.
            if (numberOfPoints == 1)
            {
                return CenterOfGravityFocusPointStrategy.GetCenters(new[] { point3Ds });
            }

            var pts = point3Ds.AsEnumerable();
            var center = CenterOfGravityFocusPointStrategy.CalculateCenterOfGravity(point3Ds);
            // Sorts farthest from the center first by squared XY distance; Decimate walks from the
            // end, so central tiles are removed first and outer tiles survive.
            pts = point3Ds.OrderByDescending(p =>
            {
                var x = p.X - center.X;
                var y = p.Y - center.Y;
                return (x * x) + (y * y);
            });
            // ToList gives Decimate a separate list to shorten, leaving the caller's region list
            // untouched.
            return Decimate(pts.ToList(), tileSize, numberOfPoints, PreferBorder);
        }

        /// <summary>
        /// The relative increment.
        /// </summary>
        private static readonly double RelativeIncrement = .5 * Math.Sqrt(2);

        /// <summary>
        /// Defines one region.
        /// </summary>
        private sealed class Region
        {
            /// <summary>
            /// Gets or sets the number of points.
            /// </summary>
            /// <value>The number of points.</value>
            public int NumPoints { get; set; }
            /// <summary>
            /// Gets or sets the remainder.
            /// </summary>
            /// <value>The remainder.</value>
            public int Remainder { get; set; }
            /// <summary>
            /// Gets or sets the tile positions.
            /// </summary>
            /// <value>The tile positions.</value>
            public IList<Point3D> TilePositions { get; set; }
        }
    }
}
