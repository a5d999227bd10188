/*
 * Keeps only the leftmost and rightmost tile of each row as focus points. Each non-null region is
 * split into rows by rounding its points' Y offsets from the region's first point to whole tile
 * heights, and the rows are ordered by index. Each row's points are sorted by X to pick its two
 * ends. AsOrdered keeps region and row order through the parallel queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition {
	/// <summary>
	/// Uses the first and the last tile of each row as focus points.
	/// </summary>
	public sealed class RowHeadAndTailFocusPointStrategy : IFocusPointStrategy {
		/// <summary>
		/// Calculates the focus points of the specified tile regions by keeping the first and the last tile of each row, using the specified <paramref name="tileSize"/>.
		/// </summary>
		/// <inheritdoc />
		public IEnumerable<Point3D> CalculateFocusPoints(IEnumerable<IList<Point3D>> tileRegions, Size tileSize) {
			FocusPointStrategyHelper.CheckArgs(tileRegions, tileSize);
			double delta = tileSize.Height;
			return from region in tileRegions.WhereNotNull().AsParallel().AsOrdered()
						 from point in FirstAndLastInEachRow(delta, region)
						 select point;
		}

		/// <see cref="System.Object.ToString"/>
		public override string ToString() {
			return typeof(RowHeadAndTailFocusPointStrategy).Name;
		}

		/// <summary>
		/// Filters the given region, such that only the first and last tile in each row
		/// is retained.
		/// Works only for regular, equally spaced grids
		/// </summary>
		/// <param name="height">The row height in device units.</param>
		/// <param name="region">The region.</param>
		/// <returns>the first and last tile of every row.</returns>
		private static IEnumerable<Point3D> FirstAndLastInEachRow(double height, IEnumerable<Point3D> region) {
			double start = region.FirstOrDefault().Y;

			// The row index rounds the offset to the nearest tile height. With start 100 and
			// height 50, Y = 152 gives Floor(52 / 50 + 0.5) = 1, so points slightly off the grid
			// still land in their row.
			var rows = from pt in region
								 group pt by (int)Math.Floor( ( pt.Y - start ) / height + 0.5 )
								 into g
								 orderby g.Key
								 select g;

			return from row in rows.AsParallel().AsOrdered()
						 from point in GetFirstAndLast(row)
						 select point;
		}

		private static IEnumerable<Point3D> GetFirstAndLast(IEnumerable<Point3D> row) {
			Point3D[] ptArray = row.OrderBy(p => p.X).ToArray();

			// Rows of one or two tiles are returned as they are, so a single-tile row yields one
			// point, not the same point twice.
			switch (ptArray.Length) {
				case 0:
					return Enumerable.Empty<Point3D>();
				case 1:
				case 2:
					return ptArray;
				default:
					return new[] { ptArray[0], ptArray[ptArray.Length - 1] };
			}
		}
	}
}
