/*
 * Uses every tile position as a focus point: after the shared argument check, the regions are
 * flattened into one sequence. Nothing is thinned, merged or deduplicated. The result is a lazy
 * query over the caller's lists, so later changes to those lists show up when it is enumerated.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Implements a <see cref="IFocusPointStrategy"/> that simply uses every tile position as focus point.
    /// </summary>
    /// <remarks>
    /// This focus point strategy is the only one that retrieves a list of tile regions instead of a
    /// single collection of the tiles.
    /// </remarks>
    public sealed class EveryTileFocusPointStrategy : IFocusPointStrategy
    {
        /// <summary>
        /// Calculates the focus points for the specified tiles.
        /// </summary>
        /// <param name="tileRegions">The tile positions of the regions to calculate the focus points for.</param>
        /// <param name="tileSize">The dimensions of the tiles.</param>
        /// <returns>The calculated focus points.</returns>
        public IEnumerable<System.Windows.Media.Media3D.Point3D> CalculateFocusPoints(IEnumerable<IList<System.Windows.Media.Media3D.Point3D>> tileRegions, Size tileSize)
        {
            FocusPointStrategyHelper.CheckArgs(tileRegions, tileSize);
            // Empty regions add nothing to the flattened sequence, so unlike the other strategies
            // no count filter is needed; the order runs region by region, then tile by tile.
            return tileRegions.WhereNotNull().SelectMany(x => x);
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
            return typeof(EveryTileFocusPointStrategy).Name;
        }
    }
}
