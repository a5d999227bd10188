/*
 * Keeps every Nth tile position of all regions taken together. Counting starts at the first tile
 * of the first non-null region and runs on across region boundaries. The result is a lazy query,
 * evaluated only when the caller enumerates it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// A focus point strategy which uses every Nth tile as focus point.
    /// </summary>
    public sealed class EveryNthTileFocusPointStrategy : IFocusPointStrategy
    {
        #region Member variables
        private readonly int n;
        #endregion
        
        #region Constructors and destructor
        /// <summary>
        /// Instanciates a new <see cref="EveryNthTileFocusPointStrategy"/>.
        /// </summary>
        /// <param name="n"></param>
        public EveryNthTileFocusPointStrategy(int n)
        {
            // The value is stored as given, with no range check.
            this.n = n;
        }
        #endregion
        
        #region Properties and public methods
        /// <summary>
        /// Gets the n parameter; every N-th tile will be used for focus point calculation.
        /// </summary>
        /// <value>The parameter n.</value>
        public int N
        {
            get
            {
                return n;
            }
        }

        public IEnumerable<Point3D> CalculateFocusPoints(IEnumerable<IList<Point3D>> tileRegions, Size tileSize)
        {
            FocusPointStrategyHelper.CheckArgs(tileRegions, tileSize);

            // Null regions are skipped. The flattened sequence is lazy, so tileRegions is read
            // only when the result is enumerated.
            var points = tileRegions.WhereNotNull().SelectMany(x => x);

            // Indices count from 0 over the flattened sequence. Example: N=3 with regions of 2 and
            // 4 tiles keeps indices 0 and 3, which are the first tile of the first region and the
            // second tile of the second.
            return points.Where((item, i) => i % N == 0);
        }
        #endregion

        #region Debug methods
        public override string ToString()
        {
            return typeof(EveryNthTileFocusPointStrategy).Name + " { N = " + this.N + " }";
        }
        #endregion
    }
}
