/*
 * Turns a density fraction into a point count and delegates the actual choice to
 * FixedNumberOfPointsFocusPointStrategy, passing PreferBorder through. The count is the total
 * number of tiles times the density, truncated, capped at MaxNumberOfPoints and never below 1.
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
    public sealed class FocusPointDensityStrategy : IFocusPointStrategy
    {
        #region Member variables
        private readonly double density;
        #endregion

        #region Construction
        public FocusPointDensityStrategy(double density)
        {
            // The valid range is (0, 1]: zero is rejected and 1 keeps every tile.
            if(density <= 0 || density > 1)
            {
                throw new ArgumentOutOfRangeException("density", "density must be between 0 and 1.");
            }
            this.density = density;
            // int.MaxValue means the count is effectively uncapped.
            MaxNumberOfPoints = int.MaxValue;
        }
        #endregion
        
        #region Properties and public methods
        public double Density
        {
            get
            {
                return density;
            }
        }

        public int MaxNumberOfPoints
        {
            get;
            set;
        }
        
        /// <summary>
        /// If set to true, the highest density of focus points will be on the tile regions border. 
        /// Otherwise a tile within the region close to its middle will have the highest density of focus points.
        /// </summary>
        public bool PreferBorder
        {
            get;
            set;
        }

        public IEnumerable<Point3D> CalculateFocusPoints(IEnumerable<IList<Point3D>> tileRegions, Size tileSize)
        {
            FocusPointStrategyHelper.CheckArgs(tileRegions, tileSize);

            // The regions are read twice, once to count and once by the delegated strategy, so any
            // non-collection input is materialized first. Existing collections are passed on as
            // they are.
            var points = tileRegions as ICollection<IList<Point3D>> ?? tileRegions.ToArray();

            int nPoints = points.WhereNotNull().Sum(r => r.Count);

            // Truncation, then clamping. Example: 45 tiles at 0.1 gives 4.5, which becomes 4, and
            // a MaxNumberOfPoints of 3 lowers that to 3. 5 tiles at 0.1 gives 0, which is raised
            // to 1, and an empty input also asks for 1 point.
            int nReducedPoints = (int)(nPoints * this.Density);
            nReducedPoints = Math.Max(Math.Min(nReducedPoints, MaxNumberOfPoints), 1);
            
            var s = new FixedNumberOfPointsFocusPointStrategy(nReducedPoints) {PreferBorder = this.PreferBorder};
            return s.CalculateFocusPoints(points, tileSize);
        }
        #endregion
        
        #region Debug methods
        public override string ToString()
        {
            var result = new StringBuilder(GetType().Name);
            result.Append(" { Density = ").Append(Density);
            result.Append(", MaxNumberOfPoints = ").Append(MaxNumberOfPoints);
            result.Append(" }");
            return result.ToString();
        }
        #endregion
    }
}
