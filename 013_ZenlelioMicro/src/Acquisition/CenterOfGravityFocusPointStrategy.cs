/*
 * Picks one focus point per non-empty region: the tile whose XY position lies nearest the region's
 * mean position. CalculateCenterOfGravity averages X, Y and Z, and GetCenters applies it to each
 * region in turn. Both are public static, so the fixed-count strategy reuses them for its own
 * center picks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Implements a focus point strategy that uses the tile position nearest to the center of gravity of each region as focus point.
    /// </summary>
    public sealed class CenterOfGravityFocusPointStrategy : IFocusPointStrategy
    {
        /// <summary>
        /// Calculates the center of gravity.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <returns>The center of gravity.</returns>
        public static Point3D CalculateCenterOfGravity([NotNull] IEnumerable<Point3D> points)
        {
            // Check args.
            if (points == null)
            {
                throw new ArgumentNullException("points");
            }

            var center = new Point3D(0, 0, 0);
            int count = 0;

            foreach (var point in points)
            {
                center.X += point.X;
                center.Y += point.Y;
                center.Z += point.Z;
                count++;
            }

            // Multiplies by the reciprocal of the count. An empty sequence gives 1/0 = infinity
            // and then 0 * infinity = NaN coordinates, which is why callers drop empty regions
            // first.
            var factor = (double)1 / count;
            center.X *= factor;
            center.Y *= factor;
            center.Z *= factor;
            return center;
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
            // Null and empty regions are filtered out and materialized once, so the result has one
            // point per remaining region, in input order.
            return GetCenters(
                tileRegions.Where(x => x != null && x.Any()).ToArray());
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
            return typeof(CenterOfGravityFocusPointStrategy).Name;
        }

        /// <summary>
        /// Gets the centers.
        /// </summary>
        /// <param name="regions">The regions.</param>
        /// <returns>The center points.</returns>
        public static IEnumerable<Point3D> GetCenters(IList<Point3D>[] regions)
        {
            // As an iterator, this processes regions only as the result is enumerated, and again
            // on every enumeration.
            foreach (var region in regions)
            {
                var center = CalculateCenterOfGravity(region);
                // Z is left out of the distance, and OrderBy is stable, so ties go to the earlier
                // tile. For tiles at X = 0, 10, 20 and 30 on one row, the center is 15, the
                // squared distances are 225, 25, 25 and 225, and the tile at 10 is returned.
                yield return region.OrderBy(p =>
                {
                    var x = p.X - center.X;
                    var y = p.Y - center.Y;
                    return (x * x) + (y * y);
                }).First();
            }
        }
    }
}
